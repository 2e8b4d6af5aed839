/*
 * On start, sets the shared game camera target to the fixed point (10,0,10), then succeeds on its
 * first update.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;
using BehaviorDesigner.Runtime;
using UnityEngine;

public class BloclCamera : Action {
	
	// Use this for initialization
	public override void OnStart () {
		Vector3 bPos = new Vector3(10,0,10);
		GameControl.gameControl.camTarget = bPos;
	}
	
	public override TaskStatus OnUpdate(){
		return TaskStatus.Success;	
	}
}
