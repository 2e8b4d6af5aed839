/*
 * Conditional that succeeds when TutorialUtils finds an element with the given id, and fails
 * otherwise.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Tutorial")]
public class HasWindow : Conditional {
	
	public string tutorialElelmentId;

	public override TaskStatus OnUpdate()
	{
		if(!string.IsNullOrEmpty(tutorialElelmentId)) {
			var element = TutorialUtils.getTutorialElementById(tutorialElelmentId);
			if(element != null)
				return TaskStatus.Success;
		}
		return TaskStatus.Failure;
	}
}
