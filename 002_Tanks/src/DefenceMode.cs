/*
 * AI action that caches the tank from the shared variable when it starts, then reports success on
 * every update without acting on the targets list.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;
using BehaviorDesigner.Runtime;
using UnityEngine;
using Tanks;

[TaskCategory("AI")]
public class DefenceMode : Action {
	public SharedTankVehicle currentTank;
	Tanks.TankVehicle tank;
	
	
	public SharedTransformList targets;
	
	
	// Use this for initialization
	public override void OnStart () {
		tank = currentTank.Value;
	}
	
	
	public override TaskStatus OnUpdate(){
		return TaskStatus.Success;	
	}	
		
}
