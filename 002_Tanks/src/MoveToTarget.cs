/*
 * AI action that sends the tank toward its remembered target on each update. Within 2 units of the
 * target, it clears the path and switches memory to Seek. Both branches return Success.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;
using BehaviorDesigner.Runtime;
using UnityEngine;


[TaskCategory("AI")]
public class MoveToTarget : Action {
	public SharedTankVehicle tank;
	
	// Use this for initialization
	public override void OnStart () {
			
	}
	
	public override TaskStatus OnUpdate(){
		if(Vector3.Distance(tank.Value.thisT.position, tank.Value.mem.target) < 2.0f){
			tank.Value.path.Clear();
			tank.Value.mem.mode = AI.AIBehavior.Seek;
			return TaskStatus.Success;
		}
		else{
			tank.Value.movePosition = tank.Value.mem.target;		
		}
		
		return TaskStatus.Success;	
	}
	

}
