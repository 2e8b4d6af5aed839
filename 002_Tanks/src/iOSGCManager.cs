/*
 * Maps game events to achievement progress. Each public helper picks one or more Achievements
 * values, and many first skip any whose getAchievementProgress is already 1 or more. The helpers
 * pass an amount to submitAchievement, which adds it to a fractional remainder kept in PlayerPrefs
 * for each achievement. Only the whole part goes to AndroidGPManager as steps, so amounts below
 * one build up across calls. The class is a MonoBehaviour singleton reached through instance, and
 * its Start initialises GameCenterManager.
 */
using UnityEngine;
using SA.Common.Pattern;
using System;
using Tanks;

public class iOSGCManager : MonoBehaviour 
{

	/// <summary>
	/// These integer values are part of the PlayerPrefs key in submitAchievement, so renumbering a
	/// member orphans its stored remainder.
	/// </summary>
	public enum Achievements {
		None = 0,
		TANKSQUAD_ACHIEVE_TUTORIAL_COMPLETE_1 = 1,
		TANKSQUAD_ACHIEVE_HALFWAY_CAMPAIGN = 2,
		TANKSQUAD_ACHIEVE_ALL_EASY_MISSIONS_COMPLETE = 3,
		TANKSQUAD_ACHIEVE_ALL_NORMAL_MISSIONS_COMPLETE = 4,
		TANKSQUAD_ACHIEVE_ALL_HARD_MISSIONS_COMPLETE = 5,
		TANKSQUAD_ACHIEVE_TANK_DESTROYED_10 = 6,
		TANKSQUAD_ACHIEVE_TANK_DESTROYED_100 = 7,
		TANKSQUAD_ACHIEVE_TANK_DESTROYED_1000 = 8,
		TANKSQUAD_ACHIEVE_BUY_NEW_TANK = 9,
		TANKSQUAD_ACHIEVE_BUY_NEW_DEVICE = 10,
		TANKSQUAD_ACHIEVE_BUY_NEW_CREW = 11,
		TANKSQUAD_ACHIEVE_BUY_NEW_SLOT = 12,
		TANKSQUAD_ACHIEVE_BUY_ALL_CARS = 13,
		TANKSQUAD_ACHIEVE_BUY_ALL_LIGHT_TANKS = 14,
		TANKSQUAD_ACHIEVE_BUY_ALL_MEDIUM_TANKS = 15,
		TANKSQUAD_ACHIEVE_BUY_ALL_HEAVY_TANKS = 16,
		TANKSQUAD_ACHIEVE_BUY_ALL_LIGHT_SPGS = 17,
		TANKSQUAD_ACHIEVE_BUY_ALL_ANTITANK_GUN = 18,
		TANKSQUAD_ACHIEVE_FIRST_BLOOD = 19,
		TANKSQUAD_ACHIEVE_FIRST_LIEUTENANT = 20,
		TANKSQUAD_ACHIEVE_CAPTAIN = 21,
		TANKSQUAD_ACHIEVE_MAJOR = 22,
		TANKSQUAD_ACHIEVE_LIEUTENANT_COLONEL = 23,
		TANKSQUAD_ACHIEVE_COLONEL = 24,
		TANKSQUAD_ACHIEVE_STRATEGIST = 25,
		TANKSQUAD_ACHIEVE_SCOUT_HUNTER = 26,
		TANKSQUAD_ACHIEVE_LIGHT_TANK_CRUSHER = 27,
		TANKSQUAD_ACHIEVE_MEDIUM_TANK_CRUSHER = 28,
		TANKSQUAD_ACHIEVE_HEAVY_TANK_CRUSHER = 29,
		TANKSQUAD_ACHIEVE_GOLDEN_TANK = 30,
		TANKSQUAD_ACHIEVE_TECHNOLOGIST = 31,
		TANKSQUAD_ACHIEVE_THE_PERSON = 32,
		TANKSQUAD_ACHIEVE_LOYAL_TANKIST = 33,
		TANKSQUAD_ACHIEVE_DOMINATOR = 34,
		TANKSQUAD_ACHIEVE_MEGA_DOMINATOR = 35,
		TANKSQUAD_ACHIEVE_CRUSHER = 36,
		TANKSQUAD_ACHIEVE_MEGA_CRUSHER = 37,
		TANKSQUAD_ACHIEVE_INVADER = 38,
		TANKSQUAD_ACHIEVE_MEGA_INVADER = 39,
		TANKSQUAD_ACHIEVE_ADVANCED_FIVE = 40,
		TANKSQUAD_ACHIEVE_ELITE_FIVE = 41,
		TANKSQUAD_ACHIEVE_COMMANDER = 42,
		TANKSQUAD_ACHIEVE_CHIEF = 43,
	}
	private enum ReferenceName {
		None = 0,
		TANKSQUAD_ACHIEVE_TUTORIAL_COMPLETE_1 = 1,
		TANKSQUAD_ACHIEVE_HALFWAY_CAMPAIGN = 2,
		TANKSQUAD_ACHIEVE_ALL_EASY_MISSIONS_COMPLETE = 3,
		TANKSQUAD_ACHIEVE_ALL_NORMAL_MISSIONS_COMPLETE = 4,
		TANKSQUAD_ACHIEVE_ALL_HARD_MISSIONS_COMPLETE = 5,
		TANKSQUAD_ACHIEVE_TANK_DESTROYED_10 = 6,
		TANKSQUAD_ACHIEVE_TANK_DESTROYED_100 = 7,
		TANKSQUAD_ACHIEVE_TANK_DESTROYED_1000 = 8,
		TANKSQUAD_ACHIEVE_BUY_NEW_TANK = 9,
		TANKSQUAD_ACHIEVE_BUY_NEW_DEVICE = 10,
		TANKSQUAD_ACHIEVE_BUY_NEW_CREW = 11,
		TANKSQUAD_ACHIEVE_BUY_NEW_SLOT = 12,
		TANKSQUAD_ACHIEVE_BUY_ALL_CARS = 13,
		TANKSQUAD_ACHIEVE_BUY_ALL_LIGHT_TANKS = 14,
		TANKSQUAD_ACHIEVE_BUY_ALL_MEDIUM_TANKS = 15,
		TANKSQUAD_ACHIEVE_BUY_ALL_HEAVY_TANKS = 16,
		TANKSQUAD_ACHIEVE_BUY_ALL_LIGHT_SPGS = 17,
		TANKSQUAD_ACHIEVE_BUY_ALL_ANTITANK_GUN = 18,
		TANKSQUAD_ACHIEVE_FIRST_BLOOD = 19,
		TANKSQUAD_ACHIEVE_FIRST_LIEUTENANT = 20,
		TANKSQUAD_ACHIEVE_CAPTAIN = 21,
		TANKSQUAD_ACHIEVE_MAJOR = 22,
		TANKSQUAD_ACHIEVE_LIEUTENANT_COLONEL = 23,
		TANKSQUAD_ACHIEVE_COLONEL = 24,
		TANKSQUAD_ACHIEVE_STRATEGIST = 25,
		TANKSQUAD_ACHIEVE_SCOUT_HUNTER = 26,
		TANKSQUAD_ACHIEVE_LIGHT_TANK_CRUSHER = 27,
		TANKSQUAD_ACHIEVE_MEDIUM_TANK_CRUSHER = 28,
		TANKSQUAD_ACHIEVE_HEAVY_TANK_CRUSHER = 29,
		TANKSQUAD_ACHIEVE_GOLDEN_TANK = 30,
		TANKSQUAD_ACHIEVE_TECHNOLOGIST = 31,
		TANKSQUAD_ACHIEVE_THE_PERSON = 32,
		TANKSQUAD_ACHIEVE_LOYAL_TANKIST = 33,
		TANKSQUAD_ACHIEVE_DOMINATOR = 34,
		TANKSQUAD_ACHIEVE_MEGA_DOMINATOR = 35,
		TANKSQUAD_ACHIEVE_CRUSHER = 36,
		TANKSQUAD_ACHIEVE_MEGA_CRUSHER = 37,
		TANKSQUAD_ACHIEVE_INVADER = 38,
		TANKSQUAD_ACHIEVE_MEGA_INVADER = 39
	}
	
