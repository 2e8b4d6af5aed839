/*
 * Repeatedly invokes the button's onClick delegates while it is held. The wait starts at
 * minFrequence seconds and shrinks by the factor frequenceAcceleration after each tick, down to
 * maxFrequence; the frequence fields hold intervals in seconds.
 */
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class RepeatButton : MonoBehaviour
{
	public float minFrequence = 0.5f;
	public float maxFrequence = 0.05f;
	public float frequenceAcceleration = 0.7f;
	public bool tickOnPress = true;

	private UIButton button;
	private bool pressed;
	private float frequnce;
	private float nextTick;

	private void Start()
	{
		button = GetComponent<UIButton>();
		// The floor must not exceed the starting interval, so a larger maxFrequence is lowered to
		// minFrequence.
		if (maxFrequence > minFrequence)
		{
			maxFrequence = minFrequence;
		}
	}

	private void OnPress(bool isPressed)
	{
		pressed = isPressed;
		if (pressed)
		{
			// starts the timer
			frequnce = minFrequence;
			nextTick = Time.time + frequnce;
			
			if (tickOnPress)
			{
				// Tick overwrites the interval set above, so with the defaults the first repeat
				// comes 0.35 s after the press rather than 0.5 s.
				Tick();
			}
		}
	}
	
	private void FixedUpdate()
	{
		// Checked on the fixed timestep, so ticks cannot come closer together than one fixed step.
		if (pressed && Time.time >= nextTick)
		{
			Tick();
		}
	}
	
	private void Tick()
	{
		// this will call OnClick on every delegate from the list
		EventDelegate.Execute(button.onClick);
		// speed up the frequency for buttons so user can access faster
		frequnce = Mathf.Max(maxFrequence, frequnce * frequenceAcceleration);
		// Without tickOnPress the default waits are 0.5, 0.35, 0.245, about 0.17, and so on down
		// to the 0.05 floor.
		nextTick = Time.time + frequnce;
	}
}
