/*
 * AI action that takes a tank once through its waypoint route, without looping. An attacking tank
 * with a target inside weapon range switches to Wander. Otherwise, the tank moves to the next
 * waypoint each time it comes within 2 units of its move position.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;
using BehaviorDesigner.Runtime;
using UnityEngine;
using Tanks;

[TaskCategory("AI")]
public class OneWayMode : BehaviorDesigner.Runtime.Tasks.Action {
	public SharedTankVehicle currentTank;
	Tanks.TankVehicle tank;


	// Use this for initialization
	public override void OnStart () {
		tank = currentTank.Value;
		if(tank == null || tank.wRoute == null){
			return;
		}
	}
	
	public override TaskStatus OnUpdate(){
		if(tank == null) return TaskStatus.Failure;
		// A distance of 0 is not counted as being in range, so only a positive distance below the
		// stat range triggers Wander.
		if(tank.ut.towerBehavior == _BehaviorType.Attack  && tank.ut.currentTargetDist > 0 && tank.ut.currentTargetDist < tank.ut.GetActualStat().range){
			tank.mem.mode = AI.AIBehavior.Wander;
			return TaskStatus.Success;	
		}
		if(Vector3.Distance(tank.thisT.position, tank.movePosition)<2){
			// With 5 waypoints, currWp advances no further than 4. Reaching that last point, or
			// having no route, switches to Wander and fails the task.
			if(tank.wRoute != null && tank.currWp < tank.wRoute.WaypointSet.Waypoints.Count-1)	tank.currWp++;
			else{
				tank.mem.mode = AI.AIBehavior.Wander; 
				return TaskStatus.Failure;
			}
			tank.movePosition = tank.wRoute.WaypointSet.Waypoints[tank.currWp].position;
		}
		return TaskStatus.Success;	
	}
	

}
