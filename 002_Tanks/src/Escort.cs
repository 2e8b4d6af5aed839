/*
 * AI action that, while the tank's tower is attacking, keeps the tank close to the nearest live
 * tank. If that tank is more than 3 units away, it sends the tank to a point 3 units short of it.
 * When AI is enabled and the shared targets list is empty, it switches the tank to Wander.
 */
using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;
using BehaviorDesigner.Runtime;
using UnityEngine;
using Tanks;

[TaskCategory("AI")]
public class Escort : Action { 
	
	public SharedTransformList targets;
	public SharedTankVehicle currentTank;
	Tanks.TankVehicle tank;
	
	
	// Use this for initialization
	public override void OnStart () {
	tank = currentTank.Value;	
	}
		
	Vector3 GetNearestTank(Vector3 pos){
		float nearVal = float.PositiveInfinity;
		Vector3 nearestPosition = Vector3.zero;
		// Searches enemyTanks unless Heap.side is SideA, and myTanks otherwise. Null, dead and
		// inactive tanks are skipped, and Vector3.zero is returned when none qualify.
		List <Tank> tankCollection = Heap.side != _PlayerSide.SideA?RTMModel.enemyTanks:RTMModel.myTanks;
		foreach (Tank t in tankCollection){
			if(t == null || t.tower.IsDead() || !t.vehicle.gameObject.activeSelf) continue;
			float distance = Vector3.Distance(pos,t.vehicle.thisT.position);
			if(distance < nearVal){
				nearVal  = distance;
				nearestPosition = t.vehicle.thisT.position;
				
			}
		}	
		return nearestPosition;
	}

	public override TaskStatus OnUpdate(){
		if(tank.ut.towerBehavior == _BehaviorType.Attack){
			Vector3 pos = GetNearestTank(tank.thisT.position);
			Vector3 dir = pos - tank.thisT.position;
			// Reroutes only beyond 3 units. For a tank 10 units away, movePosition becomes the
			// point 7 units along the line toward it.
			if(Vector3.Magnitude(dir) > 3f){
				dir = dir.normalized*3;
				tank.movePosition = pos-dir;
				// The old path is cleared and the new point appended to route before CalcRoute
				// builds the new route.
				tank.path.Clear();
				tank.route.Add(tank.movePosition);
				tank.CalcRoute();
			}
		}
		if(tank.mem.AIEnabled && targets.Value.Count == 0){
			tank.mem.mode = AI.AIBehavior.Wander;
		}
		
		return TaskStatus.Success;	
	}
	

	
}
