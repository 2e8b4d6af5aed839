/*
 * Tracks which tutorials a user has finished. Each tutorial name constant maps to a short numeric
 * string id, and the status for each id lives in the current user's tutorialState, which
 * SaveTutorialStatus sends whole to UserService as text of the form "id,status;". Scratch data for
 * a tutorial stays in PlayerPrefs under keys that start with a per-user number from PlayerStateId.
 * MigrateTutorialFromPrefs reads per-user statuses kept in PlayerPrefs into tutorialState and
 * raises migragteAndRemove, and the next SaveTutorialStatus clears those keys from its callback,
 * so migration has to run before that save.
 */
using System.Text;
using UnityEngine;
using System;
using System.Reflection;
using System.Collections.Generic;

public class TutorialManager {
	/// <summary>
	/// The integer values are what DictionaryToString writes and what PlayerPrefs status entries
	/// hold.
	/// </summary>
	public enum TutorialStatus {
		FAIL = -1,
		DONE = 1
	}

	/// <summary>
	/// RemoveAllTutorialsFromPrefs and MigrateTutorialFromPrefs both read every public static field
	/// here by reflection and cast it to string, so any field added must be a string constant.
	/// </summary>
	public static class Tutorials {
		public const string SET_T2_TANK_TO_SLOT = "tutorial_set_t2_tank_to_slot";
		public const string AFTER_TUTOR_START_CAMPAIGN = "tutorial_step_1";
		public const string BUY_THIRD_TANK = "tutorial_buy_third_tank";
		public const string FIRST_BATTLE_WIN = "tutorial_first_battle_win";
		public const string FIRST_BATTLE_LOSE = "tutorial_first_battle_lose";
		public const string SELECT_AIRSTRIKE_C01_M02_E = "select_airstrike_c01_m02_e";
		public const string FIRST_MISSION = "tutorial_first_mission";
		public const string SECOND_MISSION = "tutorial_second_mission";
		public const string THIRD_MISSION = "tutorial_third_mission";
		public const string FOURTH_MISSION = "tutorial_fourth_mission";
		public const string GO_TO_SHOP_2_0 = "tutorial_go_to_shop_2_0";
		public const string GAME_INTRODUCTION = "tutorial_game_introduction";
		public const string BUY_TANK_BY_ORDER_1 = "tutorial_buy_tank_by_order_part_1";
		public const string BUY_TANK_BY_ORDER_2 = "tutorial_buy_tank_by_order_part_2";
		public const string BUY_TANK_BY_ORDER_3 = "tutorial_buy_tank_by_order_part_3";
		public const string BUY_TANK_BY_ORDER_4 = "tutorial_buy_tank_by_order_part_4";
		public const string OFFER_CONQUEST_OF_TERRITORY = "tutorial_conquest_of_territory";
		public const string GIVE_PLAYER_FREEDOM_TO_PLAY = "tutorial_give_player_freedom_to_play";
		public const string FEEL_FREE_4_1 = "tutorial_feel_free_4_1";
		public const string GO_TO_BASE_5_0 = "tutorial_go_to_base_5_0";
		public const string BUILD_MARKET_6_1 = "tutorial_build_market_6_1";
		public const string SPEEDUP_MARKET_7_0 = "tutorial_speedup_market_7_0";
		public const string GO_TO_MAP_8_0 = "tutorial_go_to_map_8_0";
		public const string GO_TO_PVP_9_1 = "tutorial_go_to_pvp_9_1";
		public const string GO_TO_SHOP_10_1 = "tutorial_go_to_shop_10_1";
		public const string UPGRADE_TANK_10_2 = "tutorial_upgrade_tank_10_2";
		public const string GO_TO_COMPONENT_SHOP_11_1 = "tutorial_go_to_component_shop_11_1";
		public const string GO_TO_PVP_EVENTS_12_1 = "tutorial_go_to_pvp_events_12_1";
		public const string GO_TO_BASE_13_1 = "tutorial_go_to_base_13_1";
		public const string BUILD_RADAR_14_1 = "tutorial_build_radar_14_1";
		public const string ABOUT_SCAN = "tutorial_about_scan_15_1";
		public const string ABOUT_SCAN_RESULT = "tutorial_about_scan_result_15_2";
		public const string GO_TO_MODIFICATION_17_1 = "tutorial_go_to_modification_17_1";
		public const string GO_TO_MODIFICATION_18_1 = "tutorial_go_to_modification_18_1";
		public const string GO_TO_MODIFICATION_19_1 = "tutorial_go_to_modification_19_1";
		public const string BUILD_ARENA_20_1 = "tutorial_build_arena_20_1";
		public const string GO_TO_ARENA_21_1 = "tutorial_go_to_arena_21_1";
		public const string BATTLE_FIRST_WIN_22_1 = "tutorial_battle_first_win_22_1";
		public const string EXPLORE_DIVISION_23_1 = "tutorial_explore_division_23_1";
		public const string EXPLORE_ACADEMY_24_1 = "tutorial_explore_academy_24_1";
		public const string UPGRADE_HQ_25_1 = "tutorial_upgrade_hq_25_1";
		public const string GLOBAL_MAP_UI = "tutorial_global_map_ui";
		public const string GLOBAL_MAP_ZONE = "tutorial_global_map_zone";
		public const string BASE_UI = "tutorial_base_ui";
		public const string BASE_BUILDINGS = "tutorial_base_buildings";
		public const string RESEARCH = "tutorial_researches";
		public const string HANGAR = "tutorial_hangar";
	}

