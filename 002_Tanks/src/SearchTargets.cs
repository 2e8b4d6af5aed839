/*
 * Conditional that runs the AI radar for the shared tank's side on every update and always returns
 * Success.
 */
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using UnityEngine;
using Tanks;

public class SearchTargets : Conditional {
	public SharedTankVehicle currentTank;

	// Use this for initialization
	public override void OnStart () {
		
	}
	
	public override TaskStatus OnUpdate(){
		
		AI.instance.Radar(currentTank.Value.ut.side);
		return TaskStatus.Success;	
	}

}
