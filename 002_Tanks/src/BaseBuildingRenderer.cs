/*
 * Draws one base building as a clickable UI tile: name, level, lock or build icon, construction
 * countdown and progress bar, resource badge and texture. SetData stores the building and the
 * refresh callback, records whether it is under construction, then calls UpdateData to build the
 * whole view. Update calls UpdateProgress every half second, and UpdateProgress fires the refresh
 * callback once the construction time runs out. A click collects resources when enough are
 * waiting; otherwise it opens the building popup. lockClicks is set when a collection starts and
 * cleared when its result arrives.
 */
using System;
using System.Collections.Generic;
using Tanks;
using UnityEngine;

public class BaseBuildingRenderer : MonoBehaviour {
	private const float fxUpdateFrequency = 0.5f;

	/// <summary>
	/// This is a share of storageSize. With storage 1000, the badge needs more than 200 collectable
	/// units.
	/// </summary>
	public static float RESOURCE_THRESHOLD = 0.2f;

	public UITexture image;
    public UIWidget statusContainer;
    public UILabel statusLabel;
    public ProgressBar statusProgressBar;
    public UILabel levelLabel;
	public Action refreshCallback;
	public UISprite lockIcon;
	public UISprite resourceIcon;
	public UIWidget resourceHolder;
	public UISprite levelContainer;
	public UISprite actionIndicator;
	public UILabel nameLabel;
	public Material inactiveShaderMaterial; 
	public bool lockClicks;

	[HideInInspector] public UserBuilding userBuilding;

	/// <summary>
	/// Captured only in SetData, so a construction started later is not tracked until SetData is
	/// called again.
	/// </summary>
	bool isBeingConstructed;
	float fxUpdateTime;

	void Awake() {
		// Requires a PolyMesh somewhere in the children.
		gameObject.GetComponentInChildren<PolyMesh>().BuildMesh();
	}

	public virtual void SetData(UserBuilding userBuilding, Action refreshCallback) {
		this.userBuilding = userBuilding;
		this.refreshCallback = refreshCallback;

		isBeingConstructed = userBuilding.IsUnderConstruction();

		UpdateData();
	}

	protected virtual void UpdateData() {
		// A negative level marks an empty slot. Level 0 is a slot that can be built on.
		var freeSlot = userBuilding.GetLevel() < 0;

		nameLabel.text =  Localization.Get(userBuilding.type.ToString());

		nameLabel.color =  freeSlot ? new Color32(136, 137, 133, 255) : new Color32(174, 191, 111, 255);

        var levelHQ = Query.instance.GetZoneBuildings(1, BuildingType.HeadQuarters)[0].GetLevel();
        bool upgradeActive = false;
	    // HeadQuarters only needs money and no running construction to upgrade. Other types also
	    // need the HQ level from zone 1 to reach the next level's HQLevelReq.
	    switch (userBuilding.type) {
           case BuildingType.HeadQuarters:
               upgradeActive = userBuilding.GetBuildingNextLevel() != null && !userBuilding.IsUnderConstruction()
                && userBuilding.GetBuildingNextLevel().buildingPrice <= Query.instance.CurrentUser.GetMoney();
               break;
           default:
               upgradeActive = userBuilding.GetBuildingNextLevel() != null && !userBuilding.IsUnderConstruction()
                && userBuilding.GetBuildingNextLevel().HQLevelReq <= levelHQ
                && userBuilding.GetBuildingNextLevel().buildingPrice <= Query.instance.CurrentUser.GetMoney();
	        break;
	    }

		// Checked in this order: empty slot, not upgradable, level 0 (first build), then upgrade.
		actionIndicator.color = freeSlot ? new Color32(136, 137, 133, 255) : !upgradeActive ? new Color32(126, 134, 90, 255) :
			userBuilding.GetLevel() == 0 ? new Color32(150, 198, 45, 255) : new Color32(192, 145, 42, 255);

		levelContainer.gameObject.SetActive(true);

		image.material = freeSlot ? inactiveShaderMaterial : null;
		image.alpha = freeSlot ? 0.5f : 1;

		// Keeps BuildingHelper's known-built list in step: the id is removed while construction
		// runs and added otherwise.
		if (userBuilding.IsUnderConstruction()) {
			BuildingHelper.RemoveKnownBuilding(userBuilding.id);
		} else {
			BuildingHelper.AddKnownBuilding(userBuilding.id);
		}

		// The click list is replaced rather than appended, so repeated UpdateData calls still give
		// one OnBuildingClick per click.
		var button = gameObject.GetComponentInChildren<UIButton>();
		var onClickList = new List<EventDelegate>();
		onClickList.Add(new EventDelegate(OnBuildingClick));

		button.onClick = onClickList;

		levelLabel.color = new Color32(45, 47, 35, 255);
		levelLabel.text = string.Empty + userBuilding.GetLevel();
		levelLabel.gameObject.SetActive(userBuilding.GetLevel() > 0 && userBuilding.type != BuildingType.Ground);

		resourceHolder.gameObject.SetActive(false);

		lockIcon.gameObject.SetActive(userBuilding.GetLevel() < 1);
		lockIcon.spriteName = userBuilding.GetLevel() != 0 ? "skill_lock_01" : "build_icon_01";
		statusContainer.gameObject.SetActive(userBuilding.IsUnderConstruction());

		// This overrides the hide above. The badge shows only for non-HQ buildings whose first
		// collectable value exceeds the threshold. Subclasses change it again after calling
		// base.UpdateData.
		resourceHolder.gameObject.SetActive(userBuilding.GetBuilding().type != BuildingType.HeadQuarters && userBuilding.CollectableResourses()[0] > userBuilding.GetBuilding().storageSize * RESOURCE_THRESHOLD);
		resourceIcon.spriteName = BuildingHelper.GetResourceImageForBuildingRendererByBuildingType(userBuilding.GetBuilding().type);

		if (userBuilding.IsUnderConstruction()) {
			statusLabel.text = BuildingHelper.FormatTime(userBuilding.SecondsLeftToNextLevel() * 1000);
			// buildingTime is treated as minutes. With 10 minutes and 150 s left, progress is 1 -
			// 150/600 = 0.75.
			statusProgressBar.UpdateProgress(1 - (float)userBuilding.SecondsLeftToNextLevel() / (float)(userBuilding.GetBuildingNextLevel().buildingTime * 60));
		}

		// The texture key is the construction image while building, the type name when the level
		// is nonzero, and Ground otherwise.
		image.mainTexture =
			DLCManager.GetData<Texture>(userBuilding.IsUnderConstruction() ? "construction_01" : userBuilding.GetLevel() != 0 ? userBuilding.type.ToString() : BuildingType.Ground.ToString());
	}

