/*
 * Fills one objective row and turns a tap on it into navigation to the screen where that objective
 * can be progressed; SetData stores the objective type that OnClick later switches on.
 */
using System;
using UnityEngine;

public class TodoObjectiveRenderer : MonoBehaviour
{
	public UISprite icon;

	public UILabel typeLabel;

	public UILabel amountLabel;

	public UILabel pointsLabel;

	public UILabel todoLabel;

	public UIWidget completedContainer;

	private Action onClick;

	private TodoService.TodoStepType type;

	public void SetData(TodoObjective objective)
	{
		type = (TodoService.TodoStepType)objective.todoId;
		icon.spriteName = TodoPopup.GetObjectiveIcon((TodoService.TodoStepType)objective.todoId);
		// The enum member name forms both localization keys, so renaming a member needs matching
		// keys.
		string value = ((TodoService.TodoStepType)objective.todoId).ToString();
		typeLabel.text = Localization.Get("todoPopup.objectiveName_" + value);
		todoLabel.text = Localization.Get("todoPopup.objectiveToDo_" + value);
		pointsLabel.text = "+" + objective.points;
		int todoObjectiveProgressByTodoId = TodoService.Instance.GetTodoObjectiveProgressByTodoId(objective.todoId);
		// Progress comes from the service and the goal from the objective; for example, progress 3
		// with count 5 shows "3/5" and keeps the completed mark hidden until progress reaches 5.
		amountLabel.text = string.Format("{0}/{1}", todoObjectiveProgressByTodoId, objective.count);
		completedContainer.gameObject.SetActive(todoObjectiveProgressByTodoId >= objective.count);
	}

	public void OnClick()
	{
		// Types without a case, such as InviteFriend, Collect400MoneyMarket and LevelUp, do
		// nothing on tap.
		switch (type)
		{
		case TodoService.TodoStepType.PlayBattleArena:
		case TodoService.TodoStepType.PlayPvP:
		case TodoService.TodoStepType.WinBattleArena:
		case TodoService.TodoStepType.WinPvP:
			MainScreen.instance.ShowRatingMenu();
			break;
		case TodoService.TodoStepType.PlayCampaignMission:
		case TodoService.TodoStepType.PlayCampaign:
			MainScreen.instance.ShowCampaignMapWithCampaign();
			break;
		case TodoService.TodoStepType.PlayRadarMissions:
		case TodoService.TodoStepType.WinRadarMissionHard:
			MainScreen.instance.ShowCampaignMapFromUI();
			break;
		case TodoService.TodoStepType.CompleteEvent:
			MainScreen.instance.ShowCampaignMapWithEvent();
			break;
		case TodoService.TodoStepType.UpgradeBuilding:
			MainScreen.instance.ShowMain();
			break;
		case TodoService.TodoStepType.UpgradeTank:
		case TodoService.TodoStepType.BuyTank:
		case TodoService.TodoStepType.EvolveTier:
			MainScreen.instance.ShowHangar();
			break;
		}
	}
}