	public const string leaderBoardID = "test_lb_1";	
	private static iOSGCManager mInstance = null;
	
	/// <summary>
	/// Resolves the singleton lazily. An iOSGCManager already in the scene is reused; otherwise a
	/// new GameObject is created and kept across scene loads with DontDestroyOnLoad.
	/// </summary>
	public static iOSGCManager instance{
		get{
			if(mInstance == null){
				mInstance = FindObjectOfType(typeof(iOSGCManager)) as iOSGCManager;
				if (mInstance == null) {
					GameObject singletonObj = new GameObject("_iOSGCManager");
					DontDestroyOnLoad (singletonObj);
					mInstance = singletonObj.AddComponent<iOSGCManager>();
				}
			}
			return mInstance;
		}
	}

	/// <summary>
	/// Runs once when the component starts, so GameCenterManager is initialised here and not in the
	/// instance getter.
	/// </summary>
	void Start () 
	{
			
		GameCenterManager.init();
	}

	public static void showAchievements()
	{
	}

	public static void submitAchievement(Achievements achievementId, float progress)
	{
		string remainderKey = "GCProgressRemainder_" + (int)achievementId;
		// The stored float is summed as decimal. Float-to-decimal conversion keeps at most seven
		// significant digits, so a stored 0.8 plus 0.2 comes to exactly 1. Example: five calls of
		// 0.2 store 0.2, 0.4, 0.6 and 0.8, and the fifth call yields steps 1 with remainder 0.
		decimal total = (decimal)PlayerPrefs.GetFloat(remainderKey, 0f) + (decimal)progress;
		// Truncation leaves the fractional part for the next call; an amount of 100 sends all 100
		// steps at once.
		int steps = (int)total;
		PlayerPrefs.SetFloat(remainderKey, (float)(total - steps));
		AndroidGPManager.instance.IncrementAchievement (achievementId, steps);
	}

