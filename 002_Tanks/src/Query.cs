/*
 * Holds the game's loaded configuration and the current player's state in one persistent
 * MonoBehaviour, and sends server calls as WWW requests, most of them signed. The instance getter
 * finds or creates that object, and Init reads the stored login and device hash, sets the auth
 * value and requests the client file. Each frame, Update drops expired local data once per second
 * and polls the server every sixty seconds. Request methods build headers, start a WWW transfer
 * and hand it to a coroutine, ProcessRequest or IsReady. The coroutine checks the reply's
 * signature, maps server error codes and calls the session's success or failure callback.
 */
using UnityEngine;
using Tanks;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using Assets.Scripts.ServerTypes;
using Utility;

public partial class Query : MonoBehaviour
{
    private const float WoundUpdateFrequency = 1f; //interval of checking expired wounds
    /// <summary>
    /// Interval in seconds between the TryDevice and CheckNewMail calls made from Update, measured
    /// with Time.deltaTime like the expiry timer.
    /// </summary>
    private const float ServerNotifyFrequency = 60;

    public const string BUILDING_FOR_GOLD_OFFER_NAME = "money_offer_02";

    public const int MaxTier = 10;

    public const float BASE_TO_BASE_BONUS_HP_KOEF = 0.2f;

    public int[][] VIPMatrix = new[]
    {
        new[] { 1, 0, 1, 7, 30, 20, 0, 0, 0, 0 },
        new[] { 2, 4, 1, 7, 30, 25, 7, 10, 2, 20 },
        new[] { 3, 8, 1, 7, 30, 30, 15, 20, 3, 30 }, 
        new[] { 4, 16, 1, 7, 30, 40, 25, 30, 5, 40 }, 
        new[] { 5, 32, 1, 7, 30, 50, 35, 1000, 7, 50 },
    };

    /// <summary>
    /// Cached singleton filled by the instance getter; once set, the getter returns it without
    /// searching the scene.
    /// </summary>
    private static Query mInstance;

    public static event Action onMoneyChanged;
    public static event Action onLevelChanged;

    public static event Action onHangarChanged;

    public static event Action onOrderCountChanged;

    public static event Action onProfileNameChanged;
    public static event Action onBuildingQueueChanged;

    public static event Action onItemsBagChanged;

    public static event Action onMailChanged;

    public static event Action onActionsChanged;

    //evolve level ought to be less then this
    public int[] evolveChangeEliteToElite;

    //array with multiplyers for mission hp difficulty depended on bot level
    public double[] eventMissionDifficultyMult;

    public int BuildingQueue;

    public int BuildingRemovePrice;

    public float[] UpgradeMultiplier;

    public int[] UserTierLevels;
    public int[] CrewEvolvePrices;

    public int[] CrewTransferExpMoneyPrices;

    public int[] CrewTransferExpGoldPrices;

    public int[] CrewAdditionalSkills;
    
    public List<UpgradeConfig> NewUpgrades = new List<UpgradeConfig>();

    public Clan clan { get; set; }
    public Tournament tournament { get; set; }
    private List<BundleInfo> bundleInfo;
    private List<BundlesForMapInfo> bundlesForMapInfo;

    public DefaultUnit[] shopTanks;
    public ShellShop[] shopShells;
    public Building[] buildings;
    public List<Zone> zones;
    public PowerUp[] shopPower;
    public Offer[] shopOffers;
    public SlotPrice[] SPArr;
    public LevelExp[] Levels;
    public LevelExp[] CrewLevels;
    public TechTreeLink[] TechTreeLinks;
    public Actions[] LevelActions;
    public float[] HealWoundPrice;
    public Shop[] ShopItems;
    public Campaign[] Campaigns;
    public string LocaleFolder;
    public int SlotsInit;
    public int StaticVersion;
    public float ChangeNamePrice; //price of change the user name
    public string ClientVersion;

    public bool ClientLoaded;
    public bool StaticLoaded;
    public bool BundleLoaded;
    private bool LocaleLoaded;

    public int UpgradeDropPrice; //price of dropping tank turret upgrades for GOLD
    public int TankRestorePrice; //price of restoring the lost tank
    public int[][] campaignGraph; //campaign map graph linking the current mission with the next mission and the level restrictions

