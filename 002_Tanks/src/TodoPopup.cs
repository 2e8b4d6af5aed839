/*
 * Runs the to-do popup: it loads the to-do settings on wake, then fills an objectives tab with
 * milestone keystones, a two-part progress bar and one row per objective, and a hints tab with one
 * row per reward hint. Filling happens in the callback given to Init, and the objectives tab is
 * selected after both tabs are filled. Static tables map objective types and hint names to sprite
 * names, which the row renderers use to pick icons.
 */
using System.Collections.Generic;
using Tanks;
using UnityEngine;

public class TodoPopup : UIMenu
{
	/// <summary>
	/// Matches the size of keystoneContainers and keystoneRenderers; at most this many milestones
	/// are shown even if the settings list more.
	/// </summary>
	private const int KEYSTONE_COUNT = 4;

	private static Dictionary<TodoService.TodoStepType, string> objectiveIcons = new Dictionary<TodoService.TodoStepType, string>
	{
		{ TodoService.TodoStepType.PlayBattleArena, "arena_mode_01" },
		{ TodoService.TodoStepType.PlayCampaignMission, "campaign_mission_mode_01" },
		{ TodoService.TodoStepType.PlayCampaign, "campaign_mode_01" },
		{ TodoService.TodoStepType.PlayRadarMissions, "radar_easy_mode_01" },
		{ TodoService.TodoStepType.CompleteEvent, "event_mode_01" },
		{ TodoService.TodoStepType.PlayPvP, "pvp_mode_01" },
		{ TodoService.TodoStepType.InviteFriend, "invite_01" },
		{ TodoService.TodoStepType.WinBattleArena, "arena_mode_01" },
		{ TodoService.TodoStepType.WinPvP, "pvp_mode_01" },
		{ TodoService.TodoStepType.WinRadarMissionHard, "radar_hard_mode_01" },
		{ TodoService.TodoStepType.UpgradeBuilding, "building_upgrade_01" },
		{ TodoService.TodoStepType.UpgradeTank, "tank_upgrade_01" },
		{ TodoService.TodoStepType.Collect400MoneyMarket, "collect_money_01" },
		{ TodoService.TodoStepType.LevelUp, "levelup_mode_01" },
		{ TodoService.TodoStepType.BuyTank, "tank_modify_01" },
		{ TodoService.TodoStepType.EvolveTier, "tank_evolve_01" }
	};

	private static Dictionary<string, string> hintIcons = new Dictionary<string, string>
	{
		{ "camp_missions", "campaign_mission_mode_01" },
		{ "campaign", "campaign_mode_01" },
		{ "event", "event_mode_01" },
		{ "pvp", "pvp_mode_01" },
		{ "easy_radar", "radar_easy_mode_01" },
		{ "normal_radar", "radar_easy_mode_01" },
		{ "hard_radar", "radar_hard_mode_01" },
		{ "quests", "objective_mode_01" },
		{ "arena", "arena_mode_01" },
		{ "top", "arena_mode_01" },
		{ "top_up", "arena_mode_01" },
		{ "market", "market_mode_01" },
		{ "level_up", "levelup_mode_01" }
	};

	public GameObject todoItemPrefab;

	public GameObject hintItemPrefab;

	public GameObject keystonePrefab;

	public UIGrid todoGrid;

	public UIGrid hintGrid;

	public UIScrollView todoScrollView;

	public UIScrollView hintScrollView;

	public UILabel tab1Label;

	public UILabel tab2Label;

	public UIButton tab1;

	public UIButton tab2;

	public UIWidget[] keystoneContainers = new UIWidget[4];

	public UIWidget objectivesContainer;

	public UIWidget hintsContainer;

	public UISprite progress;

	public UISprite progress2;

	public UILabel pointsLabel;

	private TodoKeystoneRenderer[] keystoneRenderers = new TodoKeystoneRenderer[4];

	private TodoSettings settings;

	public void Awake()
	{
		settings = TodoService.Instance.GetTodoSettings();
		// Resetting each scroll view after its grid is laid out keeps the list in its starting
		// position once rows are added.
		todoGrid.onReposition = todoScrollView.ResetPosition;
		hintGrid.onReposition = hintScrollView.ResetPosition;
	}

	public static TodoPopup Show()
	{
		GameObject gameObject = UIMenu.Create<UIRoot, TodoPopup>("GUI/popups/todo/TodoPopup", Vector4.zero, true);
		TodoPopup instance = gameObject.GetComponent<TodoPopup>();
		instance.Init(delegate
		{
			instance.SetData();
		});
		return instance;
	}

	private void SetData()
	{
		FillToDoTab();
		FillHintTab();
		OnObjectivesTabClick();
	}