	public static float getAchievementProgress(Achievements id)
	{
		// AndroidGPManager decides the scale of this value; callers in this class compare it
		// against 1.
		return AndroidGPManager.instance.GetAchievementProgress(id);
	}

	//other method
	//1
	public static void CompleteTutorial()
	{
		submitAchievement (Achievements.TANKSQUAD_ACHIEVE_TUTORIAL_COMPLETE_1, 100f);
	}
	
	//2,3,4,5
	public static void CampaignComplete(int ep)
	{
		// Only episode counts 6, 12, 24 and 36 award anything; any other value is ignored.
		switch(ep)
		{
		case 6:
			submitAchievement (Achievements.TANKSQUAD_ACHIEVE_HALFWAY_CAMPAIGN, 100f);
			break;
		case 12:
			submitAchievement (Achievements.TANKSQUAD_ACHIEVE_ALL_EASY_MISSIONS_COMPLETE, 100f);
			break;
		case 24:
			submitAchievement (Achievements.TANKSQUAD_ACHIEVE_ALL_NORMAL_MISSIONS_COMPLETE, 100f);
			break;
		case 36:
			submitAchievement (Achievements.TANKSQUAD_ACHIEVE_ALL_HARD_MISSIONS_COMPLETE, 100f);
			break;
		}
	}