    public int[] ClanDonateGoldPacks;
    public double[] ClanDonateGoldPacksMult;

    public float GMCourse;
    
    private int[] buildingConstructedSrc;
    private int[] BuildingsLimit;

    public int LimitMoney; //cargo hold capacity
    public int LimitDetails; //storage capacity
    private int LimitFuel; // maximum limit on fuel
    public int LimitEventFuel;//maximum limit on event fuel
    public int LimitHangar;

    public User CurrentUser;
    private List<UserUnit> UUArr;
    public List<UserShell> userShells;
    public List<UserCrew> userCrews;
    public Dictionary<int, List<Skills>> skills;
    public List<MailboxItem> mailboxItems;
    public List<Crew> crews;
    public Dictionary<int, ItemParameters> itemSettings;
    public List<Battle> battleSettings;
    public Dictionary<int, Evolve> evolveSettings;
    public List<MissionEvent> missionEventSettings;
    public Dictionary<int, TodoObjective> todoObjectiveSettings;
    public TodoSettings todoSettings;
    public Dictionary<int, Dictionary<int, SkillRequirement>> skillRequirementSettings;
    public TournamentSettings tournamentSettings;
    public List<List<Bonus>> deathMatchRewards;
    public ClanSettings clanSettings;
    public DailyRewardSettings dailyRewardSettings;
    public List<UserResearch> userResearches = new List<UserResearch>();
    public List<UserWound> userWounds;
    public List<UserAction> userActions;
    public List<NewMission> userNewMissions;
    public List<UserBuilding> userBuildings;
    public Dictionary<int, UserItem> userItems;
    public Dictionary<int, UserMissionEvent> userMissionEvents;
    public EventSettings eventSettings;

    public bool UserLoaded;
    public List<HangarSlot> Slots;
    public List<HangarUnit> Units;
    public List<HangarUnit> HiredUnits;
    public List<HangarUnit> ClanUnits;
    public UserCampaign[] UserCampaigns;
    private List<UserBuilding> buildingConstructed = new List<UserBuilding>();

    public ClanMember[] clanMembers;

    /// <summary>
    /// Offset between this client's clock and the server's, computed as TimeReq minus the server
    /// TIME header plus ReqLatency. ProcessRequest refreshes it after each verified reply, and
    /// IsReady after a TryDevice reply. It is static, so every reader sees the latest value.
    /// </summary>
    public static double TimeDiff;
    public double[] EventBuildingRepM;
    public double deathMatchEndTime;
    /// <summary>
    /// Base address for every request and static file, fixed when the object is created: the
    /// develop address only when SC.Server equals SC._SERVER.DEVELOP. Awake builds LocaleFolder
    /// from it, and the Static cache version is stored in PlayerPrefs under this string as the key.
    /// </summary>
    public string url = SC.Server == SC._SERVER.DEVELOP ? SC.DevURL : SC.ProdURL;

    /// <summary>
    /// Added to every TimeDiff computation. Example: TimeReq 5000 with a server TIME of 4200 gives
    /// TimeDiff 5000 - 4200 + 100 = 900.
    /// </summary>
    private double ReqLatency = 100;

    private string AppId = SC.AppId;
    private string Secret = SC.Secret;
    private string soc; //user login loaded from player prefs
    /// <summary>
    /// Set by SetAuth in Init, from pwd when one is given and otherwise from the login itself; it
    /// goes into the Auth header and into every request and response signature.
    /// </summary>
    private string auth;
    /// <summary>
    /// Send time of the latest request. It is one field shared by all requests in flight, and the
    /// response coroutines read it when they recompute TimeDiff, so it holds whichever request was
    /// sent last.
    /// </summary>
    private double TimeReq;
    private string skey = SC.Skey;
    private string rkey = SC.Rkey;

    public string GameId;
    public bool GameIdLoaded;

    public int summWoundChance;
    private List<double> LimitTriggers = new List<double>();

    /// <summary>
    /// Unscaled time when a dev touch began in the bottom-left corner; zero means no admin gesture
    /// is in progress.
    /// </summary>
    private float adminWindowShowTime;

