/*
 * AI action that moves a tank toward the nearest active target in the shared list and switches it
 * to Wander when no active target remains. OnUpdate picks a distance based on tank type.
 * CalculatePosition turns that distance into a point along the line to the target. Only a new,
 * non-zero point triggers a route recalculation.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;
using BehaviorDesigner.Runtime;
using UnityEngine;
using Tanks;

[TaskCategory("AI")]
public class SeekMode : Action {
	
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
		// Skips null and inactive targets, and returns Vector3.zero when none qualify.
		foreach (Transform t in targets.Value){
			if(t != null && t.gameObject.activeSelf){
				float tmp = Vector3.Distance(pos,t.position);
				if(tmp < nearVal){
					nearVal  = tmp;
					nearestPosition = t.position;
					
				}
			}
		}		
		return nearestPosition;
		
		
	}

	bool HasActiveTarget(){
		foreach (Transform t in targets.Value){
			if(t != null && t.gameObject.activeSelf)
				return true;
		}
		return false;
	}

	public override TaskStatus OnUpdate(){		
		if(targets.Value.Count == 0 || !HasActiveTarget()){
			tank.mem.mode = AI.AIBehavior.Wander;
			return TaskStatus.Success;
		}
		if(tank.ut.towerBehavior == _BehaviorType.Attack && targets.Value.Count == 0 && !tank.ut.targetInLOS && tank.path.Count == 0){
			tank.mem.mode = AI.AIBehavior.Wander;
			return TaskStatus.Success;
		}
		// Zero means no move. Unless the tower is attacking, Heavy, Medium, Car and Light tanks
		// keep this value, as do types not listed below.
		Vector3 position  = new Vector3();
		if(tank.ut.towerBehavior == _BehaviorType.Attack)
			if(tank.ut.tankType == TankType.Heavy || tank.ut.tankType == TankType.Medium ){
				position = CalculatePosition((int)6 );
			}
		if(tank.ut.towerBehavior == _BehaviorType.Attack && targets.Value.Count > 0)
			if(tank.ut.tankType == TankType.Car || tank.ut.tankType == TankType.Light){
				position = CalculatePosition((int)6);
			}
		if(tank.ut.tankType == TankType.Artillery || tank.ut.tankType == TankType.AntiTank){
			// Artillery and AntiTank use their range minus 3, truncated; a range of 12.5 gives 9.
			position = CalculatePosition((int)(tank.ut.GetActualStat().range - 3) );
		}
		
		// Rerouting only when the point changes avoids rebuilding the route on every tick.
		if(!position.Equals(Vector3.zero) && !tank.movePosition.Equals(position)){
			tank.movePosition = position;
			tank.path.Clear();
			tank.route.Add(tank.movePosition);
			tank.CalcRoute();
		}			
			
		return TaskStatus.Success;	
	}
	
	Vector3 CalculatePosition(int dist){
		Vector3 pos = GetNearestTank(tank.thisT.position);
			// If the target is already closer than dist, the tank's own position is returned, so
			// it holds; with a target 4 away and dist 6, it stays put.
			if(Vector3.Distance(pos,tank.thisT.position) < dist){
				return tank.thisT.position;
			}			
			Vector3 dir = pos-tank.thisT.position;
			dir = dir.normalized;
			// Moves dist units toward the target, not to dist from it: with a target 10 away and
			// dist 6, a 4-unit gap remains.
			return tank.thisT.position + dir*dist;
						
		
	}
	
	
}
