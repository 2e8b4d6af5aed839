/*
 * Shows the object and replays every child UITweener from its start; OnAnimationEnd hides it
 * again.
 */
using UnityEngine;

public class EventAnimation : MonoBehaviour
{
	public void PlayAnimation()
	{
		gameObject.SetActive(true);

		var tweens = GetComponentsInChildren<UITweener>();

		foreach (var tween in tweens)
		{
			tween.ResetToBeginning();
			tween.PlayForward();
		}
	}

	public void OnAnimationEnd()
	{
		gameObject.SetActive(false);
	}
}
