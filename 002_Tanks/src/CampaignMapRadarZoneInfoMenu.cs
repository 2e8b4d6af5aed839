/*
 * Shows a radar zone popup: Show builds the window, stores the button callback and hands Init a
 * callback that sets the icon, and the button forwards the stored callback through ProcessAction.
 */
using UnityEngine;
using System;

public class CampaignMapRadarZoneInfoMenu : UIMenu {
	
	public	UISprite icon;
	public	GameObject btn;

	System.Action onBtnClickShowInfo;

	public static CampaignMapRadarZoneInfoMenu Show(MissionType missionType, Action onBtnClickShowInfo = null) {

		GameObject UIwindow = Create<UIRoot, CampaignMapRadarZoneInfoMenu>("GUI/popups/campaign/CampaignMapRadarZoneInfoMenu");
		CampaignMapRadarZoneInfoMenu instance = UIwindow.GetComponent<CampaignMapRadarZoneInfoMenu>();
		instance.onBtnClickShowInfo = onBtnClickShowInfo;
		instance.Init (() => {
			instance.SetData(missionType);
		});

		return instance;
	}

	void SetData(MissionType missionType) {
		// Only PvEmission3 gets the hard sprite; every other mission type shares the other one.
		icon.spriteName = (missionType != MissionType.PvEmission3) ? "radar_easy_normal_01" : "radar_hard_01";
	}

	public	void OnBtnClickShowInfo() {
		Debug.Log ("OnBtnClickShowInfo");
		ProcessAction (onBtnClickShowInfo);
	}
}
