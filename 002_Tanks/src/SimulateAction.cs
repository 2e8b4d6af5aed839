/*
 * Action that sends the action string as a Unity message to the element with tutorialElementId. It
 * fails when either field is empty or the element is not found.
 */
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
			return TaskStatus.Failure;
		}

		var go = TutorialUtils.getTutorialElementById(tutorialElementId);
		if(go == null) {
			return TaskStatus.Failure;
		}

		go.SendMessage(action);
		return TaskStatus.Success;
	}
}
