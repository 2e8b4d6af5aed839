/*
 * Fills the info popup for one campaign zone. Show stores the zone's flags on the instance and
 * hands SetData to Init, and UpdateData reruns SetData with those same stored flags. SetData hides
 * every state container, then either shows only the HQ panel or calls FillView. FillView loads the
 * campaign's Easy episodes, switches the state containers from the captured and unlocked flags,
 * marks each mission slot and shows the difficulty of the first unfinished episode.
 */
using Tanks;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;


public class CampaignMapZoneInfoMenu : UIMenu {
	
	public	GameObject resourceGratheringPrefab;
	public	UISprite icon;
	public	UILabel campaignLabel;
	public	UILabel campaignLabel2;
	public	UILabel campaignLabel3;
	public	UIGrid missionsSlotsGrid;
	public	UILabel labelDifficulty;

	public	GameObject	capturedContainer;
	public	GameObject	activeCampaignContainer;
	public	GameObject	inactiveCampaignContainer;
	public	GameObject	notAvailableContainer;
	public	GameObject	baseHqContainer;
	public	GameObject	iconDifficiltyEasy;
	public	GameObject	iconDifficiltyNormal;
	public	GameObject	iconDifficiltyHard;

	int campaignId;
	bool isUnlocked;
	bool isZoneCaptured;
	bool isBaseHq;

	public static CampaignMapZoneInfoMenu Show(int zoneId, int campaignId, bool isUnlocked, bool isZoneCaptured, bool isBaseHq = false) {
		
		GameObject UIwindow = Create<UIRoot, CampaignMapZoneInfoMenu>("GUI/popups/campaign/CampaignMapZoneInfoMenu");
		CampaignMapZoneInfoMenu instance = UIwindow.GetComponent<CampaignMapZoneInfoMenu>();
		instance.campaignId = campaignId;
		instance.isUnlocked = isUnlocked;
		instance.isZoneCaptured = isZoneCaptured;
		instance.isBaseHq = isBaseHq;
		instance.Init (instance.SetData);

		return instance;
	}

	public	void UpdateData() {
		SetData ();
	}

	void SetData() {

		// Every container is reset first, so a rerun through UpdateData does not leave an earlier
		// state visible.
		baseHqContainer.SetActive (isBaseHq);
		capturedContainer.SetActive (false);
		activeCampaignContainer.SetActive (false);
		notAvailableContainer.SetActive (false);
		inactiveCampaignContainer.SetActive (false);

		if (isBaseHq)
			return;
		
		FillView ();
	}

	void FillView() {

		List<Tanks.Campaign> singleCampaign = Query.instance.SingleCampaign(campaignId);
		// Episode 0 and non-Easy rows are dropped; the index of each remaining row is the index of
		// the slot that shows it.
		List<Tanks.Campaign> singleCampaignEasy = singleCampaign.FindAll(c => c.episode != 0 && c.difficulty == ServerDifficulty.Easy);

		capturedContainer.SetActive (isZoneCaptured);
		activeCampaignContainer.SetActive ((isUnlocked && !isZoneCaptured));
		// An uncaptured zone with no Easy episodes is shown as not available; the inactive panel
		// needs the zone locked, uncaptured and at least one episode.
		notAvailableContainer.SetActive (!isZoneCaptured && (singleCampaignEasy == null || singleCampaignEasy.Count == 0));
		inactiveCampaignContainer.SetActive (!isUnlocked && !isZoneCaptured && singleCampaignEasy != null && singleCampaignEasy.Count > 0);

		campaignLabel.text = campaignLabel2.text = campaignLabel3.text = campaignId.ToString ();

		for (int j = 0; j < missionsSlotsGrid.transform.childCount; j++) {
			Transform childGO = missionsSlotsGrid.transform.GetChild(j);

			// Slots past the episode count are hidden, e.g. 5 slots and 3 episodes leave slots 3
			// and 4 off.
			if(j >= singleCampaignEasy.Count) {
				childGO.gameObject.SetActive(false);
				continue;
			}

			Campaign mission = singleCampaignEasy[j];

			childGO.GetComponent<CampaignMapZoneInfoMissionSlot>().SetData (Query.instance.IsCampaignEpisodeCompletedByDifficulty(mission.campaign, mission.episode, ServerDifficulty.Easy));
		}
		missionsSlotsGrid.Reposition ();

		// First episode not completed on Easy; null when all are completed or the list is empty.
		Campaign mostActive = singleCampaignEasy.FirstOrDefault (mission => !Query.instance.IsCampaignEpisodeCompletedByDifficulty(mission.campaign, mission.episode, ServerDifficulty.Easy));

		if (singleCampaignEasy.Count > 0) {

			// When every episode is completed, the last one sets the difficulty shown.
			mostActive = mostActive ?? singleCampaignEasy [singleCampaignEasy.Count - 1];

			ServerDifficulty diff = Query.instance.GetMissionDiffiuculty (mostActive.unitPower);

			// The enum name of diff is appended to form the localization key.
			labelDifficulty.text = Localization.Get ("campaignMenu.difficult." + diff);

			iconDifficiltyEasy.SetActive (diff == ServerDifficulty.Easy);
			iconDifficiltyNormal.SetActive (diff == ServerDifficulty.Medium);
			iconDifficiltyHard.SetActive (diff == ServerDifficulty.Hard);
		}
	}
}