	//6,7,8
	public static void TankDestroyer(int count)
	{
		// One kill count feeds three tiers at different rates. For example, count 3 adds 30 steps
		// to the 10-kill tier, 3 to the 100-kill tier and 0.3 to the 1000-kill tier, where it
		// waits in the stored remainder.
		float progress = 0f;
		if(getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_TANK_DESTROYED_10) < 1)
		{
			progress = count*10f;
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_TANK_DESTROYED_10, progress);
		}
		if(getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_TANK_DESTROYED_100) < 1) 
		{
			progress = (float)count;
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_TANK_DESTROYED_100, progress);
		}
		if(getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_TANK_DESTROYED_1000) < 1)
		{
			progress = (float)count/10f;
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_TANK_DESTROYED_1000, progress);
		}
	}

	//10
	public static void BuyNewDevice()
	{
		if(getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_BUY_NEW_DEVICE) < 1)
		{
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_BUY_NEW_DEVICE, 100f);
		}
	}

	//11
	public static void BuyNewCrew()
	{
		// Unlike BuyNewDevice, this sends 100 steps with no progress check, so every call submits
		// again.
		submitAchievement(Achievements.TANKSQUAD_ACHIEVE_BUY_NEW_CREW, 100f);
	}

	//12
	public static void BuyNewSlot()
	{
		submitAchievement(Achievements.TANKSQUAD_ACHIEVE_BUY_NEW_SLOT, 100f);
	}


	//30
	public static void GoldenReinforcement()
	{
		if(getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_GOLDEN_TANK) < 1)
		{
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_GOLDEN_TANK, 100f);
		}
	}

	//13,14,15,16,17,18 BuyTank Type
	public static void BuyTank(DefaultUnit ut)
	{
		// Two independent if/else chains follow: Car, Artillery or AntiTank in the first, and
		// Light, Medium or Heavy in the second. Each adds 25 steps to the matching type's
		// achievement, and nothing is sent for a type that already reports 1 or more.
		float progress = 25f;
		if(getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_BUY_NEW_TANK) < 1)
		{
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_BUY_NEW_TANK, 100f);
		}
		if(ut.type == TankType.Car
		   && getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_BUY_ALL_CARS) < 1)
		{
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_BUY_ALL_CARS, progress);
		}
		else if(ut.type == TankType.Artillery
		        && getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_BUY_ALL_LIGHT_SPGS) < 1)
		{
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_BUY_ALL_LIGHT_SPGS, progress);
		}
		else if(ut.type == TankType.AntiTank
		        && getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_BUY_ALL_ANTITANK_GUN) < 1)
		{
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_BUY_ALL_ANTITANK_GUN, progress);
		}
		if(ut.type == TankType.Light
		   && getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_BUY_ALL_LIGHT_TANKS) < 1)
		{
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_BUY_ALL_LIGHT_TANKS, progress);
		}
		else if(ut.type == TankType.Medium
		        && getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_BUY_ALL_MEDIUM_TANKS) < 1)
		{
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_BUY_ALL_MEDIUM_TANKS, progress);
		}
		else if(ut.type == TankType.Heavy
		        && getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_BUY_ALL_HEAVY_TANKS) < 1)
		{
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_BUY_ALL_HEAVY_TANKS, progress);
		}


	}

	//19,20,21,22,23,24
	public static void WinBattle(BattleType btype)
	{
		// Battle-type achievements are updated before the rank ladder, so they still count when
		// the ladder returns early.
		if(btype == BattleType.DeathMatch)
			Crusher();
		if(btype == BattleType.Tournament)
			Invader();

		float progress = 0f;
		// The rank ladder runs from COLONEL down to FIRST_BLOOD with growing amounts (0.2, 1, 2.5,
		// 5, 10, then 100). It returns at the first rank whose progress is already 1 or more, so
		// later ranks advance only while every earlier one is still below 1.
		if(getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_COLONEL) < 1)
		{
			progress = 0.2f;
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_COLONEL, progress);
		}
		else return;
		if(getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_LIEUTENANT_COLONEL) < 1)
		{
			progress = 1f;
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_LIEUTENANT_COLONEL, progress);
		}
		else return;
		if(getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_MAJOR) < 1)
		{
			progress = 2.5f;
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_MAJOR, progress);
		}
		else return;
		if(getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_CAPTAIN) < 1)
		{
			progress = 5f;
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_CAPTAIN, progress);
		}
		else return;
		if(getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_FIRST_LIEUTENANT) < 1)
		{
			progress = 10f;
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_FIRST_LIEUTENANT, progress);
		}
		else return;
		if(getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_FIRST_BLOOD) < 1)
		{
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_FIRST_BLOOD, 100f);
		}
	}

	//26,27,28,29
	public static void KillTank(TankSize ts, int count)
	{
		// Every kill also feeds the shared destroyed-count tiers before the size-specific one.
		TankDestroyer(count);
		float progress = 0f;
		// At most one size branch matches, and it adds count steps to its own achievement.
		if(ts == TankSize.Scout
		   && getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_SCOUT_HUNTER) < 1)
		{
			progress = (float)count;
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_SCOUT_HUNTER, progress);
		}
		if(ts == TankSize.Light 
		   && getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_LIGHT_TANK_CRUSHER) < 1)
		{
			progress = (float)count;
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_LIGHT_TANK_CRUSHER, progress);
		}
		if(ts == TankSize.Medium 
		   && getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_MEDIUM_TANK_CRUSHER) < 1)
		{
			progress = (float)count;
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_MEDIUM_TANK_CRUSHER, progress);
		}
		if(ts == TankSize.Heavy 
		   && getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_HEAVY_TANK_CRUSHER) < 1)
		{
			progress = (float)count;
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_HEAVY_TANK_CRUSHER, progress);
		}


	}

	//32
	public static void ChangeName()
	{
		submitAchievement(Achievements.TANKSQUAD_ACHIEVE_THE_PERSON, 100f);
	}

	//33
	public static void CompleteDaily()
	{
		// Each completed daily adds 10 steps.
		if(getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_LOYAL_TANKIST) < 1)
		{
			float progress = 10f;
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_LOYAL_TANKIST, progress);
		}
	}

	//34,35
	public static void Dominator()
	{
		float progress = 0f;
		// Dominator, Crusher and Invader share one pattern. The mega tier gets 1 step first, and
		// the plain tier gets 10 only while the mega tier is still below 1.
		if(getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_MEGA_DOMINATOR) < 1)
		{
			progress = 1f;
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_MEGA_DOMINATOR, progress);
		}
		else return;
		if(getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_DOMINATOR) < 1)
		{
			progress = 10f;
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_DOMINATOR, progress);
		}
		else return;
	}

	//36,37
	public static void Crusher()
	{
		float progress = 0f;
		if(getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_MEGA_CRUSHER) < 1)
		{
			progress = 1f;
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_MEGA_CRUSHER, progress);
		}
		else return;
		if(getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_CRUSHER) < 1)
		{
			progress = 10f;
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_CRUSHER, progress);
		}
		else return;
	}

	//38,39
	public static void Invader()
	{
		float progress = 0f;
		if(getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_MEGA_INVADER) < 1)
		{
			progress = 1f;
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_MEGA_INVADER, progress);
		}
		else return;
		if(getAchievementProgress(Achievements.TANKSQUAD_ACHIEVE_INVADER) < 1)
		{
			progress = 10f;
			submitAchievement(Achievements.TANKSQUAD_ACHIEVE_INVADER, progress);
		}
		else return;
	}
	//LeaderBoard
	public static void AddScore2Leaderboard(int score)
	{
		// Only writes the score to the Unity log; nothing is submitted.
		Debug.Log("add scrore=" + score);
	}

}
