/*
 * Holds the game's shared state as static members of a single class: the current mode, battle
 * type, campaign and mission choices, battle results, costs, links and balancing tables. Its
 * methods switch scenes (login, main menu, maps, tutorial) and build the result entries in
 * NetworkMenu.BattleResults, where index 0 is the local player, the same object as
 * currentResultUser, and single-player code treats index 1 as the opponent. ReturnToMainScreen is
 * the way out of a battle: it branches on GameMode and currentBattleType to send a surrender,
 * record a loss, and then either exchange results over Photon or go back to the start menu. Tank
 * and power-up choices are stored in PlayerPrefs as comma-separated id strings.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using MiniJSON;

using Tanks;


namespace Tanks
{
    public class Heap
    {
        /// <summary>
        /// Power-up limits: the number of slots and the number of items per slot.
        /// </summary>
        public const int MAX_POWERUPS_SLOTS_COUNT = 3;
        public const int MAX_POWERUPS_IN_SLOT_COUNT = 4;
        public const int MIN_REQ_DOMINATION_VEHICLES = 3;
        public const int MIN_REQ_BASEVSBASE_VEHICLES = 3;
        public const int CLAN_LEVEL_REQUIRED = 10;
        public const int CAMPAIGN_ID_COMPLETE_REQUIRED = 2;
        public const int USER_LEVEL_REQUIRED_FOR_PVP = 8;
        public const int CAMPAIGN_ID_REQUIRED_FOR_TODO = 4;
        public const string BUNDLES_FOR_MAPS_FILE = "BundlesForMap.crc";

        /// <summary>
        /// Reference width and height of 960 by 540, a 16:9 pair.
        /// </summary>
        public static float SIZE_WIDTH = 960;
        public static float SIZE_HEIGHT = 540;

        /// <summary>
        /// Read once, when the class initialises; later changes to SC.IsDev do not show up in this
        /// field.
        /// </summary>
        public static bool isDev = SC.IsDev;
        /// <summary>
        /// Templates that contain {0} need a value formatted into them before use; the others are
        /// complete strings.
        /// </summary>
        public static string LINK_CREDITS = "http://www.publisher.example/{0}/credits";
        public static string LINK_HELP = "http://publisher.example/";
        public static string LINK_PRIVACY_POLICY = "http://publisher.example/privacy_policy";
        public static string LINK_USER_AGREEMENTS = "http://publisher.example/eula/";
        public static string LINK_PARTNER = "http://www.publisher.example/{0}/partner";
        public static string LINK_COMPANY = "http://www.publisher.example/{0}/company";
        public static string LINK_UPDATE = "https://itunes.apple.com/ru/app/app-name/idYOUR_APP_ID";
        public static string LINK_GOOGLE_PLAY_UPDATE = "market://details?id=" + SC.BundleId; // android:id
        public static string LINK_RATE_US_IOS = "https://itunes.apple.com/ru/app/app-name/idYOUR_APP_ID";
        public static string LINK_RATE_US_ANDROID = "market://details?id=" + SC.BundleId; // android:id
        public static string LINK_MORE_GAMES = "http://{0}";
        public static string GAME_NAME = "zaltenix";
        public static bool ENABLE_RECONNECT = false;
        /// <summary>
        /// Scene names used by isCurrentlyLoginScene, the two login loaders and LoadStartMenu.
        /// </summary>
        private const string loginSceneName = "LoginScene";
        private const string startMenuSceneName = "MainScene";
        public static _Menu menu;
        public static _PlayerSide side;
        /// <summary>
        /// Starts as none; LoadLoginMenu and DefaultLoadLoginMenu set it back to none.
        /// </summary>
        public static _GameMode GameMode = _GameMode.none;
        public static int playerCount = 2;
        public static int currPlatform;
        /// <summary>
        /// Backing value of MAX_TIER. It starts at 3 and can only grow.
        /// </summary>
        private static int maxTier = 3;
        public static string bundleFileName = "Bundle.and.txt";
        /// <summary>
        /// Display text for a tier number, indexed 0 to 10. The ones are written with a lowercase
        /// l, so tier 4 is "lV" and tier 9 is "lX".
        /// </summary>
        public static string[] romanTierSymbols = new string[] { "0", "l", "ll", "lll", "lV", "V", "Vl", "Vll", "Vlll", "lX", "X" };
        public static string currentMapName = string.Empty;

        /// <summary>
        /// Cache behind the selectedUnits property, also saved in PlayerPrefs under
        /// "selected_units".
        /// </summary>
        private static int[] _selectedUnits;

        public static int currentDailyMissionID;

        public static UserBattle opponentUserBattle;

        public static UserMissionEvent userMissionEvent; 

        public static int eventCellIndex;

        public static int eventBotTier;
        public static TestMissionInfo currentDefenceMissionInfo;
        public static NewMission currentNewMission;

        public static Bonus[] dailyRewardBonuses;

        public static string version = SC.Version;

        public static string build = SC.Build;

        public static string newsDate = SC.NewsDate;

        public static int selectedSquadTotalPower = 0;

        public static bool popUpDialogShown = false;

        public static bool showBattleResult = false;

        public static bool isInBattle = false;

        public static int deltaPower = 0;

        public static List<HangarUnit> enemyUnits = new List<HangarUnit>();

        /// <summary>
        /// CreateResultUsers replaces this with the first entry of NetworkMenu.BattleResults, so
        /// after that call it and index 0 of that list are the same object.
        /// </summary>
        public static UserBattleResult currentResultUser = new UserBattleResult(string.Empty, false);

        public static bool GameStarted = false; // synchronized start

        public static bool awaitingPlayers = false;

        public static int sumTopTanksPower = 0;

        public static double multiPlayerBattleTime = 300;

        public static GameEndStatus gameEndStatus = GameEndStatus.None;

        public static bool battleWithBot = false;

        public static BattleType currentBattleType = BattleType.None;

        public static ServerDifficulty currentCampaignEpisodeDifficlty = ServerDifficulty.Easy;
        public static int currentCampaignId = 1;
        public static bool useEventDifficultyMultipliersFromHeap = false;
        public static double[] eventDifficultyMultipliers = new double[] {0.62,0.8,0.9};

        public static int currentCampaingEpisodeId;

        public static Campaign currentCampaign;

        public static bool isGod = false;

        public static bool IsHD = false;

        public static List<UserItem> selectedPowerUps = new List<UserItem>();
        public static bool refreshItemInventory = false;

        public static bool GPNeedLink = false;

        public static List<UserBattleResult> bots = new List<UserBattleResult>();

        /// <summary>
        /// Keys 0 to 3, each holding three float values; keys 0 and 1 have the same values and key
        /// 2 is all zeros.
        /// </summary>
        public static Dictionary<int, float[]> RadarBotDifficultyPreset = new Dictionary<int, float[]>()
        {
            { 0, new float[]{-0.1f, 0.0f, -0.1f} },
            { 1, new float[]{-0.1f, 0.0f, -0.1f} },
            { 2, new float[]{ 0.0f, 0.0f,  0.0f} },
            { 3, new float[]{ 0.1f, 0.15f, 0.25f} }
        };

        public static double[] rewardMult = new double[]
        {
          1.7,
          1.7,
          2.0,
          2.2
        };

        public static int healCostAfterBattleMoney;
        public static int repairCostAfterBattle;
        public static int reloadCostAfterBattleMoney;
        public static int reloadCostAfterBattleGold;


        /// <summary>
        /// The setter only ever raises the value: with maxTier at 3, setting 2 leaves it at 3 and
        /// setting 5 makes it 5. Nothing in this property can lower it.
        /// </summary>
        public static int MAX_TIER
        {
            set
            {
                if (value > maxTier)
                {
                    maxTier = value;
                }

            }
            get
            {
                return maxTier;
            }
        }

        /// <summary>
        /// Five ints, all zero until something sets them.
        /// </summary>
        public static int[] pushSettings = new int[5];

        /// <summary>
        /// Returns the cached array when it is non-empty. Otherwise it reads the comma-separated
        /// ids saved under "selected_units": "12,7,0" fills slots 0 to 2 of a new five-slot array
        /// with 12, 7 and 0, and leaves slots 3 and 4 at 0. When nothing is saved it returns null.
        /// </summary>
        public static int[] selectedUnits
        {
            get
            {
                if (_selectedUnits != null && _selectedUnits.Length > 0)
                {
                    return _selectedUnits;
                }
                else
                {
                    string str = PlayerPrefs.GetString("selected_units");

                    if (!string.IsNullOrEmpty(str))
                    {
                        string[] items = str.Split(',');
                        int i = 0;

                        if (_selectedUnits == null)
                        {
                            _selectedUnits = new int[5];
                        }

                        foreach (string item in items)
                        {
                            // Int32.Parse throws FormatException on an item that is not an
                            // integer, for example an empty piece left by ",,".
                            _selectedUnits[i] = Int32.Parse(item);
                            i++;
                        }
                    }
                    else
                    {
                        return null;
                    }

                    return _selectedUnits;
                }
            }
            // Saves the ids joined with commas. A null value saves an empty string, which the
            // getter reads back as null. The cache is then replaced, so the next get returns value
            // directly when it is non-empty.
            set
            {
                string ids = string.Empty;
                if (value != null)
                {
                    foreach (int unitId in value)
                    {
                        if (ids != string.Empty)
                            ids = ids + ",";
                        ids = ids + unitId;

                    }
                }

                PlayerPrefs.SetString("selected_units", ids);

                _selectedUnits = value;

            }
        }

        public static bool isMultiAndNoBot()
        {
            return GameMode == _GameMode.Multi && !battleWithBot;
        }

        /// <summary>
        /// True only in Multi mode, inside a Photon room that has at least two players.
        /// </summary>
        public static bool isMultiAndNeedSend()
        {
            if(GameMode == _GameMode.Multi)
            {
                return PhotonNetwork.room != null && PhotonNetwork.room.playerCount > 1;
            }
            return false;
        }

        public static string TutorialToPlay { get; set; }

        public static bool reconnectedPlay = false;
        
        /// <summary>
        /// systemMemorySize is given in megabytes, so this is true with 512 MB of system memory or
        /// more.
        /// </summary>
        public static bool highDetails
        {
            get
            {
                return SystemInfo.systemMemorySize >= 512;
            }
        }

        /// <summary>
        /// True when the bundle id of the running build equals one fixed id.
        /// </summary>
        public static bool IsPremium
        {
            get
            {
                return SC.BundleId == "com.valnebex.zaltenix.premium";
            }
        }

        public static void LoadNetworkMenu()
        {
        }

        /// <summary>
        /// Looked up once, when the class initialises; Shader.Find returns null when a shader is
        /// not included in the build.
        /// </summary>
        public static Shader shaderMobileDiffuse = Shader.Find("Mobile/Diffuse");
        public static Shader shaderMobileTransparentVertexColor = Shader.Find("Mobile/Transparent/Vertex Color");
        public static Shader shaderMobileParticlesAlphaBlended = Shader.Find("Mobile/Particles/Alpha Blended");

        public static void ReturnToMainScreen()
        {
            // Cleans up the scene loader before any result handling starts.
            ScenesLoader.instance.Clean();

            // Starts as true so that non-Multi modes go on; only in Multi does the surrender call
            // decide.
            bool willGetRating = true; 
            RTMModel.endBattleTimeM = PhotonNetwork.time;
            if (GameMode == _GameMode.Multi)
            {
                willGetRating = NetworkInterface.Instance.SendOtherSurrender();
            }

            // If the surrender call returned false, the client disconnects from Photon and the
            // method ends there, before any loss is recorded.
            if (!willGetRating && GameMode == _GameMode.Multi)
            {
              PhotonNetwork.Disconnect();
               
              return;
            }

            RTMModel.gameEndStatus = GameEndStatus.Lose;

            // In a Multi room the player leaves the room and disables their own units. A
            // Tournament battle then starts the result exchange and goes on with the rest of this
            // method. In other battles, if the player was alone in the room, the result is marked
            // AloneAndSurrender, the exchange starts, and the method returns.
            if (Heap.GameMode == _GameMode.Multi && PhotonNetwork.room != null)
            {
               
                PhotonNetwork.LeaveRoom();
                NetworkInterface.Instance.DisableSelfUnits();

                if (currentBattleType == BattleType.Tournament)
                {
               
                    NetworkMenu.instance.ExchangeResultsAndReceiveEndGame();
                }
                else
                {
                    if (PhotonNetwork.room.playerCount == 1)
                    {
                                    
                      currentResultUser.gameStatus.AloneAndSurrender = true;
                      NetworkMenu.instance.StartExchangeResults();
                      return;
                    }
                }
            }

            RTMScreen.instance.BlockUITap(true);

            // Resets the stored disconnect time for this user to 0; the key is the fixed prefix
            // followed by the user id.
            PlayerPrefs.SetFloat("multi_battle_disconnect_time" + Query.instance.CurrentUser.id, 0);

            RTMModel.endBattleTimeM = PhotonNetwork.time;
            RTMModel.endBattleTimeS = Time.time;

            // A forced exit counts as a loss with zero exp, money and rating, and all results are
            // marked as already sent.
            gameEndStatus = GameEndStatus.Lose;
            NetworkMenu.allResultsSended = true;
            currentResultUser.reward.Exp = 0;
            currentResultUser.reward.Money = 0;
            currentResultUser.reward.Rating = 0;
            currentResultUser.gameStatus.ForceExit = true;

            // With a bot and no real player still present (see NoOneUsersStay), results are sent
            // first and the Photon objects are destroyed in the callback, which passes on whether
            // the send was normal. In every other Multi case destruction starts at once with true.
            if (GameMode == _GameMode.Multi)
            {
                if (battleWithBot && NoOneUsersStay())
                {
                    NetworkMenu.instance.SendResultsOnForceExitWithBot((normalSend) =>
                    {
                        currentResultUser.gameStatus.VictoryStatus = GameEndStatus.Lose;
                        showBattleResult = false;
                        NetworkMenu.instance.DestroyPhotonObjectsBeforeLoadScene(NetworkMenu._DestroyPhotonObjects.ForceExit, normalSend);
                    });
                }
                else
                {
                    currentResultUser.gameStatus.VictoryStatus = GameEndStatus.Lose;
                    showBattleResult = false;
                    NetworkMenu.instance.DestroyPhotonObjectsBeforeLoadScene(NetworkMenu._DestroyPhotonObjects.ForceExit, true);
                }
            }
            else if (GameMode == _GameMode.Single)
            {
                // RadarMissions, AsynchronousPvP and EventMission compute exp and money and make
                // the opponent at BattleResults[1] the winner. Within that case label only
                // AsynchronousPvP applies the reward and switches to end game; the other two jump
                // to default.
                switch (currentBattleType)
                {

                    case BattleType.RadarMissions:
                    case BattleType.AsynchronousPvP:
                    case BattleType.EventMission:
                        RTMModel.CalculateResultExpMoney();

                        currentResultUser.gameStatus.VictoryStatus = GameEndStatus.Lose;
                        NetworkMenu.BattleResults[1].gameStatus.VictoryStatus = GameEndStatus.Win;

                      
                        if (currentBattleType == BattleType.AsynchronousPvP || currentBattleType==BattleType.DeathMatch)
                        {
                            RTMModel.ApplyRewardAndSwitchToEndGame();
                        }
                        else
                        {
                            // C# does not allow fall-through, so goto default is what leads on to
                            // LoadStartMenu.
                            goto default;    
                        }
                        break;

                    // Campaign battles also compute exp and money and give the win to index 1
                    // before going back to the start menu.
                    case BattleType.SingleCampaign:

                        RTMModel.CalculateResultExpMoney();

                        currentResultUser.gameStatus.VictoryStatus = GameEndStatus.Lose;
                        NetworkMenu.BattleResults[1].gameStatus.VictoryStatus = GameEndStatus.Win;
                        goto default;
                    // The tutorial hides the result screen and goes straight back to the menu,
                    // with no reward calculation.
                    case BattleType.SingleTutorial:
                        showBattleResult = false;
                        goto default;
                    default:
                        LoadStartMenu();
                        break;
                }
            }
            else
                LoadStartMenu();
        }

        public static void LoadStartMenu(Action onPostLoad = null)
        {
            // Frees tank resources before either path. If the first tutorial mission can start, it
            // runs in place of the main scene and onPostLoad is dropped. Otherwise the main scene
            // is loaded and the callback is stored on ProxyScene after the load call.
            TankBuilder.UnloadResources();

            if (TutorialLauncher.CanStartFirstTutorialMission())
            {
                TutorialLauncher.StartFirstMission(); 
            }
            else
            {
                ProxyScene.DirectLoadScene(startMenuSceneName);
                ProxyScene.onPostLoad = onPostLoad;
            }
        }

        public static bool isCurrentlyLoginScene()
        {
            // Compares the name of the currently loaded level with the login scene name.
            return Application.loadedLevelName == loginSceneName;
        }

        public static void LoadLoginMenu()
        {
            // Clears the result flag and the mode, then loads the login scene through ProxyScene.
            Heap.showBattleResult = false;
            GameMode = _GameMode.none;

            ProxyScene.DirectLoadScene(loginSceneName);
        }

        public static void DefaultLoadLoginMenu()
        {
            // Does the same reset as LoadLoginMenu but skips ProxyScene: it unloads unused assets
            // and loads the login scene with Unity directly, asynchronously when HasProLicense
            // returns true and synchronously otherwise.
            Heap.showBattleResult = false;
            GameMode = _GameMode.none;

            Resources.UnloadUnusedAssets();

            if (Application.HasProLicense())
            {
                Application.LoadLevelAsync(loginSceneName);
            }
            else
            {
                Application.LoadLevel(loginSceneName);
            }
        }

        public static void LoadLevelSingleMode()
        {
            // Sets Single mode and then loads the map named by currentMapName, which starts empty,
            // so it has to be set before this call.
            GameMode = _GameMode.Single;
            Heap.menu = _Menu.SingleMenu;

            ProxyScene.TransitionLoadMap(currentMapName);

           
        }

        public static void LoadLevelCampaign(string id)
        {
            // Clears the bot flag and fixes the player's side, then loads the map with the given
            // id; GameMode is left as it is.
            battleWithBot = false;
            side = _PlayerSide.SideA; // Now we always be a player and opponent will be a bot

            ProxyScene.TransitionLoadMap(id);
        }

        public static void LoadLevelTutorial()
        {
            // Sets the tutorial battle type, then loads the "Tutor" scene through ScenesLoader
            // from prefabs rather than through ProxyScene.
            Heap.GameMode = _GameMode.Single; // Если _GameMode = none, то появились бы проблемы с пушки и звуком.

            Heap.menu = _Menu.SingleMenu;
            battleWithBot = false;
            currentBattleType = BattleType.SingleTutorial;
            
            ScenesLoader.instance.LoadSceneFromPrefabs("Tutor");
        }
        //Due to a few screens/scenes, there is only one type of network menu. Therefore I created a simple reloading method for results.
        public static void ReloadResultsInSingle()
        {
            // Does nothing outside Single mode.
            if (Heap.GameMode == _GameMode.Single)
            {
                // Keeps the old entry at index 1 before CreateResultUsers replaces the list, so
                // the Duel and DeathMatch cases can put it back. It stays null when the list is
                // null or empty.
                UserBattleResult userBattleResult = null;

                if (NetworkMenu.BattleResults != null && NetworkMenu.BattleResults.Count > 0)
                {
                    userBattleResult = NetworkMenu.BattleResults[1];
                }

                side = _PlayerSide.SideA;
                // Builds two fresh entries: currentResultUser becomes the new index 0 and
                // opponentResult the new index 1.
                CreateResultUsers(2);
                UserBattleResult opponentResult = NetworkMenu.BattleResults[1];
                // The tutorial is skipped here because its own case below fills the current user.
                if (currentBattleType != BattleType.SingleTutorial)
                    FillCurrentUserResult(side);

                switch (currentBattleType)
                {
                    case BattleType.RadarMissions:
                        // The opponent gets the localized CPU name and id -1, which makes
                        // FillResultUser mark it as a bot. Its level and clan level are copied
                        // from the current user's result, and it has no units.
                        FillResultUser(opponentResult, null,			Localization.Get("battleResultMenu.playerCPU"),		        -1, _PlayerSide.SideB, currentResultUser.user.Level,	          "", currentResultUser.user.ClanLvl, 0);
                        break;
                    case BattleType.EventMission:
                        FillResultUser(opponentResult, null,            Localization.Get("battleResultMenu.playerCPU"), -1, _PlayerSide.SideB, currentResultUser.user.Level, "", currentResultUser.user.ClanLvl, 0);
                        break;
                    
                    case BattleType.AsynchronousPvP:
                        // The opponent's clan name is empty when there is no clan, and its clan
                        // level is 1 when a clan exists and 0 otherwise, whatever that clan's real
                        // level is.
                        string userClanName = opponentUserBattle.userProfile.clan != null ? opponentUserBattle.userProfile.clan.name : string.Empty;
                        int userClanLvl = opponentUserBattle.userProfile.clan == null ? 0 : 1;
                        FillResultUser(opponentResult, null, opponentUserBattle.userProfile.name, -1, _PlayerSide.SideB, opponentUserBattle.userProfile.level, userClanName, userClanLvl, 0);
                        break;
                    case BattleType.SingleCampaign:
                        FillResultUser(opponentResult,  null, Localization.Get("battleResultMenu.playerCPU"), -1, _PlayerSide.SideB, Query.instance.CurrentUser.level, string.Empty, 0, 0);
                        break;

                    case BattleType.SingleTutorial:
                        FillCurrentUserResult(side);
                        FillResultUser(opponentResult, null, Localization.Get("battleResultMenu.playerCPU"), -1, _PlayerSide.SideB, Query.instance.CurrentUser.level, string.Empty, 0, 0);
                        
                        Debug.Log(opponentResult.user.Name);
                        break;

                    case BattleType.Duel:
                    case BattleType.DeathMatch:
                        // Puts back the saved old opponent entry, which can be null if the list
                        // was empty before.
                        NetworkMenu.BattleResults[1] = userBattleResult;
                        break;
                    default:
                        break;
                }
            }
        }

        public static void CreateResultUsers(int playerCount)
        {
            // Replaces the list with playerCount empty entries. First() throws
            // InvalidOperationException when playerCount is 0 or negative.
            NetworkMenu.BattleResults = new List<UserBattleResult>();
            for (int i = 0; i < playerCount; i++)
            {
                NetworkMenu.BattleResults.Add(new UserBattleResult(string.Empty, false));
            }
            currentResultUser = NetworkMenu.BattleResults.First();
        }

        public static void FillCurrentUserResult(_PlayerSide side, bool emptyUnitsList = false)
        {
            // Clan name and level fall back to empty and 0 when the user has no clan. With
            // emptyUnitsList true, or with selectedUnits null, the entry gets no units.
            string userClanName = Query.instance.clan == null ? string.Empty : Query.instance.clan.name;
            int userClanLvl = Query.instance.clan == null ? 0 : Query.instance.clan.level;
            FillResultUser(currentResultUser, emptyUnitsList ? null : selectedUnits, Query.instance.CurrentUser.name, Query.instance.CurrentUser.id, side, Query.instance.CurrentUser.level, userClanName, userClanLvl, Query.instance.CurrentUser.synPVP);
        }

        /// <summary>
        /// Resets the status and rewards and overwrites the user fields. A negative userID sets
        /// IsBot to true; nothing here sets it back to false. Tank ids of 0 are skipped as empty
        /// slots, so [12, 0, 7] gives two unit results, each taken from the hangar unit with that
        /// id and linked back to resultUser through currUser.
        /// </summary>
        public static void FillResultUser(UserBattleResult resultUser, int[] tanks, string name, int userID, _PlayerSide side, int level, string clanName = "", int clanLVL = 0, int synPVP = 0)
        {
            resultUser.user.Name = name;
            resultUser.user.ID = userID;
            resultUser.gameStatus.VictoryStatus = GameEndStatus.None;
            resultUser.reward.Exp = 0;
            resultUser.reward.Money = 0;
            resultUser.reward.Rating = 0;
            resultUser.user.Side = side;
            resultUser.user.Level = level;
            resultUser.units.Clear();
            resultUser.user.ClanName = clanName;
            resultUser.user.ClanLvl = clanLVL;
            resultUser.user.SyncPVPBattles = synPVP;
            if (userID < 0)
            {
                resultUser.user.IsBot = true;
            }
            if (tanks == null)
            {
                resultUser.units.Clear();
            }
            else
            {
                for (int i = 0; i < tanks.Length; i++)
                {
                    if (tanks[i] == 0)
                    {
                        continue;
                    }
                    // The hangar unit returned for the id is used directly to build the unit's
                    // name, HP, shell counts, type, stats and power.
                    HangarUnit unit = Query.instance.GetHangarUnitByID(tanks[i]);
                    UnitBattleResult tankResult = new UnitBattleResult(unit.GetName(), unit.id, unit.GetHp(), unit.GetBaseMaxHp(), unit.shell_num, unit.extra_shell_num, 0, 0, 0, 0, 0, 0, 0, 0, unit.unit.type, unit.unit.id, unit.GetJSONStats(), unit.power);
                    tankResult.currUser = resultUser;
                    resultUser.units.Add(tankResult);
                }
            }
        }

        public static bool NoOneUsersStay()
        {
            // Returns false as soon as one non-bot entry has neither disconnected nor
            // force-exited. It returns true when every human has left, and also when all entries
            // are bots or the list is empty.
            foreach (var r in NetworkMenu.BattleResults)
            {
                if (!r.user.IsBot && !r.gameStatus.Disconnected && !r.gameStatus.ForceExit)
                {
                    return false;
                }
            }

            return true;
        }

        public static int RealPlayersInResultCount()
        {
            // Counts the entries not marked as bots.
            int realPlayers = 0;
            foreach (var result in NetworkMenu.BattleResults)
            {
                if (!result.user.IsBot)
                {
                    realPlayers++;
                }
            }

            return realPlayers;
        }

        public static double GetTime()
        {
            // In Multi mode it uses Photon's network time, otherwise Unity's Time.time; callers
            // should not mix the two values.
            return GameMode == _GameMode.Multi ? PhotonNetwork.time : Time.time;
        }

        /// <summary>
        /// Sorts the hangar by power, highest first, and adds up the first count units. With powers
        /// 50, 80 and 30 and count 2 the result is 80 + 50 = 130. With fewer units than count all
        /// of them are added, and count 0 gives 0.
        /// </summary>
        public static int GetSummPowerMostPowerfulTanks(int count = 5)
        {
            int sumPower = 0;

            HangarUnit[] hangarUnits = Query.instance.GetHangar();
            List<HangarUnit> bestTanks = hangarUnits.OrderByDescending(o => o.power).ToList();
            for (int i = 0; i < Mathf.Min(bestTanks.Count, count); i++)
            {
                sumPower += bestTanks[i].power;
            }

            return sumPower;
        }

        private static int _sumBasePower = 0;

        public static int SumBasePower
        {
            set
            {
                _sumBasePower = value;
            }
            get
            {
                return _sumBasePower;
            }
        }

        private static MissionActions missionActions;
        public static MissionActions MissionActions
        {
            get { return missionActions; }
            set { missionActions = value; }
        }

        public static string VK_LINK
        {
            get
            {
                // The link text is read from localization on every access, so it follows the
                // current language; the same holds for the four properties below.
                return Localization.Get("general.vkLink");
            }
        }

        public static string FB_LINK
        {
            get
            {
                return Localization.Get("general.facebookLink");
            }
        }

        public static string TW_LINK
        {
            get
            {
                return Localization.Get("general.twitterLink");
            }
        }

        public static string OK_LINK
        {
            get
            {
                return Localization.Get("general.OkLink");
            }
        }

        public static string FORUM_LINK
        {
            get
            {
                return Localization.Get("general.forumLink");
            }
        }

        // save and load tank IDs for {mode}

        public static void SaveTankSelectionToDevice(int[] tankIds, BattleType battleType)
        {
            // Joins the ids with commas; null saves an empty string. The key is GAME_NAME +
            // "_mode_" + the enum name + "_selected_units", so each BattleType keeps its own
            // selection.
            string ids = string.Empty;
            if (tankIds != null)
            {
                foreach (int unitId in tankIds)
                {
                    if (ids != string.Empty)
                        ids = ids + ",";
                    ids = ids + unitId;

                }
            }

            PlayerPrefs.SetString(GAME_NAME + "_mode_" + battleType.ToString() + "_selected_units", ids);
        }
        public static int[] GetTankSelectionFromDevice(BattleType battleType)
        {
            // Unlike the selectedUnits getter, this never returns null. It returns
            // SelectionUnits.MAX_SLOTS_COUNT entries, all 0 when nothing is saved, and otherwise
            // fills them from index 0 in saved order.
            Debug.Log("Getting tanks from device for mode: " + battleType);

            int[] savedUnits = new int[SelectionUnits.MAX_SLOTS_COUNT];
            string str = PlayerPrefs.GetString(GAME_NAME + "_mode_" + battleType.ToString() + "_selected_units");

            if (!string.IsNullOrEmpty(str))
            {
                string[] items = str.Split(',');
                int i = 0;

                foreach (string item in items)
                {
                    savedUnits[i] = Int32.Parse(item);

                    i++;
                }
            }

            return savedUnits;
        }

        public static void ClearSavedTankData()
        {
            // Deletes the key for every value of BattleType, None included, built the same way as
            // in the save and load methods.
            foreach (BattleType battleType in Enum.GetValues(typeof(BattleType)))
            {
                PlayerPrefs.DeleteKey(GAME_NAME + "_mode_" + battleType.ToString() + "_selected_units");
            }
        }

        public static void SavePowerupSelectionToDevice(int[] powerUpIds)
        {
            string ids = string.Empty;
            if (powerUpIds != null)
            {
                foreach (int unitId in powerUpIds)
                {
                    if (ids != string.Empty)
                        ids = ids + ",";
                    ids = ids + unitId;

                }
            }

            // One key for power-ups across all modes, unlike tank selections, which have one key
            // per mode.
            PlayerPrefs.SetString(GAME_NAME + "_selected_powerups", ids);
        }

        public static int[] GetPowerupSelectionFromDevice()
        {
            // The array size is the literal 3, which equals MAX_POWERUPS_SLOTS_COUNT; changing one
            // does not change the other.
            int[] savedPowerUps = new int[3];
            string str = PlayerPrefs.GetString(GAME_NAME + "_selected_powerups");

            if (!string.IsNullOrEmpty(str))
            {
                string[] items = str.Split(',');
                int i = 0;

                foreach (string item in items)
                {
                    savedPowerUps[i] = Int32.Parse(item);
                    
                    i++;
                }
            }

            return savedPowerUps;
        }

        public static void ClearSavedPowerUpData()
        {
            PlayerPrefs.DeleteKey(GAME_NAME + "_selected_powerups");
        }

        /// <summary>
        /// Twelve rows by four columns, read as [medal, wound state]. Rows follow the order of the
        /// trailing names and columns follow the header line, so a new row has to go in the
        /// matching position.
        /// </summary>
        public static float[,] medalValues = new float[,] { 
              // heavily wounded, durably wounded, lightly wounded, healthy
            {       0,      0,      0,      0}, // MEDAL_NONE
                                                        { 9,    5,      4,      3}, //MEDAL_BERSERK
                                                        { 10,   0.3f,   0.2f,   0.1f }, //MEDAL_BULLET_CATCHER,
                                                        { 8,    7,      5,      3}, //MEDAL_SAMOBYTNOST,
                                                        { 4,    3,      1.5f,   0.6f }, //MEDAL_TANKDESTROYER,
                                                        { 7,    1,      0.85f,  0.7f }, //MEDAL_ATTACK_ON_BASE,
                                                        { 6,    0.5f,   0.4f,   0.2f }, //MEDAL_DEFFENSE_OF_BASE,
                                                        { 5,    5,      4,      2 }, //MEDAL_ATTACK_ON_HEADQUARTERS,
                                                        { 4,    1,      0.7f,   0.5f }, //MEDAL_DEFFENSE_OF_HEADQUARTERS,
                                                        { 4,    -1,     5,      4 }, //MEDAL_AIRDEFENSE
                                                        { 4,    -1,     -1,     500 }, //MEDAL_FORCE_EXIT - 500 is added to grant some exp from healthy tanks
                                                        { 7,    -1,     6,      4 } //MEDAL_BOTDESTROYER
        };
        /// <summary>
        /// Six rows by three columns, one row per hit kind named in the trailing comments.
        /// </summary>
        public static float[,] woundsTypeChance = new float[,]{ 
            { 80f, 15f, 5f 
            }, //TOP_DOWN_HIT, // (ru)сверху 70% подслоя
            { 95, 0f, 5f }, //LIDER_HIT, // (ru)Лидирующий
            { 80f, 15f, 5f }, //BOTTOM // (ru)51-00% сбоку
            { 72f, 20f, 8f }, //MIDDLE // (ru)26-50%сбоку
            { 90f, 30f, 10f }, //TOP // (ru)0-25%сбоку
            { 90f, 30f, 10f }, //FRONT
            };

        /// <summary>
        /// Same six-by-three layout as woundsTypeChance, and every row currently holds 1, 3 and 5.
        /// </summary>
        public static int[,] woundsDisableCount = new int[,]{ 
            { 1, 3, 5 
            }, //TOP_DOWN_HIT, // (ru)сверху 70% подслоя
            { 1, 3, 5 }, //LIDER_HIT, // (ru)Лидирующий
            { 1, 3, 5 }, //BOTTOM // (ru)51-00% сбоку
            { 1, 3, 5 }, //MIDDLE // (ru)26-50%сбоку
            { 1, 3, 5 }, //TOP // (ru)0-25%сбоку
            { 1, 3, 5 }, //FRONT
            };
    }
}
