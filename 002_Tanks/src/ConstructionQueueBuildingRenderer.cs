/*
 * Renders one construction queue entry in one of two modes. SetData(UserBuilding, Action) shows an
 * owned building with an upgrade or finish button and a countdown. SetData(Building, int) shows a
 * locked config with an unlock button and the campaign id for its zone. Update refreshes the
 * countdown about once a second, in owned mode only, and asks the main base to rebuild when time
 * runs out. OnClick opens the building popup, then calls the optional callback.
 */
using System;
using Tanks;
using UnityEngine;

public class ConstructionQueueBuildingRenderer : MonoBehaviour {
    private const float fxUpdateFrequency = 1f;

    public UILabel labelTitle;
	public UILabel labelTime;
	public UIProgressBar progressBar;
    public UILabel levelLabel;
	public UISprite finishButton;
	public UISprite unlockButton;
    public UISprite upgradeButton;
	public UILabel campaignUnlockLabel;
	public UISprite bg;
	public UISprite frame;
	public UISprite lockIcon;
    public UISprite levelBg;
	public Color32 normalColor;
	public Color32 lockedColor;
    public Color32 levelBgNormalColor;
    public Color32 levelBgLockedColor;

    UserBuilding userBuilding;
	Building building;
	int zoneId;

    float fxUpdateTime;
    bool isBeingConstructed;
    private Action onClick;

    public void SetData(UserBuilding building, Action onClick) {
        userBuilding = building;

        this.onClick = onClick;

        // Captured once, so a construction started later is not counted until SetData runs again.
        isBeingConstructed = userBuilding.IsUnderConstruction();

		bg.color = normalColor;
		frame.spriteName = "frame_green";
		lockIcon.gameObject.SetActive(false);
	    levelLabel.gameObject.SetActive(true);
        levelBg.color = levelBgNormalColor;
        bool isUnderConstruction = building.IsUnderConstruction();
		unlockButton.gameObject.SetActive(false);
        upgradeButton.gameObject.SetActive(!isUnderConstruction);
		finishButton.gameObject.SetActive(isUnderConstruction);
		// The progress bar widget is 288 wide during construction and 42 otherwise.
		progressBar.GetComponent<UIWidget>().width = !isUnderConstruction ? 42 : 288;
		progressBar.foregroundWidget.gameObject.SetActive(isUnderConstruction);

        labelTitle.text = Localization.Get(building.type.ToString());
        // While construction runs, the next level is shown, so upgrading 3 to 4 shows 4.
        levelLabel.text = isUnderConstruction ? building.GetBuildingNextLevel().bLevel.ToString() : building.GetLevel().ToString();

		labelTime.gameObject.SetActive(building.IsUnderConstruction());

		if (isUnderConstruction) {
			labelTime.text = BuildingHelper.FormatTime(building.SecondsLeftToNextLevel() * 1000);
			// buildingTime is in minutes. With 5 minutes and 60 s left, the value is 1 - 60/300 =
			// 0.8.
			progressBar.value = 1 - (float)building.SecondsLeftToNextLevel() / (float)(building.GetBuildingNextLevel().buildingTime * 60);
		}
    }

	public void SetData(Building building, int zoneId) {
		this.building = building;
		this.zoneId = zoneId;

		bg.color = lockedColor;
		frame.spriteName = "frame_red";
		lockIcon.gameObject.SetActive(true);
        levelLabel.gameObject.SetActive(false);
        levelBg.color = levelBgLockedColor;
		labelTime.gameObject.SetActive(false);
		unlockButton.gameObject.SetActive(true);
        upgradeButton.gameObject.SetActive(false);
        finishButton.gameObject.SetActive(false);
		progressBar.GetComponent<UIWidget>().width = 42;
		progressBar.foregroundWidget.gameObject.SetActive(false);

		// The locked mode shows the campaign id tied to the zone, not the building's level.
		campaignUnlockLabel.text = Query.instance.GetCampaignIdByZoneId(zoneId).ToString();
		labelTitle.text = Localization.Get(building.type.ToString());
	}

    public void Update() {
        fxUpdateTime += Time.deltaTime;
        // userBuilding stays null in locked mode, so Update does nothing there.
        if (userBuilding == null || fxUpdateTime < fxUpdateFrequency)
            return;

        if (isBeingConstructed) {
            if (userBuilding.SecondsLeftToNextLevel() <= 0) {
                // Once time runs out, the whole main base is rebuilt, and the label update and
                // timer step are skipped.
                MainScreen.instance.mainBase.UpdateData();
                return;
            }

            labelTime.text = BuildingHelper.FormatTime(userBuilding.SecondsLeftToNextLevel() * 1000);
            progressBar.value = 1 - (float)userBuilding.SecondsLeftToNextLevel() / (float)(userBuilding.GetBuildingNextLevel().buildingTime * 60);
        }

        // Subtracts one period and keeps the remainder, so 1.3 s becomes 0.3.
        fxUpdateTime--;
    }

    public void OnClick() {
        // The main base's UpdateData is handed to the popup as its callback.
        BuildingPopup.Show(userBuilding, MainScreen.instance.mainBase.UpdateData);
        if (onClick != null) {
            onClick();
        }
    }
}
