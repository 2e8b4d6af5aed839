/*
 * Tutorial action that hides the tutorial hand pointer when it starts, then succeeds on its first
 * update.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;
using BehaviorDesigner.Runtime;
using UnityEngine;
using TouchScript;

public class HideHand : Action {
	
	// Use this for initialization
	public override void OnStart () {
		TutorElements.instance.HideHand();	
	}
	
	public override TaskStatus OnUpdate(){
		return TaskStatus.Success;	
	}
}
