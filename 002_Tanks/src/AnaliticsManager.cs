/*
 * Sends game events to GameAnalytics as design, resource, business, progression and error events
 * through static methods, and each GameAnalytics call is skipped while SC.IsQA is true. An
 * instance in the scene only matters at startup: Awake sets the ad id, and Start sends the
 * app-start event, loads the tutorial flags and reloads per-mode mission counters from
 * PlayerPrefs. Those counters live in one shared static array. Each time a mission of a mode
 * starts, its counter is bumped and saved, and the new count is sent as the event value.
 * PlayerPrefs flags make some events fire only once per saved profile. Campaign mission ids 1, 2
 * and 4 open and close tutorial progression steps.
 */
using UnityEngine;
using System.Collections.Generic;
using GameAnalyticsSDK;
using Tanks;

public class AnaliticsManager : MonoBehaviour
{
	private static string _GameKey = SC.IsQA ? "YOUR_GAME_KEY" : "YOUR_GAME_KEY";
	private static string _SecretKey = SC.IsQA ? "YOUR_SECRET_KEY" : "YOUR_SECRET_KEY";
	/// <summary>
	/// Indexed by (int)MissionType, so slots 1 to 6 hold the start counts for Campaign through
	/// Arena, and slot 0 (none) is never loaded or reset. Because the array is public and static,
	/// all callers share one set of counts for the session.
	/// </summary>
	public static int[] missionCounters = new int[7];
	private const int DAILY_MISSION = 101;
	private const int PVP_DEATHMATCH_MISSION = 250;
	private const int PVP_DOMINATION_MISSION = 251;
	private const int PVP_BASE_VS_BASE = 252;
	private const int PRACTICE_MISSION = 254;
	private const int RADAR_MISSION_PVE = 240;
	private const int ASYNC_PVP = 245;
	// reporting cases
	private const string PREFS_SYNC_PVP_FIRST_SEARCH = "pvp_first_search";
	/// <summary>
	/// This key and the search key above are prefixes: a battle type is appended to each, so every
	/// type gets its own once-only flag, e.g. "pvp_first_start" + 1 gives "pvp_first_start1".
	/// </summary>
	private const string PREFS_SYNC_PVP_FIRST_START = "pvp_first_start";
	private const string PREFS_RADAR_FIRST_START = "radar_first_start";
	public static string AdAppId = SC.IsQA ? "YOUR_AD_APP_ID_IOS" : "YOUR_AD_APP_ID_IOS";
	public static string AdAppIdIOS = "YOUR_AD_APP_ID_IOS";
	public static string AdAppIdAndroid = "YOUR_AD_APP_ID_ANDROID";
	
	/// <summary>
	/// AppStart loads this from PlayerPrefs and TutorialComplete also sets it. The placement checks
	/// below need this flag and firstMissionComplete both to be true.
	/// </summary>
	public static bool tutorialComplete = false;
	public static bool firstMissionComplete = false;

	/// <summary>
	/// Runs before Start and overwrites whatever the static initializer picked, so from here on
	/// AdAppId holds the Android id whether or not SC.IsQA is set.
	/// </summary>
	private void Awake()
	{
		AdAppId =  AdAppIdAndroid;
	}

    public enum SpecialOfferType
    {
        none = 0,
        gold_pack,
        elite_pack,
        begginer_pack
    }

	/// <summary>
	/// The member name becomes the prefix of the item type in Sell, DisassembleTank and SellTank,
	/// e.g. crew with info "x" gives "crew-x".
	/// </summary>
	public enum _TypeOfGoods
	{
		tank = 0,
		crew,
		ammo,
		powerup,
		item
	}
	
	/// <summary>
	/// The numeric values double as indexes into missionCounters, and the names form the
	/// PlayerPrefs key suffix, e.g. "missionCounter-Radar". Renaming or reordering members would
	/// load saved counts into the wrong modes or lose them.
	/// </summary>
	public enum MissionType
	{
		none = 0,
		Campaign, //1
		Radar, //2
		Deathmatch, //3
		Domination, //4
		Basevsbase, //5
		Arena //6
	}
	
	/// <summary>
	/// The member name is appended to the TankChange event id and to the ResChangeTank item type,
	/// e.g. "evolve-PLUS_CLASS tier-3".
	/// </summary>
	public enum EvolveType
	{
		none = 0,
		MINUS_CLASS,
		SAME_CLASS,
		PLUS_CLASS,
		PLUS_MORE_CLASS
	}

    /// <summary>
    /// The counters must be loaded here before any start event bumps them. A start reported before
    /// this runs counts up from whatever the array holds and saves that value over the stored one.
    /// </summary>
    void Start()
    {
		AppStart();
		
		// Starts at 1 to skip none. A missing key leaves the slot unchanged, which is 0 on a fresh
		// launch.
		for(int i=1;i<7;i++)
		{
			if(PlayerPrefs.HasKey("missionCounter-"+(MissionType)i))
			{
				missionCounters[i] = PlayerPrefs.GetInt("missionCounter-"+(MissionType)i);
			}
		}
    }
	
