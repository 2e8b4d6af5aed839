/*
 * Shows the friends popup: in-game friends with an online-gold reward, and a search view for
 * inviting contacts from the current social network. Show builds the popup, stores it in a static
 * instance and sets normal mode. Once SocialManager has fetched the friend list, Show calls Init
 * with UpdateData, which rebuilds the rows and checks for a waiting reward. Every half second,
 * Update refreshes a countdown to the next server-day boundary and reloads the list when it wraps.
 * ShowSearch and FillSocialFriends fill the invite grid, and OnSendInviteClick invites the
 * selected rows.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Tanks;

public class FriendsPopup : UIMenu
{
	public UIGrid							friendsGrid;
	public UILabel							friendsCount;
	public UILabel							activeFriendsCount;
	public UILabel							descLabel;
	public UILabel							goldAmount;
	public UIScrollView						scrollView;
	public UIScrollView						infoScrollView;
	public UISprite							goldButtonContainer;
	public UIButton             			goldButton;
    public UIButton             			waitButton;
	public UILabel              			waitTimeLabel;
	public UIWidget             			emptyContainer;
	public UIWidget             			normalContainer;
	public UIWidget             			searchContainer;
	public UIWidget							hintSpawnPoint;
	public GameObject           			friendRenderer;
	public GameObject           			searchRenderer;
	public UIWidget							topNormalContainer;
	public UIWidget							topSearchContainer;
	public UIButton							fbButton;
	public UIButton							vkButton;
	public UIButton							okButton;
	public UIWidget							bottomNormalContainer;
	public UIWidget							bottomSearchContainer;
	public UIGrid							searchGrid;
	public UIScrollView						searchScrollView;
	public UISprite							socialNetSearchIcon;
	public UIInput							input;

	/// <summary>
	/// Static handle set by Show; the list callbacks and UpdateTime reach the popup through it
	/// rather than through this.
	/// </summary>
	private static FriendsPopup				instance							= null;

	private int								totalGoldReward						= 0;
	private List<Tanks.Friend> 				friendList							= null;	
	private FriendRenderer 					selectedFriend						= null;
	private SocialInviteFriendRenderer		selectedSocialFriend				= null;

	/// <summary>
	/// Seconds gathered since the last UpdateTime call, drained in steps of fxUpdateFrequency.
	/// </summary>
	private float							fxUpdateTime						= 0;
	private const float						fxUpdateFrequency					= 0.5f;
	private const double					MILLISECONDS_PER_DAY				= (1000 * 60 * 60 * 24);
	/// <summary>
	/// Last milliseconds-to-day-end value seen by UpdateTime; starting at double.MaxValue means the
	/// first reading can never look like a wrap.
	/// </summary>
	private double oldTime =                                                        double.MaxValue;

    public static FriendsPopup Show()
    {
        // The wait screen stays up until UpdateData hides it once the friend list has arrived.
        ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
        GameObject go = UIMenu.Create<UIRoot, FriendsPopup>("GUI/popups/friends/FriendsPopup", new Vector4(), true);
        instance = go.GetComponent<FriendsPopup>();
        instance.oldTime = double.MaxValue;
        instance.normalContainer.gameObject.SetActive(true);
        instance.searchContainer.gameObject.SetActive(false);
        
        instance.topNormalContainer.gameObject.SetActive(true);
        instance.topSearchContainer.gameObject.SetActive(false);
        
        instance.bottomNormalContainer.gameObject.SetActive(true);
        instance.bottomSearchContainer.gameObject.SetActive(false);

        SocialManager.Instance.GetFriendList(() =>
        {
            instance.Init(instance.UpdateData);
        });

		return instance;
	}
	
	public void UpdateData()
	{
        ActionScreen.Hide();
	    friendList = SocialManager.friendList;
	    GameObject go;
	    int i = 1;
	    int friendsOnline = 0;
	    int friendsCount = 0;
        
	    // Only the button of the active social network is shown.
	    okButton.gameObject.SetActive(SocialManager.Instance.GetSocialType() == SocialManager.SocialType.OK);
	    vkButton.gameObject.SetActive(SocialManager.Instance.GetSocialType() == SocialManager.SocialType.VK);
	    fbButton.gameObject.SetActive(SocialManager.Instance.GetSocialType() == SocialManager.SocialType.FB);
	    // Clearing the grid first keeps repeated calls, such as after a claim or a day wrap, from
	    // stacking duplicate rows.
	    UIUtility.ClearUIGridOrTable(friendsGrid.transform);

	    if (friendList != null && friendList.Count > 0)
	    {
	        friendsCount = friendList.Count;
	        emptyContainer.gameObject.SetActive(false);
	        normalContainer.gameObject.SetActive(true);
	        foreach (Friend friend in friendList)
	        {
	            go = NGUITools.AddChild(friendsGrid.gameObject, friendRenderer);
	            var renderer = go.GetComponent<FriendRenderer>();
	            // Places are numbered from 1. The lambda captures this iteration's renderer, so
	            // each row reports itself to OnFriendClick.
	            renderer.SetData(
	                friend,
	                i,
	                () =>
	                {
	                    OnFriendClick(renderer);
	                });
	            i++;

	            if (friend.activity == 1)
	            {
	                friendsOnline++;
	            }
	        }

	        friendsGrid.Reposition();
	        scrollView.ResetPosition();

	        activeFriendsCount.gameObject.SetActive(true);
	        goldButtonContainer.gameObject.SetActive(true);
	    }
	    else
	    {
            activeFriendsCount.gameObject.SetActive(false);
            goldButtonContainer.gameObject.SetActive(false);
	        emptyContainer.gameObject.SetActive(true);
	        normalContainer.gameObject.SetActive(false);
	        infoScrollView.ResetPosition();
	    }
	    // The reward is online friends times the per-friend setting; for example, 3 online friends
	    // at a setting of 10 give 30. The cast truncates a fractional setting.
	    totalGoldReward = friendsOnline * (int)Settings.Get<JSONObject>(Def.UserFriendReward).n;
	    // CheckReward answers with a count. A positive count shows the claim button with the count
	    // times the per-friend reward; otherwise the countdown and the wait button are shown. If
	    // this callback runs later, its gold text replaces the total written just below.
	    SocialManager.Instance.CheckReward(result =>
	    {
	        if (result > 0)
	        {
	            goldAmount.text = (result * Settings.Get<JSONObject>(Def.UserFriendReward).n).ToString();
	            goldButton.gameObject.SetActive(true);
	            waitButton.gameObject.SetActive(false);
	        }
	        else
	        {
	            UpdateTime();
	            goldButton.gameObject.SetActive(false);
	            waitButton.gameObject.SetActive(true);
	        }
	    });
	    goldAmount.text = totalGoldReward.ToString();
	    // Friend capacity is shown against a fixed 20, the same limit that InviteFriendsClick and
	    // FillSocialFriends use.
	    this.friendsCount.text = string.Format("{0}/{1}", friendsCount, 20);
	    activeFriendsCount.text = string.Format("{0}/{1}", friendsOnline, friendsCount);
	    descLabel.text = string.Format(Localization.Get("friendsPopup.activeFriendBonusDesc"),
	        Settings.Get<JSONObject>(Def.UserFriendReward).n);
	    // Removing each handler before adding it keeps the drag handlers from being attached twice
	    // when UpdateData runs again.
	    scrollView.onDragStarted -= CloseContextMenu;
	    scrollView.onDragStarted += CloseContextMenu;
	    scrollView.onDragFinished -= CloseContextMenu;
	    scrollView.onDragFinished += CloseContextMenu;
	}

	private void CloseContextMenu()
	{
	    FriendsPopupContextMenu.CloseInstance();
	}

	private IEnumerator LayoutLabels()
    {
        yield return null;
        infoScrollView.ResetPosition();
    }

	public void InviteFriendsClick()
	{
		// At 20 or more friends, a dialog is shown instead of the search view.
		if (friendList != null && friendList.Count >= 20)
		{
			DialogScreen.ShowInfo(Localization.Get("TOO_MUCH_FRIENDS"), null, null, null, null);
		}
		else
		{
            if (SocialManager.Instance.GetSocialType() == SocialManager.SocialType.VK)
            {
                ShowSearch();
            }
            if (SocialManager.Instance.GetSocialType() == SocialManager.SocialType.OK)
            {
                ShowSearch();
            }
            if (SocialManager.Instance.GetSocialType() == SocialManager.SocialType.FB)
            {
                ShowSearch();
            }
        }
	}
	
	public void OnClaimButtonClick()
	{
		// Claims the total that UpdateData computed from online friends; a successful claim shows
		// the reward and rebuilds the list.
		SocialManager.Instance.ClaimReward(totalGoldReward, OnClaimResult);
	}

	private void OnClaimResult(bool result)
	{
		if (result)
		{
			ShopPurchaseComplete.ShowResource(BonusType.Gold, totalGoldReward, Localization.Get("friendsPopup.friendBonus"), null);
			UpdateData();
		}
	}

	public void Update()
	{
		// Subtracting the interval rather than zeroing it keeps the ticks on a half-second cadence
		// even when frame times vary.
		fxUpdateTime += Time.deltaTime;
		if (fxUpdateTime >= fxUpdateFrequency)
		{
			fxUpdateTime -= fxUpdateFrequency;
			UpdateTime();
		}
	}

	private void UpdateTime()
	{
		// Milliseconds left until the next whole day in server time. For example, a server time of
		// 1.5 days gives 86400000 - 43200000 = 43200000, which is twelve hours.
		var mills = MILLISECONDS_PER_DAY - Query.LocalTimeToServer(Query.GetTimeNow()) % MILLISECONDS_PER_DAY;
		waitTimeLabel.text = FormatTime(mills);
        // The remaining time only grows when the day boundary passes, so a larger value than last
        // time triggers a fresh friend list and UpdateData.
        if (mills > oldTime)
        {
            SocialManager.Instance.GetFriendList(instance.UpdateData);    
        }
	    oldTime = mills;
	}

	/// <summary>
	/// Picks the two largest units. For example, 90061000 ms is 1 day, 1 hour, 1 minute and 1
	/// second, so it is formatted with days and hours.
	/// </summary>
	public static string FormatTime(double milliseconds)
	{
		TimeSpan time = TimeSpan.FromMilliseconds(milliseconds);
		if (time.Days > 0)
		{
			return string.Format(Localization.Get("buildingTimeDays"), time.Days, time.Hours);
		}

		if (time.Hours > 0)
		{
			return string.Format(Localization.Get("buildingTimeHours"), time.Hours, time.Minutes);
		}

		return string.Format(Localization.Get("buildingTimeMinutes"), time.Minutes, time.Seconds);
	}
	
	private void OnFriendClick(FriendRenderer renderer)
	{
		if (selectedFriend != null)
			selectedFriend.SetSelected(false);

		renderer.SetSelected(true);
		selectedFriend = renderer;

		// The hint point moves to the clicked row's world position, and then its local x is pinned
		// at a fixed value, so the menu follows the row vertically only.
		hintSpawnPoint.transform.position = 				new Vector3(renderer.transform.position.x,
			renderer.transform.position.y, renderer.transform.position.z);
		hintSpawnPoint.transform.localPosition = new Vector3(-345, hintSpawnPoint.transform.localPosition.y,
		    hintSpawnPoint.transform.localPosition.z);
		// The context menu's update callback reloads the friend list and rebuilds the popup; the
		// menu calls it after a friend is removed.
		FriendsPopupContextMenu.Show(
			renderer.GetFriend(),
			() => {
				SocialManager.Instance.GetFriendList(() =>
	            {
	                instance.Init(instance.UpdateData);
	            });
			},
			hintSpawnPoint.gameObject);
	}

	private void ShowSearch()
	{
		normalContainer.gameObject.SetActive(false);
		searchContainer.gameObject.SetActive(true);
		
		topNormalContainer.gameObject.SetActive(false);
		topSearchContainer.gameObject.SetActive(true);
		
		bottomNormalContainer.gameObject.SetActive(false);
		bottomSearchContainer.gameObject.SetActive(true);

		emptyContainer.gameObject.SetActive(false);

        // The search icon sprite name is built from the lower-cased social type; for example, VK
        // gives "vk_01".
        socialNetSearchIcon.spriteName = SocialManager.socialType.ToString().ToLower() + "_01";

        ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
	    // Social contacts are fetched only when the cached list is null or empty; both success and
	    // failure hide the wait screen.
	    if (SocialManager.socialFriendList == null || SocialManager.socialFriendList.Count == 0)
	    {
            SocialManager.Instance.GetSocialFriends(() =>
            {
                ActionScreen.Hide();
                FillSocialFriends(SocialManager.socialFriendList);
            },
                () =>
                {
                    ActionScreen.Hide();
                });    
	    }
	    else
	    {
            FillSocialFriends(SocialManager.socialFriendList);
            ActionScreen.Hide();

	    }
	}

    private void FillSocialFriends(List<SocialFriend> friends)
    {
        GameObject elem;
        int i = 1;

        UIUtility.ClearUIGridOrTable(searchGrid.transform);
        foreach (var friend in friends)
        {
            // Contacts already in the friend list are skipped. The check compares the friend's
            // socialId with the lower-cased network name followed by the contact's id, for example
            // "vk" plus "123" as "vk123".
            if (friendList != null && friendList.Exists(f => (f.socialId == SocialManager.socialType.ToString().ToLower() + friend.socialId)))
            {
                continue;
            }
            elem = NGUITools.AddChild(searchGrid.gameObject, searchRenderer);
            var renderer = elem.GetComponent<SocialInviteFriendRenderer>();
            renderer.SetData(
                friend,
                i,
                () =>
                {
                    OnSocialFriendClick(renderer);
                });
            // i starts at 1 and the loop stops once it passes 20, so at most 20 invite rows are
            // shown.
            i++;
            if (i > 20)
            {
                break;
            }
        }

        searchGrid.Reposition();
        searchScrollView.ResetPosition();
    }

	private void OnSocialFriendClick(SocialInviteFriendRenderer renderer)
	{
		if (selectedSocialFriend != null)
			selectedSocialFriend.SetSelected(false);

		renderer.SetSelected(true);
		selectedSocialFriend = renderer;
	}

	public void OnSendInviteClick()
	{
	    // Every selected row gets its own invite request; OnSocialFriendClick keeps one row
	    // selected at a time.
	    for (int count = 0; count < searchGrid.transform.childCount; count++)
	    {
	        SocialInviteFriendRenderer renderer =
	            searchGrid.transform.GetChild(count).GetComponent<SocialInviteFriendRenderer>();
	        if (renderer.IsSelected())
	        {
	            ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
	            SocialManager.Instance.SendInvite(renderer.GetFriend().socialId.ToString(), Localization.Get("friendsPopup.VKInviteText"),
	                errcode =>
	                {
	                    ActionScreen.Hide();
	                // An error code of -1 asks the player to confirm and then sends the invite
	                // again. A positive code, on the first try or the retry, counts as success:
	                // the contact is removed from the cached list and the grid is refilled. Any
	                // other code shows an error.
	                if (errcode == -1)
	                {
	                    DialogScreen.ShowInfo(Localization.Get("friendInviteConfirm"), null, null,
	                        () =>
	                        {
	                            SocialManager.Instance.SendInvite(renderer.GetFriend().socialId.ToString(),
	                                Localization.Get("friendsPopup.VKInviteText"), result =>
	                                {
	                                    if (result > 0)
	                                    {
	                                        DialogScreen.ShowInfo(Localization.Get("SUCCESS"), null, null,
	                                            null, null);
	                                        SocialManager.socialFriendList.Remove(renderer.GetFriend());
	                                        FillSocialFriends(SocialManager.socialFriendList);
	                                    }
	                                    else
	                                    {
	                                        DialogScreen.ShowInfo(Localization.Get("ERROR"), null, null, null,
	                                            null);
	                                    }
	                                });
	                        }, null);
	                    }
	                    else if (errcode > 0)
	                    {
	                        DialogScreen.ShowInfo(Localization.Get("SUCCESS"), null, null, null, null);
	                        SocialManager.socialFriendList.Remove(renderer.GetFriend());
	                        FillSocialFriends(SocialManager.socialFriendList);
	                    }
	                    else
	                    {
	                        DialogScreen.ShowInfo(Localization.Get("ERROR"), null, null, null, null);
	                    }
	                    
	                });
	        }
	    }
	}

	public void OnSearchClick()
	{
	    // While the input still shows the placeholder prompt, the whole cached contact list is
	    // shown instead of a search.
	    if (input.label.text == Localization.Get("friendsPopup.enterName"))
	    {
	        FillSocialFriends(SocialManager.socialFriendList);
	    }
	    else
	    {
            FillSocialFriends(SocialManager.Instance.FindFriends(input.label.text));
	    }
	}
}
