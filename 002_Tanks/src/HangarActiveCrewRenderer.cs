/*
 * Shows a tank's active crew member: its icon and experience progress, or a placeholder icon and
 * empty bar when there is no crew, plus a wound overlay. SetData fills the view, and Update
 * re-checks the overlay every half second, so wounds that appear or heal later show without
 * another SetData call. Clicks run the callback passed to SetData.
 */
using System;
using Tanks;
using UnityEngine;

public class HangarActiveCrewRenderer : MonoBehaviour 
{
	private const float fxUpdateFrequency = 0.5f;

	public UITexture icon;
	public UISprite woundLayer;
	public UIProgressBar expBar;

	private UserCrew crew;
	private Action callback;

	private float fxUpdateTime = 0;

	public void SetData(UserCrew crew, Action callback)
	{
		this.crew = crew;
		this.callback = callback;
		if (crew == null)
		{
			icon.mainTexture = DLCManager.GetData<Texture> ("no_crew_icon_02");
			expBar.value = 0;
			woundLayer.gameObject.SetActive(false);
			return;
		}
		else
		{
			expBar.value = crew.levelProgress;
		}
		icon.mainTexture = DLCManager.GetData<Texture> (crew.GetIcon());
		UpdateWounds();
	}

	public void Update()
	{
		fxUpdateTime += Time.deltaTime;
		if (fxUpdateTime >= fxUpdateFrequency)
		{
			fxUpdateTime -= fxUpdateFrequency;
			UpdateWounds();
		}
	}

	void UpdateWounds()
	{
		if (crew != null && crew.wounds.Count > 0)
		{
			BattleWound firstWound = crew.wounds[0];
			woundLayer.gameObject.SetActive(firstWound != null);
		}
		else
		{
			woundLayer.gameObject.SetActive(false);
		}
	}

	public void OnClick()
	{
		if (callback != null)
		{
			callback();
		}
	}
}