    private bool isQuitting;

    /// <summary>
    /// Accumulator for the once-per-second expiry checks in Update; it keeps any leftover beyond
    /// the interval so the schedule does not drift.
    /// </summary>
    private float woundUpdateTime;

    /// <summary>
    /// Accumulator for the sixty-second server poll in Update, with the same leftover-keeping rule.
    /// </summary>
    private float serverNotifyTime;

    #region properties and singletones

    /// <summary>
    /// Returns the cached instance, otherwise the first Query found in the loaded scenes, otherwise
    /// a new _Query object marked DontDestroyOnLoad so it survives scene loads. The found or
    /// created object is stored in mInstance, so later calls skip the search.
    /// </summary>
    public static Query instance
    {
        get
        {
            if (mInstance != null) return mInstance;
            mInstance = FindObjectOfType(typeof (Query)) as Query;
            if (mInstance != null) return mInstance;
            GameObject host = new GameObject("_Query");

            DontDestroyOnLoad(host);
            return mInstance = host.AddComponent<Query>();
        }
    }

    #endregion

    /// <summary>
    /// Prepares the login, auth and device values that the request methods put into headers and
    /// signatures; until soc is set, SendReceiveData fails with EMPTYLOGIN.
    /// </summary>
    public void Init(string soc = "", string pwd = "", bool login = false, Action onComplete = null)
    {
        // The device hash is generated only when none is stored, and every request sends it as the
        // Device header.
        if (string.IsNullOrEmpty(PlayerPrefs.GetString("PlayerDevice" + SuperAdmin.testDevicePrefix)))
            PlayerPrefs.SetString("PlayerDevice" + SuperAdmin.testDevicePrefix,
                Crypt.md5hash(DeviceID()));
        // A stored PlayerLogin replaces the soc argument even when that argument is non-empty;
        // CreateLogin runs only when the result is empty.
        this.soc = !PlayerPrefs.HasKey("PlayerLogin" + SuperAdmin.testDevicePrefix)
            ? soc
            : PlayerPrefs.GetString("PlayerLogin" + SuperAdmin.testDevicePrefix);
        if (this.soc == string.Empty)
            CreateLogin();

        // Without a password, the login doubles as the auth value.
        if (pwd == string.Empty)
            SetAuth(this.soc);
        else SetAuth(pwd);
        // onComplete goes only to ClientGet, so it is not invoked when the client is already
        // loaded.
        if (!ClientLoaded)
            ClientGet(onComplete);

    }

    public void Awake()
    {
        // Built here because url, a field initializer, is already set when Awake runs.
        LocaleFolder = url + "Static/";
    }

    private void Update()
    {
        // Dev-only admin gesture: a single touch that starts within 150 pixels of the bottom-left
        // corner and moves after being held over one second opens the admin window. Example: a
        // touch begins at 10.0 s; a move at 10.8 s does nothing, and a move at 11.2 s opens it.
        // Lifting the finger resets the timer, and a touch that never moves opens nothing.
        if (Heap.isDev)
            if (Input.touchCount == 1)
            {
                Vector2 touch;
                switch (Input.GetTouch(0).phase)
                {
                    case TouchPhase.Began:
                        touch = Input.GetTouch(0).position;
                        if (touch.x < 150 && touch.y < 150)
                            adminWindowShowTime = Time.unscaledTime;
                        break;
                    case TouchPhase.Ended:
                        adminWindowShowTime = 0;
                        break;
                    case TouchPhase.Moved:
                        if (Input.GetTouch(0).phase == TouchPhase.Moved
                            && adminWindowShowTime != 0
                            && Time.unscaledTime > (adminWindowShowTime + 1)
                        )
                        {
                            // Cleared before opening, so further moves of the same touch do not
                            // open the window again.
                            adminWindowShowTime = 0;
                            SuperAdmin.ShowAdminWindow();
                        }
                        break;
                }
            }
        // Subtracting the interval instead of zeroing keeps the leftover. Example: frames summing
        // to 1.03 s run the checks and leave 0.03 s. A 2.5 s stall runs them once now and again on
        // the next frame, since 1.5 s remains.
        woundUpdateTime += Time.deltaTime;
        if (woundUpdateTime >= WoundUpdateFrequency)
        {
            woundUpdateTime -= WoundUpdateFrequency;
            // Drops actions, wounds, mails and hired units whose end times have passed, then runs
            // CheckLimits.
            CheckExpiredActions();
            CheckExpiredWounds();
            CheckExpiredMails();
            CheckExpiredUnits();
            CheckLimits();
        }

        serverNotifyTime += Time.deltaTime;
        // Every sixty seconds, the device check and a mail refresh are sent to the server.
        if (serverNotifyTime >= ServerNotifyFrequency)
        {
            serverNotifyTime -= ServerNotifyFrequency;
            TryDevice();
            CheckNewMail();
        }

        if (CurrentUser != null && CurrentUser is User)
        {
            if (TimeUtility.IsNewDay(CurrentUser.gameTime))
            {
                CurrentUser.gameTime = LocalTimeToServer(TimeUtility.GetMs());
                UserService.Instance.NewDayStart(null, a => { TodoService.Instance.ResetTodoList(); CurrentUser.EventFuelRestoreAttempt %= 10000000; },
                    a => { CurrentUser.gameTime = 0; });
            }
        }
    }

