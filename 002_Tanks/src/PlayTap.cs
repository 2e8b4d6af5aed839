/*
 * Tutorial action that runs only when the shared transform is set. It then shows the hand pointer
 * at that transform and starts a coroutine that plays a ripple every 5 seconds. The action logs
 * and succeeds either way.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;
using BehaviorDesigner.Runtime;
using UnityEngine;
using System.Collections.Generic;

public class PlayTap : Action {
	public SharedTransform position;
	// Use this for initialization
	public override void OnStart () {
		if(position.Value != null){
		_ShowHand(position.Value);
		StartCoroutine(playTap());
		}
		Debug.Log("Play-tap exec");
	}
	
	public override TaskStatus OnUpdate(){
		return TaskStatus.Success;	
	}
	void _ShowHand(Transform tr){
		if(tr!=null){
			TutorElements.instance.ShowHand(tr.position);		
		}
	}
	
	IEnumerator playTap(){
			// The ripple repeats only while the pointer's game object stays active; once it is
			// deactivated, the coroutine ends after its current wait.
			while(TutorElements.instance.pointer.gameObject.activeSelf){
				TutorElements.instance.PlayRipple();
				yield return new WaitForSeconds(5);
			}
	}

}