	/// <summary>
	/// Filled once by the static constructor; an id is the string written into the saved status
	/// text.
	/// </summary>
	public static Dictionary<string, string> tutorialNames = new Dictionary<string, string>();

	/// <summary>
	/// Set by a migration that found entries, and cleared in the next save's callback, which then
	/// removes the PlayerPrefs status keys.
	/// </summary>
	public static bool migragteAndRemove = false;

	public const string TUTORIAL_STATUS_PREFIX = "tutorial.status.";

	private const string PLAYER_PREFS_TMP_DATA_PREFIX = "tutorial.tmpData.";

	public const string SHOW_TUTORIAL_WIN_OR_LOSE_AFTER_BATTLE = "showTutorialAfterBattle";

	/// <summary>
	/// Adding the same name twice would make Dictionary.Add throw and fail initialization of the
	/// whole type.
	/// </summary>
	static TutorialManager() {
		tutorialNames.Add("tutorial_set_t2_tank_to_slot", "1");
		tutorialNames.Add("tutorial_step_1", "2");
		tutorialNames.Add("tutorial_buy_third_tank", "3");
		tutorialNames.Add("tutorial_first_battle_win", "4");
		tutorialNames.Add("tutorial_first_battle_lose", "5");
		tutorialNames.Add("select_airstrike_c01_m02_e", "6");
		tutorialNames.Add("tutorial_first_mission", "7");
		tutorialNames.Add("tutorial_second_mission", "8");
		tutorialNames.Add("tutorial_third_mission", "9");
		tutorialNames.Add("tutorial_fourth_mission", "10");
		tutorialNames.Add("tutorial_go_to_shop_2_0", "11");
		tutorialNames.Add("tutorial_game_introduction", "12");
		tutorialNames.Add("tutorial_buy_tank_by_order_part_1", "13");
		tutorialNames.Add("tutorial_buy_tank_by_order_part_2", "14");
		tutorialNames.Add("tutorial_conquest_of_territory", "15");
		tutorialNames.Add("tutorial_give_player_freedom_to_play", "16");
		tutorialNames.Add("tutorial_feel_free_4_1", "17");
		tutorialNames.Add("tutorial_go_to_base_5_0", "18");
		tutorialNames.Add("tutorial_build_market_6_1", "19");
		tutorialNames.Add("tutorial_speedup_market_7_0", "20");
		tutorialNames.Add("tutorial_go_to_map_8_0", "21");
		tutorialNames.Add("tutorial_go_to_pvp_9_1", "22");
		tutorialNames.Add("tutorial_go_to_shop_10_1", "23");
		tutorialNames.Add("tutorial_upgrade_tank_10_2", "24");
		tutorialNames.Add("tutorial_go_to_component_shop_11_1", "25");
		tutorialNames.Add("tutorial_go_to_pvp_events_12_1", "26");
		tutorialNames.Add("tutorial_go_to_base_13_1", "27");
		tutorialNames.Add("tutorial_build_radar_14_1", "28");
		tutorialNames.Add("tutorial_about_scan_15_1", "29");
		tutorialNames.Add("tutorial_about_scan_result_15_2", "30");
		tutorialNames.Add("tutorial_go_to_modification_17_1", "31");
		tutorialNames.Add("tutorial_go_to_modification_18_1", "32");
		tutorialNames.Add("tutorial_go_to_modification_19_1", "33");
		tutorialNames.Add("tutorial_build_arena_20_1", "34");
		tutorialNames.Add("tutorial_go_to_arena_21_1", "35");
		tutorialNames.Add("tutorial_battle_first_win_22_1", "36");
		tutorialNames.Add("tutorial_explore_division_23_1", "37");
		tutorialNames.Add("tutorial_explore_academy_24_1", "38");
		tutorialNames.Add("tutorial_upgrade_hq_25_1", "39");
		tutorialNames.Add("tutorial_global_map_ui", "43");
		tutorialNames.Add("tutorial_global_map_zone", "44");      
		tutorialNames.Add("tutorial_base_ui", "45");      
		tutorialNames.Add("tutorial_base_buildings", "46");      
		tutorialNames.Add("tutorial_researches", "47");      
	}

	/// <summary>
	/// An unlisted name yields an empty string rather than throwing.
	/// </summary>
	public static string GetTutorialIdByName(string tutorialName) {
		string tutorialId;
		if (tutorialNames.TryGetValue(tutorialName, out tutorialId))
			return tutorialId;
		else
			return string.Empty;
	}

