/*
 * Plays the attached animation after a random wait of 3 to 10 seconds; Start schedules the first
 * play and each AnimationFinished call schedules another.
 */
using UnityEngine;
using System.Collections;

public class RandomAnimationRepeater : MonoBehaviour {
	void Start(){
		AnimationFinished ();
	}

	public void AnimationFinished(){
		StartCoroutine (Play());
	}

	IEnumerator Play(){
		yield return new WaitForSeconds(Random.Range(3f,10f));
		animation.Play();
	}
}
