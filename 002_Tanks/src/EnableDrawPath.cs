/*
 * On start, switches the game's draw-path flag on, then succeeds on its first update.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;
using BehaviorDesigner.Runtime;
using UnityEngine;

public class EnableDrawPath : Action {
	
	// Use this for initialization
	public override void OnStart () {
		GameControl.gameControl.drawPathOn = true;
	}
	
	public override TaskStatus OnUpdate(){
		return TaskStatus.Success;	
	}
}
