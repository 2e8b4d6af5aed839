/*
 * Tutorial action that moves a hand pointer along the points in path while a green spline grows
 * behind it, and repeats until stopped. OnStart starts the drawPath coroutine, but only when the
 * player has tanks and no run is active. OnUpdate keeps the task running for time seconds and then
 * calls StopDrawPath. StopDrawPath sets pathDrawComplete, which ends the coroutine loop, and also
 * hides the hand and clears the line. OnEnd calls StopDrawPath too, so aborting the task also
 * stops the drawing.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;
using BehaviorDesigner.Runtime;
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;

public class DrawPath : Action {
	
	public List <Vector3> path = new List<Vector3>();
	
	private bool pathDrawComplete= false;
	private VectorLine spline;
	public int time = 3;
	private float startTime;
	
	
	// Use this for initialization
	private bool isRunning = false;
	public override void OnStart () {
		pathDrawComplete = false;
		if(RTMModel.myTanks.Count>0)
			if(!isRunning){
		startTime = Time.time;
		Vector3[] linePoints = new Vector3[50];
		spline = new VectorLine("Spline", linePoints, Color.green, TutorialUI.pathMaterial, 12, LineType.Continuous); 
		spline.active = true;
		spline.textureScale = 1;
		StartCoroutine(drawPath());
				isRunning = true;
			}			
	}
	

	IEnumerator drawPath(){
		// path must hold at least one point, because path[0] is read before anything else.
		_ShowHand(path[0]);
		yield return new WaitForSeconds(1);
		int lastIndex = path.Count-1;
		float pathTime = 0.2f;
		while(!pathDrawComplete){
		int currrIndex = 0;
		 while(currrIndex < lastIndex && !pathDrawComplete) {  
		float startTime = Time.time;
		
         while(Time.time < startTime + pathTime && currrIndex< lastIndex) {  
        	// Eases the hand between consecutive points over pathTime seconds; with pathTime 0.2,
        	// after 0.1 s the hand is halfway along the segment.
        	Vector3 newPos = Vector3.Slerp(path[currrIndex], path[currrIndex+1], (Time.time - startTime) / pathTime);
            _ShowHand(newPos);
	
            yield return new WaitForSeconds(0.01f);
         }
			
		    ShowPath(currrIndex);
			currrIndex ++;
		 }
		 // After a full pass, the finished line stays for 4 s and is then cleared. The outer loop
		 // starts again from the first point unless StopDrawPath has set the flag.
		 yield return new WaitForSeconds(4f);
		  spline.ZeroPoints();
		  spline.active = false; 
		}
		
		TutorElements.instance.HideHand();
	}
	
	void ShowPath(int index){
		// Indices 0 and 1 draw nothing, so the spline first appears with three points, path[0] to
		// path[2].
		if(index < 2) return;
		if(path != null){
			spline.active = true;
			spline.ZeroPoints();
			if (path.Count >0){
				
			// Holds path[0] through path[index]; for example, index 3 gives four points for
			// MakeSpline.
			Vector3[] pathVectors = new Vector3[index+1] ;
			pathVectors[0] = path[0];
			for(int i = 0; i < index; i++){
				pathVectors[i+1] = path[i+1];
			}			
			spline.MakeSpline(pathVectors);
			spline.Draw3D();
			}
		}
	}
	
	public void StopDrawPath(){
			pathDrawComplete = true;	
			TutorElements.instance.HideHand();
			if(spline != null){
				spline.ZeroPoints();
				spline.active = false; 
			}
			isRunning = false;
	}
	
	void _ShowHand(Vector3 pos){
		TutorElements.instance.ShowHand(pos);
	}
	
	
	public override TaskStatus OnUpdate(){
		// The task stays Running until time seconds have passed since OnStart; with the default of
		// 3, success comes 3 s after start.
		if(Time.time < startTime+time){
			return TaskStatus.Running;	
		}
		else{
			StopDrawPath();
			return TaskStatus.Success;	
		}
	}
	
	public override void OnEnd(){
		StopDrawPath();	
	}
}
