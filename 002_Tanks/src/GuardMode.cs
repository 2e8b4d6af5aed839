/*
 * AI action that switches the shared tank's AI memory to Seek mode on start, then succeeds on its
 * first update.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;
using BehaviorDesigner.Runtime;

[TaskCategory("AI")]
public class GuardMode : Action {
	
	public SharedTankVehicle tank;

	// Use this for initialization
	public override void OnStart () {
		tank.Value.mem.mode = AI.AIBehavior.Seek;
		
	}
	
	public override TaskStatus OnUpdate(){
		return TaskStatus.Success;	
	}
	
}