	private static int PlayerStateId() {
		// The user id is offset by 58 and used only as a key prefix, e.g. user 100 gives keys
		// starting "158tutorial.".
		return Query.instance.CurrentUser.id + 58;
	}

	public static void SaveTutorialStatus(string tutorial, TutorialStatus status) {
		// Null or empty names are only logged; nothing is saved or sent.
		if (string.IsNullOrEmpty(tutorial)) {
			Debug.LogWarning("Can not save tutorial status");
			return;
		}

		var tutorialState = Query.instance.CurrentUser.tutorialState;
		// The indexer overwrites an earlier status for the same id instead of throwing, and the
		// whole map, not just this entry, is then sent.
		tutorialState[GetTutorialIdByName(tutorial)] = status;
		UserService.Instance.SaveTutorial(DictionaryToString(tutorialState), null, (_) => {
				// PlayerPrefs statuses are deleted only when this callback runs after a migration
				// has set the flag.
				if (migragteAndRemove) {
					migragteAndRemove = false;
					RemoveAllTutorialsFromPrefs();
				}
			}, null);
	}

	public static bool IsTutorialFinished(string tutorial) {
		if (string.IsNullOrEmpty(tutorial))
			return false;

		var tutorialState = Query.instance.CurrentUser.tutorialState;
		TutorialStatus result;
		var exists = tutorialState.TryGetValue(GetTutorialIdByName(tutorial), out result);
		// True only when the id exists with DONE; a FAIL entry and a missing entry both count as
		// not finished.
		if (result != TutorialStatus.DONE || !exists)
			return false;
		return true;
	}

	/// <summary>
	/// Saves the tmp data for tutorial definite player.
	/// </summary>
	public static void SaveTmpDataFor(string tutorial, string data) {

		// The key joins the per-user number, the tmp prefix and the tutorial name, e.g.
		// "158tutorial.tmpData.tutorial_hangar", and Save writes it to disk at once.
		PlayerPrefs.SetString(PlayerStateId() + PLAYER_PREFS_TMP_DATA_PREFIX + tutorial, data);
		PlayerPrefs.Save();
	}

	public static bool HasTmpData(string tutorial, string data) {
		// True only when the stored string equals data exactly; an absent key reads as an empty
		// string.
		return PlayerPrefs.GetString(PlayerStateId() + PLAYER_PREFS_TMP_DATA_PREFIX + tutorial) == data;
	}

	public static void DeleteData(params string[] data) {
		foreach (var s in data) {
			// Deletes status keys, not tmp data, for each name given; an empty argument list does
			// nothing.
			PlayerPrefs.DeleteKey(PlayerStateId() + TUTORIAL_STATUS_PREFIX + s);
		}
	}

	public static void DeleteTmpData(string tutorial) {
		PlayerPrefs.DeleteKey(PlayerStateId() + PLAYER_PREFS_TMP_DATA_PREFIX + tutorial);
	}

	public static string DictionaryToString(Dictionary<string, TutorialStatus> data) {
		var builder = new StringBuilder();
		foreach (var kv in data) {
			// Each entry becomes key, comma, integer status and semicolon, e.g. {"1": DONE, "4":
			// FAIL} gives "1,1;4,-1;".
			builder.Append(kv.Key).Append(',').Append((int)kv.Value).Append(';');
		}
		return builder.ToString();
	}

	public static void RemoveAllTutorialsFromPrefs() {
		Type type = typeof(Tutorials);
		var list = type.GetFields(BindingFlags.Static | BindingFlags.Public);
		foreach (var l in list) {
			// The fields are static, so the object passed to GetValue is not used.
			var key = (string)l.GetValue(type);
			RemoveTutorial(key);
		}
	}

	public static void RemoveTutorial(string id) {
		PlayerPrefs.DeleteKey(PlayerStateId() + TUTORIAL_STATUS_PREFIX + id);
	}

	public static void MigrateTutorialFromPrefs() {
		var ids = new Dictionary<string, TutorialStatus>();

		Type type = typeof(Tutorials);
		var list = type.GetFields(BindingFlags.Static | BindingFlags.Public);
		foreach (var l in list) {
			var prefKey = (string)l.GetValue(type);
			// Only keys that exist are read, so the -1 default of GetInt is never used here.
			if (PlayerPrefs.HasKey(PlayerStateId() + TUTORIAL_STATUS_PREFIX + prefKey)) {
				var key = GetTutorialIdByName(prefKey);

				var id = PlayerPrefs.GetInt(PlayerStateId() + TUTORIAL_STATUS_PREFIX + prefKey, -1);
				// The stored int is cast directly, so a value other than -1 or 1 becomes an
				// unnamed TutorialStatus.
				ids[key] = (TutorialStatus)id;
			}
		}
		// tutorialState is replaced as a whole, and only when at least one stored key was found;
		// otherwise it is left as it was.
		if (ids.Count > 0) {
			migragteAndRemove = true;
			Query.instance.CurrentUser.tutorialState = ids;
		}
	}
}
