/*
 * Connects the game to Facebook, VK and Bravadex, and links Google Play accounts. The network
 * is chosen from the prefix of the stored login and kept in the static socialType, which every
 * dispatch switches on. SocialManager is a lazily created singleton whose static fields
 * (socialType, inited, friendList, socialFriendList) are shared state, and Disappear resets them.
 * The nested SocialService posts requests to the game server through NetworkHelper; its
 * GetFriendList replaces friendList and then fills in names and pictures by calling back into
 * SocialManager for the current network. VK calls pass an object[] of state that their completion
 * handlers read back to retry, and Bravadex calls check the response for error_code before
 * reporting success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.playGenesis.VkUnityPlugin;
using UnityEngine;
using Facebook;
using MiniJSON;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Bravadex;
using System.Text.RegularExpressions;
using SA.Common.Pattern;
using Debug = UnityEngine.Debug;

/// <summary>
/// Lazily created singleton. Most of its state is static and shared, while the instance holds only
/// the VK API handle, the VK settings, the friend count and the cached Bravadex id.
/// </summary>
public class SocialManager : ScriptableObject
{
	/// <summary>
	/// Login prefixes map "vk", "fb" and "ok" to VK, FB and OK. Prefix detection in this class
	/// never yields GP or GC.
	/// </summary>
	public enum SocialType
	{
		None,
		FB,
		VK,
		OK,
		GP,
		GC
	}

    /// <summary>
    /// Payload for sdk.reportStats. OkReportStats serializes it to JSON under the "stats"
    /// parameter, with the game version, a timestamp and one launch entry.
    /// </summary>
    public class ReportStats
    {
        public string version;
        public double time;
        public OkStats[] stats;
    }

    /// <summary>
    /// One statistic entry. OkReportStats fills it with id and type "launch" and data ["true"].
    /// </summary>
    public class OkStats
    {
        public string id;
        public double time;
        public string type;
        public string[] data;
    }
	
	/// <summary>
	/// Serialized to JSON and sent as the "note" parameter of sdk.sendNote by OkSendNote.
	/// </summary>
	public class OkNote
	{
		public string uid;
		public string image;
		public string message;
		public string payload;
	}

    /// <summary>
    /// Used in the Graph query as friends.limit(20), so at most this many Facebook friends come
    /// back.
    /// </summary>
    public const int MAX_USERS = 20;
	/// <summary>
	/// Set by GetOKFriends to the full number of Bravadex friend ids, counted before the list
	/// is cut to 25 for the profile request.
	/// </summary>
	public int friendCount;
    private static SocialManager instance = null;
    /// <summary>
    /// Assigned only when Init runs for VK. Every VK method and the VK case of IsLoggedIn expect
    /// Init(SocialType.VK) to have run first.
    /// </summary>
    public VkApi vkapi = null;
    public VkSettings sets;

    /// <summary>
    /// Settings for the Facebook app-request dialog in CallAppRequestAsFriendSelector. With
    /// FriendFilterSelection and NumFriendFilterGroups at 0, no filters are sent, and an empty
    /// FriendSelectorExcludeIds is passed as null.
    /// </summary>
    private static string FriendSelectorTitle = string.Empty;
    private static string FriendSelectorMessage = "Iron 5";
    private static string[] FriendFilterTypes = new String[] { "app_non_users" };
    private static int FriendFilterSelection = 0;
    private static List<string> FriendFilterGroupNames = new List<string>();
    private static List<string> FriendFilterGroupIDs = new List<string>();
    private static int NumFriendFilterGroups = 0;
    private static string FriendSelectorData = "{}";
    /// <summary>
    /// Parsed twice: once as the dialog's maximum number of recipients, and again in
    /// appRequestCallback as the cap on how many recipient ids are forwarded to the server.
    /// </summary>
    public static string FriendSelectorMax = "20";
    private static string FriendSelectorExcludeIds = String.Empty;
    /// <summary>
    /// Set by the constructor and Init, and reset to None by Disappear. Friend loading, invites and
    /// login all branch on this value.
    /// </summary>
    public static SocialType socialType = SocialType.None;
    public static string groupId = "YOUR_VK_GROUP_ID";
    /// <summary>
    /// Once true, Init skips the network setup. FacebookLoginResult also sets it after a successful
    /// login, and GetNameById and FBCallAppRequest do nothing while it is false.
    /// </summary>
    public static bool inited = false;
    /// <summary>
    /// Set only in the callback of a successful launch report, so TrackLaunch reports at most once
    /// per process and tries again after a failure.
    /// </summary>
    private static bool tracked = false;
    /// <summary>
    /// FBCallAppRequest requires both this flag and inited to be true. Disappear clears it.
    /// </summary>
    public static bool friendInited = false;
    /// <summary>
    /// Friends as stored on the game server. SocialService.GetFriendList replaces this list and
    /// then adds names and pictures from the current network.
    /// </summary>
    public static List<Tanks.Friend> friendList = null;
    /// <summary>
    /// Friends fetched directly from the network. GetSocialFriends and GetOKFriends rebuild it, and
    /// FindFriends searches it.
    /// </summary>
    public static List<SocialFriend> socialFriendList = null;

    /// <summary>
    /// Runs on first access to Instance. A stored login such as "vk123" selects VK and calls Init,
    /// and no stored login leaves socialType unchanged.
    /// </summary>
    protected SocialManager()
    {
        if (PlayerPrefs.HasKey("PlayerLogin"))
        {
            string login = PlayerPrefs.GetString("PlayerLogin");

            if (login.StartsWith("vk"))
            {
                socialType = SocialType.VK;
            }
            else if (login.StartsWith("fb"))
            {
                socialType = SocialType.FB;
            }
            else if (login.StartsWith("ok"))
            {
                socialType = SocialType.OK;
            }
            else
            {
                // An unrecognized prefix leaves socialType as it was and skips Init.
                return;
            }

            Init(socialType);
        }
    }

    public static SocialManager Instance
    {
        get
        {
            // Creates the manager on first use. After Disappear nulls the field, the next access
            // builds a new one, which detects the network from the stored login again.
            return instance ?? (instance = new SocialManager());
        }
    }

    /// <summary>
    /// Logs out of the social state locally: clears the network, both flags and both friend lists,
    /// and marks Google Play as needing a new link. The next Instance access constructs a fresh
    /// manager.
    /// </summary>
    public void Disappear()
    {
        socialType = SocialType.None;
        inited = false;
        friendInited = false;
        friendList = null;
        socialFriendList = null;
        Tanks.Heap.GPNeedLink = true;
        GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;
        instance = null;
    }
    
    /// <summary>
    /// Does not change socialType. Uses k when it is given, otherwise the stored login, which
    /// defaults to empty and so gives None. For example, "fb42" gives FB and "gp7" gives None.
    /// </summary>
    public static SocialType GetSocialTypeByLoginPrefix(string k = null)
    {
        string login = k != null ? k : PlayerPrefs.GetString("PlayerLogin", string.Empty);
        
        if (login.StartsWith("vk"))
        {
            return SocialType.VK;
        }
        if (login.StartsWith("fb"))
        {
            return SocialType.FB;
        }
        if (login.StartsWith("ok"))
        {
            return SocialType.OK;
        }
        return SocialType.None;
    }

    /// <summary>
    /// Asks the SDK of the current network for its login state. With None, or a type not handled
    /// here, the answer is false.
    /// </summary>
    public bool IsLoggedIn()
    {
        switch (socialType)
        {
            case SocialType.FB:
                return FB.IsLoggedIn;
            case SocialType.OK:
                return OK.IsLoggedIn;
            case SocialType.VK:
                return vkapi.isUserLoggedIn;
            case SocialType.None:
                return false;
        }
        return false;
    }

    /// <summary>
    /// Does nothing when the user is already logged in or no network is chosen. The Facebook result
    /// goes to FacebookLoginResult, and the Bravadex result is ignored.
    /// </summary>
    public void LogIn()
    {
        if (IsLoggedIn())
            return;

        switch (socialType)
        {
            case SocialType.FB:
                FB.Login(
                "email,user_friends,public_profile",
                FacebookLoginResult);
                break;
            case SocialType.OK:
                OKLogin(delegate(bool success) { });
                break;
            case SocialType.VK:
                VKLogin();
                break;
            case SocialType.None:
                break;
        }
    }

    public void Init(SocialType st, Action onInit = null)
    {
        Debug.Log("SM init!");
        // The Google Play subscription and connect attempt come before the inited guard, so they
        // run on every Init call, while the network setup below runs only once.
        GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;
        GooglePlayConnection.ActionConnectionResultReceived += ActionConnectionResultReceived;
        if (Singleton<GooglePlayConnection>.Instance.IsInitialized && GooglePlayConnection.State != GPConnectionState.STATE_CONNECTED)
        {
            GooglePlayConnection.Instance.Connect();
        }
		if (inited)
		{
			return;
		}
        if (st == SocialType.FB)
        {
            socialType = SocialType.FB;
            // Returns without setting inited or calling onInit, so a later Init call can still
            // complete the setup once the Facebook SDK is ready.
            if (!FB.IsInitialized)
            {
                Debug.LogError("FB not initialized");
                return;
            }
            if (onInit != null)
                onInit();
        }
        else if (st == SocialType.VK)
        {
            socialType = SocialType.VK;
			// Takes the plugin's shared API object. Every later VK call goes through it.
			vkapi = VkApi.VkApiInstance;
            if (onInit != null)
                onInit();
        }
        else if (st == SocialType.OK)
        {
            socialType = SocialType.OK;

            if (onInit != null)
                onInit();
        }
        else if (st == SocialType.None)
            return;
        inited = true;
    }

    /// <summary>
    /// A failed connection is only logged. A successful one removes this handler only when no
    /// PlayerTWID is stored yet.
    /// </summary>
    private void ActionConnectionResultReceived(GooglePlayConnectionResult result)
    {
        if (result.IsSuccess)
        {
            if (string.IsNullOrEmpty(PlayerPrefs.GetString("PlayerTWID", string.Empty)))
            {
                GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;
                Debug.Log("GP Connected!");
            }
        }
        else
        {
            Debug.Log("Connection failed with code: " + result.code.ToString());
        }
    }

    /// <summary>
    /// Uses the same account-type argument, 2, that CheckGPLink passes. The link is requested only
    /// when no PlayerTWID is stored.
    /// </summary>
    private void GCLink()
    {
        if (string.IsNullOrEmpty(PlayerPrefs.GetString("PlayerTWID", string.Empty)))
            Query.instance.AccountLinked(2, GameCenterManager.Player.Id, Query.instance.CurrentUser.name);
    }

    private void GameCenterLoginFail()
    {
        ErrGameCenter();
    }

    private void ErrGameCenter()
    {
        DialogScreen.ShowInfo(Localization.Get("ERRPWD"), "GAMECENTER", "Ok");
    }

    /// <summary>
    /// Needs vkapi to be set by Init(SocialType.VK).
    /// </summary>
    public void VKLogin()
    {
        vkapi.Login();
    }
    public void VKLogOut()
    {
        vkapi.Logout();
        sets.forceOAtuh = true;
        sets.revoke = true;

    }

    #region Request For Invite Section

    /// <summary>
    /// The callback runs only after SocialService has filled names and pictures for the current
    /// network. Errors are only written to the log.
    /// </summary>
    public void GetFriendList(System.Action callback = null)
    {
        SocialService.Instance.GetFriendList(callback, delegate (RequestResult err)
        {
            Debug.Log(err.ErrorKey);
        });
    }

    /// <summary>
    /// Only one branch runs, because socialType holds one value. Only the Facebook path calls
    /// onError; VK and Bravadex failures leave both callbacks uncalled.
    /// </summary>
    public void GetSocialFriends(Action onSuccess, Action onError)
    {
        if (SocialManager.socialType == SocialType.FB)
        {
            GetFriendsFB(delegate(List<object> friends)
            {
                socialFriendList = new List<SocialFriend>();
                foreach (object o in friends)
                {
                    var friend = new SocialFriend(o);
                    socialFriendList.Add(friend);
                }
                if (onSuccess != null)
                    onSuccess();
            }, onError);
        }
        if (SocialManager.socialType == SocialType.VK)
        {
            GetFriendsVK(0, delegate(List<VKUser> friends)
            {
                socialFriendList = new List<SocialFriend>();
                foreach (VKUser o in friends)
                {
                    var friend = new SocialFriend(o);
                    socialFriendList.Add(friend);
                }
                if (onSuccess != null)
                    onSuccess();
            });
        }
        if (SocialManager.socialType == SocialType.OK)
        {
            // Initializes the Bravadex SDK on demand before the friends.get call. A failed
            // init ends silently.
            if (!OK.IsInitialized)
            {
                OK.Init(delegate(bool success)
                {
                    if (success)
                        GetOKFriends(onSuccess);
                });
            }
            else
            {
                GetOKFriends(onSuccess);
            }
        }
    }

    /// <summary>
    /// Calls friends.get to get the friend ids, turns each id into a string, records the total in
    /// friendCount, then requests uid, 128-pixel picture and names for at most 25 of them. The
    /// profiles become socialFriendList.
    /// </summary>
    private void GetOKFriends(Action onSuccess)
    {
        OK.API("friends.get", Bravadex.HTTP.Method.GET, delegate(Bravadex.HTTP.Response response)
        {
            if (!string.IsNullOrEmpty(response.Error))
            {
                // An error dialog appears only in development builds. Otherwise the failure is
                // silent and onSuccess is not called.
                if (Tanks.Heap.isDev)
                {
                    DialogScreen.ShowInfo(response.Error, null, null, null, null);
                }
                return;
            }
            ArrayList arrayList = response.Array;
            string[] friendIds = new string[arrayList.Count];
            for (int j = 0; j < arrayList.Count; j++)
            {
                friendIds[j] = arrayList[j].ToString();
            }
            string[] fields = new string[]
            {
                Bravadex.OKUserInfo.Field.uid,
                Bravadex.OKUserInfo.Field.pic128x128,
                Bravadex.OKUserInfo.Field.first_name,
                Bravadex.OKUserInfo.Field.last_name
            };
            this.friendCount = friendIds.Length;
            // For example, 40 friends give friendCount 40, but only the first 25 ids have their
            // profiles fetched.
            friendIds = friendIds.Take(25).ToArray();
            OK.GetInfo(delegate(Bravadex.OKUserInfo[] appUsers)
            {
                socialFriendList = new List<SocialFriend>();
                foreach (Bravadex.OKUserInfo okuserInfo in appUsers)
                {
                    var friend = new SocialFriend(okuserInfo);
                    socialFriendList.Add(friend);
                }
                if (onSuccess != null)
                    onSuccess();
            }, friendIds, fields, false);
        }, true);
    }

    /// <summary>
    /// The server replies to CheckFriends with a plain string, which is parsed as an integer and
    /// passed to onGet. Server errors show a localized dialog instead.
    /// </summary>
    public void CheckReward(System.Action<int> onGet)
    {
        SocialService service = SocialService.Instance;

        Action<string> onCheck;
        onCheck = delegate (string str)
        {
            int result = int.Parse(str);
            onGet(result);
        };

        Action<RequestResult> onError = delegate (RequestResult error)
        {
            DialogScreen.ShowInfo(Localization.Get(error.ErrorKey), null, null, null, null);
        };

        service.CheckFriends(null, onCheck, onError, null);
    }

    /// <summary>
    /// Counts as success only when ErrorKey is "OK". The gold is then added locally without limits
    /// and MoneyChanged is raised. Any other ErrorKey on the success path calls neither onGet nor
    /// the gold update, and a request error reports false and shows the localized message.
    /// </summary>
    public void ClaimReward(int reward, Action<bool> onGet)
    {
        SocialService.Instance.ClaimGoldReward(null, delegate(RequestResult res)
        {
            if (res.ErrorKey == "OK")
            {
                if (onGet != null)
                    onGet(true);
                Query.instance.CurrentUser.AddGoldWithoutLimits(reward);
                Query.instance.MoneyChanged();
            }
        }, delegate(RequestResult error)
        {
            if (onGet != null)
                onGet(false);
            DialogScreen.ShowInfo(Localization.Get(error.ErrorKey), null, null, null, null);
        });
    }
    #endregion

    #region FBSection

    /// <summary>
    /// Hides the waiting screen first. Login counts as success only when there is no error text and
    /// the SDK reports a non-empty UserId. Otherwise an empty UserId shows the generic localized
    /// error, and any other case shows the SDK's error text.
    /// </summary>
    private void FacebookLoginResult(FBResult result)
    {
        ActionScreen.Hide();
        if (result.Error == null || result.Error == string.Empty)
        {
            if (FB.UserId != string.Empty)
            {
                inited = true;
                return;
            }
        }
        if (FB.UserId == string.Empty)
        {
            Action OnOpenURL = delegate { };
            DialogScreen.ShowInfo(Localization.Get("ERRPWD"), "FACEBOOK", "Ok", null, OnOpenURL);
        }
        else
        {
            DialogScreen.ShowInfo(result.Error, "FACEBOOK", "Ok", null, delegate { });
        }
    }

    private void CallAppRequestAsFriendSelector(Action callback = null)
    {
        // Nothing opens once the server list already holds 20 or more friends. friendList must
        // already be loaded, because it is read without a null check.
        if (friendList.Count > 19)
            return;
        int? Max = null;
        // Text that cannot be parsed is logged and leaves Max null, so the dialog call gets no
        // maximum.
        if (FriendSelectorMax != String.Empty)
            try
            {
                Max = Int32.Parse(FriendSelectorMax);
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
        var ExcludeIds = (FriendSelectorExcludeIds == String.Empty) ? null : FriendSelectorExcludeIds.Split(',');
        List<object> Filters = new List<object>();
        // Only an index above 0 adds a type filter, so the default selection sends none.
        if (FriendFilterSelection > 0)
        {
            Filters.Add(FriendFilterTypes[FriendFilterSelection]);
        }
        if (NumFriendFilterGroups > 0)
        {
            for (int i = 0; i < NumFriendFilterGroups; ++i)
            {
                // Each group's ids are a comma-separated string that is split into the list the
                // SDK filter expects.
                Filters.Add(new FBAppRequestsFilterGroup(FriendFilterGroupNames[i], FriendFilterGroupIDs[i].Split(',').ToList()));
            }
        }

        // The dialog result always goes through appRequestCallback before the caller's callback,
        // including when the user cancels.
        FB.AppRequest(FriendSelectorMessage, null, Filters.Count > 0 ? Filters : null, ExcludeIds, Max, FriendSelectorData, FriendSelectorTitle, delegate(FBResult result)
        {
            appRequestCallback(result);
            if (callback != null)
                callback();
        });
    }

    public void FBCallAppRequest(Action callback = null)
    {
        if (inited && friendInited)
            CallAppRequestAsFriendSelector(callback);
    }
    /// <summary>
    /// Parses the dialog response. A "cancelled" key ends here. A "request" key with recipients
    /// forwards up to FriendSelectorMax ids to the server, each prefixed with "fb". For example,
    /// with a maximum of "2" and recipients 11, 12 and 13, AddFriends receives ["fb11","fb12"].
    /// </summary>
    private void appRequestCallback(FBResult result)
    {
        if (result != null)
        {
            var responseObject = JsonHelper.JsonTo<Dictionary<string, object>>(result.Text);
            object responseValue = 0;
            if (responseObject.TryGetValue("cancelled", out responseValue))
            {
                return;
            }
            else if (responseObject.TryGetValue("request", out responseValue))
            {
                Debug.Log("Request Sent");
                object touser;
                if (responseObject.TryGetValue("to", out touser))
                {
                    int count = Int32.Parse(FriendSelectorMax);
                    List<string>sl = new List<string>();
                    foreach (string to in (string[])touser)
                    {
                        if (count < 1)
                            continue;
                        sl.Add("fb" + to);
                        count--;
                    }
                                       
                    SocialService.Instance.AddFriends(sl);
                    
                }
            }
        }
    }

    /// <summary>
    /// One Graph request returns the user's own id and name, plus up to MAX_USERS friends with a
    /// 128x128 picture each. APICallback turns the result into a list or an error callback.
    /// </summary>
    private void GetFriendsFB(Action<List<object>> onGet, Action onError)
    {
        string fbQuery = "/v2.5/me?fields=id,name,friends.limit(" + SocialManager.MAX_USERS + ").fields(name,id,picture.width(128).height(128)))";
        FB.API(fbQuery, Facebook.HttpMethod.GET, delegate(FBResult result)
        {
            APICallback(result, onGet, onError);
        });
    }

    /// <summary>
    /// Before initialization this sends nothing, and onGet is never called.
    /// </summary>
    public static void GetNameById(string facebookID, Action<string> onGet)
    {
        if (SocialManager.inited)
            FB.API("/" + facebookID, Facebook.HttpMethod.GET, delegate(FBResult result)
            {
                NameAPICallback(result, onGet);
            });
    }

    /// <summary>
    /// Reads only the "name" field from the returned profile JSON.
    /// </summary>
    private static void NameAPICallback(FBResult result, Action<string> onGet)
    {
        Dictionary<string, string> profile = Tanks.Util.DeserializeJSONProfile(result.Text);
        onGet(profile["name"]);
    }

    /// <summary>
    /// With error text the callback prints it and calls onError. Otherwise it hands the
    /// deserialized friend list to onGet.
    /// </summary>
    private void APICallback(FBResult result, Action<List<object>> onGet, Action onError)
    {
        if (result.Error != null)
        {
            MonoBehaviour.print(result.Error);
            onError();
            return;
        }

        onGet(Tanks.Util.DeserializeJSONFriends(result.Text));
    }
    #endregion

    #region Comon VK Section

    /// <summary>
    /// Starts a new login when the token has less than 120 left, then asks for friends right away
    /// without waiting for the login and without a callback.
    /// </summary>
    public void startWorkingWithVk()
    {
        if (vkapi.TokenValidFor() < 120)
        {
            VKLogin();
        }
        GetFriendsVK(0);
    }
    #endregion

    #region User Section

    /// <summary>
    /// The state array holds [attempt, listId]. A failed call is repeated while attempt is below 5,
    /// so there are at most six calls, and a sixth failure ends without calling back. A success
    /// without a "response" key calls back with an empty list.
    /// </summary>
    public void OnGetVKUsersInfoCompleted(VkResponseRaw arg1, object[] arg2, Action<List<VKUser>> callback)
    {
        if (arg1.ei != null)
        {
            var attempt = (int)arg2[0];
            var listId = (List<string>)arg2[1];

            if (attempt < 5)
            {
                GetVKUsersInfo(listId, callback, attempt + 1);
            }
            return;

        }
        var responseObject = Json.Deserialize(arg1.text) as Dictionary<string, object>;

        object responseValue;
        var usersInfo = new List<VKUser>();

        if (responseObject.TryGetValue("response", out responseValue))
        {
            var tempFriends = (List<object>)responseValue;
            foreach (object friend in tempFriends)
            {
                usersInfo.Add(VKUser.Deserialize(friend));
            }
        }
        callback(usersInfo);
    }
    /// <summary>
    /// An empty list returns without calling back, so callers must check for it; ProcessVKFriends
    /// does. For example, ids ["1","2","3"] build the method
    /// "users.get?user_ids=1,2,3&amp;fields=photo_200".
    /// </summary>
    public void GetVKUsersInfo(List<string> listId, Action<List<VKUser>> callback, int attempt = 0)
    {
        if (listId.Count == 0)
            return;
        string result = string.Empty;
        foreach (string id in listId)
        {
            if (result != string.Empty)
                result += ",";
            result += id;
        }
        string method = "users.get?user_ids=" + result + "&fields=photo_200";
        vkapi.Call(method, delegate(VkResponseRaw arg1, object[] arg2)
        {
            OnGetVKUsersInfoCompleted(arg1, arg2, callback);
        }, new object[] { attempt, listId });

    }
    /// <summary>
    /// Requests up to 100 friends who use the app, with full profiles and a 200-pixel photo. The
    /// attempt counter travels in the state array for retries.
    /// </summary>
    public void GetFriendsVK(int attempt, Action<List<VKUser>> callback = null)
    {
        string method = "apps.getFriendsList?extended=1&count=100" + "&fields=photo_200";
        vkapi.Call(method, delegate(VkResponseRaw arg1, object[] arg2)
        {
            OnGet5FriendsCompleted(arg1, arg2, callback);
        }, new object[] { attempt });


    }
    /// <summary>
    /// On success the "response" object is expected to hold an "items" list, which is read without
    /// key checks and turned into VKUser objects.
    /// </summary>
    private void OnGet5FriendsCompleted(VkResponseRaw arg1, object[] arg2, Action<List<VKUser>> callback)
    {
        if (arg1.ei != null)
        {
            var attempt = (int)arg2[0];

            if (attempt < 5)
                GetFriendsVK(attempt + 1);
            return;

        }

        var responseObject = Json.Deserialize(arg1.text) as Dictionary<string, object>;
        var response = (Dictionary<string, object>)responseObject["response"];
        var items = (List<object>)response["items"];
        var vkFriends = new List<VKUser>();
        foreach (object rawFriend in items)
        {
            var friend = VKUser.Deserialize(rawFriend);
            vkFriends.Add(friend);
        }
        if(callback != null)
            callback(vkFriends);
    }
    public void GetVKAppUsers(Action<List<string>> appUsers, int attempt = 0)
    {
        string method = "friends.getAppUsers?";
        vkapi.Call(method, delegate(VkResponseRaw arg1, object[] arg2)
        {
            OnGetAppUsersCompleted(arg1, arg2, appUsers);
        }, new object[] { attempt });
    }

    /// <summary>
    /// Uses the same retry limit as the other VK calls. Each returned id is turned into a string,
    /// and a reply without a "response" key calls nothing.
    /// </summary>
    private void OnGetAppUsersCompleted(VkResponseRaw arg1, object[] arg2, Action<List<string>> appUsers)
    {
        if (arg1.ei != null)
        {
            var attempt = (int)arg2[0];

            if (attempt < 5)
            {
                GetVKAppUsers(appUsers, attempt + 1);
            }
            return;
        }
        var responseObject = Json.Deserialize(arg1.text) as Dictionary<string, object>;

        object responseValue;

        if (responseObject.TryGetValue("response", out responseValue))
        {
            var friends = (List<object>)responseValue;
            var appUserIds = new List<string>();
            foreach (object o in friends)
            {
                appUserIds.Add(o.ToString());
                Debug.Log(o.ToString());
            }
            appUsers(appUserIds);
        }
    }
    #endregion

    #region Send And Recieve Requests

    public void DeleteAppRequest()
    {
        // Only VK has an app-request cleanup call here. Other networks do nothing.
        if (socialType == SocialType.VK)
        {
            string method = "apps.deleteAppRequests";
            vkapi.Call(method, OnDeleteRequestCompleted, new object[0]);
        }
    }
    public void OnDeleteRequestCompleted(VkResponseRaw arg1, object[] arg2)
    {
        if (arg1.ei != null)
        {

        }
    }

    /// <summary>
    /// VK sends an apps.sendRequest invite whose key is the current game user id, and the text goes
    /// into the query URL-escaped. Bravadex opens its invite dialog. Facebook is not handled
    /// here.
    /// </summary>
    public void SendInvite(string uId, string text, Action<int> result)
    {
        if (socialType == SocialType.VK)
        {
            string method = "apps.sendRequest?user_id=" + uId + "&text=" + WWW.EscapeURL(text) + "&type=invite&name=friendInvite&key=" + Query.instance.CurrentUser.id;
            vkapi.Call(method, delegate(VkResponseRaw arg1, object[] arg2)
            {
                OnSendRequestCompleted(arg1, arg2, result);
            }, new object[] { uId });
        }
        if (socialType == SocialType.OK)
        {
            OKSendInvite(uId,text, delegate(int arg)
            {
                result(arg);
            });
        }
    }

    /// <summary>
    /// On a VK error the error text is parsed. Code 17 with a redirect_uri opens that address and
    /// reports -1, code 15 shows the localized access-denied dialog, and other codes are only
    /// logged. On success an integer response adds "vk"+uId to the server's friend list and passes
    /// the number to result.
    /// </summary>
    public void OnSendRequestCompleted(VkResponseRaw arg1, object[] arg2, Action<int> result)
    {
        if (arg1.ei != null)
        {
            var responseObject = Json.Deserialize(arg1.text) as Dictionary<string, object>;
            if (responseObject != null)
            {
                object errorValue;
                if (responseObject.TryGetValue("error", out errorValue))
                {
                    var errorDict = (Dictionary<string, object>)errorValue;
                    object errorCode;
                    if (errorDict.TryGetValue("error_code", out errorCode))
                    {
                        // Without a redirect_uri, code 17 calls neither OpenURL nor result.
                        if (errorCode.ToString() == "17")
                        {
                            object connectLink;
                            if (errorDict.TryGetValue("redirect_uri", out connectLink))
                            {
                                Application.OpenURL(connectLink.ToString());
                                result(-1);
                            }
                        }
                        if (errorCode.ToString() == "15")
                        {
                            DialogScreen.ShowInfo(Localization.Get("friendsPopup.accessDenied"), Localization.Get("warningMenu.title"), null, null, null);
                        }
                    }
                }
            }
			Debug.Log(arg1.ei);
            return;
        }

        var responseObject1 = Json.Deserialize(arg1.text) as Dictionary<string, object>;

        object responseValue;

        if (responseObject1.TryGetValue("response", out responseValue) && result != null)
        {
            var response = responseValue.ToString();
            int count;
            if (Int32.TryParse(response, out count))
            {
                SocialService.Instance.AddFriends(new List<string> { "vk" + (string)arg2[0] });
                result(count);
            }
            Debug.Log(response);
        }
    }


    #endregion

    public void GetVKUserInfo(string vkId, Action<VKUser> callback, int attempt = 0)
    {
        string method = "users.get?user_ids=" + vkId + "&fields = photo_200";
        vkapi.Call(method, delegate(VkResponseRaw arg1, object[] arg2)
        {
            OnGetVKUserInfoCompleted(arg1, arg2, callback);
        }, new object[] { attempt, vkId });
    }

    /// <summary>
    /// The state array holds [attempt, vkId], with the same six-call limit. On success only the
    /// first user in the response is passed on.
    /// </summary>
    public void OnGetVKUserInfoCompleted(VkResponseRaw arg1, object[] arg2, Action<VKUser> callback)
    {
        if (arg1.ei != null)
        {
            var attempt = (int)arg2[0];
            var vkId = (string)arg2[1];

            if (attempt < 5)
                GetVKUserInfo(vkId, callback, attempt + 1);
            return;

        }
        var responseObject = Json.Deserialize(arg1.text) as Dictionary<string, object>;

        object responseValue;

        if (responseObject.TryGetValue("response", out responseValue))
        {
            var tempFriends = (List<object>)responseValue;
            var user = new VKUser();
            user = VKUser.Deserialize(tempFriends[0]);
            callback(user);
        }
    }

    /// <summary>
    /// The state array here holds [vkId, attempt], the reverse of the other VK calls, and
    /// OnIsGroupMemberCompleted reads it in this same order.
    /// </summary>
    public void IsGroupMember(string vkId, Action<bool> exist, int attempt = 0)
    {
        string method = "groups.isGroupMember?group_id=" + groupId + "&user_id=" + vkId;
        vkapi.Call(method, delegate(VkResponseRaw arg1, object[] arg2)
        {
            OnIsGroupMemberCompleted(arg1, arg2, exist);
        }, new object[] { vkId, attempt });
    }

    /// <summary>
    /// Retries like the other VK calls. The answer is true only when the response value reads as
    /// "1" (the string or the number).
    /// </summary>
    public void OnIsGroupMemberCompleted(VkResponseRaw arg1, object[] arg2, Action<bool> exist)
    {
        if (arg1.ei != null)
        {
            var vkId = (string)arg2[0];
            var attempt = (int)arg2[1];
            if (attempt < 5)
                IsGroupMember(vkId, exist, attempt + 1);
            return;
        }
        var responseObject = Json.Deserialize(arg1.text) as Dictionary<string, object>;
        object responseValue;

        if (responseObject.TryGetValue("response", out responseValue))
        {
            var isMember = responseValue != null ? responseValue.ToString() : null;
            if (isMember == "1")
            {
                Debug.Log("user exist in group");
                exist(true);
            }
            else
            {
                exist(false);
            }
        }
    }

    /// <summary>
    /// Case-insensitive substring search over first name and, when present, surname. For example,
    /// "an" matches name "Anna" or surname "Ivanov". socialFriendList must already be loaded.
    /// </summary>
    public List<SocialFriend> FindFriends(string name)
    {
        return socialFriendList.FindAll(delegate(SocialFriend a)
        {
            return (a.name.ToLower().Contains(name.ToLower()) ||
                    (a.surname != null && a.surname.ToLower().Contains(name.ToLower())));
        });
    }

    /// <summary>
    /// Uses the user id from the token while the token is valid for more than 120. Otherwise it
    /// falls back to the plugin's manually set user id.
    /// </summary>
    public string GetMyVKid()
    {
        if (vkapi.isValidToken(VkApi.currentToken) && vkapi.TokenValidFor() > 120)
        {
            return VkApi.currentToken.user_id;
        }
        else
        {
            return vkapi.user_id_manual;
        }
    }

    #region Bravadex

    /// <summary>
    /// Filled only by the callback in GetOKUserInfo.
    /// </summary>
    private string cachedOKUid = String.Empty;

    /// <summary>
    /// Runs SDK init and then authorization, and reports the authorization result. Success also
    /// fetches the current user, which fills cachedOKUid.
    /// </summary>
    public void OKLogin(System.Action<bool> success)
    {
        OK.Init(delegate (bool firstSuccess)
        {
            if (firstSuccess)
            {
                OK.Auth(delegate(bool secondSuccess)
                {
                    if (secondSuccess)
                    {
                        Debug.Log("OK has been logged successfully");
                        GetOKUserInfo(delegate(OKUserInfo a) {});
                    }
                    success(secondSuccess);
                });
			}
			else
			{
				success(false);
			}
		}
		);
    }

    /// <summary>
    /// Returns immediately. The first call only starts the fetch, so the value stays empty until
    /// the asynchronous reply arrives.
    /// </summary>
    public string GetMyOKid()
    {
        if (cachedOKUid == String.Empty)
        {
            GetOKUserInfo(delegate (OKUserInfo a) { });
        }
        return cachedOKUid;
    }

    /// <summary>
    /// Requests uid, picture and names. The caller's callback runs before cachedOKUid is updated.
    /// </summary>
    public void GetOKUserInfo(Action<OKUserInfo> okUser)
    {
        OK.GetCurrentUser(delegate(OKUserInfo userInfo)
        {
            okUser(userInfo);
            cachedOKUid = userInfo.uid;
        }, new[] { OKUserInfo.Field.uid, OKUserInfo.Field.pic_1, OKUserInfo.Field.first_name, OKUserInfo.Field.last_name });
    }

    public void GetOKUsersInfo(string[] uids, Action<OKUserInfo[]> okUser)
    {
        OK.GetInfo(delegate(OKUserInfo[] userInfo)
        {
            okUser(userInfo);
        }, uids, new[]
        {
            OKUserInfo.Field.uid,
            OKUserInfo.Field.pic128x128,
            OKUserInfo.Field.first_name,
            OKUserInfo.Field.last_name
        }, false);
    }

    /// <summary>
    /// Passes the SDK's list of friend ids who use the app straight to the callback.
    /// </summary>
    public void GetOKAppUsers(Action<string[]> callback)
    {
        OK.GetAppUsers(delegate(String[] friend)
        {
            callback(friend);
        });
    }
    /// <summary>
    /// Opens the invite widget in the external browser, with the escaped message and the target
    /// uid. The result callback is not used.
    /// </summary>
    public void OKSendWebInvite(string uid, string inviteMessage, Action<int> result)
    {
        string hash = Tanks.Crypt.md5hash(OKSettings.AppSecretKey);
        string inviteUrl = "http://connect.ok.ru/dk?st.cmd=WidgetInvite" + "&st.app=" +
            OK.AppId + "&st.signature=" + hash + "&st.popup=on&st.access_token="
            + OK.AccessToken + "&st.comment=" + WWW.EscapeURL(inviteMessage) + "&st.target="
            + uid;
        Application.OpenURL(inviteUrl);
    }

    public void OKSendInvite(string uid, string inviteMessage, System.Action<int> result)
    {
        // An error response reports 0. Otherwise the "count" value from the response is reported.
        OKRequestCallback onInvite = delegate(Bravadex.HTTP.Response response)
        {
            if (response.Object != null && response.Object.ContainsKey("error_code"))
            {
                string code = response.Object["error_code"].ToString();
                string message = response.Object["error_msg"].ToString();
                Debug.Log(code + message);
                if(result != null)
                    result(0);

            }
            else
            {
                Debug.Log("INVITE => " + response.Text);
                if(result != null)
                    result((int)response.Object["count"]);
            }
        };
        // The second delegate hides the waiting screen.
        OK.OpenInviteDialog(onInvite, delegate() { ActionScreen.Hide();
        }, inviteMessage, new[] { uid });

    }

    /// <summary>
    /// Only success hides the waiting screen. Errors are written to the log.
    /// </summary>
    private void PublishCallback(Bravadex.HTTP.Response response)
    {
        if (response.Object != null && response.Object.ContainsKey("error_code"))
        {
            string code = response.Object["error_code"].ToString();
            string message = response.Object["error_msg"].ToString();
            Debug.Log(code + message);
        }
        else
        {
            Debug.Log("published");
            ActionScreen.Hide();
        }
    }
	
	/// <summary>
	/// Shows the waiting screen before opening the publish dialog. PublishCallback hides it on
	/// success, or the second delegate hides it.
	/// </summary>
	public void OkPublish(string text, string title)
	{
        ActionScreen.Show("WAIT", string.Empty, string.Empty);

	    OKRequestCallback onPublish = PublishCallback;
        OK.OpenPublishDialog(onPublish, delegate() { ActionScreen.Hide();
        },
           Bravadex.OKMedia.App(text, "http://www.game-site.example/images/banner_01.jpg","prize", title,"Iron 5: Tank Battles","Iron 5: Tank Battles"));
	}

    public void OKSuggest(string suggestMessage)
    {
        // The dialog gets an empty uid array, and errors are only logged.
        OK.OpenSuggestDialog(delegate(Bravadex.HTTP.Response response)
            {
                if (response.Object != null && response.Object.ContainsKey("error_code"))
                {
                    string code = response.Object["error_code"].ToString();
                    string message = response.Object["error_msg"].ToString();
                    Debug.Log(code + message);
                }
            }, suggestMessage, new string[0]);
    }

    /// <summary>
    /// Builds a note with a fixed banner image and an empty payload. It first calls sdk.getNotes,
    /// then adds the serialized note to the same parameter dictionary and calls sdk.sendNote.
    /// result is called with true only when sendNote returns no error_code and its message is "OK";
    /// failures never call it.
    /// </summary>
    public void OkSendNote(string uid, string message, System.Action<bool> result)
    {
		var note = new OkNote();
		note.uid = uid;
		note.message = message;
		note.image = "http://www.game-site.example/images/banner_01.png";
		note.payload = string.Empty;
		
		var p = new Dictionary<string,string>();
        OK.API("sdk.getNotes",Bravadex.HTTP.Method.GET,p, 
            delegate(Bravadex.HTTP.Response response)
            {
                Debug.Log(response.message);
                if (response.Object != null && response.Object.ContainsKey("error_code"))
                {
                    string code = response.Object["error_code"].ToString();
                    string errorMessage = response.Object["error_msg"].ToString();
                    Debug.Log(code + errorMessage);
                }
            }, true);
		p.Add("note",JsonHelper.ToJson(note));
	    OK.API("sdk.sendNote",Bravadex.HTTP.Method.GET,p, delegate(Bravadex.HTTP.Response response)
	    {
	        Debug.Log(response.message);
	        if (response.Object != null && response.Object.ContainsKey("error_code"))
	        {
	            string code = response.Object["error_code"].ToString();
	            string errorMessage = response.Object["error_msg"].ToString();
	            Debug.Log(code + errorMessage);
	        }
	        else if (response.message == "OK")
	        {
	            result(true);
	        }
	    }, true);

    }

    /// <summary>
    /// Passes the init result to the caller before logging success.
    /// </summary>
    public static void OkInit(System.Action<bool> result)
    {
        OK.Init(delegate(bool success)
        {
            result(success);
            if (success)
                Debug.Log("Init success");
        });
    }

    /// <summary>
    /// Sends the advertising id to sdk.getInstallSource. A body of "0" gives false and any other
    /// body with message "OK" gives true. An error_code response calls nothing.
    /// </summary>
    public static void IsUserFromOk(System.Action<bool> result)
    {
        var p = new Dictionary<string,string>();
        p.Add("adv_id",OK.AdvertisingId);
	    OK.API("sdk.getInstallSource",Bravadex.HTTP.Method.GET,p, delegate (Bravadex.HTTP.Response response)
	    {
	        Debug.Log(response.message);
	        if (response.Object != null && response.Object.ContainsKey("error_code"))
	        {
	            string code = response.Object["error_code"].ToString();
	            string message = response.Object["error_msg"].ToString();
	            Debug.Log(code + message);
	        }
	        else if (response.message == "OK")
	        {
	            if (response.Text == "0")
	            {
	                result(false);
	            }
	            else
	            {
	                result(true);
	            }
	        }
	    }, false);
    }

    /// <summary>
    /// Takes orderId from the receipt JSON and pulls the first decimal number out of the amount
    /// text, turning a comma into a dot. For example, "149,00 RUB" gives "149.00". Then it reports
    /// the payment, and result is called with true only on an "OK" reply.
    /// </summary>
    public void OkReportPayment(string receipt, string amount, string currency, Action<bool> result)
    {
        var aPurshase = new AndroidPurchase();
        aPurshase = receipt.JsonTo<AndroidPurchase>();
        var regEx = new Regex(@"\d+(\,|\.)\d+");
        var match =  regEx.Match(amount);
        if(match.Groups.Count > 0)
        {
           amount = match.Groups[0].Value;
           amount = amount.Replace(",",".");
        }
        Debug.Log(aPurshase.orderId + "|" + amount + "|" + currency);
        var p = new Dictionary<string, string>();
        p.Add("trx_id", aPurshase.orderId);
        p.Add("amount", amount);
        p.Add("currency", currency);
        OK.API("sdk.reportPayment", Bravadex.HTTP.Method.GET, p, delegate(Bravadex.HTTP.Response response)
        {
            Debug.Log(response.message);
            if (response.Object != null && response.Object.ContainsKey("error_code"))
            {
                string code = response.Object["error_code"].ToString();
                string message = response.Object["error_msg"].ToString();
                Debug.Log(code + message);
            }
            else if (response.message == "OK")
            {
                result(true);
            }
        }, true);
    }
	
	/// <summary>
	/// Builds a report with a single launch entry, stamped with timeNow both on the report and on
	/// the entry.
	/// </summary>
	public void OkReportStats(double timeNow, Action<bool> result)
	{
        var launchStat = new OkStats();
        launchStat.id = "launch";
        launchStat.time = timeNow;
        launchStat.type = "launch";
        launchStat.data = new[] { "true" };
        
        var rp = new ReportStats();
        rp.time = timeNow;
		rp.version = Tanks.Heap.version;
        rp.stats = new OkStats[] { launchStat };
        
        var p = new Dictionary<string, string>();
        p.Add("stats", JsonHelper.ToJson(rp));
        OK.API("sdk.reportStats", Bravadex.HTTP.Method.GET, p, delegate(Bravadex.HTTP.Response response)
        {
            Debug.Log(response.message);
            if (response.Object != null && response.Object.ContainsKey("error_code"))
            {
                string code = response.Object["error_code"].ToString();
                string message = response.Object["error_msg"].ToString();
                Debug.Log(code + message);
            }
            else if (response.message == "OK")
            {
                result(true);
            }
        }, true);
	}
	
	/// <summary>
	/// Runs only for premium players who have the isOkUser key and no report yet in this process.
	/// The tracked flag is set in the report callback, which runs only on success, so a failed
	/// report is tried again on the next call.
	/// </summary>
	public void TrackLaunch()
	{
		if(Tanks.Heap.IsPremium && !tracked && PlayerPrefs.HasKey("isOkUser"))
		{
		    SocialManager.OkInit(delegate(bool b)
		        {
		            if (b)
		            {
		                var manager = SocialManager.Instance;
		                var time = Query.GetTimeNow();
		                manager.OkReportStats(time, delegate(bool result)
		                    {
		                        tracked = true;
		                        Debug.Log(result);
		                    });
		            }
		        });
		}
	}

    #endregion

    public SocialType GetSocialType()
	{
		return socialType;
	}

    /// <summary>
    /// Reads the Google Play player id only when no PlayerTWID is stored, a link is needed, the
    /// manager exists and is enabled, and Play Services report SUCCESS. A null player shows the
    /// localized error dialog. Without autolink the account is linked now; with it, the id is saved
    /// under "AutoLink" for later.
    /// </summary>
    public void CheckGPLink(bool autolink = false)
    {
        var ID = string.Empty;
        if (string.IsNullOrEmpty(PlayerPrefs.GetString("PlayerTWID", string.Empty)) && Tanks.Heap.GPNeedLink &&
            Singleton<GooglePlayManager>.HasInstance && GooglePlayManager.Instance.isActiveAndEnabled)
        {
            Debug.Log("GooglePlay initiated");
            if (GooglePlayManager.Instance.GetPlayServicesStatus() == GP_PlayServicesStatus.SUCCESS)
            {
                if (GooglePlayManager.Instance.player == null)
                {
                    Debug.Log("Player is null");
                    DialogScreen.ShowInfo(Localization.Get("ERRPWD"), "Google Play", "Ok");
                    return;
                }
                ID = GooglePlayManager.Instance.player.playerId;
            }
            else
            {
                Debug.Log("PlayServicesStatus = " + GooglePlayManager.Instance.GetPlayServicesStatus());
            }
        }

        if (string.IsNullOrEmpty(ID))
        {
            return;
        }
        if (!autolink)
        {
            Query.instance.AccountLinked(2, ID, Query.instance.CurrentUser.name);
        }
        else
        {
            PlayerPrefs.SetString("AutoLink", ID);
        }
    }

    /// <summary>
    /// Counts the account as linked whenever a PlayerTWID is stored.
    /// </summary>
    public static bool isGPCLinked()
    {
        return !string.IsNullOrEmpty(PlayerPrefs.GetString("PlayerTWID", string.Empty));
    }

    /// <summary>
    /// Sends the invite count to the server as a string under "j". For example, 3 becomes
    /// {"j":"3"}. The reply is ignored.
    /// </summary>
    public void friendInvite(int count)
    {
		var p = new Dictionary<string, string>();
        p.Add("j", string.Empty + count);
        const string mURLOnFriendInvite = "InviteFriends";
        var js = JsonHelper.ToJson(p);
	    Action<RequestResult, string> onSent = delegate(RequestResult receivedData, string serverTime)
	    {
	    };
        NetworkHelper.SendReceiveData<RequestResult>(mURLOnFriendInvite, js, onSent);
    }

    /// <summary>
    /// Game-server requests for friends and rewards. Each takes optional callbacks: on a reply,
    /// onComplete runs first and then onGet when data came back. onError and onFail go to
    /// NetworkHelper.
    /// </summary>
    public class SocialService : AbstractService
    {
        private static SocialService instance;

        protected SocialService()
        {
        }

        public static SocialService Instance
        {
            get
            {
                return instance ?? (instance = new SocialService());
            }
        }

        /// <summary>
        /// The server's reply body is passed on as a raw string.
        /// </summary>
        public void CheckFriends(Action onComplete = null, Action<string> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
        {
            NetworkHelper.SendReceiveData<string>("CheckFriends", JsonHelper.EmptyParameters, delegate(string receivedData, string serverTime)
            {
                if (onComplete != null)
                    onComplete();
                if (receivedData != null && onGet != null)
                    onGet(receivedData);
                Debug.Log(receivedData);
            }, onError, onFail);
        }

        public void ClaimGoldReward(Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
        {
            NetworkHelper.SendReceiveData<RequestResult>("ClaimReward", JsonHelper.EmptyParameters, delegate(RequestResult receivedData, string serverTime)
            {
                if (onComplete != null)
                    onComplete();
                if (receivedData != null && onGet != null)
                    onGet(receivedData);
                Debug.Log(receivedData != null ? receivedData.ErrorKey : null);
            }, onError, onFail);
        }

        /// <summary>
        /// Sends the current user's id as a string together with the prefixed social ids. For
        /// example, ["vk1","vk2"] becomes {"id":"&lt;user id&gt;","sl":["vk1","vk2"]}. The
        /// analytics event counts the ids once a reply arrives.
        /// </summary>
        public void AddFriends(List<string> friends, Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
        {
            var p = new Dictionary<string, object>();
            p.Add("id", string.Empty + Query.instance.CurrentUser.id);
            p.Add("sl", friends.ToArray());
            NetworkHelper.SendReceiveData<RequestResult>("AddFriends", JsonHelper.ToJson(p), delegate(RequestResult receivedData, string serverTime)
            {
                AnaliticsManager.FriendInvite(friends.Count());
                if (onComplete != null)
                    onComplete();
                if (receivedData != null && onGet != null)
                    onGet(receivedData);
                Debug.Log(receivedData != null ? receivedData.ErrorKey : null);
            }, onError, onFail);
        }

        /// <summary>
        /// The friend's id is sent under the key "s".
        /// </summary>
        public void DeleteFriend(string friendId, Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
        {
            var p = new Dictionary<string, string>();
            p.Add("s", friendId);
            NetworkHelper.SendReceiveData<RequestResult>("DeleteFriend", JsonHelper.ToJson(p), delegate(RequestResult receivedData, string serverTime)
            {
                if (onComplete != null)
                    onComplete();
                if (receivedData != null && onGet != null)
                    onGet(receivedData);
            }, onError, onFail);
        }

        public void GetFriendList(Action onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
        {
            // The list is emptied before the request, so readers see no friends while it is in
            // flight. With socialType None, onGet is never called.
            SocialManager.friendList = new List<Tanks.Friend>();
            NetworkHelper.SendReceiveData<Tanks.Friend[]>("GetFriendList", JsonHelper.EmptyParameters, delegate(Tanks.Friend[] receivedData, string serverTime)
            {
                SocialManager.friendList = new List<Tanks.Friend>(receivedData);
                if (SocialManager.socialType == SocialType.FB)
                    ProcessFBFriends(onGet);
                if (SocialManager.socialType == SocialType.VK)
                    ProcessVKFriends(onGet);
                if (SocialManager.socialType == SocialType.OK)
                    ProcessOKFriends(onGet);
            }, onError, onFail);
        }

        /// <summary>
        /// Builds each friend's picture address from the Facebook id with "fb" removed. Only
        /// friends with negative activity also get their name from the Graph API.
        /// </summary>
        private void ProcessFBFriends(Action callback)
        {
            int initLeft = SocialManager.friendList.Count;
            if (initLeft == 0)
                callback();
            foreach (Tanks.Friend friend in SocialManager.friendList)
            {
                Tanks.Friend current = friend;
                current.pic = Tanks.Util.GetPictureURLById(current.socialId.Replace("fb", string.Empty));
                if (current.activity < 0)
                {
                    SocialManager.GetNameById(current.socialId.Replace("fb", string.Empty), delegate(string result)
                    {
                        current.name = result;
                        initLeft -= 1;
                        if (initLeft == 0)
                            callback();
                    });
                }
                initLeft -= 1;
                if (initLeft == 0)
                    callback();
            }
        }

        /// <summary>
        /// An empty list calls back at once, because GetVKUsersInfo would never call back for no
        /// ids. Otherwise one users.get call covers every friend. Each result is matched back to
        /// its friend as "vk"+id; the name is replaced only when activity is negative, and the
        /// picture is always replaced.
        /// </summary>
        private void ProcessVKFriends(Action callback)
        {
            if (SocialManager.friendList == null || SocialManager.friendList.Count == 0)
            {
                if (callback != null)
                    callback();
                return;
            }
            var vkIds = new List<string>();
            foreach (Tanks.Friend friend in SocialManager.friendList)
            {
                vkIds.Add(friend.socialId.Replace("vk", string.Empty));
            }
            SocialManager.Instance.GetVKUsersInfo(vkIds, delegate(List<VKUser> vkUsers)
            {
                foreach (VKUser vkUser in vkUsers)
                {
                    VKUser user = vkUser;
                    Tanks.Friend friend = SocialManager.friendList.Find(delegate(Tanks.Friend f)
                    {
                        return f.socialId == "vk" + user.id;
                    });
                    if (friend.activity < 0)
                        friend.name = user.first_name + " " + user.last_name;
                    friend.pic = user.photo_200;
                }
                if (callback != null)
                    callback();
            }, 0);
        }

        /// <summary>
        /// Fetches the Bravadex friends who use the app and sends ids not found in friendList
        /// to the server with an "ok" prefix. It then loads profiles for the ids already in
        /// friendList and fills in names and 128-pixel pictures, skipping profiles with no matching
        /// friend. An empty server list calls back without a profile request.
        /// </summary>
        private void ProcessOKFriends(Action callback)
        {
            SocialManager.Instance.GetOKAppUsers(delegate(string[] okFriends)
            {
                if (SocialManager.friendList == null)
                    SocialManager.friendList = new List<Tanks.Friend>();
                var okIds = new List<string>();
                foreach (Tanks.Friend friend in SocialManager.friendList)
                {
                    okIds.Add(friend.socialId.Replace("ok", string.Empty));
                }
                var newFriends = new List<string>();
                foreach (string okFriend in okFriends)
                {
                    string id = okFriend;
                    if (!SocialManager.friendList.Exists(delegate(Tanks.Friend friend) { return friend.socialId == id; }))
                        newFriends.Add("ok" + id);
                }
                if (newFriends.Count > 0)
                    AddFriends(newFriends);
                if (okIds.Count == 0)
                {
                    callback();
                    return;
                }
                SocialManager.Instance.GetOKUsersInfo(okIds.ToArray(), delegate(OKUserInfo[] okUsers)
                {
                    foreach (OKUserInfo okUserInfo in okUsers)
                    {
                        OKUserInfo okUser = okUserInfo;
                        Tanks.Friend friend = SocialManager.friendList.Find(delegate(Tanks.Friend f)
                        {
                            return f.socialId == "ok" + okUser.uid;
                        });
                        if (friend == null)
                            continue;
                        friend.name = okUser.firstName + " " + okUser.lastName;
                        friend.pic = okUser.pic128x128;
                    }
                    callback();
                });
            });
        }
    }
}
