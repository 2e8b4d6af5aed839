/*
 * On start, copies the enable field to the scene's tap gesture component and to the game's
 * draw-path flag, then succeeds on its first update.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;
using BehaviorDesigner.Runtime;
using UnityEngine;

public class EnableDisableMap : Action {
	public bool enable;
	// Use this for initialization
	public override void OnStart () {
		UnityEngine.Object.FindObjectOfType<TouchScript.Gestures.TapGesture>().enabled = enable;
		GameControl.gameControl.drawPathOn = enable;
	}
	
	public override TaskStatus OnUpdate(){
		return TaskStatus.Success;	
	}
}
