/*
 * Card for one clan-shared tank, whether hired or not. It embeds a half-scale hangar renderer with
 * its collider off, so taps reach this card's OnClick. It shows the owner name and level, plus
 * either the price or the battles left, and colours itself by hire state. For hired units, Update
 * re-checks expiry against server time every 0.5 s. On expiry it returns the unit and runs the
 * refresh callback so the owning list rebuilds.
 */
using UnityEngine;
using System;
using Utility;
using Tanks;

public class SelectionHireTankRenderer : MonoBehaviour
{
	private const float fxUpdateFrequency = 0.5f;
	public UIWidget costContainer;
	public UIWidget amountContainer;
	public UIWidget tankContainer;
	public UIWidget selectedForFightContainer;
	public UILabel levelLabel;
	public UILabel countLabel;
	public UILabel nameLabel;
	public UILabel costLabel;
	public UILabel timeLabel;
	public UISprite border;
	public UISprite bg;
	public GameObject tankPrefab;
	
	private HangarTankRenderer tankRenderer;
	private HangarUnit tank;
	private Action<HangarUnit> onTankClick;
	private Action refreshCallback;
	
	private float fxUpdateTime;
	
	public void Awake()
	{
		tankRenderer = NGUITools.AddChild(tankContainer.gameObject, tankPrefab).GetComponent<HangarTankRenderer>();
		tankRenderer.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		
		NGUIToolsExt.BringForwardInParent(tankContainer.gameObject, tankRenderer.gameObject);
	}
	
	public void SetData(HangarUnit tank, Action<HangarUnit> onTankClick, Action refreshCallback)
	{
		this.tank = tank;
		this.onTankClick = onTankClick;
		this.refreshCallback = refreshCallback;
		
		tankRenderer.SetTank(tank, onTankClick);
        tankRenderer.GetComponent<Collider>().enabled = false;
		nameLabel.text = tank.clanMember.name;
		levelLabel.text = tank.clanMember.level.ToString();
		
		costContainer.gameObject.SetActive(!tank.IsHired());
		amountContainer.gameObject.SetActive(tank.IsHired());
		// Battles left are the setting minus sharingData: a setting of 10 with sharingData 3
		// passes 7 and 10 to the format.
		countLabel.text = string.Format(Localization.Get("selectionUnits.fractionValue"), Settings.Get<JSONObject>(Def.UnitHireBattles).n - tank.sharingData, Settings.Get<JSONObject>(Def.UnitHireBattles).n);
		costLabel.text = Tanks.SharingService.GetHirePriceM(tank).ToString();
		// Hired cards get the lighter border and background colours.
		border.color = !tank.IsHired() ? new Color32(93, 97, 64, 255) : new Color32(139, 162, 57, 255);
		bg.color = !tank.IsHired() ? new Color32(46, 46, 36, 255) : new Color32(65, 67, 45, 255);
		
		UpdateHireTime();
	}
	
	public void OnClick()
	{
		if (onTankClick != null)
		{
			onTankClick(tank);
		}
	}
	
	public void Update()
	{
		fxUpdateTime += Time.deltaTime;
		
		if (fxUpdateTime >= fxUpdateFrequency)
		{
			fxUpdateTime -= fxUpdateFrequency;
			UpdateHireTime();
		}
	}

	
	private void UpdateHireTime()
	{
		// Unhired cards have no countdown, so the tick does nothing for them.
		if (!tank.IsHired())
		{
			return;
		}

		double timeLeft = tank.sharingTime - Query.LocalTimeToServer(Query.GetTimeNow());

		// The millisecond difference is divided by 1000 to give whole seconds for display.
		timeLabel.text = TimeUtility.FormatTimeShort((int)(timeLeft / 1000));
		
		// Without a refresh callback, an expired unit is not returned from here.
		if (timeLeft < 0 && refreshCallback != null)
		{
			SharingService.Instance.ReturnUnit(tank);
			refreshCallback();
		}
	}
}
