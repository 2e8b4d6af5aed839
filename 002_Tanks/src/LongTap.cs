/*
 * Runs its onClick delegates once, after the object has been held pressed for delayUntilActivation
 * seconds; releasing earlier cancels the run.
 */
using System.Collections.Generic;
using UnityEngine;

public class LongTap : MonoBehaviour
{
	public float delayUntilActivation = 1;
	public List<EventDelegate> onClick = new List<EventDelegate>();

	private bool pressed;
	private float nextTick;

	private void OnPress(bool isPressed)
	{
		pressed = isPressed;
		if (pressed)
		{
			nextTick = Time.time + delayUntilActivation;
		}
	}

	private void Update()
	{
		if (pressed && Time.time >= nextTick)
		{
			EventDelegate.Execute(onClick);
			// Cleared so that one hold fires only once until the next press.
			pressed = false;
		}
	}
}
