/*
 * Popup that lists every configured event reward tier along with the user's reputation points.
 * Show creates the popup and, through Init, calls SetData, which builds one EventRewardRenderer
 * per tier. A tier is marked claimed when the user's claimed list holds its config index. Scroll
 * arrows follow the scroll position.
 */
using Tanks;
using UnityEngine;

public class EventRewardsPopup : UIMenu
{
	public UILabel    pointsLabel;
	public UIGrid     rewardsGrid;
	public UIScrollView scrollView;
	public UIWidget   arrowUp;
	public UIWidget   arrowDown;
	public UIProgressBar progressBar;
	public GameObject eventRewardRenderer;

	public static EventRewardsPopup Show()
	{
		var instance = UIMenu.Create<UIRoot, EventRewardsPopup>("GUI/popups/event/EventRewardsPopup").GetComponent<EventRewardsPopup>();
		instance.Init(()=> {instance.SetData();});
		return instance;
	}

	public void SetData()
	{
		UpdateData();
	}

	public void UpdateData()
	{
		int points = Query.instance.CurrentUser.eventReputation;
		pointsLabel.text = points.ToString();

		var claimedRewards = Query.instance.CurrentUser.eventRewards;
		var rewardsConfig = Query.instance.eventSettings.rewards;

		for (int i = 0; i < rewardsConfig.Count; i++) {
			var rewardObject = NGUITools.AddChild(rewardsGrid.gameObject, eventRewardRenderer);
			var renderer = rewardObject.GetComponent<EventRewardRenderer>();
			// Claimed state is matched by position, so the user's claimed list holds config
			// indices.
			renderer.SetData(rewardsConfig[i], claimedRewards.Contains(i));
			rewardsGrid.gameObject.BringForwardInParent(rewardObject);
		}

		rewardsGrid.Reposition();
		scrollView.ResetPosition();
	}

	public void OnScrollPositionChanged()
	{
		// The up arrow shows while the bar value is above 0 and the down arrow while it is below
		// 1. Neither shows if the scroll view cannot move vertically.
		arrowUp.gameObject.SetActive(scrollView.shouldMoveVertically && progressBar.value > 0);
		arrowDown.gameObject.SetActive(scrollView.shouldMoveVertically && progressBar.value < 1);
	}
}