	public void Update() {
		if (userBuilding == null) return;

		// Subtracting the period keeps the remainder. Deltas summing to 0.6 trigger one update and
		// leave 0.1.
		fxUpdateTime += Time.deltaTime;
		if (fxUpdateTime >= fxUpdateFrequency) {
			fxUpdateTime -= fxUpdateFrequency;

			UpdateProgress();
		}
	}

	protected virtual void UpdateProgress() {
		if (isBeingConstructed) {
			// When the countdown ends, the refresh callback runs and the rest is skipped, so the
			// callback must be non-null for constructing buildings.
			if (userBuilding.SecondsLeftToNextLevel() <= 0) {
				refreshCallback();

				return;
			}

			statusLabel.text = BuildingHelper.FormatTime(userBuilding.SecondsLeftToNextLevel() * 1000);
			statusProgressBar.UpdateProgress(1 - (float)userBuilding.SecondsLeftToNextLevel() / (float)(userBuilding.GetBuildingNextLevel().buildingTime * 60));
		}
		if (userBuilding.GetBuilding() == null) {
			return;
		}

		// Only producing buildings touch the badge here. Airfield and BattleArena always show it.
		if (userBuilding.GetBuilding().productionInSeconds > 0) {
			resourceHolder.gameObject.SetActive(userBuilding.GetBuilding().type == BuildingType.Airfield
                || userBuilding.GetBuilding().type == BuildingType.BattleArena
                || userBuilding.GetBuilding().type != BuildingType.HeadQuarters && userBuilding.CollectableResourses()[0] > userBuilding.GetBuilding().storageSize * RESOURCE_THRESHOLD);
		}
	}

	void OnDestroy() {
		image.mainTexture = null;
	}

	/// <summary>
	/// HeadQuarters and EventTower never count. Other buildings count when index 1 is positive and
	/// below index 0, or when it exceeds the threshold share of storage.
	/// </summary>
	private bool HasCollectableResources() {
		var resources = userBuilding.CollectableResourses();
		if (userBuilding.type != BuildingType.HeadQuarters && userBuilding.type != BuildingType.EventTower) {
			if (resources[1] > 0 && resources[1] < resources[0] || resources[1] > userBuilding.GetBuilding().storageSize * RESOURCE_THRESHOLD) {
				return true;
			}
		}

		return false;
	}

	protected virtual void OnBuildingClick() {
		// Read before the request, so the amount passed to OnCollect is the value from the moment
		// of the click.
		var resources = userBuilding.CollectableResourses();

		if (HasCollectableResources()) {
            if (!lockClicks) {
                Query.instance.Collect(userBuilding, () => OnCollectingStart(),
                    r => OnCollect(r, resources[1]));

                // The full-storage notice shows when index 0 exceeds index 1.
                if (resources[0] > resources[1]) {
                    FastPopup.Show(Localization.Get("STORAGE_IS_FULL"), string.Empty);
                }
            }
            return;
		}

		BuildingPopup.Show(userBuilding,  () => this.UpdateData());
	}

	private void OnCollect(string result, int collectedResources) {
		lockClicks = false;
		// A non-null result is a localization key shown as an error. Otherwise the collection
		// effect plays only for a positive amount.
		if (result != null) {
			DialogScreen.ShowInfo(Localization.Get(result));
		}
		else if (collectedResources > 0) {
			ResourceCollectionRenderer.Show(gameObject, collectedResources, BuildingHelper.GetBuildingBonusByBuildingType(userBuilding.type));
		}
	}

	private void OnCollectingStart()
	{
		lockClicks = true;
	}
}
