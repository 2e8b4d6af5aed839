/*
 * Action that, on start, finds the objects tagged "checkpoint" and logs the navigation target
 * position of the one at index checkPoint. Nothing is moved.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;


public class MoveToCheckpoint : Action { 
	
	public int checkPoint;
	
	
	// Use this for initialization
	public override void OnStart () {
		
		GameObject[] checkpoints = GameObject.FindGameObjectsWithTag("checkpoint");
		
		if(checkpoints.Length>0){
			// checkPoint must be lower than the number of tagged objects; only an empty array is
			// guarded.
			Vector3 target = checkpoints[checkPoint].GetComponent<RAIN.Navigation.Targets.NavigationTargetRig>().Target.Position;
			Debug.Log("Bot go to position "+target);	
			
		}
		
	}
	
	public override TaskStatus OnUpdate(){
		return TaskStatus.Success;	
	}
}