    /// <summary>
    /// Asks MailService for mail and raises onMailChanged whenever the callback runs, without
    /// looking at the result.
    /// </summary>
    private void CheckNewMail()
    {
        MailService.Instance.GetMail(null, result =>
        {
            if (onMailChanged != null)
                onMailChanged();
        });
    }

    /// <summary>
    /// Does nothing until crews are loaded, and nothing while the menu is Battle or NetworkAwait,
    /// so crew wounds stay unchanged in those menus. One timestamp is taken and used for every crew
    /// in the pass.
    /// </summary>
    private void CheckExpiredWounds()
    {
        if (userCrews == null)
            return;
        if (Heap.menu == _Menu.Battle || Heap.menu == _Menu.NetworkAwait)
            return;

        var time = GetTimeNow();
        foreach (UserCrew item in userCrews)
            RemoveExpiredWounds(item, time);
    }

    /// <summary>
    /// Removes each wound whose end time, converted from server to local time, is at or before
    /// time; crew.Changed is called once per removed wound. Expects crew.wounds to be non-null.
    /// </summary>
    public void RemoveExpiredWounds(UserCrew crew, double time)
    {
        for (var i = 0; i < crew.wounds.Count; i++)
        {
            var wound = crew.wounds[i];
            
            var timeRemained = ServerTimeToLocal(wound.timeEnd) - time;
            if (timeRemained <= 0)
            {
                // Decrementing i after RemoveAt makes the loop revisit the same index, which now
                // holds the next wound. Example: with wounds [A, B] and A expired, A is removed at
                // i = 0, i becomes -1 and then 0, and B is checked.
                crew.wounds.RemoveAt(i--);
                crew.Changed();
            }
        }
    }
    
    /// <summary>
    /// Walks the list backwards, so a removal does not shift items still to be checked. No event is
    /// raised for removed mail.
    /// </summary>
    private void CheckExpiredMails()
    {
        if (mailboxItems == null) return;
        var time = GetTimeNow();
        for (var i = mailboxItems.Count() - 1; i >= 0; i--)
        {
            // A timeDeleted of 0 marks mail that never expires; the fixed positive remainder keeps
            // it out of the removal branch.
            var timeRemained = mailboxItems[i].timeDeleted != 0 ? ServerTimeToLocal(mailboxItems[i].timeDeleted) - time : 1000000;
            if (timeRemained <= 0)
            {
                mailboxItems.RemoveAt(i);
            }
        }
    }
    
    /// <summary>
    /// Compares in server time, converting now once rather than converting each unit's sharingTime.
    /// A unit leaves the hired list when its sharingTime is at or before that moment, and
    /// HangarChanged fires once for each removal.
    /// </summary>
    private void CheckExpiredUnits()
    {
        if (HiredUnits == null)
            return;

        double time = LocalTimeToServer(GetTimeNow());
        for (int i = HiredUnits.Count() - 1; i >= 0; i--)
        {
            if (HiredUnits[i].sharingTime <= time)
            {
                HiredUnits.RemoveAt(i);
                HangarChanged();
            }
        }
    }
    
