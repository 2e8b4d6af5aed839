/*
 * Event entry popup. It shows the user's reputation points, the first reward tier not yet reached
 * with progress toward it, and whether any reached tiers are still unclaimed. SetData caches the
 * reward config, then UpdateData refreshes inventory and money state and calls UpdateRewards to
 * rebuild the grid and the unclaimed list. The claim button claims the first unclaimed tier
 * through EventService and refreshes on success. The enter button either resets event rewards
 * first, when the event has no last cell, or opens the event map directly.
 */
using System;
using System.Collections.Generic;
using Tanks;
using UnityEngine;

public class EventStartPopup : UIMenu
{
	public UIGrid     rewardsGrid;

	public UIButton   claimButton;
	public UIButton   enterButton;
	public UILabel    pointsLabel;
	public UILabel    nextRewardPointsLabel;
	public UILabel    rewardsCountLabel;
	public UIProgressBar progressBar;
	public UIWidget   maxRewardContainer;
	public UIWidget   nextRewardContainer;
	public GameObject hintSpawnPoint;

	public GameObject itemRenderer;

	private List<EventReward> rewardsConfig;
	/// <summary>
	/// Config indices of tiers whose threshold is reached but not yet claimed, in config order.
	/// </summary>
	private List<int>         unclaimedRewards = new List<int>();

	public static EventStartPopup Show(TopMenu topMenu)
	{
		var instance = UIMenu.Create<UIRoot, EventStartPopup>("GUI/popups/event/EventStartPopup").GetComponent<EventStartPopup>();
		instance.Init(()=> { instance.SetData(); });

		return instance;
	}

	public void SetData()
	{
		rewardsConfig = Query.instance.eventSettings.rewards;
		UpdateData();
	}

	public void UpdateData()
	{
		int points = Query.instance.CurrentUser.eventReputation;
		// UpdateData also runs after each successful claim (from OnComplete), so the inventory and
		// money displays are told to refresh.
		Heap.refreshItemInventory = true;
		Query.instance.MoneyChanged();

		UpdateRewards(points);


	}

	private void UpdateRewards(int points)
	{
		UIUtility.ClearUIGridOrTable(rewardsGrid.transform);

		pointsLabel.text = points.ToString();

		EventReward eventReward = null;
		// The first tier in config order whose threshold is above the points becomes the next
		// goal. For example, 120 points with thresholds 100, 250 and 500 selects 250 and sets
		// progress to 120/250 = 0.48.
		for (int i = 0 ; i < rewardsConfig.Count; i++)
		{
			if (rewardsConfig[i].points > points)
			{
				eventReward = rewardsConfig[i];
				break;
			}
		}
		if (eventReward != null)
		{
			nextRewardContainer.gameObject.SetActive(true);
			maxRewardContainer.gameObject.SetActive(false);

			nextRewardPointsLabel.text = eventReward.points.ToString();
			// The cast to float comes before dividing; integer division would give 0 here.
			progressBar.value = (float) points/eventReward.points;

			foreach (var item in eventReward.rewards)
			{
				var listItem = NGUITools.AddChild(rewardsGrid.gameObject, itemRenderer);
				listItem.transform.localScale = new Vector3(2,2,2);
				var renderer = listItem.GetComponent<ItemRenderer>();
				renderer.SetData(item.type, item.item, item.num, null);
				rewardsGrid.gameObject.BringForwardInParent(listItem);
			}
		}
		else
		{
			// No threshold above the current points, so the max-reward view is shown and the grid
			// stays empty.
			nextRewardContainer.gameObject.SetActive(false);
			maxRewardContainer.gameObject.SetActive(true);
		}

		var claimedRewards = Query.instance.CurrentUser.eventRewards;
		unclaimedRewards = new List<int>();
		for (int i = 0; i < rewardsConfig.Count; i++)
		{
			// A tier is unclaimed when its threshold is at or below the points and its index is
			// not in the user's claimed list.
			if (rewardsConfig[i].points <= points && !claimedRewards.Contains(i))
			{
				unclaimedRewards.Add(i);
			}
		}

		rewardsGrid.Reposition();
		rewardsCountLabel.text = string.Format(Localization.Get("eventStartPopup.rewardsCount"), unclaimedRewards.Count);

		// Exactly one button shows: enter appears only when nothing is left to claim.
		claimButton.gameObject.SetActive(unclaimedRewards.Count > 0);
		enterButton.gameObject.SetActive(unclaimedRewards.Count == 0);
	}

	private void ClaimReward(int index)
	{
		ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
		// The success lambda captures the index, so OnComplete can show that tier's rewards.
		EventService.Instance.ClaimEventReward(index, null, (r) => {OnComplete(index);}, OnError, OnFail);
	}

	private void StartEvent()
	{
		var userEvent = EventService.Instance.GetFirstAvailableEvent();
		// A last cell index of 0 counts as having no start cell, so event rewards are reset before
		// the map opens.
		if(userEvent.lastCellIndex == 0) //no startCell
		{
			ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
			EventService.Instance.ResetEventRewards(null, OnStartEventComplete, OnError);
		}
		else
		{
			MainScreen.instance.ShowEventMapMenu();
		}
		// The popup closes right away in both branches. In the reset branch, OnStartEventComplete
		// opens the map later.
		Close();
	}

	private void OnStartEventComplete(RequestResult result)
	{
		ActionScreen.Hide();
		MainScreen.instance.ShowEventMapMenu();
	}

	private void OnComplete(int index)
	{
		ActionScreen.Hide();
		// Shows the claimed tier's rewards, then UpdateData rebuilds the grid and the unclaimed
		// list.
		ShopPurchaseComplete.ShowChestRewards(rewardsConfig[index].rewards.ToArray());

		UpdateData();
	}

	private void OnError(RequestResult result)
	{
		ActionScreen.Hide();
		// The request's error key is localized for the info dialog. OnFail only hides the wait
		// screen.
		DialogScreen.ShowInfo(Localization.Get(result.ErrorKey));
	}

	private void OnFail(string result)
	{
		ActionScreen.Hide();
	}

	public void OnClaimClick()
	{
		// Claims the lowest config index among unclaimed tiers. The claim button is shown only
		// when this list is non-empty.
		ClaimReward(unclaimedRewards[0]);
	}

	public void OnStartEventClick()
	{
		StartEvent();
	}

	public void OnViewRewardsClick()
	{
		EventRewardsPopup.Show();
	}

	public void OnInfoClick()
	{
		HintMenu.Show(hintSpawnPoint, null, Localization.Get("eventDesc"));
	}
}
