/*
 * Shows the airfield's daily reward on top of the base building tile. It shows a reward icon once
 * the reward wait has passed, and a countdown label until then. A click opens the airfield reward
 * popup when the building is built and the reward is ready; otherwise the base click handling
 * runs.
 */
using Tanks;
using UnityEngine;
using Utility;

public class AirfieldBuildingRenderer : BaseBuildingRenderer {
	public UILabel timeLabel;

	protected override void UpdateData() {
		base.UpdateData();

		resourceHolder.gameObject.SetActive(true);
		resourceIcon.spriteName = "reward_box_01";

		UpdateProgress();
	}

	protected override void UpdateProgress() {
		base.UpdateProgress();

		var user = Query.instance.CurrentUser;
		// The reward index is capped at 7, so an index of 9 reads timeMs[7].
		var index = (user.dailyRewardIndex <= 7) ? user.dailyRewardIndex : 7;

		// The reward is ready when local now reaches the last claim time, converted to local time,
		// plus the wait for this index.
		if (TimeUtility.GetMs() >= Query.ServerTimeToLocal(user.dailyRewardTime) + Query.instance.dailyRewardSettings.timeMs[index]) {
			resourceIcon.gameObject.SetActive(true);
			timeLabel.gameObject.SetActive(false);
		} else {
			resourceIcon.gameObject.SetActive(false);
			timeLabel.gameObject.SetActive(true);
			// The remaining milliseconds are cast to int and then divided by 1000, so 90500 ms
			// left shows as 90 seconds.
			timeLabel.text = TimeUtility.FormatTimeShort((int)(Query.ServerTimeToLocal(user.dailyRewardTime) + Query.instance.dailyRewardSettings.timeMs[index] - TimeUtility.GetMs()) / 1000);
		}
	}

	protected override void OnBuildingClick() {
        var user = Query.instance.CurrentUser;
        var index = (user.dailyRewardIndex <= 7) ? user.dailyRewardIndex : 7;

        if (userBuilding.GetLevel() > 0 && TimeUtility.GetMs() >= Query.ServerTimeToLocal(user.dailyRewardTime) + Query.instance.dailyRewardSettings.timeMs[index]) {
		    // UpdateData is handed to the popup as its callback.
		    AirfieldPopup.Show(userBuilding.GetLevel(), UpdateData);
		}
		else {
			base.OnBuildingClick();
        }
	}
}
