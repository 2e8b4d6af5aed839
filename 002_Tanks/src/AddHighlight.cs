/*
 * Behavior Designer action that highlights one GameObject through TutorialUtils.AddHighlight. It
 * tries four sources in order: the inspector target, the sharedTarget variable, the element found
 * by tutorialElementId, and then the tree variable named sharedObjectName. The first source that
 * yields a GameObject is highlighted and the task succeeds. If none yields one, the task fails.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Tutorial")]
public class AddHighlight : BehaviorDesigner.Runtime.Tasks.Action
{
	public GameObject target; //used to setup target on inspector
	public SharedGameObject sharedTarget;
	public string tutorialElementId;
	public string sharedObjectName;

	public override TaskStatus OnUpdate()
	{
		if(target != null) {
			TutorialUtils.AddHighlight(target);
			return TaskStatus.Success;
		}

		if(sharedTarget != null && sharedTarget.GetValue() != null
		   && TryAddHighlightForSharedObject(sharedTarget)) {
			return TaskStatus.Success;
		}

		if(!string.IsNullOrEmpty(tutorialElementId)) {
			var goById = TutorialUtils.getTutorialElementById(tutorialElementId);
			if(goById != null) {
				TutorialUtils.AddHighlight(goById);
				return TaskStatus.Success;
			}
		}

		var variable = Owner.GetVariable(sharedObjectName);
		if(variable != null && variable.GetValue() != null) {
			var so = variable as SharedGameObject;
			if(so != null && TryAddHighlightForSharedObject(so)) {
				return TaskStatus.Success;
			}
		}
		return TaskStatus.Failure;
	}

	/// <summary>
	/// Returns false when the shared value is not a GameObject, so OnUpdate falls through to the
	/// next source.
	/// </summary>
	private bool TryAddHighlightForSharedObject(SharedGameObject sgo)
	{
		var go = sgo.GetValue() as GameObject;
		if(go != null) {
			TutorialUtils.AddHighlight(go);
			return true;
		}
		return false;
	}
}