	/// <summary>
	/// Zeroes both the in-memory slot and the saved value of every mode from Campaign to Arena, so
	/// the next start of any mode reports 1.
	/// </summary>
	public static void ResetCounters()
	{
		for(int i=1;i<7;i++)
		{
			missionCounters[i] = 0;
			PlayerPrefs.SetInt("missionCounter-"+(MissionType)i, 0);
		}
	}

	/// <summary>
	/// Increments the slot, writes it back under the same key that Start reads, and returns the new
	/// value. Callers only invoke it inside their !SC.IsQA branch, so QA builds never advance or
	/// save counters. Example: a saved Radar count of 4 becomes 5, and 5 is sent.
	/// </summary>
	private static int UpdateCounter( MissionType mt )
	{
		string counterPrefsName = "missionCounter-" + mt;
		missionCounters[(int)mt]++;
		PlayerPrefs.SetInt(counterPrefsName, missionCounters[(int)mt]);
		
		return missionCounters[(int)mt];
	}

    public static void OnAdAvailabilityChange(bool available, string zoneIdChanged)
    {
        if (available)
        {
        }
    }
    public static void UpdateResource(bool success, string currencyName, int currencyAwarded)
    {
        Debug.Log("OnV4VCResult WAS JUST TRIGGERED.");

        if (success)
        {
            Debug.Log("Was Successful: " + currencyAwarded + currencyName);
        }

        Debug.Log("--------------------------------");
    }
	/// <summary>
	/// Called from Start. Both flags only ever go from false to true here; a saved 0 or a missing
	/// key leaves an earlier true untouched.
	/// </summary>
	public static void AppStart()
	{
		if (!SC.IsQA)
		{
		  GameAnalyticsSDK.GameAnalytics.NewDesignEvent("app:app_start");
		}

        if (PlayerPrefs.GetInt("tutorial_complete") == 1)
        {
            tutorialComplete = true;
        }

        if (PlayerPrefs.GetInt("first_mission_complete") == 1)
        {
            firstMissionComplete = true;
        }
	}

	public static void StartSession()
	{
        if (!SC.IsQA)
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("app:session_start");
	}

    public static void StopSession()
    {
        if (!SC.IsQA)
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("app:session_stop");
    }

    public static void SendDeviceInformation()
    {
    }

	public static void RevenueTracking(int value)
	{
	}

    public static void IAPSuccess(string productID, int qnty, string USDcents)
    {
    }

	/// <summary>
	/// Saves the flag so that later AppStart calls restore it, and sets the static at once so the
	/// placement checks see it in the same session.
	/// </summary>
	public static void TutorialComplete()
	{
        Debug.Log("Tutorial_complete");


        PlayerPrefs.SetInt("tutorial_complete", 1);

        tutorialComplete = true;

		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:tutorial_complete");
	}

    /// <summary>
    /// The mode and map go into the event id, e.g. Radar on map "m1" gives
    /// "prog:mission_start_unique:Radar:m1".
    /// </summary>
    public static void MissionFirstRun(string mapname, MissionType mt)
	{
        if (!SC.IsQA)
		    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:mission_start_unique:" + mt + ":" + mapname);
	}

    /// <summary>
    /// Fires the unique-start event only the first time this mission and difficulty pair runs. The
    /// flag is set to 1 immediately after it is read, so every later call finds 1 and sends
    /// nothing.
    /// </summary>
    private static void RadarFirstRun(int mission_id, int missionDiff)
    {
        // The key joins mission id and difficulty, e.g. mission 3 at difficulty 2 reads
        // "radar_first_start_3_2", with 0 as the default when the key is absent.
        bool first = PlayerPrefs.GetInt("radar_first_start_" + mission_id + "_" + missionDiff, 0) == 0;
        PlayerPrefs.SetInt("radar_first_start_" + mission_id + "_" + missionDiff, 1);
        if (first) MissionFirstRun(Heap.currentMapName, MissionType.Radar);
    }

    /// <summary>
    /// Works like RadarFirstRun, but the key holds only the type number, and the event always names
    /// Deathmatch whatever type is passed.
    /// </summary>
    private static void SyncPVPFirstRun(int type, int mission_id)
    {
        bool first = PlayerPrefs.GetInt(PREFS_SYNC_PVP_FIRST_START+type, 0) == 0;
        PlayerPrefs.SetInt(PREFS_SYNC_PVP_FIRST_START + type, 1);
        if (first) MissionFirstRun(Heap.currentMapName, MissionType.Deathmatch);
    }

    /// <summary>
    /// Opens tutorial progression steps that MissionComplete closes for the same ids. Any other id
    /// does nothing here.
    /// </summary>
    private static void MissionStart(int mission_id)
    {
        if (mission_id == 2)
            TutorialStartStep("tutorial_second_mission");
        if (mission_id == 4)
            TutorialStartStep("tutorial_fourth_mission");
    }

    /// <summary>
    /// The order is: the counted campaign design event, then the tutorial step for mission 2 or 4,
    /// then the campaign progression start under the episode name. The counter is bumped only when
    /// the design event is sent.
    /// </summary>
    public static void EpisodeStart(int mission_id, string episodeName)
    {
        if (!SC.IsQA)
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:mission_start:campaign:" + episodeName, UpdateCounter( MissionType.Campaign ));

        MissionStart(mission_id);
        ProgressionCampaignStart(episodeName);
    }

