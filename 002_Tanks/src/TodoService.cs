using System;
using System.Collections.Generic;

using Tanks;

public class TodoService : AbstractService {
	public const int Collect400MoneyMarket = 400;

	private static TodoService instance;

	protected TodoService () {
	}

	public static TodoService Instance {
			get {
				if (instance == null) {
					instance = new TodoService();
				}
				return instance;
			}
		}

	/// <summary>
	/// Cached maximum total, where -1 means not yet computed; nothing here resets it, so it
	/// reflects the settings seen at the first call.
	/// </summary>
	private static int maxPointsCache = -1;

	public TodoSettings GetTodoSettings() {
		return Query.instance.todoSettings;
	}

	public Dictionary<int, TodoObjective> GetTodoObjectiveSettings() {
		return Query.instance.todoObjectiveSettings;
	}

	public TodoObjective GetTodoObjectiveSettingsByTodoId(int todoId) {
		var todoObjectiveSettings = GetTodoObjectiveSettings();
		TodoObjective todoObjectiveSettings_value;
		todoObjectiveSettings.TryGetValue(todoId, out todoObjectiveSettings_value);

		return todoObjectiveSettings_value;
	}

	/// <summary>
	/// An objective with no recorded progress counts as not completed.
	/// </summary>
	public bool IsUserTodoObjectiveCompleted(TodoObjective todoObjectiveConfig, Dictionary<int, int> userTodoState) {
		return userTodoState.ContainsKey(todoObjectiveConfig.todoId) && userTodoState[todoObjectiveConfig.todoId] >= todoObjectiveConfig.count;
	}

	public int GetTodoObjectiveProgressByTodoId(int id) {
		int value = 0;
		Query.instance.CurrentUser.todoState.TryGetValue(id, out value);
		return value;
	}
	/// <summary>
	/// Получить максимальное количество очков, которое можно получить за денвной квест.
	/// </summary>
	/// <returns>The todo max daily points.</returns>
	public int GetTodoMaxDailyPoints() {
		// Example: objectives worth 10 points over 3 steps and 5 points over 2 steps give 30 + 10
		// = 40.
		if(maxPointsCache != -1) {
			return maxPointsCache;
		}

		int maxPoints = 0;
		Dictionary<int, TodoObjective> todoObjectiveSettings = GetTodoObjectiveSettings();
		foreach(TodoObjective objective in todoObjectiveSettings.Values) {
			maxPoints += (objective.points * objective.count);
		}
		maxPointsCache = maxPoints;

		return maxPointsCache;
	}

	public void ResetTodoList() {
		User user = Query.instance.CurrentUser;
		user.todoState = new System.Collections.Generic.Dictionary<int, int>();
		user.todoReward = new List<int>();
	}

	/// <summary>
	/// посчитать все очки с выполненых заданий
	/// </summary>
	/// <returns>количество начисленных очков</returns>
	public int CalculateUserTodoObjectivePoints() {
		int points = 0;

		User user = Query.instance.CurrentUser;
		// Each step is worth the objective's points, so 2 steps at 10 points give 20; ids with no
		// settings are skipped.
		foreach(KeyValuePair<int, int> todoCodePair in user.todoState) {
			TodoObjective todoObjectiveSettings = GetTodoObjectiveSettingsByTodoId(todoCodePair.Key);
			if(todoObjectiveSettings == null) {
				continue;
			}

			points += todoCodePair.Value * todoObjectiveSettings.points;
		}

		return points;
	}

	public void ProcessTodoStep(TodoStepType todoType) {
		int todoId = (int)todoType;
		TodoObjective todoObjectiveSettings = GetTodoObjectiveSettingsByTodoId(todoId);
		if(todoObjectiveSettings == null || IsUserTodoObjectiveCompleted(todoObjectiveSettings, Query.instance.CurrentUser.todoState)){
			return;
		}
		Query.instance.CurrentUser.UpdateTodoState(todoId);
	}

	public void ProcessTodoStepAndSend(TodoStepType todoType) {
		int todoId = (int)todoType;
		TodoObjective todoObjectiveSettings = GetTodoObjectiveSettingsByTodoId(todoId);
		if(todoObjectiveSettings == null || IsUserTodoObjectiveCompleted(todoObjectiveSettings, Query.instance.CurrentUser.todoState)){
			return;
		}

		this.UpdateTodoStep(Query.instance.CurrentUser, todoId);
	}

	public enum TodoStepType {
		PlayBattleArena = 1,
		PlayCampaignMission = 2,
		PlayCampaign = 3,
		PlayRadarMissions = 4,
		PlayPvP = 5,
		WinBattleArena = 51,
		WinPvP = 52,
		WinRadarMissionHard = 53,
		CompleteEvent = 54,
		InviteFriend = 55,
		UpgradeBuilding = 101,
		UpgradeTank = 102,
		Collect400MoneyMarket = 151,
		LevelUp = 152,
		BuyTank = 153,
		EvolveTier = 154
	}

	public void ClaimTodoReward(int bonusIndex, Action onComplete = null, Action<Bonus[]> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null) {
		var parameters = new Dictionary<string, string>();
		parameters.Add("id", "" + bonusIndex);

		Action<RequestResult, string> onSuccess = (receivedData, serverTime) => {
			// onComplete runs on every success callback, even when no data came back; the bonuses,
			// the claimed index and the money refresh follow only when data is present.
			ProcessAction(onComplete);
			if(receivedData != null) {
				var user = Query.instance.CurrentUser;
				var reward = JsonHelper.JsonTo<Bonus[]>(receivedData.Data);
				foreach(var bonus in reward) {
					user.AddNowBonus(bonus);
				}

				Query.instance.CurrentUser.todoReward.Add(bonusIndex);
				Query.instance.MoneyChanged();
				ProcessAction(onGet, reward);
			}
		};

		NetworkHelper.SendReceiveData<RequestResult>("ClaimTodoReward", JsonHelper.ToJson(parameters), onComplete: onSuccess, onError: onError);
	}

	public bool IsTodoRewardClaimed(int index) {
		return Query.instance.CurrentUser.todoReward.Contains(index);
	}

	private void UpdateTodoStep(User user, int todoId, Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null) {
		var parameters = new Dictionary<string, string>();
		parameters.Add("id", "" + todoId);

		Action<RequestResult, string> onSuccess = (receivedData, serverTime) => {
			ProcessAction(onComplete);
			if(receivedData != null) {
				user.UpdateTodoState(todoId);
				ProcessAction(onGet, receivedData);
			}
		};

		NetworkHelper.SendReceiveData<RequestResult>("UpdateTodoStep", JsonHelper.ToJson(parameters), onComplete: onSuccess, onError: onError);
	}
}
