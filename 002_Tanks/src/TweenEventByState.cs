/*
 * A tween used as a timer that alternates between two actions every switchTime seconds, measured
 * by the wall clock DateTime.Now rather than the tween's factor. Begin stores the actions, starts
 * the clock and invokes onStart once.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TweenEventByState : UITweener 
{
	/// <summary>
	/// Interval in whole seconds; zero or less fires an action on every update.
	/// </summary>
	private int switchTime;
	private DateTime startTime;

	List<Action> actions;
	private int nextIndex = 0;
	
	protected override void OnUpdate (float factor, bool isFinished)
	{
		// Elapsed time is truncated to whole seconds, so with switchTime 3 the first action runs
		// about 3 s after Begin, the second at 6 s, and then the first again.
		int differ = switchTime - (int)(DateTime.Now.Subtract(startTime)).TotalSeconds;
		
		if (differ <= 0)
		{
			Action currentAction = actions[nextIndex];
			// A null entry is skipped, but it still advances the index and restarts the clock.
			if (currentAction != null)
				currentAction ();
			
			nextIndex ++;
			nextIndex = nextIndex < actions.Count ? nextIndex : 0;
			
			startTime = DateTime.Now;
		}
	}

	static public TweenEventByState Begin(GameObject go, int switchTime, Action onStart, Action firstAction, Action secondAction){
		TweenEventByState comp = UITweener.Begin<TweenEventByState> (go, 1f);
		comp.actions = new List<Action> ();
		comp.actions.Add (firstAction);
		comp.actions.Add (secondAction);
		comp.switchTime = switchTime;
		comp.startTime = DateTime.Now;
		if (comp.actions == null)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		if(onStart != null) onStart();
		return comp;
	}
}