    /// <summary>
    /// Removes actions whose end time has passed. Unlike CheckExpiredUnits, it raises
    /// onActionsChanged only once, after the loop, and only if at least one action was removed.
    /// </summary>
    private void CheckExpiredActions()
    {
        if (userActions == null)
            return;
        double time = GetTimeNow();
        bool actionRemoved = false;
        for (int i = userActions.Count() - 1; i >= 0; i--)
        {
            var timeRemained = ServerTimeToLocal(userActions[i].endTime) - time;
            if (timeRemained <= 0)
            {
                actionRemoved = true;
                userActions.RemoveAt(i);
            }
        }
        if (actionRemoved)
        {
            ActionsChanged();
        }
    }

    /// <summary>
    /// Raises onActionsChanged; the null check covers the case of no subscribers.
    /// </summary>
    public void ActionsChanged()
    {
        if (onActionsChanged != null)
            onActionsChanged();
    }

    #region WWW wrappers

    /// <summary>
    /// Sends a signed POST to r.ashx and returns the session at once; the reply arrives later
    /// through ProcessRequest, which converts the JSON to T. Returns null after calling onFail,
    /// with INTERNET_CONNECTION_PROBLEMS when there is no connection or EMPTYLOGIN when the login
    /// is unset, so callers must handle a null session.
    /// </summary>
    public Query.RequestSession<T> SendReceiveData<T>(string method, string data, Action<T, string> onComplete = null,
        Action<RequestResult> onError = null, Action<string> onFail = null)
    {
        if (!isConnected())
        {
            if (onFail != null)
                onFail("INTERNET_CONNECTION_PROBLEMS");
            return null;
        }
        if (String.IsNullOrEmpty(soc))
        {
            if (onFail != null)
                onFail("EMPTYLOGIN");
            return null;
        }
        TimeReq = GetTimeNow();
        string timestamp = Convert.ToString(TimeReq);

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Method", method);
        // The signature covers login, auth, method, body and timestamp. The reply is checked with
        // the same GetSign over its own body and TIME header.
        headers.Add("Sign", GetSign(soc, auth, method, data, timestamp));
        headers.Add("Auth", auth);
        headers.Add("User", soc);
        headers.Add("Time", timestamp);
        headers.Add("Device", PlayerPrefs.GetString("PlayerDevice" + SuperAdmin.testDevicePrefix));
        headers.Add("Client", Heap.version);
        var session = new RequestSession<T>
            {
                www = new WWW(url + "r.ashx", System.Text.Encoding.UTF8.GetBytes(data), headers),
                method = method,
                onSuccess = onComplete,
                onError = onError,
                onFail = onFail,
            };
        // The coroutine runs on this MonoBehaviour, so it progresses only while the Query object
        // is active.
        StartCoroutine(ProcessRequest(session));
        return session;
    }
	
