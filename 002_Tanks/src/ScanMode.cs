/*
 * AI action that rescans enemies for the tank on each update and stores them in the shared targets
 * list. It then rebuilds the tank's own target list, giving every entry priority 1, aim-to-me set,
 * destroy chance 1 and its current distance.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;
using BehaviorDesigner.Runtime;
using UnityEngine;
using Tanks;

public class ScanMode : Action {
	public SharedTransformList targets;
	public SharedTankVehicle currentTank;

	Tanks.TankVehicle tank;
	// Use this for initialization
	public override void OnStart () {
		tank = currentTank.Value;
	}
	
	public override TaskStatus OnUpdate(){
		
		// Clearing first stops entries from earlier scans from piling up across updates.
		tank.ut.targets.Clear();
		targets.Value = AI.instance.ScanEnemy(RTMModel.GetTankForTower(tank.ut));
		foreach(Transform trg in targets.Value){
			Tank._Target tgt;
			tgt.priority = 1f;
			tgt.tgt = trg;
			tgt.aimToMe = true;
			tgt.chanceToDestroy = 1f;
			tgt.distance = Vector3.Distance(trg.position,tank.thisT.position);
			tank.ut.targets.Add(tgt);
		}
	
		// An empty scan also drops the tower's current target.
		if(targets.Value.Count == 0){
			tank.ut.target = null;
			}
	
		return TaskStatus.Success;	
	}
	

}