	/// <summary>
	/// Mirrors EpisodeStart: a design event, then closing any tutorial step for the mission id,
	/// then completing the campaign progression for the same episode name.
	/// </summary>
	public static void EpisodeComplete(int mission_id, string episodeName)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:mission_complete:campaign:"+episodeName);

        MissionComplete(mission_id);
        ProgressionCampaignStop(episodeName);
	}

    public static void EpisodeFailed(int mission_id, string episodeName)
    {
        if (!SC.IsQA)
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:mission_failed:campaign:" + episodeName);
    }


	/// <summary>
	/// The mission id travels as the event value, not in the id, so every failure shares the one
	/// event id that ends with a hyphen.
	/// </summary>
	public static void MissionFail(int mission_id)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:mission_failed-", mission_id);
	}

	public static void MissionDraw(int mission_id)
	{
        if (!SC.IsQA)
		    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:mission_draw-", mission_id);
	}

	/// <summary>
	/// Mission 1 closes the first tutorial step and saves first_mission_complete. The static
	/// firstMissionComplete is not touched here; it only becomes true when AppStart next reads the
	/// saved flag.
	/// </summary>
	static void MissionComplete(int mission_id)
	{
		if(mission_id == 1)
        {
			TutorialStopStep("tutorial_first_mission");
            PlayerPrefs.SetInt("first_mission_complete", 1);
        }


        if (mission_id == 2)
            TutorialStopStep("tutorial_second_mission");

        if (mission_id == 4)
        {
            TutorialStopStep("tutorial_fourth_mission");
            // Closing the fourth-mission step comes first, then the whole tutorial is marked done,
            // saved and reported.
            TutorialComplete();
        }
	}

	public static void CampaignComplete(int campNum)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:campaign_complete-", campNum);
	}

    /// <summary>
    /// Whether this is the first search for the type comes from a PlayerPrefs flag keyed by the
    /// BattleType name, e.g. "pvp_first_searchDeathMatch". The flag is set right after it is read,
    /// so only the first search per type can report.
    /// </summary>
    public static void EnterPVP(int lvl, bool firstRun, BattleType type)
    {
        firstRun = PlayerPrefs.GetInt(PREFS_SYNC_PVP_FIRST_SEARCH + type, 0) == 0;
        PlayerPrefs.SetInt(PREFS_SYNC_PVP_FIRST_SEARCH + type, 1);

        // Only DeathMatch, AsynchronousPvP and Tournament have a branch. A first search of any
        // other type still sets its flag but sends nothing.
        if (firstRun)
        {
            if (type == BattleType.DeathMatch)
            {
                if (!SC.IsQA)
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:pvp:search:PVP_DEATHMATCH_MISSION-" + Heap.currentMapName, lvl);
            }
            else if (type == BattleType.AsynchronousPvP)
            {
                if (!SC.IsQA)
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:pvp:search:PVP_DOMINATION_MISSION-" + Heap.currentMapName, lvl);
            }
            else if (type == BattleType.Tournament)
            {
                if (!SC.IsQA)
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:pvp:search:PVP_BASE_VS_BASE-" + Heap.currentMapName, lvl);
            }
        }
    }

	/// <summary>
	/// The current user's level is sent as the event value and the event id is fixed, so the map
	/// name is not part of this event.
	/// </summary>
	public static void StartPVPWithBot()
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:pvp:botfight_start:deathmatch",  Query.instance.CurrentUser.level);
	}

    // The PvP battles RTMScreen reports at their start, numbered as StartPVPbattle reads them (EnterPVP
    // logs a tournament as base vs base and an asynchronous battle as domination).
    public enum PVPBattleType
    {
        Deathmatch = 1,
        Asynchro = 2,
        Tournament = 3
    }

    /// <summary>
    /// Casting to int sends enum callers through the same branches as numeric callers. The enum
    /// only has values 1 to 3, so the arena branch can only be reached with a raw 4.
    /// </summary>
    public static void StartPVPbattle(PVPBattleType type)
    {
        StartPVPbattle((int)type);
    }

    //1 sync  2 async  3 basevsbase  4 arena
    public static void StartPVPbattle(int type)
    {
        // Each mode bumps its own counter and sends the new count as the value, e.g. the third
        // deathmatch start sends 3. A type outside 1 to 4 sends nothing and bumps no counter.
        if (type == 1)
        {
            if (!SC.IsQA)
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:mission_start:deathmatch:" + Heap.currentMapName, UpdateCounter(MissionType.Deathmatch));
        }
        else if (type == 2)
        {
            if (!SC.IsQA)
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:mission_start:domination:" + Heap.currentMapName, UpdateCounter(MissionType.Domination));
        }
        else if (type == 3)
        {
            if (!SC.IsQA)
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:mission_start:basevsbase:" + Heap.currentMapName, UpdateCounter(MissionType.Basevsbase));
        }
        else if (type == 4)
        {
            if (!SC.IsQA)
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:mission_start:arena:" + Heap.currentMapName, UpdateCounter(MissionType.Arena));
        }
    }

	//1 sync  2 async  3 basevsbase  4 arena
	public static void WinPVPBattle(int type)
	{
	    // Uses the same 1 to 4 mapping as StartPVPbattle but sends no value and bumps no counter.
	    // Other numbers send nothing.
	    if (type == 1)
	    {
	        if (!SC.IsQA)
	            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:mission_complete:deathmatch:" + Heap.currentMapName);
	    }
	    else if (type == 2)
	    {
	        if (!SC.IsQA)
	            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:mission_complete:domination:" + Heap.currentMapName);
	    }
	    else if (type == 3)
	    {
	        if (!SC.IsQA)
	            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:mission_complete:basevsbase:" + Heap.currentMapName);
	    }
	    else if (type == 4)
	    {
	        if (!SC.IsQA)
	            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:mission_complete:arena:" + Heap.currentMapName);
	    }
	}
		
	//1 sync  2 async  3 basevsbase  4 arena
	public static void LosePVPBattle(int type)
	{
	    // Same mapping and no counter. The "mission_failed" event names match the ones used for
	    // campaign and radar failures.
	    if (type == 1)
	    {
	        if (!SC.IsQA)
	            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:mission_failed:deathmatch:" + Heap.currentMapName);
	    }
	    else if (type == 2)
	    {
	        if (!SC.IsQA)
	            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:mission_failed:domination:" + Heap.currentMapName);
	    }
	    else if (type == 3)
	    {
	        if (!SC.IsQA)
	            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:mission_failed:basevsbase:" + Heap.currentMapName);
	    }
	    else if (type == 4)
	    {
	        if (!SC.IsQA)
	            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:mission_failed:arena:" + Heap.currentMapName);
	    }
	}
	
	//1 sync  2 async  3 basevsbase  4 arena
	public static void DrawPVPBattle(int type)
	{
		// A draw is reported as "mission_tied". Numbers outside 1 to 4 are ignored.
		if(type == 1)
		{
            if (!SC.IsQA)
			    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:mission_tied:deathmatch:"+Heap.currentMapName);
		}
		else if(type == 2)
		{
            if (!SC.IsQA)
			    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:mission_tied:domination:"+Heap.currentMapName);
		}
		else if(type == 3)
		{
            if (!SC.IsQA)
			    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:mission_tied:basevsbase:"+Heap.currentMapName);
		}
		else if(type == 4)
		{
            if (!SC.IsQA)
			    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:mission_tied:arena:"+Heap.currentMapName);
		}
	}

    /// <summary>
    /// The unique first-run check happens before the counted start event, so the first run of a
    /// mission and difficulty sends both events.
    /// </summary>
    public static void RadarMissionStart(int mission_id, int missionDiff)
    {
        RadarFirstRun(mission_id, missionDiff);
        if (!SC.IsQA)
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:mission_start:radar:" + Heap.currentMapName, UpdateCounter(MissionType.Radar));
    }

    /// <summary>
    /// The event id holds only the current map name, so radar completions are grouped by map, not
    /// by mission or difficulty.
    /// </summary>
    public static void RadarMissionComplete(int mission_id, int missionDiff, bool pvp)
    {
        if (!SC.IsQA)
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:mission_complete:radar:" + Heap.currentMapName);
    }

    public static void RadarMissionFail(int mission_id, int missionDiff, bool pvp)
    {
        if (!SC.IsQA)
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:mission_failed:radar:" + Heap.currentMapName);
    }

    public static void ShowPlacement(string placement)
    {
    }

    public static void BankLaunchPlacement()
    {
        if (tutorialComplete && firstMissionComplete)
        {
        }
    }

    public static void GameLaunchPlacement()
    {
        if (tutorialComplete && firstMissionComplete && Application.loadedLevelName == "MainScene")
        {
        }
    }
    public static void StoreLaunchPlacement()
    {
        if (tutorialComplete && firstMissionComplete)
        {
        }
    }
    public static void MissionCompletePlacement()
    {
    }

	public static void BuyTank(int premium, string tankName, int playerLvl)
	{
		if(premium == 2)
		{
		}
		if(premium == 1)
		{
		}
	}

	/// <summary>
	/// The quest id goes into the event id and parts is the value. CompletePvPQuest and
	/// CancelPvPQuest build the same shape with ":complete" and ":cancel", so the three events line
	/// up per quest.
	/// </summary>
	public static void GetPvPQuest(int playerlvl, int questId, int parts)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:pvp_missions:" + questId + ":start", parts);
	}

	public static void CompletePvPQuest(int playerlvl, int questId, int parts)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:pvp_missions:" + questId + ":complete", parts);
	}

	public static void CancelPvPQuest(int playerlvl, int questId, int parts)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:pvp_missions:" + questId + ":cancel", parts);
	}
	/// <summary>
	/// The currency choice picks the prefix ("premium_goods" for gold, "research_goods" otherwise).
	/// Crew level and player level go into the id, and count is the value, e.g.
	/// "premium_goods:crew_reset_skills:level-2_plvl-10_for-" with value 1.
	/// </summary>
	public static void ResetSkills(bool byGold, int lvl, int playerLvl, int count)
	{
		if(byGold)
		{
            if (!SC.IsQA)
			    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("premium_goods:crew_reset_skills:level-" + lvl + "_plvl-" + playerLvl + "_for-", count);
		}
		else
		{
            if (!SC.IsQA)
			    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("research_goods:crew_reset_skills:level-" + lvl + "_plvl-" + playerLvl + "_for-", count);
		}
	}

    /// <summary>
    /// The player level goes into the event id and power is the value. Win and defeat use the same
    /// shape so the three can be compared per level.
    /// </summary>
    public static void ArenaBattleStart(int playerLvl, int power)
    {
        if (!SC.IsQA)
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:arena:_battle:start:" + playerLvl, power);
    }

    public static void ArenaBattleWin(int playerLvl, int power)
    {
        if (!SC.IsQA)
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:arena:_battle:win:" + playerLvl, power);
    }

    public static void ArenaBattleDefeat(int playerLvl, int power)
    {
        if (!SC.IsQA)
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:arena:_battle:defeat:" + playerLvl, power);
    }

	/// <summary>
	/// The Parts sink for the upgrade is sent first, then the design event that carries the tier,
	/// tank name and upgrade type in its id.
	/// </summary>
	public static void TankUpgrade(UpgradeType type, int tankTier, int amount, string tankName)
	{
        ResUpgradeTank(amount, tankTier);
        if (!SC.IsQA)
		    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("tank_evolve:upgrade:"+tankTier+"-"+tankName+":"+type);
	}
	
    public static void TankModify(int tankTier, string tankName, int power, List<Bonus> req)
	{
        // Only Gold and Money bonuses are kept, and each one is sent as a separate Money sink.
        // Example: Gold 50, Money 200 and Parts 10 give two sinks of 50 and 200 under "Money"; the
        // Parts entry is dropped.
        List<Bonus> moneyReq = req.FindAll(a => a.type == BonusType.Gold || a.type == BonusType.Money);
        
        foreach(Bonus b in moneyReq)
            ResModifyTank(b.num, tankTier);
        
        if (!SC.IsQA)
           GameAnalyticsSDK.GameAnalytics.NewDesignEvent("tank_evolve:modify:" + tankTier + "-" + tankName, power);
    }

	/// <summary>
	/// Filters the same way as TankModify, but tags each sink with the evolve type. The design
	/// event shares the "tank_evolve:modify:" prefix and adds ":" and the type name.
	/// </summary>
	public static void TankChange(int tankTier, string tankName, int power, EvolveType typeV, List<Bonus> req)
	{
        List<Bonus> moneyReq = req.FindAll(a => a.type == BonusType.Gold || a.type == BonusType.Money);
        
        foreach(Bonus b in moneyReq)
            ResChangeTank(b.num, tankTier, typeV);
        
        if (!SC.IsQA)
		    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("tank_evolve:modify:"+tankTier+"-"+tankName+":"+typeV, power);
	}

	public static void FriendInvite(int friendNumber)
	{
        if (!SC.IsQA)
		    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("acquisition:friend_invite", friendNumber);
	}

	/// <summary>
	/// A true value is reported as the player opening the offer themselves, false as the offer
	/// shown at login.
	/// </summary>
	public static void SpecialOffer( bool self )
	{
        if(self)
        {
            if (!SC.IsQA)
			    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("special:open_special:self");
		}
		else
		{
			if (!SC.IsQA)
			    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("special:open_special:login");
		}
	}

	public static void SpecialOfferUse(string offerCode)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("special:buy_special:" + offerCode);
	}

	/// <summary>
	/// Reads the reward kind that AdManager currently holds. Only scanattempt and fuel send an
	/// event; any other value sends nothing.
	/// </summary>
	public static void EventAdvertisement()
	{
        if (AdManager.reward == AdManager.AdRewardType.scanattempt)
		{
            if (!SC.IsQA)
			   GameAnalyticsSDK.GameAnalytics.NewDesignEvent("advertisement:scan");
		}
        if (AdManager.reward == AdManager.AdRewardType.fuel)
		{
			if(!SC.IsQA)
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("advertisement:fuel");
		}
	}

	/// <summary>
	/// Sends a design event for the new tier and a Money sink under "crew"; both carry count as
	/// their amount.
	/// </summary>
	public static void RaiseCrew(int tier, int playerLvl, int count)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("prog:crew:tier_up:new_tier-"+tier, count);
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Money", count, "crew", "");
	}

	public static void LevelUpCrew(int lvl, int playerLvl, int count)
	{
	}

	/// <summary>
	/// Three Source events under "Registration", one each for Money, Gold and Parts, with the
	/// starting amounts.
	/// </summary>
	public static void ResStartGame(int money, int parts, int gold)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Money", money, "general", "Registration" );
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Gold", gold, "general", "Registration" );
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Parts", parts, "general", "Registration" );
	}

	/// <summary>
	/// Sends one Source event per bonus, using the BonusType name as the currency. An empty array
	/// sends nothing.
	/// </summary>
	public static void ResDailyReward(Bonus[] bonuses, int index, int level)
	{
		foreach(Bonus b in bonuses)
		{
			if(!SC.IsQA)
				GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, b.type.ToString(), b.num, "general", "dailyreward_index-"+index+" level-"+level);
		}
	}

	public static void ResGatherResources(int amount)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Money", amount, "base", "gather_market");
	}
	
	static void ResUpgradeTank(int amount, int tier)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Parts", amount, "vehicle", "upgrade_tier-"+tier);
	}

	/// <summary>
	/// This is a Parts source, unlike the Parts sink in ResUpgradeTank, so a reset is recorded as
	/// parts coming back.
	/// </summary>
	public static void ResResetTank(int amount, int tier)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Parts", amount, "vehicle", "reset_tier-"+tier);
	}

	public static void ResBuyZone(int amount, int zoneId)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Gold", amount, "BuyZone", "zone-"+zoneId);
	}

	static void ResModifyTank(int amount, int tier)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Money", amount, "vehicle", "modify_tier-"+tier);
	}
	
	static void ResChangeTank(int amount, int tier, EvolveType tankV)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Money", amount, "vehicle", "evolve-"+tankV+" tier-"+tier);
	}

	/// <summary>
	/// Always records a fixed 5 Gold source. The TuneAnalitics event sits outside the SC.IsQA
	/// check, so QA builds still send it.
	/// </summary>
	public static void ResBuyBeginnerPack()
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Gold", 5, "res_shop", "offer-beginner_pack");
		
		TuneAnalitics.NewEvent("offer", "offer-beginner_pack", "1");
	}
	
	public static void ResGoldBuy(int amount, string bundle_id)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Gold", amount, "res_shop", "resource-"+bundle_id);
	}

	/// <summary>
	/// Sends two events for one purchase: the gold spent as a sink, then the bought resource as a
	/// source, both tagged with the bundle id.
	/// </summary>
	public static void ResResourceBuy(int goldAmount, string bundle_id, BonusType res, int resAmount)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Gold", goldAmount, "res_shop", "resource-"+bundle_id);
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, res.ToString(), resAmount, "res_shop", "resource-"+bundle_id);
	}

	/// <summary>
	/// Same pair of events as ResResourceBuy, but with the fixed item id "resource-instant_buy"
	/// instead of a bundle id.
	/// </summary>
	public static void ResResourceInstantBuy(int goldAmount, BonusType res, int resAmount)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Gold", goldAmount, "res_shop", "resource-instant_buy");
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, res.ToString(), resAmount, "res_shop", "resource-instant_buy");
	}

	public static void ResSpecialBuy(string bundle_id, int amount)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Gold", amount, "res_shop", "resource-"+bundle_id);
	}

	public static void ResResourceSpecialBuy(int goldAmount, string bundle_id, BonusType res, int resAmount)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Gold", goldAmount, "res_shop", "resource-"+bundle_id);
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, res.ToString(), resAmount, "res_shop", "resource-"+bundle_id);
	}

	public static void ResTankSpecialBuy(int tier, int goldAmount)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Gold", goldAmount, "res_shop", "offer-vehicle-tier-"+tier);
	}

	public static void SpeedUpNewQuest(int goldAmount)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Gold", goldAmount, "quest", "quest_speedup");
	}

	public static void ChooseNewQuest(int goldAmount)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Gold", goldAmount, "quest", "quest_choose");
	}
	
	public static void CancelQuestByGold(int goldAmount)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Gold", goldAmount, "quest", "quest_cancel");
	}

	public static void ResQuestComplete(int amount, BonusType res, string quest)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, res.ToString(), amount, "quest", "quest_complete-" + quest);
	}

	/// <summary>
	/// A gold price of zero or less means the item was paid with money. Example: gold 0 and money
	/// 300 sends Money 300; gold 5 and money 300 sends Gold 5.
	/// </summary>
	public static void BuyMarketItem(MarketType marketType, int itemId, int gold, int money)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, gold <= 0 ? "Money" : "Gold", gold <= 0 ? (float)money : (float)gold, "shop", "item-" + itemId);
	}

	/// <summary>
	/// The premium flag decides the currency: Gold when true, Money otherwise. The amount is count
	/// in both cases.
	/// </summary>
	public static void BuyPowerUp(int playerlvl, int count, string powerupId, bool premium)
	{
		if(premium)
		{
			if(!SC.IsQA)
				GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Gold", count, "shop", "powerup-"+powerupId);
		}
		else
		{
			if(!SC.IsQA)
				GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Money", count, "shop", "powerup-"+powerupId);
		}
	}

	public static void BuyNewPowerUpSlot(int count, int powerupSlot)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Gold", count, "shop", "powerup_slot");
	}

	/// <summary>
	/// Type 0 sends a Money sink and type 1 a Gold sink, both of count. Type 2 always sends 1
	/// "Order" whatever count is. Any other type sends nothing.
	/// </summary>
	public static void BuyNewReinforcement(int type, int tier, int count, string id_reinforcement)
	{
		if(type == 0)
		{
			if(!SC.IsQA)
				GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Money", count, "shop", "reinforcement-"+id_reinforcement);
		}
		if(type == 1)
		{
			if(!SC.IsQA)
				GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Gold", count, "shop", "reinforcement-"+id_reinforcement);
		}
		if(type == 2)
		{
			if(!SC.IsQA)
				GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Order", 1, "shop", "reinforcement-"+id_reinforcement);
		}
	}

	public static void ResHealCrew(int money, WoundType wType)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Money", money, "crew", "heal-"+wType.ToString());
	}

	/// <summary>
	/// Sends a design event with the level as value, then a Money sink. The item id is built with
	/// no separators between parts, e.g. zone 3, type 1, level 2 gives "build-zone-3type-1lvl-2".
	/// </summary>
	public static void BuildBuilding(int zone, int type, int lvl, int count)
	{
        if (!SC.IsQA)
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("build:build_start:" + zone, lvl);
        if (!SC.IsQA)
            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Money", count, "base", "build-zone-" + zone + "type-" + type + "lvl-" + lvl);

	}

	public static void SpeedUpBuilding(int zone, int type, int lvl, int count)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Gold", count, "base", "speed-zone-"+zone+"type-"+type+"lvl-"+lvl);
	}
	
	/// <summary>
	/// The amount is recorded in a "Time" currency, and the item id has no "speed-" prefix, unlike
	/// SpeedUpBuilding.
	/// </summary>
	public static void SpeedUpBuildingForItem(int zone, int type, int lvl, int count)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Time", count, "base", "zone-"+zone+"type-"+type+"lvl-"+lvl);
	}

	public static void BuyEliteShells(string itemId, int playerLvl, int count)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Gold", count, "shop", "shells-"+itemId);
	}

	/// <summary>
	/// The BonusType name becomes the currency, so the same purchase appears under whichever
	/// currency was used.
	/// </summary>
	public static void BuyShells(int playerTier, int count, BonusType currencyType)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, currencyType.ToString(), count, "shop", "shells-player_tier-" + playerTier);
	}
	
	/// <summary>
	/// Sends through PurchaseMoney first, then through ResResourceBuy with count as the gold spent.
	/// </summary>
	public static void BuyForGold(int count, BonusType resType, int resAmount, string bundleId)
	{
		PurchaseMoney(count, resType.ToString());
		ResResourceBuy(count, bundleId, resType, resAmount);
	}

	public static void LevelUpEvent(int lvl, int goldCount, int moneyCount)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Gold", goldCount, "LevelUp", "lvl-"+lvl);

		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Money", moneyCount, "LevelUp", "lvl-"+lvl);
	}

	/// <summary>
	/// Returns without reporting when info is null or empty. Otherwise sends a Money source whose
	/// item id is the goods type plus info, e.g. "tank-abc".
	/// </summary>
	public static void Sell(_TypeOfGoods type, string info, int count)
	{
		if(string.IsNullOrEmpty(info))return;
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Money", count, "sell", type+"-"+info);
	}
	
	public static void DisassembleTank(_TypeOfGoods type, string info, int count)
	{
		if(string.IsNullOrEmpty(info))return;
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Parts", count, "shop", type+"-"+info);
	}

	/// <summary>
	/// After the same empty-info check, sends three sources for Parts, Money and Gold. A zero
	/// amount is still sent.
	/// </summary>
	public static void SellTank(_TypeOfGoods type, string info, int countd, int countm, int countg)
	{
		if(string.IsNullOrEmpty(info))return;
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Parts", countd, "shop", type+"-"+info);
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Money", countm, "shop", type+"-"+info);
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Gold", countg, "shop", type+"-"+info);
	}

	/// <summary>
	/// Sends three events: a design event, a sink of one unit in a currency named after the item,
	/// and a Money source of itemNumber.
	/// </summary>
	public static void ItemUse(string itemName, int itemNumber)
	{
		string typeGood = "Money";
		
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("item:use:"+itemName, itemNumber);
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, itemName, 1, "item", "use");
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, typeGood, itemNumber, "item", "get");
	}

	/// <summary>
	/// Only positive amounts are sent, so a battle with no money or no parts leaves that currency
	/// out.
	/// </summary>
	public static void BattleGetCampaign(int money, int parts, int camp_id)
	{
		if(money > 0 && !SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Money", money, "battle", "campaign-"+camp_id);
		if(parts > 0 && !SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Parts", parts, "battle", "campaign-"+camp_id);
	}

	public static void BattleGetEpisode(int money, int parts, string episodeName)
	{
		if(money > 0 && !SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Money", money, "battle", "episode-"+episodeName);
		if(parts > 0 && !SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Parts", parts, "battle", "episode-"+episodeName);
	}

	/// <summary>
	/// Money is sent even when it is zero or negative, while parts are sent only when positive. The
	/// sync PvP and radar versions do the same.
	/// </summary>
	public static void BattleGetArena(int money, int parts, int playerTier)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Money", money, "arena", "get-player_tier-"+playerTier);
		if(parts > 0 && !SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Parts", parts, "arena", "get-player_tier-"+playerTier);
	}

	public static void BattleGetSyncPvP(int money, int parts, int playerTier)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Money", money, "pvp", "get-player_tier-"+playerTier);
		if(parts > 0 && !SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Parts", parts, "pvp", "get-player_tier-"+playerTier);
	}

	public static void BattleGetRadar(int money, int parts, int playerTier)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Money", money, "radar", "get-player_tier-"+playerTier);
		if(parts > 0 && !SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Parts", parts, "radar", "get-player_tier-"+playerTier);
	}

	public static void ArenaDailyReward(int goldAmount, int playerTier)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Gold", goldAmount, "arena", "dailyreward-player_tier-"+playerTier);
	}

	public static void ArenaPlaceReward(int goldAmount, int playerTier)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Gold", goldAmount, "arena", "place_reward-player_tier-"+playerTier);
	}

	public static void ArenaBuyBattles(int goldAmount, int playerTier)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Gold", goldAmount, "arena", "add_battles-player_tier-"+playerTier);
	}
	
	public static void ArenaResetWait(int goldAmount, int playerTier)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Gold", goldAmount, "arena", "no_wait-player_tier-"+playerTier);
	}

	/// <summary>
	/// The amount parameter is sent as Gold, not Money.
	/// </summary>
	public static void ResRadarScan(int money, int playerTier)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Gold", money, "radar", "scan-player_tier-"+playerTier);
	}

	public static void ResShopFuel(int goldAmount, int playerTier)
	{
		if(!SC.IsQA)
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Gold", goldAmount, "shop", "fuel-player_tier-"+playerTier);
	}

	/// <summary>
	/// The count passed in is replaced by the USD cent price that PaymentManager returns for
	/// itemId, and the business event is always sent in USD.
	/// </summary>
	public static void PurchaseGold(int count, string itemId, string currency)
    {
        
        count = PaymentManager.GetUSDCents(itemId);
        if (!SC.IsQA)
            GameAnalyticsSDK.GameAnalytics.NewBusinessEvent("USD", count, "gold_pack", itemId, "shop");

	}

	/// <summary>
	/// Unlike PurchaseGold, the caller's currency and amount are sent as given.
	/// </summary>
	public static void BuySpesialOffer(int count, string itemId, string currency)
    {
        if (!SC.IsQA)
            GameAnalyticsSDK.GameAnalytics.NewBusinessEvent(currency, count, "Offer", itemId, "special_offer");
	}

	public static void PurchaseMoney(int count, string resType)
	{
	}

    /// <summary>
    /// Pairs with ProgressionCampaignStop through the episode name, so the same name must reach
    /// both for the start and completion to match.
    /// </summary>
    static void ProgressionCampaignStart(string episodeName)
    {
        if (!SC.IsQA)
            GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusStart,
                "campaign", episodeName, string.Empty);
    }

    static void ProgressionCampaignStop(string episodeName)
    {
        if (!SC.IsQA)
            GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusComplete,
                "campaign", episodeName, string.Empty);
    }

	/// <summary>
	/// Null or empty idents are ignored. Otherwise this opens a "tutorial" progression under the
	/// ident, which TutorialStopStep completes when given the same ident.
	/// </summary>
	public static void TutorialStartStep(string ident)
	{
        if (string.IsNullOrEmpty(ident)) return;
	    if (!SC.IsQA)
	        GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(
	            GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusStart, "tutorial", ident,
	            string.Empty);

	}
	
	public static void TutorialStopStep(string ident)
	{
        if (string.IsNullOrEmpty(ident)) return;
	    if (!SC.IsQA)
	        GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(
	            GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusComplete, "tutorial", ident,
	            string.Empty);
	}

	/// <summary>
	/// Maps a tutorial ident to a short label and a step number through aStep. An ident not listed
	/// returns the default label with aStep 0, e.g. "tutorial_second_mission" gives
	/// "second_mission" and 5.
	/// </summary>
	public static string GetIdentByTutorialIdent(string ident, out int aStep)
	{
		string ret = "unkonwn";
		aStep = 0;
		
		switch(ident)
		{
			case "tutorial_first_mission":
			ret = "first_battle";
			aStep = 1;
			break;
		case "tutorial_buy_tank_by_order_part_1":
			ret = "go_to_shop";
			aStep = 2;
			break;
		case "tutorial_buy_tank_by_order_part_2":
			ret = "get_reinforcement";
			aStep = 3;
			break;
		case "tutorial_conquest_of_territory":
			ret = "back_to_campaign";
			aStep = 4;
			break;
		case "tutorial_second_mission":
			ret = "second_mission";
			aStep = 5;
			break;
		case "tutorial_give_player_freedom_to_play":
			ret = "third_mission";
			aStep = 6;
			break;
		case "tutorial_fourth_mission":
			ret = "fourth_mission";
			aStep = 7;
			break;
		case "tutorial_about_scan_15_1":
			ret = "back_to_map";
			aStep = 10;
			break;
		default:break;

		}
		
		return ret;
	}

    /// <summary>
    /// Sent as a critical error event whose message joins the product id and the price text, e.g.
    /// "&lt;productID&gt; failed to buy for &lt;USDcents&gt;".
    /// </summary>
    public static void IAPFail(string productID, int qnty, string USDcents)
    {
        if(!SC.IsQA)
            GameAnalyticsSDK.GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GA_Error.GAErrorSeverity.GAErrorSeverityCritical,
			                                             productID + " failed to buy for " + USDcents);
    }
}
