/*
 * Shows a popup for one building under construction, with its next level, remaining time and
 * acceleration price. Update keeps the time label current and closes the popup once no time is
 * left. The finish button asks Query.instance.Accelerate, and OnFinish shows an error or runs the
 * refresh callback.
 */
using System;
using Tanks;
using UnityEngine;

public class ConstructionQueuePopup : UIMenu
{
	public UILabel buildingNameLabel;

	public UISprite buildingIcon;

	public UILabel levelLabel;

	public UILabel timeLabel;

	public UILabel priceLabel;

	public UISprite buildingImage;

	private UserBuilding building;

	private Action refreshCallback;

	public static void Show(UserBuilding building, Action refreshCallback)
	{
		GameObject popupObject = UIMenu.Create<UIRoot, ConstructionQueuePopup>("GUI/popups/buildings/ConstructionQueuePopup", Vector4.zero, true);
		ConstructionQueuePopup instance = popupObject.GetComponent<ConstructionQueuePopup>();
		// The building and callback are captured by the delegate and applied once Init runs it.
		instance.Init(delegate
		{
			instance.SetData(building, refreshCallback);
		});
	}

	public void SetData(UserBuilding building, Action refreshCallback)
	{
		this.building = building;
		this.refreshCallback = refreshCallback;
		buildingNameLabel.text = Localization.Get(building.type.ToString());
		// The level shown is the level being built, not the current one.
		levelLabel.text = building.GetBuildingNextLevel().bLevel.ToString();
		timeLabel.text = string.Format(Localization.Get("constructionQueuePopup.timeValue"), BuildingHelper.FormatTime(building.SecondsLeftToNextLevel() * 1000.0));
		buildingImage.spriteName = building.type.ToString();
		priceLabel.text = building.GetAccelerationPrice().ToString();
		buildingIcon.spriteName = building.type + "_building_01";
	}

	public void Update()
	{
		// The popup closes as soon as the remaining time reaches zero. Until then the time label
		// is rebuilt every frame.
		if (building.SecondsLeftToNextLevel() <= 0.0)
		{
			Close();
		}
		else
		{
			timeLabel.text = string.Format(Localization.Get("constructionQueuePopup.timeValue"), BuildingHelper.FormatTime(building.SecondsLeftToNextLevel() * 1000.0));
		}
	}

	public void OnFinishClick()
	{
		Query.instance.Accelerate(building, OnFinish);
	}

	public void OnFinish(string result)
	{
		// A non-null result is a localization key for the error shown. On success only the refresh
		// callback runs, if one was given.
		if (result != null)
		{
			DialogScreen.ShowInfo(Localization.Get(result));
		}
		else if (refreshCallback != null)
		{
			refreshCallback();
		}
	}
}
