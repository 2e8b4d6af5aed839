/*
 * Decides which scripted tutorial to start next and starts it. TryLoadNextTutorial runs the
 * WaitDataUpdate coroutine, which calls Launch up to five times. Launch stops if
 * CanStartNextTutorial fails. Otherwise it walks a fixed, ordered chain of CanStart predicates and
 * starts the first tutorial that matches, through StartTutorialById. The predicates read tutorial
 * completion flags, campaign progress, buildings, hangar contents, money and crew skills. State
 * shared across calls is the static _instance, the isCoroutineRunning guard and the tutorialPause
 * flag. Some public predicates and the static mission helpers are never reached from Launch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;
using Tanks;

public class TutorialLauncher : MonoBehaviour
{
	/// <summary>
	/// Gold the player needs before the market speed-up tutorial (7_0) may start.
	/// </summary>
	public const int MinimalGoldForSpeedup = 20;
	/// <summary>
	/// Item id whose ownership gates shop tutorial 2_1.
	/// </summary>
	public const int EliteReinforcementItemId = 44;

	/// <summary>
	/// Vehicle id that hasVehicle checks for the tank-upgrade tutorial (10_2).
	/// </summary>
	public const int TankForUpgrades = 3;
	/// <summary>
	/// CanEvaluate pairs 3→4 for tutorials 17_1 and 18_1, and 4→5 for 19_1.
	/// </summary>
	public const int TankToModifyId = 3;
	public const int ModifiedTankId = 4;
	public const int TankTier2Id = 5;
	/// <summary>
	/// Passed as a zone id to the CampaignUtils zone-campaign checks.
	/// </summary>
	public const int StartCampaign = 1;
    /// <summary>
    /// Player level at which the division tutorial (23_1) becomes available.
    /// </summary>
    public const int UserMinLevel = 10;
	/// <summary>
	/// Passed to hasVehicle as an exact count, so only a vehicle with zero upgrades set matches.
	/// The default of -1 would match any upgrade count.
	/// </summary>
	public const int UpgradeCount = 0;

	// Officer skill slots, numbered as UserCrew.GetSkillLevelByIndex and the skill requirement tables read them.
	public static class OFFICER_SKILL
	{
		public const int LUCK = 1;
	}

	/// <summary>
	/// Set in Awake, so Instance() returns null until a launcher has awoken, and the last one to
	/// awaken wins.
	/// </summary>
	static TutorialLauncher _instance;

	/// <summary>
	/// Keeps a second polling coroutine from starting while one is still running. Both exit paths
	/// of WaitDataUpdate reset it.
	/// </summary>
	bool isCoroutineRunning = false;

	/// <summary>
	/// While true, CanStartNextTutorial fails, so every Launch attempt returns false.
	/// </summary>
	bool tutorialPause = false;

	public static TutorialLauncher Instance()
	{
		return _instance;
	}

	void Awake()
	{
		_instance = this;
	}

	/// <summary>
	/// The call is dropped, not queued, when tutorials are disabled or a poll is already running.
	/// </summary>
	public void TryLoadNextTutorial()
	{
		if (SC.IsTutorialEnabled && !isCoroutineRunning)
		{
			StartCoroutine(WaitDataUpdate());
		}
	}

	public void PauseTutorialLaunch()
	{
		tutorialPause = true;
	}

	/// <summary>
	/// Clearing the flag alone would start nothing, so it retries straight away.
	/// </summary>
	public void UnpauseTutorialLaunch()
	{
		tutorialPause = false;
		TryLoadNextTutorial();
	}

	/// <summary>
	/// Every check must pass, so their order only changes which one short-circuits.
	/// FindGameObjectWithTag finds only active objects, so an inactive offer window does not block.
	/// </summary>
	private bool CanStartNextTutorial()
	{
		TutorialService ts = TutorialService.Instance;
		if (ts.CurrentTutorialStatus == BehaviorDesigner.Runtime.Tasks.TaskStatus.Running)
		{
			return false;
		}
		if (OfferManager.CanShow())
		{
			return false;
		}
		if (GameObject.FindGameObjectWithTag("SpecialOfferWindow") != null)
		{
			return false;
		}
		if (tutorialPause)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// The order of the checks is the priority: at most one tutorial starts per call, and the first
	/// predicate that holds wins. Returns true only when the chain stopped on a match, and that
	/// ends the polling coroutine.
	/// </summary>
	private bool Launch()
	{
		if (!CanStartNextTutorial())
			return false;
		Dbg.Log("Tutorial launcher started");
		if (CanStartGoToBaseTutorial_5_0())
		{
			StartTutorialById("tutorial_go_to_base_5_0");
			return true;
		}
		if (CanStartUpgradeHq_25_1())
		{
			StartTutorialById("tutorial_upgrade_hq_25_1");
			return true;
		}
		if (CanStartGoToMap_8_0())
		{
			StartTutorialById("tutorial_go_to_map_8_0");
			return true;
		}
		if (CanStartGoToPvP_9_1())
		{
			StartTutorialById("tutorial_go_to_pvp_9_1");
			return true;
		}
		if (CanStartGoToPvpEvents_12_1())
		{
			StartTutorialById("tutorial_go_to_pvp_events_12_1");
			return true;
		}

		if (CanStartGoToBase_13_1())
		{
			StartTutorialById("tutorial_go_to_base_13_1");
			return true;
		}

		if (CanStartScanByRadar_15_1())
		{
			StartTutorialById("tutorial_about_scan_15_1");
			return true;
		}

		if (CanStartScanResultByRadar_16_1())
		{
			StartTutorialById("tutorial_about_scan_result_15_2");
			return true;
		}

		if (CanStartGoToModification_18_1())
		{
			StartTutorialById("tutorial_go_to_modification_18_1");
			return true;
		}

		if (CanStartGoToModification_17_1())
		{
			StartTutorialById("tutorial_go_to_modification_17_1");
			return true;
		}

		if (CanStartGoToModification_19_1())
		{
			StartTutorialById("tutorial_go_to_modification_19_1");
			return true;
		}

		if (CanStartBuildArena_20_1())
		{
			StartTutorialById("tutorial_build_arena_20_1");
			return true;
		}

		if (CanStartGoToArena_21_1())
		{
			return true;
		}

		if (CanStart_FirstBattleWin_22_1())
		{
			// Writing 1 before starting makes CanStart_FirstBattleWin_22_1, which needs the stored
			// value to be 0, fail on every later pass.
			PlayerPrefs.SetInt("FirstBattleArenaWin", 1);
			StartTutorialById("tutorial_battle_first_win_22_1");
			return true;
		}

		if (CanStartExploreDivision_23_1())
		{
			StartTutorialById("tutorial_explore_division_23_1");
			return true;
		}

		if (CanStartExploreAcademy_24_1())
		{
			StartTutorialById("tutorial_explore_academy_24_1");
			return true;
		}

		

		return false;
	}

	/// <summary>
	/// Tries Launch immediately and then after each 0.2 s wait, five attempts in all. Launch
	/// failing every time gives about 1.0 s, with a wait after the last attempt too, during which
	/// TryLoadNextTutorial is ignored. Conditions that change during the waits get a chance to
	/// match.
	/// </summary>
	IEnumerator WaitDataUpdate()
	{
		isCoroutineRunning = true;
		for (int i = 0; i < 5; i++)
		{
			if (Launch())
			{
				isCoroutineRunning = false;
				yield break;
			}
			yield return new WaitForSeconds(0.2f);
		}
		isCoroutineRunning = false;
	}

	/// <summary>
	/// A null hangar gives false. With upgradeCount below zero any unit with the id matches;
	/// otherwise its GetUpgradesSet must equal upgradeCount exactly.
	/// </summary>
	private bool hasVehicle(int vehicleid, int upgradeCount = -1)
	{
		HangarUnit[] hangar = Query.instance.GetHangar();
		if (hangar != null)
		{
			foreach (HangarUnit hangarUnit in hangar)
			{
				if (hangarUnit.unit.id == vehicleid)
				{
					if (upgradeCount < 0 || upgradeCount == hangarUnit.GetUpgradesSet())
						return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Checks three things: that the player can move startvehicleid to endvehicleid, that an HQ of
	/// the required level exists, and that the player meets the extra requirements returned by
	/// SubtractRequirements for the two configs. It also needs the starting vehicle in the hangar
	/// with all available upgrades set.
	/// </summary>
	private bool CanEvaluate(int startvehicleid, int endvehicleid)
	{
		HangarUnit[] hangar = Query.instance.GetHangar();
		DefaultUnit upgradedUnit = EvolveService.Instance.GetCurrentConfig(endvehicleid);
		List<Bonus> upgradedConfigRequirement = EvolveService.Instance.GetRequirements(upgradedUnit);
		DefaultUnit currentUnit = EvolveService.Instance.GetCurrentConfig(startvehicleid);
		List<Bonus> currentConfigRequirement = EvolveService.Instance.GetRequirements(currentUnit);
		var requireViewBonuses = EvolveService.Instance.SubtractRequirements(currentConfigRequirement, upgradedConfigRequirement);
		// Example: tier 2 not at max modification gives 2*2-1+0 = 3, and at max modification gives
		// 4. Tier 1 gives 1 or 2.
		int hqLevel = upgradedUnit.tier * 2 - 1 + (EvolveService.Instance.IsMaxModification(upgradedUnit) ? 1 : 0);

		if (!BuildingHelper.HasBuildingByType(BuildingType.HeadQuarters, 0, hqLevel))
			return false;
		bool hasRequirements = true;
		// Only Item and Money entries are checked. Any other type leaves hasRequirements true,
		// because a false value has already returned.
		foreach (var requirement in requireViewBonuses)
		{
			switch (requirement.type)
			{
				case BonusType.Item:
					UserItem ui = ItemService.Instance.GetUserItemByItemId(requirement.item);
					// A missing item counts as unmet, whatever num is.
					hasRequirements = ui != null ? ui.amount >= requirement.num : false;

					break;
				case BonusType.Money:
					hasRequirements = Query.instance.CurrentUser.GetMoney() >= requirement.num;
					break;
			}
			if (!hasRequirements)
				return false;
		}

		if (hangar != null)
		{
			foreach (HangarUnit mu in hangar)
			{
				// set >= available means every upgrade slot is filled. A hangar without the start
				// vehicle ends in false.
				if ((mu.unit.id == startvehicleid) && mu.GetUpgradesSet() >= mu.GetUpgradesAvailable())
					return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Looks only at zone 1. No radar, or more than one, gives false; only a single radar is asked
	/// whether it is under construction.
	/// </summary>
	public static bool IsRadarUnderConstruction()
	{
		List<UserBuilding> buildings = Query.instance.GetZoneBuildings(1, BuildingType.Radar);
		if (buildings.Count == 0)
			return false;
		if (buildings.Count == 1)
			return buildings[0].IsUnderConstruction();
		return false;
	}

	/// <summary>
	/// Uses the campaign of zone 2 and picks the first Easy episode with a non-zero episode number,
	/// in list order. A popup is shown instead when none exists.
	/// </summary>
	public static void StartFirstMission()
	{
		int campaignId = Query.instance.GetCampaignIdByZoneId(2);
		List<Campaign> episodes = Query.instance.SingleCampaign(campaignId);
		List<Campaign> availableEpisodes = episodes.FindAll(c => c.episode != 0 && c.difficulty == ServerDifficulty.Easy);
		if (episodes.Count == 0 || availableEpisodes.Count == 0)
		{
			FastPopup.Show(Localization.Get("campaignMenu.labelWarningCampaignNotAvailable"));
			return;
		}
		// The win callback marks the tutorial done and clears itself, so later wins do not repeat
		// it.
		Heap.MissionActions = new MissionActions { OnWin = () =>
		{
			TutorialManager.SaveTutorialStatus("tutorial_first_mission", TutorialManager.TutorialStatus.DONE);
			Heap.MissionActions = null;
		} };
		AnaliticsManager.TutorialStartStep("tutorial_first_mission");
		Heap.GameMode = _GameMode.Single;
		Campaign selected = availableEpisodes[0];
		// The squad: the strongest tanks of the hangar, as many as the mission takes (as the next campaign mission
		// is played without the tank selection, MainScreen.AutoPlayNextCampaignOrSwhoCampaignMap).
		Heap.selectedUnits = new int[5];
		List<HangarUnit> hangar = Query.instance.GetHangar().OrderByDescending(u => u.power).ToList();
		for (int i = 0; i < selected.maxUnits && i < hangar.Count; i++)
			Heap.selectedUnits[i] = hangar[i].id;
		Heap.currentCampaign = selected;
		Heap.currentBattleType = BattleType.SingleCampaign;
		Heap.currentCampaignId = selected.campaign;
		Heap.currentCampaingEpisodeId = selected.episode;
		Heap.currentCampaignEpisodeDifficlty = ServerDifficulty.Easy;
		Heap.LoadLevelCampaign(selected.episodeName);
	}

	public static bool CanStartFirstTutorialMission()
	{
		// Only at exactly level 1.
		return !TutorialManager.IsTutorialFinished("tutorial_first_mission") && Query.instance.CurrentUser.level == 1;
	}

	/// <summary>
	/// Part 1 follows the first mission, and part 2 follows part 1 in the next predicate.
	/// </summary>
	public bool CanShowHowToGetTankByOrderPart1()
	{
		return TutorialManager.IsTutorialFinished("tutorial_first_mission") &&
			   !TutorialManager.IsTutorialFinished("tutorial_buy_tank_by_order_part_1");
	}

	public bool CanShowHowToGetTankByOrderPart2()
	{
		return TutorialManager.IsTutorialFinished("tutorial_buy_tank_by_order_part_1") &&
			   !TutorialManager.IsTutorialFinished("tutorial_buy_tank_by_order_part_2");
	}

	public void BuyTankByOrderPart2()
	{
		const string bt = "tutorial_buy_tank_by_order_part_2";
		TutorialService.Instance.StartTutorial(bt);
	}

	public bool CanOfferForAcquisitionOfTerritory()
	{
		return TutorialManager.IsTutorialFinished("tutorial_buy_tank_by_order_part_2") &&
				!TutorialManager.IsTutorialFinished("tutorial_conquest_of_territory") &&
			   !CampaignUtils.IsZoneCampaignFinished(StartCampaign);
	}

	public void SetT2TanktoSlot()
	{
		// Marked done before it starts, as StartTutorialById does by default.
		TutorialManager.SaveTutorialStatus("tutorial_set_t2_tank_to_slot", TutorialManager.TutorialStatus.DONE);
		TutorialService.Instance.StartTutorial("tutorial_set_t2_tank_to_slot");
	}

	public bool CanStartBuildRadar()
	{ 
		// Needs no finished or in-progress radar (in zone 1), at least 10 gold and at least 100
		// money.
		return !BuildingHelper.HasRadar() && !IsRadarUnderConstruction() && Query.instance.CurrentUser.gold >=10 && Query.instance.CurrentUser.GetMoney() >= 100;
	}

	public bool CanFreePlayerFromTutorial()
	{
		return !TutorialManager.IsTutorialFinished("tutorial_give_player_freedom_to_play") &&
			   TutorialManager.IsTutorialFinished("tutorial_conquest_of_territory");
	}

	/// <summary>
	/// With the default setFinished, the id is recorded as DONE before the tutorial runs. The
	/// predicate that chose it tests !IsTutorialFinished, so it will not match again, however the
	/// tutorial ends.
	/// </summary>
	public void StartTutorialById(string tutorialId, bool setFinished = true)
	{
		Debug.Log(String.Format("<color=blue>StartTutorialById:{0}</color>", tutorialId));
		if (setFinished)
			TutorialManager.SaveTutorialStatus(tutorialId, TutorialManager.TutorialStatus.DONE);
		TutorialService.Instance.StartTutorial(tutorialId);
	}

	public bool CanStartGoToShopTutorial_2_0()
	{
		// Mission 4 of zone 1 done, fewer than 3 units, and item 43 owned.
		return
			!TutorialManager.IsTutorialFinished("tutorial_buy_tank_by_order_part_2") &&
			CampaignUtils.IsZoneCampaignMissionFinished(1, 4) && Query.instance.Units.Count < 3
			&& ItemService.Instance.GetUserItemByItemId(43) != null;
	}

	public bool CanStartGoToShopTutorial_2_1()
	{
		return !TutorialManager.IsTutorialFinished("tutorial_buy_tank_by_order_part_3")
			   && CampaignUtils.IsZoneCampaignMissionFinished(2, 2) && ItemService.Instance.GetUserItemByItemId(EliteReinforcementItemId) != null;
	}

	public bool CanStartGoToShopTutorial_2_2()
	{
		return !TutorialManager.IsTutorialFinished("tutorial_buy_tank_by_order_part_4")
			   && CampaignUtils.IsZoneCampaignMissionFinished(2, 6) && ItemService.Instance.GetUserItemByItemId(45) != null;
	}

	public bool CanFeelFree_4_1()
	{
		// True only in the window after mission 2 and before mission 3 of zone 1.
		return !TutorialManager.IsTutorialFinished("tutorial_feel_free_4_1")
			   && CampaignUtils.IsZoneCampaignMissionFinished(1, 2)
			   && !CampaignUtils.IsZoneCampaignMissionFinished(1, 3);
	}

	public bool CanStartGoToBaseTutorial_5_0()
	{
		return !TutorialManager.IsTutorialFinished("tutorial_go_to_base_5_0") 
			   && CampaignUtils.IsZoneCampaignFinished(2);
	}

	public bool CanStartBuildMarketTutorial_6_1()
	{
		return !TutorialManager.IsTutorialFinished("tutorial_build_market_6_1") &&
			   !BuildingHelper.HasBuildingByType(BuildingType.Market, 1) &&
			   !BuildingHelper.isConstructingBuilding(BuildingType.Market, 1) &&
			   BuildingHelper.hasEnoughMoneyToBuild(BuildingType.Market, 1) &&
			   CampaignUtils.IsZoneCampaignFinished(2);
	}

	/// <summary>
	/// The market must be under construction right now, in the same zone that the build-market
	/// check uses.
	/// </summary>
	public bool CanStartSpeedupMarketTutorial_7_0()
	{
		return !TutorialManager.IsTutorialFinished("tutorial_speedup_market_7_0") &&
			   BuildingHelper.isConstructingBuilding(BuildingType.Market, 1) &&
			   Query.instance.CurrentUser.gold >= MinimalGoldForSpeedup;
	}

	/// <summary>
	/// In Launch, 25_1 is tried first, and this one waits for it to be finished.
	/// </summary>
	public bool CanStartGoToMap_8_0()
	{
		return TutorialManager.IsTutorialFinished("tutorial_upgrade_hq_25_1") &&
			   !TutorialManager.IsTutorialFinished("tutorial_go_to_map_8_0");
	}

	public bool CanStartGoToPvP_9_1()
	{
		return !TutorialManager.IsTutorialFinished("tutorial_go_to_pvp_9_1") && BuildingHelper.HasBuildingByType(BuildingType.Market);
	}

	public bool CanStartUpgradeTank_10_2()
	{
		return !TutorialManager.IsTutorialFinished("tutorial_upgrade_tank_10_2") && hasVehicle(TankForUpgrades, UpgradeCount) && BuildingHelper.HasBuildingByType(BuildingType.Hangar, 2);
	}

	public bool CanStartGoToComponentShop_11_1()
	{
		// Also needs at least 3500 money and an HQ whose level is at most 2.
		return !TutorialManager.IsTutorialFinished("tutorial_go_to_component_shop_11_1") 
			   && CampaignUtils.IsZoneCampaignFinished(StartCampaign) && Query.instance.CurrentUser.GetMoney() >=3500 && BuildingHelper.GetUserBuildingByType(BuildingType.HeadQuarters).GetLevel() <= 2;
	}

	public bool CanStartGoToPvpEvents_12_1()
	{
		// Follows 11_1 and also needs player level 8 or higher.
		return !TutorialManager.IsTutorialFinished("tutorial_go_to_pvp_events_12_1") && TutorialManager.IsTutorialFinished("tutorial_go_to_component_shop_11_1") 
			   && BuildingHelper.HasBuildingByType(BuildingType.HeadQuarters, 0, 2)
			   && BuildingHelper.HasBuildingByType(BuildingType.Hangar)
			   && Query.instance.CurrentUser.level >= 8;
	}

	public bool CanStartGoToBase_13_1()
	{
		// Also stops once the radar-building tutorial 14_1 is finished, even if 13_1 never ran.
		return !TutorialManager.IsTutorialFinished("tutorial_build_radar_14_1") &&
			   !TutorialManager.IsTutorialFinished("tutorial_go_to_base_13_1")
				&& Query.instance.CurrentUser != null
				&& Query.instance.CurrentUser.IsZoneOpened(4)
				&& !BuildingHelper.isConstructingBuilding(BuildingType.Radar, 3)
				&& !BuildingHelper.HasRadar();
	}

	public bool CanStartBuildRadar_14_1()
	{
		return !TutorialManager.IsTutorialFinished("tutorial_build_radar_14_1")
			   && Query.instance.CurrentUser != null
			   && Query.instance.CurrentUser.IsZoneOpened(4)
			   && !BuildingHelper.isConstructingBuilding(BuildingType.Radar, 3)
			   && !BuildingHelper.HasRadar()
			   && BuildingHelper.hasEnoughMoneyToBuild(BuildingType.Radar, 1);
	}

	public static bool CanStartScanByRadar_15_1()
	{
		return !TutorialManager.IsTutorialFinished("tutorial_about_scan_15_1") 
			   && BuildingHelper.HasRadar();
	}

	/// <summary>
	/// Finishes the tutorial id ending in 15_2 and also needs at least one new mission.
	/// </summary>
	public bool CanStartScanResultByRadar_16_1()
	{
		return !TutorialManager.IsTutorialFinished("tutorial_about_scan_result_15_2") 
			   && TutorialManager.IsTutorialFinished("tutorial_about_scan_15_1") 
			   && Query.instance.userNewMissions != null 
			   && Query.instance.userNewMissions.Count > 0
			   && BuildingHelper.HasRadar();
	}

	public bool CanStartGoToModification_17_1()
	{
		return !TutorialManager.IsTutorialFinished("tutorial_go_to_modification_17_1") 
			   && !TutorialManager.IsTutorialFinished("tutorial_go_to_modification_18_1")
			   && CanEvaluate(TankToModifyId, ModifiedTankId);
	}
	/// <summary>
	/// Like 17_1 but without the 17_1 flag check. Finishing 18_1 also blocks 17_1.
	/// </summary>
	public bool CanStartGoToModification_18_1()
	{
		return !TutorialManager.IsTutorialFinished("tutorial_go_to_modification_18_1") 
			   && CanEvaluate(TankToModifyId, ModifiedTankId);
	}
	public bool CanStartGoToModification_19_1()
	{
		bool x = !TutorialManager.IsTutorialFinished("tutorial_go_to_modification_19_1")
			   && CanEvaluate(ModifiedTankId, TankTier2Id);
		return x;
	}

	public bool CanStartBuildArena_20_1()
	{
		return !TutorialManager.IsTutorialFinished("tutorial_build_arena_20_1")
			   && !BuildingHelper.HasBuildingByType(BuildingType.BattleArena)
			   && BuildingHelper.hasEnoughMoneyToBuild(BuildingType.BattleArena,1)
			   && !BuildingHelper.isConstructingBuilding(BuildingType.BattleArena, 5, 1)
			   && Query.instance.CurrentUser.IsZoneOpened(5);
	}

	public bool CanStartGoToArena_21_1()
	{
		return !TutorialManager.IsTutorialFinished("tutorial_go_to_arena_21_1")
			   && BuildingHelper.HasBuildingByType(BuildingType.BattleArena);
	}

	

	public bool CanStart_FirstBattleWin_22_1()
	{
		// The stored key must exist with value 0. Launch writes 1 when this starts, so it matches
		// at most once.
		return TutorialManager.IsTutorialFinished("tutorial_go_to_arena_21_1") 
			   && !TutorialManager.IsTutorialFinished("tutorial_battle_first_win_22_1")
			   && PlayerPrefs.HasKey("FirstBattleArenaWin")
			   && PlayerPrefs.GetInt("FirstBattleArenaWin", 0) == 0;
	}

	public bool CanStartExploreDivision_23_1()
	{
		var user = Query.instance.CurrentUser;
		
		// Level 10 or above, per UserMinLevel.
		return !TutorialManager.IsTutorialFinished("tutorial_explore_division_23_1")
				&& user.level >= UserMinLevel;
	}

	/// <summary>
	/// Uses only the first crew and the next level of skill slot 1. A null requirement for that
	/// level, as when no next level is defined, gives false.
	/// </summary>
	public bool CanStartExploreAcademy_24_1()
	{
		List<UserCrew> playerCrews = Query.instance.userCrews ?? new List<UserCrew>();
		if (playerCrews.Count == 0)
			return false;
		UserCrew userCrew = playerCrews[0];

		var level = userCrew.GetSkillLevelByIndex(1) + 1;
		if (CrewService.Instance.GetSkillRequirement(OFFICER_SKILL.LUCK, level) == null)
			return false;
		List<Bonus> reqs = CrewService.Instance.GetSkillRequirement(OFFICER_SKILL.LUCK, level).requirements;
		var hasReq = EvolveService.Instance.HasRequirements(Query.instance.CurrentUser, reqs, false);
		var canUpgrade = CrewService.Instance.CanUpgradeSkill(OFFICER_SKILL.LUCK, level, userCrew.level);
		var hasCrewSchool = BuildingHelper.HasBuildingByType(BuildingType.OfficerSchool);

		// The ternary binds after the ORs: if the tutorial is finished, the skill cannot be
		// upgraded or there is no officer school, the result is false. Otherwise it is hasReq.
		return TutorialManager.IsTutorialFinished("tutorial_explore_academy_24_1") 
			   || !canUpgrade
			   || !hasCrewSchool ? false : hasReq;
	}

	public bool CanStartUpgradeHq_25_1()
	{
		// Looked up before the checks. The null test below only runs once the earlier conditions
		// have passed.
		var hq = BuildingHelper.GetUserBuildingByType(BuildingType.HeadQuarters);
		// Needs zone 1's campaign done and an HQ that passes the level-1 check but not the level-2
		// one. The HQ must not be under construction, and the player must have money for level 2.
		return !TutorialManager.IsTutorialFinished("tutorial_upgrade_hq_25_1") &&
			   CampaignUtils.IsZoneCampaignFinished(StartCampaign) &&
			   BuildingHelper.HasBuildingByType(BuildingType.HeadQuarters, 0, 1) &&
			   !BuildingHelper.HasBuildingByType(BuildingType.HeadQuarters, 0, 2) &&
			   hq != null && !hq.IsUnderConstruction() && 
			   BuildingHelper.hasEnoughMoneyToBuild(BuildingType.HeadQuarters, 2);
	}

}