	private void FillToDoTab()
	{
		int points = TodoService.Instance.CalculateUserTodoObjectivePoints();
		int todoMaxDailyPoints = TodoService.Instance.GetTodoMaxDailyPoints();
		// Ends as the highest index whose threshold the points reach; it stays 0 when none is
		// reached, so index 0 covers both cases.
		int reachedIndex = 0;
		GameObject item;
		for (int i = 0; i < KEYSTONE_COUNT && i < settings.rewards.Count; i++)
		{
			item = NGUITools.AddChild(keystoneContainers[i].gameObject, keystonePrefab);
			NGUIToolsExt.BringForwardInParent(keystoneContainers[i].gameObject, item);
			keystoneRenderers[i] = item.GetComponent<TodoKeystoneRenderer>();
			keystoneRenderers[i].SetData(settings.rewards[i].rewards, i, settings.rewards[i].points, points, TodoService.Instance.IsTodoRewardClaimed(i));
			if (points >= settings.rewards[i].points)
			{
				reachedIndex = i;
			}
		}
		pointsLabel.text = points.ToString();
		// Each of the four keystones owns a quarter of the bar, which fills up to the reached
		// keystone plus the fraction of the way to the next one. Example: thresholds 20, 40, 60
		// and 100 with 50 points give reachedIndex 1, so 0.5 plus 10/20 of 0.25, which is 0.625.
		float keystoneShare = 0.25f;
		float reachedProgress = (float)(reachedIndex + 1) * keystoneShare;
		int pointsPastReached = points - settings.rewards[reachedIndex].points;
		// There is no partial share after the last shown keystone. With none reached, for example
		// 10 points against thresholds 20 and 40, the negative -10/20 gives 0.25 minus 0.125,
		// which is 0.125.
		float partialProgress = ((reachedIndex + 1 < KEYSTONE_COUNT && reachedIndex + 1 < settings.rewards.Count) ? ((float)pointsPastReached / (float)(settings.rewards[reachedIndex + 1].points - settings.rewards[reachedIndex].points) * keystoneShare) : 0f);
		progress.transform.localScale = new Vector3(Mathf.Clamp01(reachedProgress + partialProgress), 1f, 1f);
		// The second bar tracks only points above 100, scaled against the daily maximum; for
		// example, 150 points with a maximum of 200 give (150-100)/(200-100) = 0.5.
		progress2.transform.localScale = new Vector3(((points > 100) ? ((float)(points - 100) / (float)(todoMaxDailyPoints - 100)) : 0f), 1f, 1f);
		Dictionary<int, TodoObjective> todoObjectiveSettings = TodoService.Instance.GetTodoObjectiveSettings();
		// Adds one row per configured objective, in the dictionary's enumeration order; the grid
		// is laid out once after all rows are added.
		foreach (TodoObjective value in todoObjectiveSettings.Values)
		{
			item = NGUITools.AddChild(todoGrid.gameObject, todoItemPrefab);
			NGUIToolsExt.BringForwardInParent(todoGrid.gameObject, item);
			item.GetComponent<TodoObjectiveRenderer>().SetData(value);
		}
		todoGrid.Reposition();
	}

	private void FillHintTab()
	{
		GameObject gameObject;
		foreach (TodoRewardHint rewardHint in settings.rewardHints)
		{
			gameObject = NGUITools.AddChild(hintGrid.gameObject, hintItemPrefab);
			gameObject.GetComponent<TodoHintRenderer>().SetData(rewardHint);
		}
		hintGrid.Reposition();
	}

	public void OnObjectivesTabClick()
	{
		// The two tab handlers mirror each other: each swaps the active and inactive sprites and
		// label colors and shows only its own container.
		tab1.normalSprite = "tab_01";
		tab1Label.color = new Color32(223, 232, 187, byte.MaxValue);
		tab2.normalSprite = "tab_inactive_01";
		tab2Label.color = new Color32(137, 138, 71, byte.MaxValue);
		objectivesContainer.gameObject.SetActive(true);
		hintsContainer.gameObject.SetActive(false);
	}

	public void OnHintTabClick()
	{
		tab1.normalSprite = "tab_inactive_01";
		tab1Label.color = new Color32(137, 138, 71, byte.MaxValue);
		tab2.normalSprite = "tab_01";
		tab2Label.color = new Color32(223, 232, 187, byte.MaxValue);
		objectivesContainer.gameObject.SetActive(false);
		hintsContainer.gameObject.SetActive(true);
	}

	private void OnCloseBtnClick()
	{
		PopupManager.ClosePopup(typeof(TodoPopup));
	}

	public static string GetObjectiveIcon(TodoService.TodoStepType type)
	{
		string value;
		// TryGetValue leaves value null when the key has no entry, so an unknown type gets a null
		// sprite name.
		objectiveIcons.TryGetValue(type, out value);
		return value;
	}

	public static string GetHintIcon(string type)
	{
		string value;
		hintIcons.TryGetValue(type, out value);
		return value;
	}
}
