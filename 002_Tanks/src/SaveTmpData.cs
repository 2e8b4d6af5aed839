/*
 * Action that passes data to TutorialManager, keyed by the owning tree's behavior name; an empty
 * string logs an error and fails.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;

public class SaveTmpData : Action
{
	public string data;
	
	public override TaskStatus OnUpdate()
	{
		if(string.IsNullOrEmpty(data)) {
			Debug.LogError("data not set");
			return TaskStatus.Failure;
		}
		
		TutorialManager.SaveTmpDataFor(Owner.GetBehaviorSource().behaviorName, data);
		return TaskStatus.Success;
	}
}
