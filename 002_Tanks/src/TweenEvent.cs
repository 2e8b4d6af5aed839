/*
 * A one-second NGUI tween whose only effect is to call a stored action on every update; Begin sets
 * it up on a game object through UITweener.Begin.
 */
using UnityEngine;

public class TweenEvent : UITweener
{
	System.Action action;
	
	protected override void OnUpdate (float factor, bool isFinished)
	{
		if (action != null) action ();
	}
	
	static public TweenEvent Begin(GameObject go, System.Action action){
		TweenEvent comp = UITweener.Begin<TweenEvent> (go, 1f);
		comp.action = action;
		// With no action, the tween is sampled at its end and disabled at once.
		if (action == null)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
