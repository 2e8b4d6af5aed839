/*
 * Scenario action that fires the chosen EventCondition on the TriggerObject of the element with
 * elementId.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Assets.Scripts.MapTriggers;

[TaskCategory("Scenario")]
public class ScenarioStep : Action
{
	public string elementId;
	public TriggerClass.EventCondition Event;

	public override TaskStatus OnUpdate()
	{
		if(string.IsNullOrEmpty(elementId)) {
			return TaskStatus.Failure;
		}

		var go = ScenarioUtils.GetElementById(elementId);
		
		if(go == null) {
			// Returns Running rather than Failure while the element is absent, so the tree keeps
			// ticking this task until the element appears.
			return TaskStatus.Running;
		}

		var tObj = go.GetComponent<Assets.Scripts.MapTriggers.TriggerObject>();
		if(tObj == null) {
			Debug.LogError("Not found TriggerObject script on gameObject");
			return TaskStatus.Failure;
		}
		tObj.Execute(Event);
		return TaskStatus.Success;
	}
}