    /// <summary>
    /// Waits for the transfer, then accepts the reply only when it is done, error-free, non-empty
    /// and correctly signed. Any exception raised inside the try block ends in Fail with ERR and a
    /// logged exception.
    /// </summary>
    private IEnumerator ProcessRequest<T>(RequestSession<T> session)
    {
        yield return session.www;

        var www = session.www;
        var method = session.method;

        try
        {
            if (www.isDone && www.error == null && www.text != string.Empty)
            {
                if (GetSign(soc, auth, method, www.text, www.responseHeaders["TIME"]) == www.responseHeaders["SIGN"])
                {
                    // The clock offset is refreshed from every verified reply, before the body is
                    // parsed.
                    TimeDiff = TimeReq - Convert.ToDouble(www.responseHeaders["TIME"]) + ReqLatency;

                    JSONObject json = new JSONObject(www.text, false);

                    // Field r marks success. The parsed JSON and raw text go to ConvertData, and
                    // the server TIME header is passed to the callback.
                    if (json.GetField("r").b)
                    {
                        session.Success(ConvertData<T>(json, www.text), www.responseHeaders["TIME"]);
                    }
                    else
                    {
                        string error = json.GetField("d").str;
                        
                        if (Convert.ToInt32(json.GetField("e").n) == 161)
                        {
                            // Code 161 disconnects unless the method is AddResult, LeaveGame or
                            // SingleResult and field o equals the row-not-found message. The &&
                            // conditions bind before ||, so any other method or any other o value
                            // disconnects.
                            if ((method != "AddResult") && (method != "LeaveGame") && (method != "SingleResult") ||
                                (json.GetField("o").str != "Row not found or changed.")) Disconnected("ERRCONNECT");
                        }
                        else if (Convert.ToInt32(json.GetField("e").n) == 174)
                        {
                            Disconnected("ERRDEVICE");
                        }
                        else if (Convert.ToInt32(json.GetField("e").n) == 177)
                        {
                            ErrClient();
                        }

                        // After any code handling, including a disconnect, the caller is still
                        // told. This goes through onError with the numeric code when one was
                        // given, otherwise through onFail with the server text from d.
                        if (session.onError != null)
                            session.Error(new RequestResult { Id = Convert.ToInt32(json.GetField("e").n), ErrorKey = error, Status = false });
                        else
                            session.Fail(error);
                    }
                }
                else
                {
                    session.Fail("ERR");
                    Debug.LogException(new Exception("Query.IsReady.E1, method:" + method));
                }
            }
            else if (www.error != null)
            {
                // A transport error reports ERRNET; a completed but empty reply falls to the last
                // branch and reports ERR.
                session.Fail("ERRNET");
                Debug.LogException(new Exception("Query.IsReady.E2, method:" + method + ", (WWWERR) " + www.error));
            }
            else
            {
                session.Fail("ERR");
                Debug.LogException(new Exception("Query.IsReady.E3, method:" + method));
            }
        }
        catch (Exception e)
        {
            session.Fail("ERR");
            Debug.LogException(new Exception(" method:" + method + "," + e));
        }
    }

    /// <summary>
    /// Signed POST that returns no session. Unlike SendReceiveData, it goes on when offline, only
    /// logging in dev builds. The reply goes to IsReady, which passes callbacks the raw JSON.
    /// </summary>
    private void SendPost(string method, string data, Action<JSONObject, string> onComplete = null,
        Action<string> onError = null)
    {
        if (!isConnected() && Heap.isDev)
            Debug.LogException(new Exception("ERRNET on POST"));

        // Only the empty string is rejected here; callers receive EMPTYLOGIN through onError.
        if (soc == string.Empty)
        {
            if (onError != null)
                onError("EMPTYLOGIN");
            return;
        }
        // LogUser and GetUser clear UserLoaded before sending, so it reads false until something
        // sets it again.
        if (method == "LogUser")
            UserLoaded = false;
        if (method == "GetUser")
            UserLoaded = false;
        TimeReq = GetTimeNow();
        string timestamp = Convert.ToString(TimeReq);
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Method", method);
        headers.Add("Sign", GetSign(soc, auth, method, data, timestamp));
        headers.Add("Auth", auth);
        headers.Add("User", soc);
        headers.Add("Time", timestamp);
        headers.Add("Device", PlayerPrefs.GetString("PlayerDevice" + SuperAdmin.testDevicePrefix));
        headers.Add("Client", Heap.version);
        var session = new RequestSession<JSONObject>()
            {
                www = new WWW(url + "r.ashx", System.Text.Encoding.UTF8.GetBytes(data), headers),
                method = method,
                onSuccess = onComplete,
                onFail = onError
            };
        StartCoroutine(IsReady(session));
    }

    /// <summary>
    /// Fetches unsigned files from the Static folder. Static may be served from the local cache
    /// with no request at all. Client adds .txt to filename, while Bundle uses it as given. The t
    /// query parameter carries the timestamp, so each request URL differs.
    /// </summary>
    private void SendGet(string method, string filename, Action<JSONObject, string> onComplete = null,
        Action<string> onError = null)

