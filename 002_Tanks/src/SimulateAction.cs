using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Tutorial")]
public class SimulateAction : Action
{
	public string tutorialElementId;
	public string action;

	public override TaskStatus OnUpdate()
	{
		if(string.IsNullOrEmpty(tutorialElementId) || string.IsNullOrEmpty(action)) {
			return TaskStatus.FAILURE;
		}

		var go = TutorialUtils.getTutorialElementById(tutorialElementId);
		if(go == null) {
			return TaskStatus.FAILURE;
		}

		go.SendMessage(action);
		return TaskStatus.SUCCESS;
	}
}
