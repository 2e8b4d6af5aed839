/*
 * Shows or hides a countdown label that, every frame, shows the time left until a stored end time,
 * as days and hours or as hours, minutes and seconds.
 */
using UnityEngine;
using System;

public class UITimeControl : MonoBehaviour 
{
    public UILabel labelText;
	double endTimeSeconds;

	public void Show(bool show, double endTimeSeconds)
	{
		this.gameObject.SetActive(show);
		if (show)
		{
			this.endTimeSeconds = endTimeSeconds;
		}
	}

	void Update()
	{
		labelText.text = FormatTime(endTimeSeconds - Query.GetTimeNow());
	}

    public static string FormatTime(double milliseconds)
    {
		TimeSpan span = TimeSpan.FromMilliseconds(Math.Max(0.0, milliseconds));
		// Example: 3,725,000 ms formats as 1h 02:05, and 90,061,000 ms as 1d 1h.
		if (span.Days > 0)
		{
			return string.Format("{0}d {1}h", span.Days, span.Hours);
		}
		return string.Format("{0}h {1:00}:{2:00}", span.Hours, span.Minutes, span.Seconds);
    }
}
