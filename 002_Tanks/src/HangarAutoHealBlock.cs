/*
 * Shows whether a tank's crew auto-heal is on and, while the crew's first wound lasts, a countdown
 * to its end. SetData draws the state once and Update redraws the countdown about once a second;
 * OnDestroy passes null so that Update stops reading the tank.
 */
using System;
using Tanks;
using UnityEngine;

public class HangarAutoHealBlock : MonoBehaviour
{
	public UISprite icon;
	public UILabel autoHealLabel;
	public UILabel woundTimeLabel;
	public UIWidget woundContainer;

	private float updateCounter;
	private HangarUnit tank;

	private float updateFreq = 1f;

	void OnDestroy()
	{
		SetData(null);
	}
	
	public void SetData(HangarUnit tank)
	{
		this.tank = tank;

		if (tank == null)
			return;

		Color color = tank.crewAutoHeal ? new Color32(136, 162, 55, 255) : new Color32(145, 152, 118, 255);
		autoHealLabel.color = color;
		icon.color = color;
		autoHealLabel.text = Localization.Get(tank.crewAutoHeal ? "ON" : "OFF"); 

		if (tank.crew == null)
		{
			woundContainer.gameObject.SetActive(false);
			return;
		}
		else
		{
			UpdateWound();
		}
	}

	void Update()
	{
		if (tank == null || tank.crew == null)
		{
			return;
		}
		updateCounter += Time.deltaTime;
		if (updateCounter > updateFreq)
		{
			// The modulo keeps the leftover time, so updates stay close to a one-second rhythm.
			updateCounter %= updateFreq;
			UpdateWound();
		}
	}
	
	private void UpdateWound()
	{
		BattleWound wound = tank == null || tank.crew == null || tank.crew.wounds.Count <= 0 ? null : tank.crew.wounds[0];
		woundContainer.gameObject.SetActive(wound != null);
		if (wound == null)
		{
			return;
		}
		// The wound end is converted from server to local time before the local now is subtracted,
		// and the difference divided by 1000 gives the seconds the label shows.
		double restSeconds = (Query.ServerTimeToLocal(wound.timeEnd) - Query.GetTimeNow()) / 1000.0;
		woundTimeLabel.text = Utility.TimeUtility.FormatTimeShort(restSeconds);
		woundContainer.gameObject.SetActive(wound != null);
	}
}