    {
        if (!isConnected() && Heap.isDev)
            Debug.LogException(new Exception("ERRNET on GET"));

        TimeReq = GetTimeNow();
        string timestamp = Convert.ToString(TimeReq);
        WWW www = null;
        if (method == "Static")
        {
            StaticLoaded = false;
            string temp;
            temp = Load(ApplicationManager.GetFilePath() + filename + ".txt");
            // Downloads when the cached file is empty or when the version saved under the url key
            // (default 0) is below StaticVersion. Example: a saved 4 with StaticVersion 5 forces a
            // download. Otherwise the cached text is processed at once and no coroutine starts.
            // The cache is read from filename plus .txt but IsReady writes Static.txt, so the two
            // match only for filename Static.
            if (Int32.Parse(PlayerPrefs.GetString(url, "0")) < StaticVersion || temp == string.Empty)
            {
                www = new WWW(url + "Static/" + filename + ".txt?t=" + timestamp);
            }
            else
            {
                StaticProcessing(temp, onComplete, onError);
                return;
            }
        }
        else if (method == "Client" || method == "Bundle")
        {
            if (method == "Client")
            {
                ClientLoaded = false;
                filename += ".txt";
            }
            if (method == "Bundle")
                BundleLoaded = false;
            www = new WWW(url + "Static/" + filename + "?t=" + timestamp);
        }
        var session = new RequestSession<JSONObject>()
            {
                www = www,
                method = method,
                onSuccess = onComplete,
                onFail = onError
            };
        StartCoroutine(IsReady(session));
    }

