/*
 * AI patrol action. On start, it chooses which waypoint on the tank's route to head for and sets
 * it as the move position. On each update, an attacking tank with a non-empty foundTargets
 * switches to Seek mode.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;
using BehaviorDesigner.Runtime;
using UnityEngine;
using Tanks;

[TaskCategory("AI")]
public class PatrolMode : BehaviorDesigner.Runtime.Tasks.Action {
    private _PlayerSide side;
	public SharedTankVehicle currentTank;
	Tanks.TankVehicle tank;
	
	
	public SharedTransformList foundTargets= new SharedTransformList ();
	
	SharedString ally = new SharedString();
	
	// Use this for initialization
	public override void OnStart () {
		tank = currentTank.Value;
		// With no tank, OnStart stops here, and OnUpdate then returns Failure.
		if(tank == null) return;
		side = tank.ut.side;
		ally.Value = tank.mem.alliance;
		if(tank == null || tank.wRoute == null){
			return;
		}
		// A currWp of 0 counts as unset, so the tank heads for the waypoint after the one nearest
		// to it.
		if(tank.currWp == 0) tank.currWp = tank.wRoute.WaypointSet.GetClosestWaypointIndex(tank.thisT.position)+1;
		else if(Vector3.Distance(tank.thisT.position,tank.wRoute.WaypointSet.Waypoints[tank.currWp].position)<1.1f){
			if(tank.currWp < tank.wRoute.WaypointSet.Waypoints.Count-1){
			tank.currWp++;
			}
			else tank.currWp = 0;
		}
		// Closest index plus one can run past the end: with 5 waypoints and the last one nearest,
		// 5 becomes 0.
		if(tank.currWp > tank.wRoute.WaypointSet.Waypoints.Count-1) tank.currWp = 0;
		tank.movePosition = tank.wRoute.WaypointSet.Waypoints[tank.currWp].position;
	}	

	bool WaitForSquad(){
		if(side == _PlayerSide.SideB){
			float dist = 0, maxDist = 0;
			foreach(Tank t in RTMModel.enemyTanks){
				if(!tank.Equals(t.vehicle) && !t.tower.IsDead()){
					dist = Vector3.Distance(t.tower.thisT.position, tank.thisT.position);
					if(dist > maxDist) maxDist = dist;
				}
			}
			if( maxDist > 5f){
					return false;
			}
		}
		else return true;
		return true;
	}
	
	
	public override TaskStatus OnUpdate(){	
		if(tank == null) return TaskStatus.Failure;
		if(tank.ut.towerBehavior == _BehaviorType.Attack && foundTargets.Value.Count > 0){
				tank.mem.mode = AI.AIBehavior.Seek;		
		}
		return TaskStatus.Success;	
	}	
		
}
