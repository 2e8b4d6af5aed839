/*
 * Shows the crew's first wound with its type, heal cost and a countdown, and hides itself when
 * there is no wound. Update refreshes the countdown every half second. The heal button is enabled
 * only when the user's gold covers the cost, and a successful heal runs the caller's callback.
 */
using System;
using System.Linq;
using Tanks;
using UnityEngine;

public class HealRenderer : MonoBehaviour {

	public UILabel healCostLabel;
	public UILabel woundTypeLabel;
	public UILabel timeLeftLabel;

	public UIButton healButton;

	private float updateFreq = 0.5f;

	private float updateCounter;
	private UserCrew crew;
	private Action callback;

	public void SetData(UserCrew crew, Action callback)
	{
		this.crew = crew;
		this.callback = callback;
		healCostLabel.text = crew.GetHealCost().ToString();
		woundTypeLabel.text = crew == null || crew.wounds == null || crew.wounds.Count <= 0 ? string.Empty : Localization.Get("woundType" + crew.wounds[0].type);
		UpdateWound();
	}

	void Update()
	{
		if (crew == null)
		{
			return;
		}

		updateCounter += Time.deltaTime;
		if(updateCounter > updateFreq)
		{
			// Keeps the overshoot, so 0.55 becomes 0.05 and the ticks stay about half a second
			// apart.
			updateCounter %= updateFreq;
			UpdateWound();
		}
	}

	void UpdateWound()
	{
		var wound = crew == null || crew.wounds.Count <= 0 ? null : crew.wounds[0];

		if (wound != null)
		{
			gameObject.SetActive(true);
			
			var timeLeft = Query.ServerTimeToLocal(wound.timeEnd) - Query.GetTimeNow();
			timeLeftLabel.text = GetTimeLeft(timeLeft);
			
			healButton.isEnabled = Query.instance.CurrentUser.gold >= crew.GetHealCost();
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Formats milliseconds as [h:]mm:ss and drops the hour part when it is zero; e.g. 3725000 ms
	/// gives 1:02:05 and 65000 ms gives 01:05.
	/// </summary>
	static string GetTimeLeft(double ms)
	{
		var seconds = (long)(ms / 1000d);
		
		var hours = seconds / 3600;
		seconds -= hours * 3600;
		var minutes = seconds / 60;
		seconds -= minutes * 60;
		var secs = seconds;
		
		return (hours <= 0 ? string.Empty : hours + ":") + (minutes >= 10 ? string.Empty : "0") + minutes + ":" + (secs >= 10 ? string.Empty : "0") + secs;
	}

	public void OnHealClick()
	{
		Query.instance.HealCrew(crew, OnHealSuccess);
	}

	void OnHealSuccess()
	{
		if (callback != null)
		{
			callback.Invoke();
		}
	}
}
