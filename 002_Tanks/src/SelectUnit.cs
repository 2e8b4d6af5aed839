/*
 * On start, selects the player's first tank if the player has any, then succeeds on its first
 * update.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;
using BehaviorDesigner.Runtime;
using UnityEngine;

public class SelectUnit : Action {
	
	// Use this for initialization
	public override void OnStart () {
		if(RTMModel.myTanks.Count>0){
		RTMModel.SelectTank(RTMModel.myTanks[0]);
		}
	}
	
	public override TaskStatus OnUpdate(){
		return TaskStatus.Success;	
	}
}
