/*
 * Runs the login and reconnection side of the Query component. It fetches the client and bundle
 * descriptors with one retry each and gates login on a client version check. It parses the static
 * game data and the user payload, then turns server records into local hangar, crew and building
 * state. Progress is tracked by the shared flags ClientLoaded, BundleLoaded, StaticLoaded,
 * LocaleLoaded and UserLoaded, which Disconnected and DisconnectedPhoton clear. Login must fill
 * UUArr, userBuildings and userCrews before StaticProcessing runs ConvertionsOnDataLoaded, which
 * consumes UUArr. The other methods send building, fuel and device-check requests and apply the
 * replies to cached user data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.ServerTypes;
using UnityEngine;
using Tanks;

public partial class Query : MonoBehaviour
{
    /// <summary>
    /// Applies the push-style notices in a device-check reply. Both the clanKick and the
    /// tournamentInvite blocks may run for the same reply, and a reply without a "Data" field is
    /// ignored.
    /// </summary>
    private void ParseTryDevice(string data)
    {
        JSONObject j = new JSONObject(data);
        if (!j.HasField("Data"))
            return;
        JSONObject status = j.GetField("Data");

        if (status.HasField("clanKick"))
        {
            JSONObject jsonObject = status.GetField("clanKick");
            ClanKick kickMsg = new ClanKick(jsonObject.GetField("name").str);
    
            // Clearing the clan id and position, dropping the cached clan and leaving clan chat
            // keeps the local state consistent with the kick before the notice is shown.
            CurrentUser.clan_id = CurrentUser.clan_position = 0;
            clan = null;
            ChatManager.Instance.LeaveClanChat();
            DialogScreen.ShowInfo(string.Format(Localization.Get("clanProfileMenu.youKickedFromClan"), kickMsg.Name));

        }

        if (status.HasField("tournamentInvite"))
        {
            JSONObject jsonObject = status.GetField("tournamentInvite");
            TournamentInvite invite = new TournamentInvite
            {
                fromUserId = (int)jsonObject.GetField("fromUserId").n,
                toUserId = (int) jsonObject.GetField("toUserId").n,
                name = jsonObject.GetField("name").str
            };
            // The invite is stored on the service so that RespondInvite can answer it from the
            // dialog buttons below.
            TournamentService.Instance.invite = invite;
            string message = string.Format(Localization.Get("tournamentMenu.invitePopupText"), invite.name,
                Tanks.TriHex.GetCode(invite.fromUserId));
            string caption = Localization.Get("tournamentMenu.invitePopupTitle");
            // Accepting opens the tournament menu only when the service reports success. Either
            // failure shows the localized text for the result's ErrorKey.
            System.Action onPositiveClick = () => TournamentService.Instance.RespondInvite(true, null, result =>
            {
                MainScreen.instance.ShowTournamentMenu();
            }, result => DialogScreen.ShowInfo(Localization.Get(result.ErrorKey)));

            System.Action onNegativeClick = () => TournamentService.Instance.RespondInvite(false, null, null, result => DialogScreen.ShowInfo(Localization.Get(result.ErrorKey)));
            DialogScreen.Show(message, caption, onPositiveClick, onNegativeClick);
        }
    }
    /// <summary>
    /// Handles a lost connection or a fatal request error. It always clears the static, locale and
    /// user flags. Only the non-network path also clears the client and bundle flags and restarts
    /// the Client then Bundle download chain.
    /// </summary>
    public void Disconnected(string error = null, System.Action afterWarning = null)
    {
        this.StaticLoaded = false;
        this.LocaleLoaded = false;
        this.UserLoaded = false;

        // A network failure releases any waiting login with a successful LoginResult and shows the
        // warning. It then stops every coroutine on this component, which includes pending
        // loginCoroutine and BundleCoroutine runs, and returns without reloading anything.
        if (error == "INTERNET_CONNECTION_PROBLEMS")
        {

            LoginResult res = new LoginResult();
            res.s = true;
            NetworkUtility.LoginComplete(res);

            // The two callbacks handed to the dialog differ only in that the second prefers the
            // caller's afterWarning over returning to the login menu. Both skip the scene load
            // when the login scene is already current.
            System.Action afterWarningWrap1 = () =>
            {
                if(!Heap.isCurrentlyLoginScene())
                    Heap.LoadLoginMenu();
            };

            System.Action afterWarningWrap2 = () =>
            {
                if(afterWarning != null)
                    afterWarning();
                else
                {
                    if(!Heap.isCurrentlyLoginScene())
                        Heap.LoadLoginMenu();
                }
            };

            DialogScreen.ShowInfo(Localization.Get(error), null, null, afterWarningWrap1, afterWarningWrap2);

            ActionScreen.Hide();
            
            StopAllCoroutines();
            return;
        }

        this.ClientLoaded = false;
        this.BundleLoaded = false;

        // A null error, as passed by the TryDevice retry dialog, skips the dialog and goes
        // straight to reloading.
        if (error != null)
        {
            System.Action afterWarningWrap1 = () =>
            {
                if(!Heap.isCurrentlyLoginScene())
                    Heap.LoadLoginMenu();
            };

            System.Action afterWarningWrap2 = () =>
            {
                if(afterWarning != null)
                    afterWarning();
                else
                {
                    if(!Heap.isCurrentlyLoginScene())
                        Heap.LoadLoginMenu();
                }
            };

            DialogScreen.ShowInfo(Localization.Get(error), null, null, afterWarningWrap1, afterWarningWrap2);
        }

        // The base url is reset here, which undoes any switch to SC.TestURL made by onClientGet.
        url = SC.Server != SC._SERVER.DEVELOP ? SC.ProdURL : SC.DevURL;
        ClientGet(() => { GetBundleInfo(); });
    }

    /// <summary>
    /// Resets every loading flag and returns the menu and game mode to their idle values. Unlike
    /// Disconnected, it shows no dialog and starts no reload.
    /// </summary>
    public void DisconnectedPhoton()
    {
        StaticLoaded = false;
        LocaleLoaded = false;
        UserLoaded = false;

        ClientLoaded = false;
        BundleLoaded = false;

        Heap.menu = _Menu.MainMenu;
        Heap.GameMode = _GameMode.none;
    }

    /// <summary>
    /// Reports only whether the device has some network route. It does not contact the server.
    /// </summary>
    private bool isConnected()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    /// <summary>
    /// Runs onComplete, pausing once for 0.01 seconds when the bundle is not yet loaded. When
    /// BundleLoaded is already true nothing is yielded, so onComplete runs synchronously inside
    /// StartCoroutine.
    /// </summary>
    private IEnumerator BundleCoroutine(System.Action onComplete = null)
    {
        if (!BundleLoaded)
        {
            yield return new WaitForSeconds(0.01f);
        }

        if (onComplete != null)
        {
            onComplete();
        }
    }

    /// <summary>
    /// Pauses once for 0.01 seconds if the client descriptor is not loaded, then hands over to
    /// onClientValidation. That method disconnects if ClientLoaded is still false at that point.
    /// </summary>
    private IEnumerator loginCoroutine(LoginDelegate LoginDelegateCallback, UserType type, string nick, string data, LoginCallback callback)
    {
        if (!ClientLoaded)
        {
            yield return new WaitForSeconds(0.01f);
        }

        instance.onClientValidation(LoginDelegateCallback, type, nick, data, callback);
    }

    /// <summary>
    /// Fetches the bundle descriptor from SC.environment + "/" + Heap.bundleFileName. The reply
    /// body is not read here; success only runs onComplete.
    /// </summary>
    public void GetBundleInfo(System.Action onComplete = null, System.Action onError = null)
    {
        string newURL = SC.environment + "/" + Heap.bundleFileName;

        SendGet("Bundle", newURL,
            (JSONObject js, string s) =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            },
            (string st) =>
            {
                // A first failure is retried once with the same URL. A second failure reports a
                // connection problem through Disconnected before running onError.
                SendGet("Bundle", newURL,
                    (JSONObject j, string s) =>
                    {
                        if (onComplete != null)
                        {
                            onComplete();
                        }
                    }, (string s) =>
                    { 
                        Disconnected("INTERNET_CONNECTION_PROBLEMS");
                        if (onError != null)
                        {
                            onError();
                        }
                    });
            });
    }

    /// <summary>
    /// Queues one download of BundlesForMap.crc from the production static folder of the current
    /// environment and starts the queue. On success the parsed list replaces bundlesForMapInfo.
    /// </summary>
    public void InitBundlesForMapInfo(System.Action onFinish)
    {
        const string filename = "BundlesForMap.crc";
        string url = SC.ProdURL + "Static/" + SC.environment + "/" + filename;
        DLCManager.instance.AddSingle(new DLCManager.Request(url, 0, delegate (WWW www)
        {
            // On a download error the handler logs, disconnects with "ERRNET" and returns, so
            // onFinish is not called.
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError(string.Format("Cannot download {0} file.", filename));
                Disconnected("ERRNET");
                return;
            }
            string jsonText = www.text;
            List<BundlesForMapInfo> result = BundlesForMapInfo.CreateFrom(jsonText);
            bundlesForMapInfo = result;

            if (onFinish != null)
            {
                onFinish();
            }
        }));
        DLCManager.instance.Execute();
    }

    /// <summary>
    /// Downloads the bundle descriptor only when it is not yet loaded. Otherwise onComplete goes
    /// through BundleCoroutine, which calls it at once because BundleLoaded is true.
    /// </summary>
    public void Bundle(System.Action onComplete, System.Action onError = null)
    {
        if (!BundleLoaded)
            GetBundleInfo(onComplete, onError);
        else
            StartCoroutine(BundleCoroutine(onComplete));
    }

    public void GetUser(string nick, System.Action onSuccess, System.Action<string> onFail)
    {
        // The request body is built by string concatenation. Only the nick goes through
        // EscapeJsonText, "sn" and "p" are sent empty, and "lc" is fixed to "EN". The reply is
        // ignored and onSuccess takes no data.
        SendPost("GetUser", "{\"nm\":\"" + EscapeJsonText(nick) + "\",\"sn\":\"" + "" + "\",\"p\":\"" + "" + "\",\"lc\":\"" + "EN" + "\",\"v\":\"" + PlayerPrefs.GetString("PlayerFBID", string.Empty) + "\",\"w\":\"" + PlayerPrefs.GetString("PlayerTWID", string.Empty) + "\"}",
            (JSONObject j, string s) =>
            {
                onSuccess();
            }, onFail);
    }

    /// <summary>
    /// Escapes the characters that would break a JSON string literal. Backslashes are doubled first
    /// so the backslashes added by the later replacements are not doubled again; for example a"b
    /// becomes a\"b. A null input returns null, which concatenation in GetUser then writes as an
    /// empty name.
    /// </summary>
    private static string EscapeJsonText(string value)
    {
        if (value == null)
            return null;
        return value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
    }

    public void LogUser(System.Action onSuccess, System.Action<string> onFail, string data)
    {
        SendPost("LogUser", data,
            (JSONObject j, string s) =>
            {
                onSuccess();
            }, onFail);
    }

    /// <summary>
    /// Requests the "Static" resource. The reply body is not read here, only the success callback
    /// is run.
    /// </summary>
    public void LoadStatic(System.Action onSuccess, System.Action<string> onFail)
    {
        instance.SendGet("Static", "Static",
                delegate(JSONObject j, string s)
                {
                    onSuccess();
                }, onFail);
    }

    /// <summary>
    /// Unlike ClientGet, this makes no retry. A failure goes straight to ShowError, and success
    /// continues with onClientValidation.
    /// </summary>
    public void ClientValidation(LoginDelegate loginDelegate, UserType type, string nick, string data, LoginCallback callback = null)
    {
        SendGet("Client", "Client",
                    (JSONObject j, string s) =>
                    {
                        onClientValidation(loginDelegate, type, nick, data, callback);
                    }, this.ShowError);
    }

    /// <summary>
    /// Fetches the client descriptor with one retry and runs onClientGet before onComplete on
    /// either success path. onComplete runs even when onClientGet returns false.
    /// </summary>
    public void ClientGet(System.Action onComplete = null, System.Action onError = null)
    {
        SendGet("Client", "Client",
            (JSONObject js, string s) =>
            {
                onClientGet();
                if (onComplete != null)
                {
                    onComplete();
                }
            },
            (string st) =>
            {
                SendGet("Client", "Client",
                    (JSONObject j, string s) =>
                    {
                        onClientGet();

                        if (onComplete != null)
                        {
                            onComplete();
                        }
                    }, (string s) =>
                    {
                        // After the second failure, Disconnected resets the flags and shows the
                        // network warning before onError runs.
                        Disconnected("INTERNET_CONNECTION_PROBLEMS");
                        if (onError != null)
                        {
                            onError();
                        }
                    });
            });
    }

    /// <summary>
    /// Compares versions by deleting the dots and reading the digits as a number, so "1.2.3"
    /// becomes 123 and "1.2.4" becomes 124. A server-declared ClientVersion above the app's
    /// Heap.version asks for an update. A lower one switches the base and locale URLs to SC.TestURL
    /// and clears ClientLoaded. Only equal values return true.
    /// </summary>
    private bool onClientGet()
    {
        double current = Convert.ToDouble(ClientVersion.Replace(".", string.Empty));
        double files = Convert.ToDouble(Heap.version.Replace(".", string.Empty));
        if (current > files)
        {
            ErrClient();
            return false;
        }
        if (current < files)
        {
            url = SC.TestURL;
            LocaleFolder = url + "Static/";
            ClientLoaded = false;
            return false;
        }
        return true;
    }

    private void ErrClient()
    {
        // The dialog's completion callback returns to the login menu and then opens the store
        // update link.
        System.Action onComplete = () =>
        {
            Heap.LoadLoginMenu();
            Application.OpenURL(Heap.LINK_GOOGLE_PLAY_UPDATE);
        };

        DialogScreen.ShowInfo(Localization.Get("ERRCLIENT"), null, null, null, onComplete);
    }

    /// <summary>
    /// Login continues only when the loaded client's declared version equals the app version
    /// exactly as strings. A mismatch re-runs onClientGet, which shows the update dialog or
    /// switches to the test URL. In either case the login delegate is not called.
    /// </summary>
    public void onClientValidation(LoginDelegate loginDelegate, UserType type, string nick, string data, LoginCallback callback)
    {
        if (ClientVersion != Heap.version && ClientLoaded)
        {
            onClientGet();
            return;
        }
        if (!ClientLoaded)
        {
            Disconnected("INTERNET_CONNECTION_PROBLEMS");
            return;
        }
        loginDelegate(type, nick, data, callback);
    }

    /// <summary>
    /// Parses the static payload, which has the form "&lt;json&gt;?&lt;second part&gt;". Both parts
    /// go to IsDataCorrect. A payload without a '?' makes jsonData[1] throw; the catch block then
    /// reports "ERR" through onError.
    /// </summary>
    private void StaticProcessing(string txt, System.Action<JSONObject, string> onComplete = null, System.Action<string> onError = null)
    {
        try
        {
            string[] jsonData = txt.Trim().Split(new char[]{'?'});
            if (IsDataCorrect(jsonData[0], jsonData[1]))
            {
                JSONObject json = new JSONObject(jsonData[0]);

                // These fields are required. A missing key makes GetField return a value whose use
                // throws, and the catch block reports it. Fields assigned before the throw keep
                // their new values, while StaticLoaded stays unchanged.
                BuildingQueue = Convert.ToInt32(json.GetField("bz").n);
                UpgradeMultiplier = GetFloatArray(json, "um");
                CrewEvolvePrices = JsonHelper.JsonTo<int[]>(json.GetField("vp").ToString());
                CrewTransferExpGoldPrices = JsonHelper.JsonTo<int[]>(json.GetField("ctxg").ToString());
                CrewTransferExpMoneyPrices = JsonHelper.JsonTo<int[]>(json.GetField("ctxm").ToString());
                CrewAdditionalSkills = JsonHelper.JsonTo<int[]>(json.GetField("cas").ToString());
                UserTierLevels = JsonHelper.JsonTo<int[]>(json.GetField("ut").ToString());
                BuildingsLimit = JsonHelper.JsonTo<int[]>(json.GetField("bq").ToString());
				evolveChangeEliteToElite = JsonHelper.JsonTo<int[]>(json.GetField("ecee").ToString());
				// When Heap.useEventDifficultyMultipliersFromHeap is set, the locally defined
				// multipliers replace the server's "emdm" array.
				eventMissionDifficultyMult = Heap.useEventDifficultyMultipliersFromHeap ? Heap.eventDifficultyMultipliers : JsonHelper.JsonTo<double[]>(json.GetField("emdm").ToString());
                BuildingRemovePrice = Convert.ToInt32(json.GetField("br").n);
                UpgradeDropPrice = Convert.ToInt32(json.GetField("ud").n);
                ClanDonateGoldPacks = JsonHelper.JsonTo<int[]>(json.GetField("cldgp").ToString());
				ClanDonateGoldPacksMult = JsonHelper.JsonTo<double[]>(json.GetField("cldgpm").ToString());

                zones = GetStaticZones(json);
                buildings = GetStaticBuildings(json);
                shopTanks = GetStaticDU(json);
                shopShells = GetStaticSS(json);
                SPArr = GetSlotPrices(json);
                shopOffers = GetStaticOF(json);
                Levels = GetStaticLE("lv", json);
                CrewLevels = GetStaticLE("fl", json);
                HealWoundPrice = GetFloatArray(json, "hw");
                ClientVersion = json.GetField("cv").str;
                ChangeNamePrice = json.GetField("cn").f;
                StaticVersion = Convert.ToInt32(json.GetField("sv").n);
                SlotsInit = Convert.ToInt32(json.GetField("si").n);
                // Optional keys fall back as follows: "rp" to 0, "gmc" to 1, "ebrm" to null, while
                // a missing "vmx", "un" or "csu" keeps the current value.
                TankRestorePrice = !json.HasField("rp") ? 0 : Convert.ToInt32(json.GetField("rp").n);
                shopPower = GetStaticPU(json);
                Campaigns = GetStaticCM(json);
                LevelActions = GetStaticAC(json);
                ShopItems = GetStaticSH(json);
                skills = GetSK(json);
                crews = GetCS(json);
                itemSettings = GetItemSettings(json);
                battleSettings = GetBattleSettings(json);
                evolveSettings = GetEvolveSettings(json);
                missionEventSettings = GetMissionEventSettings(json);
                todoObjectiveSettings = GetTodoObjectiveSettings(json);
                todoSettings = GetTodoSettings(json);
                skillRequirementSettings = GetSkillRequirementSettings(json);
                tournamentSettings = GetTournamentSettings(json);
                deathMatchRewards = GetDeathMatchRewards(json);

                clanSettings = GetClanSettings(json);
                dailyRewardSettings = GetDailyRewardSettings(json);
                campaignGraph = GetCampaignGraph(json, "cd");
                if (json.HasField("vmx"))
                    VIPMatrix = GetCampaignGraph(json, "vmx");
                GMCourse = !json.HasField("gmc") ? 1f : json.GetField("gmc").f;
                Settings.FromJson(json.GetField("def"));
                EventBuildingRepM = !json.HasField("ebrm") ? null :
                    JsonHelper.JsonTo<double[]>(json.GetField("ebrm").ToString());
                TechTreeLinks = GetTechTreeSettings(json);
                NewUpgrades = !json.HasField("un") ? NewUpgrades : GetNewUpgrades(json.GetField("un").ToString());
                ChatManager.IPSERVER = !json.HasField("csu") ? ChatManager.IPSERVER : json.GetField("csu").str;
            
                // Conversions run after every static table is assigned, because they resolve user
                // buildings and units against the static data. StaticLoaded is set only after they
                // finish.
                ConvertionsOnDataLoaded();

                StaticLoaded = true;
                if (onComplete != null)
                {
                    onComplete(json, null);
                }
            }

            else
            {
                if (onError != null)
                {
                    onError("ERR");
                }

                Debug.LogException(new Exception("Query.StaticProcessing.E1"));
            }

        }
        catch (Exception ex1)
        {
         
            // Only the stack trace of the original exception is logged, wrapped as the message of
            // a new exception.
            Debug.LogException(new Exception(ex1.StackTrace));
            if (onError != null)
            {
                onError("ERR");
            }
        }
    }

    /// <summary>
    /// Converts the raw user records kept by Login into runtime objects using the freshly loaded
    /// static data. It also starts a device check through TryDevice.
    /// </summary>
    private void ConvertionsOnDataLoaded()
    {
        TryDevice();
        List<double> buildingTimers = new List<double>();
        double timeNow = GetTimeNow();
        foreach (UserBuilding userBuilding in userBuildings)
        {
            SetUserBuilding(userBuilding);
            // A building whose finish time, converted to local time, is still ahead gets flagged
            // for reset. Its raw server time is collected into LimitTriggers.
            if (ServerTimeToLocal(userBuilding.time) > timeNow)
            {
                buildingTimers.Add(userBuilding.time);
                userBuilding.reset = true;
            }
        }
        // Every id in buildingConstructedSrc adds each user building with a matching id to
        // buildingConstructed. GetUserBuildingsConstructed later hands these out once.
        foreach (var srcId in buildingConstructedSrc)
        {
            foreach (var item in userBuildings)
            {
                if (srcId == item.id)
                {
                    buildingConstructed.Add(item);
                }
            }
        }
        LimitTriggers = buildingTimers;
        ConvertUW();
        //convert objects on server to local
        List<int> hired = new List<int>();
        Units = new List<HangarUnit>();
        // A negative sharingClanUnit marks a hired unit. It goes to HiredUnits instead of Units,
        // and its crew id is collected so that crew is removed from userCrews below. HiredUnits is
        // created only if null and is appended to, not cleared.
        for (int i = 0; i < UUArr.Count; i++)
        {
            UserUnit uu = UUArr[i];
            if (uu.sharingClanUnit < 0)
            {
                if (HiredUnits == null)
                    HiredUnits = new List<HangarUnit>();
                HiredUnits.Add(UnitConvert(uu));
                hired.Add(uu.crew);
            }
            else
                Units.Add(UnitConvert(uu));
        }
        // UUArr is consumed here. Another conversion pass needs Login to fill it again first.
        UUArr = null;
        // The loop walks backwards so that RemoveAt does not shift entries that have not been
        // checked yet.
        for (int u = userCrews.Count - 1; u >= 0; u--)
        {
            if (hired.Contains(userCrews[u].id))
                userCrews.RemoveAt(u);
        }
        Slots = null;
        // The slot count is raised to at least the number of owned units. For example, 3 slots
        // with 5 converted units gives 5.
        CurrentUser.slots = Math.Max(CurrentUser.slots, Units.Count());
        SetEpisodeAvailable();
        SetLimits(timeNow);
        // Only the first mission event's saved squad is filtered, keeping entries whose unitId is
        // still in Units.
        if(userMissionEvents.Count>0 && userMissionEvents.FirstOrDefault().Value.squadData != null)
        {
            List<UnitState> squadData = new List<UnitState>();
            foreach (var unit in userMissionEvents.FirstOrDefault().Value.squadData)
            {
                if (Units.Exists(u => u.id == unit.unitId))
                    squadData.Add(unit);
            }
            userMissionEvents.FirstOrDefault().Value.squadData = squadData;
        }
        Debug.Log("Static OK");
    }

    /// <summary>
    /// Stores the user payload. The raw lists in the first group are converted later by
    /// ConvertionsOnDataLoaded, while the second group is used as parsed. A missing "rr" keeps the
    /// previous researches.
    /// </summary>
    private void Login(JSONObject json)
    {
        UserCampaigns = GetUserCM(json);
        //Information used for conversion after static
        UUArr = GetUU(json);
        mailboxItems = GetUMM(json);
        userShells = GetUS(json);
        userWounds = GetUW(json);
        userCrews = GetUF(json);
        userActions = GetUA(json);
        userBuildings = GetUZ(json);
        //Direct information to use as is
        CurrentUser = GetUser(json);
        userItems = GetUserItems(json);
        userMissionEvents = GetUserMissionEvents(json);
        eventSettings = GetEventSettings(json);
        clan = GetUserClan(json);
        userResearches = !json.HasField("rr") ? userResearches : GetUserResearches(json.GetField("rr").ToString());
        // The player's identity and social ids are cached in PlayerPrefs, where GetUser reads the
        // FB and TW ids back. "AutoLink" is cleared. UserLoaded is set last, after Init.
        PlayerPrefs.SetString("PlayerLevel", CurrentUser.level.ToString());
        PlayerPrefs.SetString("PlayerName", CurrentUser.name);
        PlayerPrefs.SetString("PlayerLogin" + SuperAdmin.testDevicePrefix, CurrentUser.socid);
        PlayerPrefs.SetInt("PlayerTier", CurrentUser.Tier);
        PlayerPrefs.SetString("PlayerTag", Tanks.TriHex.GetCode(CurrentUser.id));
        PlayerPrefs.SetString("PlayerTWID", CurrentUser.TW);
        PlayerPrefs.SetString("PlayerFBID", CurrentUser.FB);
        PlayerPrefs.SetString("AutoLink", string.Empty);
        Init(CurrentUser.socid);
        UserLoaded = true;
    }

    /// <summary>
    /// Parses records separated by ';' whose fields are separated by ','. Fields 0, 2 and 3 are
    /// integers, 1 and 4 are strings, and 6 is the load type; field 5 is not read. Every record,
    /// including an empty one after a trailing ';', needs at least seven fields or the indexing
    /// throws.
    /// </summary>
    private void ParseBundle(string text)
    {
        bundleInfo = new List<BundleInfo>();
        string[] bundles = text.Split(new char[]{';'});
        foreach(string bundle in bundles)
        {
            string[] info = bundle.Split(new char[]{','});
            BundleInfo.LoadType loadType = (BundleInfo.LoadType)int.Parse(info[6].Trim());
            bundleInfo.Add(new BundleInfo(Convert.ToInt32(info[0]), info[1], Convert.ToInt32(info[2]), Convert.ToInt32(info[3]), info[4], loadType));
        }
    }

    private void CreateLogin()
    {
        // This uses the same PlayerPrefs key, with the test-device prefix, that Login later
        // overwrites with the real social id.
        soc = "NewPlayer";
        PlayerPrefs.SetString("PlayerLogin" + SuperAdmin.testDevicePrefix, soc);
    }

    public string HashDevice()
    {
        // Returns the md5 hash of "Player" followed by the device id.
        return Crypt.md5hash("Player" + DeviceID());
    }

    /// <summary>
    /// When the client descriptor is not loaded, it is fetched first and the login coroutine starts
    /// only from ClientGet's success callback. If both attempts fail, Disconnected runs and login
    /// does not proceed.
    /// </summary>
    public void login(LoginDelegate LoginDelegateCallback, UserType type, string nick, string data, LoginCallback callback)
    {
        if (!ClientLoaded)
        {
            System.Action onComplete = () => { StartCoroutine(loginCoroutine(LoginDelegateCallback, type, nick, data, callback)); };
            ClientGet(onComplete);
            return;
        }

        StartCoroutine(loginCoroutine(LoginDelegateCallback, type, nick, data, callback));
    }

    /// <summary>
    /// Checks the session with an empty POST, sending nothing during battles other than
    /// single-player ones. Outside battle, a failure disconnects with "ERRNET" unless the login
    /// scene is current. In a single-player battle, a failure offers a dialog that either retries
    /// this check or calls Disconnected with no error.
    /// </summary>
    public void TryDevice()
    {
        if (!Heap.isInBattle)
        {
            SendPost("TryDevice", "{}", null, (string s) =>
            {
                if (!Heap.isCurrentlyLoginScene())
                    Disconnected("ERRNET");
            });
        }

        else if (Heap.GameMode == _GameMode.Single)
        {
            SendPost("TryDevice", "{}", null, (string s) => DialogScreen.Show(Localization.Get("INTERNET_CONNECTION_LOST"), Localization.Get("ACTION"), () => TryDevice(), () => instance.Disconnected(), Localization.Get("YES"), Localization.Get("NO")));
        }
    }

    /// <summary>
    /// Units holding this exact crew object are matched by reference. Each one is detached and told
    /// it changed, and then the crew is dropped from userCrews.
    /// </summary>
    public void UserCrewDisappear(UserCrew userCrew)
    {
        foreach (HangarUnit item in Units)
        {
            if (item.crew == userCrew)
            {
                item.crew = null;
                item.Changed();
            }
        }
        userCrews.Remove(userCrew);
    }

    /// <summary>
    /// Only a building under construction can be cancelled. Otherwise it returns without sending
    /// and without calling onResult.
    /// </summary>
    public void CancelBuilding(UserBuilding building, System.Action<string> onResult = null)
    {        
        if (!building.IsUnderConstruction())
            return;
        
        System.Action<string> callbackWrap = (string messageKey) => 
        {
			if (onResult != null)
			{
				onResult(messageKey);
			}
		};
       
        SendPost("CancelBuilding", "{\"n\":" + building.id + "}",
            (JSONObject j, string s) =>
            {
                // The reply's "o" field is JSON written with single quotes. Its "a" string uses
                // '#' for quotes and is wrapped as {"ua":...} so GetUA can parse it.
                JSONObject output = new JSONObject(j.GetField("o").str.Replace("'", "\""));
                userActions = GetUA(new JSONObject("{\"ua\":" + output.GetField("a").str.Replace("#", "\"") + "}"));

                double time = Convert.ToDouble(s);
                // The next-level data is read before degrading, because the refund is half of its
                // building price, rounded down: 125 refunds 62.
                Tanks.Building nextLevel = building.GetBuildingNextLevel();
                
                // A removable level-1 building is turned back into plain ground by stepping it
                // through ground levels 2, 1 and 0 in that order. Any other building drops one
                // level within its own type.
                if (building.GetLevel() == 1 && building.removable)
                {
                    building.type = BuildingType.Ground;
                    building.removable = false;
                    building.OnDegradeBuilding(GetBuildingByLevel(2, BuildingType.Ground));
                    building.OnDegradeBuilding(GetBuildingByLevel(1, BuildingType.Ground));
                    building.OnDegradeBuilding(GetBuildingByLevel(0, BuildingType.Ground));
                }
                else
                {
                    building.OnDegradeBuilding(GetBuildingByLevel(building.GetLevel() - 1, building.type));
                }
                
                building.time = time;

                // The refund is added before SetLevel, and the change events fire only after both,
                // so listeners see the final state.
                CurrentUser.AddMoney((int)Math.Floor(nextLevel.buildingPrice/2.0));
                building.SetLevel();

                MoneyChanged();
                ActionsChanged();
                BuildingQueueChanged();
                
                callbackWrap(null);
            }, callbackWrap);
    }

    /// <summary>
    /// Returns a new list, which is empty when userBuildings has not been loaded.
    /// </summary>
    public List<UserBuilding> GetConstructingUserBuildings()
    {
        List<UserBuilding> list = new List<UserBuilding>();
        if (userBuildings == null)
        {
            return list;
        }
        foreach (UserBuilding userBuilding in userBuildings)
        {
            if (userBuilding.IsUnderConstruction())
            {
                list.Add(userBuilding);
            }
        }
        return list;
    }

    /// <summary>
    /// Drains the pending constructed list. The copy is returned and the field is reset, so each
    /// building is reported at most once.
    /// </summary>
    public List<UserBuilding> GetUserBuildingsConstructed()
    {
        List<UserBuilding> list = new List<UserBuilding>();
        foreach (UserBuilding constructed in buildingConstructed)
        {
            list.Add(constructed);
        }
        buildingConstructed = new List<UserBuilding>();
        return list;
    }

    public void BuyFuel(System.Action<string> onResult = null)
    {
        // Without enough gold for the current fuel price, it returns silently: no request is sent
        // and onResult is not called.
        if (CurrentUser.gold < (int)Settings.Get<JSONObject>(Def.FuelPrice).n)
            return;
    
        System.Action<string> callbackWrap = (string messageKey) => 
        {
			if (onResult != null)
			{
				onResult(messageKey);
			}
		};

        SendPost("BuyFuel", "{}",
            (JSONObject j, string s) =>
            {
                double time = Convert.ToDouble(s);
                // Fuel is stored on the HeadQuarters building, using the server time from the
                // reply and a value of 1.
                UserBuilding userBuilding = userBuildings.Find(c => c.type == BuildingType.HeadQuarters);
                userBuilding.SetFuel(time, 1f);
                // The price is read again from Settings and deducted locally after the server
                // confirms the purchase.
                int price = (int) Settings.Get<JSONObject>(Def.FuelPrice).n;
                CurrentUser.gold -= price;
    
                MoneyChanged();

                AnaliticsManager.ResShopFuel(price, CurrentUser.Tier);
                callbackWrap(null);
            }, callbackWrap);
    }

    public void SetThirdFuel(System.Action<string> onResult = null)
    {
        System.Action<string> callbackWrap = (string messageKey) => 
        {
            if (onResult != null)
            {
                onResult(messageKey);
            }
        };

        SendPost("SetThirdFuel", JsonHelper.EmptyParameters,
            (JSONObject j, string s) =>
            {
                double time = Convert.ToDouble(s);
                UserBuilding userBuilding = userBuildings.Find(c => c.type == BuildingType.HeadQuarters);
                // Each success adds 0.334 to the HeadQuarters fuel, so three calls add 1.002 in
                // total.
                userBuilding.AddFuel(time, 0.334f);
                callbackWrap(null);
            }, callbackWrap);
    }

    /// <summary>
    /// Reloads the user buildings from the server and rebuilds the timer list. Unlike
    /// ConvertionsOnDataLoaded, it compares against the server time from the reply and leaves
    /// buildingConstructed untouched.
    /// </summary>
    public void GetUserBuildings(System.Action onComplete = null, System.Action<string> onGet = null, System.Action<RequestResult> onError = null)
    {
        SendPost("GetUserBuildings", JsonHelper.EmptyParameters,
            (JSONObject json, string s) =>
            {
                double timeNow = Convert.ToDouble(s);
                List<UserBuilding> list = new List<UserBuilding>();

                // Single quotes become double quotes and every "false" becomes 0, so that flags
                // such as "r" parse as numbers. An "r" value of exactly 1 means true.
                string text = json.GetField("o").str.Replace("'", "\"").Replace("false", "0");
                JSONObject output = new JSONObject(text);

                // A reply that is not an array leaves userBuildings as it was, but the timers
                // below are still recomputed from it.
                if (output.type == JSONObject.Type.ARRAY)
                {
                    for (int i = 0; i < output.list.Count; i++)
                    {
                        JSONObject item = output.list[i];
                        list.Add(new UserBuilding(Convert.ToInt32(item.GetField("i").n), Convert.ToInt32(item.GetField("z").n), Convert.ToInt32(item.GetField("e").n), Convert.ToInt32(item.GetField("l").n), item.GetField("t").n, item.GetField("r").n == 1.0, item.GetField("c").n));
                    }
                    userBuildings = list;
                }

                List<double> buildingTimers = new List<double>();
                foreach (UserBuilding userBuilding in userBuildings)
                {
                    SetUserBuilding(userBuilding);
                    if (ServerTimeToLocal(userBuilding.time) > timeNow)
                    {
                        buildingTimers.Add(userBuilding.time);
                        userBuilding.reset = true;
                    }
                }
                LimitTriggers = buildingTimers;

                if (onComplete != null)
                {
                    onComplete();
                }
            }, error =>
            {
                // The error string is wrapped in a RequestResult with Status false, so callers
                // read it through ErrorKey as TournamentService results are read.
                if (onError != null)
                    onError(new RequestResult { ErrorKey = error, Status = false });
            });
    }

    /// <summary>
    /// True only while the crew limit is strictly greater than the number of crews owned.
    /// </summary>
    public bool CanBuyCrew()
    {
        return LimitCrew() > userCrews.Count;
    }
}