    /// <summary>
    /// Response handler for SendPost and SendGet. Bundle, Client, Static and Locale replies skip
    /// the signature check; every other method must pass it.
    /// </summary>
    private IEnumerator IsReady(RequestSession<JSONObject> session)
    {
        yield return session.www;

        var www = session.www;
        var method = session.method;

        try
        {
            if (www.isDone && www.error == null && www.text != string.Empty)
            {
                if (method == "Bundle" || method == "Client" || method == "Static" || method == "Locale" ||
                    GetSign(soc, auth, method, www.text, www.responseHeaders["TIME"]) == www.responseHeaders["SIGN"])
                {
                    // In this handler, only TryDevice updates TimeDiff. Its body goes to
                    // ParseTryDevice, and no session callback runs.
                    if (method == "TryDevice")
                    {
                        ParseTryDevice(www.text);
                        TimeDiff = TimeReq - Convert.ToDouble(www.responseHeaders["TIME"]) + ReqLatency;
                    }
                    else
                    {
                        if (method == "Bundle" || method == "Static" || method == "Locale" || method == "Client" ||
                            method == "GetUser" || method == "LogUser" || method == "LinkAccount")
                        {
                            // Login and account linking succeed when the reply has no e field, and
                            // Login stores the data before the callback. Codes 161 and 177 run
                            // only the disconnect or client error, with no session callback. Code
                            // 108 reports NOUSER.
                            if (method == "LogUser" || method == "LinkAccount")
                            {
                                JSONObject json = new JSONObject(www.text, false);
                                if (!json.HasField("e"))
                                {
                                    Login(json);
                                    session.Success(json, www.responseHeaders["TIME"]);
                                }
                                else if (Convert.ToInt32(json.GetField("e").n) == 161)
                                {
                                    Disconnected("ERRCONNECT");
                                }
                                else if (Convert.ToInt32(json.GetField("e").n) == 108)
                                {
                                    session.Fail("NOUSER");
                                }
                                else if (Convert.ToInt32(json.GetField("e").n) == 177)
                                {
                                    ErrClient();
                                }
                                else
                                {
                                    session.Fail(json.GetField("d").str);
                                }
                            }
                            else if (method == "GetUser")
                            {
                                JSONObject json = new JSONObject(www.text, false);
                                if (!json.HasField("e"))
                                {
                                    Login(json);
                                    session.Success(json, www.responseHeaders["TIME"]);
                                }
                                else if (Convert.ToInt32(json.GetField("e").n) == 161)
                                {
                                    Disconnected("ERRCONNECT");
                                }
                                else if (Convert.ToInt32(json.GetField("e").n) == 177)
                                {
                                    ErrClient();
                                }
                                else if (Convert.ToInt32(json.GetField("e").n) == 101)
                                {
                                    session.Fail("ERREXIST");
                                }
                                else
                                {
                                    session.Fail(json.GetField("d").str);
                                }
                            }
                            else if (method == "Client")
                            {
                                // Client and Bundle replies are not JSON; success is signalled
                                // with null arguments after the loaded flag is set.
                                ClientVersion = www.text.Trim();

                                ClientLoaded = true;
                                session.Success(null, null);
                            }
                            else if (method == "Bundle")
                            {
                                ParseBundle(www.text.Trim());
                                BundleLoaded = true;
                                session.Success(null, null);
                            }
                            else if (method == "Static")
                            {
                                // The version is recorded only after a successful save, so a
                                // failed write keeps the old version and forces another download
                                // next time.
                                if (Save(ApplicationManager.GetFilePath() + "Static.txt", www.text))
                                {
                                    PlayerPrefs.SetString(url, StaticVersion.ToString());
                                }
                                StaticProcessing(www.text, session.onSuccess, session.onFail);
                            }
                        }
                        else
                        {
                            JSONObject json = new JSONObject(www.text, false);
                            if (json.GetField("r").b)
                            {
                                session.Success(json, www.responseHeaders["TIME"]);
                            }
                            else
                            {
                                string error = json.GetField("d").str;
                                // For RNDGame and AddBotPlayer, code 130 shows a maintenance
                                // dialog that loads the start menu when closed and keeps the
                                // server text. Any other code replaces the error text with NO
                                // MAINTENANCE before the shared handling below.
                                if (method == "RNDGame" || method == "AddBotPlayer")
                                {
                                    if (Convert.ToInt32(json.GetField("e").n) == 130)
                                    {
                                        Action onComplete = () => Heap.LoadStartMenu();

                                        DialogScreen.ShowInfo(Localization.Get("ERRMAINTENANCE"), null, null , null, onComplete);
                                    }
                                    else error = "NO MAINTENANCE";
                                }
                                
                                if (Convert.ToInt32(json.GetField("e").n) == 161)
                                {
                                    if ((method != "AddResult") && (method != "LeaveGame") && (method != "SingleResult") ||
                                        (json.GetField("o").str != "Row not found or changed.")) Disconnected("ERRCONNECT");
                                }
                                else if (Convert.ToInt32(json.GetField("e").n) == 174)
                                {
                                    Disconnected("ERRDEVICE");
                                }
                                else if (Convert.ToInt32(json.GetField("e").n) == 177)
                                {
                                    ErrClient();
                                }

                                // Fail is called for every error reply of these methods, also
                                // after a disconnect or a client error.
                                session.Fail(error);
                            }
                        }
                    }
                }
                else
                {
                    // For LogUser, Static and GetUser, a bad signature disconnects with
                    // INTERNET_CONNECTION_PROBLEMS and fails with a null message; other methods
                    // get ERR.
                    if (method == "LogUser" || method == "Static" || method == "GetUser")
                    {
                        Disconnected("INTERNET_CONNECTION_PROBLEMS", null);
                        session.Fail(null);
                    }
                    else
                        session.Fail("ERR");
                    Debug.LogException(new Exception("Query.IsReady.E1, method:" + method));
                }
            }
            else if (www.error != null)
            {
                // Transport errors on those three methods disconnect the same way; other methods
                // report ERRNET.
                if (method == "LogUser" || method == "Static" || method == "GetUser")
                {
                    Disconnected("INTERNET_CONNECTION_PROBLEMS", null);
                    session.Fail(null);
                }
                else
                    session.Fail("ERRNET");
                Debug.LogException(new Exception("Query.IsReady.E2, method:" + method + ", (WWWERR) " + www.error));
            }
            else
            {
                if (method == "LogUser" || method == "Static" || method == "GetUser")
                {
                    Disconnected("INTERNET_CONNECTION_PROBLEMS", null);
                    session.Fail(null);
                }
                else
                    session.Fail("ERR");
                Debug.LogException(new Exception("Query.IsReady.E3, method:" + method));
            }
        }
        catch (Exception e)
        {
            // Exceptions, parsing ones included, report ERR for every method, with no disconnect
            // even for the login calls.
            session.Fail("ERR");
            Debug.LogException(new Exception(" method:" + method + "," + e));
        }
    }

    #endregion
}
