/*
 * Shows a per-friend context menu with invite-to-clan, profile and remove actions under a given
 * parent, and keeps at most one open through a static instance. SetData hides the buttons that the
 * friend or the current user cannot use, then resizes the background to the remaining button
 * count. Removal calls the onUpdate callback once the server confirms.
 */
using UnityEngine;
using Tanks;

public class FriendsPopupContextMenu : UIMenu
{
	public UIButton 						inviteButton;
	public UIButton 						profileButton;
	public UIGrid 							grid		= null;

	private Friend 							friend 		= null;
	private System.Action 					onUpdate 	= null;

	private static FriendsPopupContextMenu 	instance 	= null;

	public static void Show(Friend friend, System.Action onUpdate, GameObject go)
	{
		// Opening a new menu closes the previous one first.
		if (instance != null)
			instance.Close();
		
		GameObject prefab = Resources.Load("GUI/popups/friends/elements/FriendsPopupContextMenu") as GameObject;

		instance = NGUITools.AddChild(go, prefab).GetComponent<FriendsPopupContextMenu>();
		NGUIToolsExt.BringForwardInParent(go, instance.gameObject);
		instance.SetData(friend, onUpdate);
	}

	public static void CloseInstance()
	{
		if (instance != null)
			instance.Close();
	}

	public void SetData(Friend friend, System.Action onUpdate)
	{
		this.friend 				=								friend;
		this.onUpdate 				=								onUpdate;

		// Not-activated friends (activity -1) keep one button. Friends already in a clan, or a
		// user whose clan_position is outside 1 to 3, lose the invite button and keep two. For
		// example, three buttons give a height of 306.
		int buttonsCount =											3;
		if (friend.activity == -1)
		{
			buttonsCount = 1;
			inviteButton.gameObject.SetActive(false);
			profileButton.gameObject.SetActive(false);
		}
		else if (friend.clan_id != 0 || (Query.instance.CurrentUser.clan_position < 1 || Query.instance.CurrentUser.clan_position > 3))
		{
			buttonsCount = 2;
			inviteButton.gameObject.SetActive(false);
		}

		GetComponent<UISprite>().height = buttonsCount * 100 + 6;
		grid.Reposition();
	}

	public void OnProfileClick()
	{
		RemoteUserProfileMenu.Show(friend.userId);
	}

	public void OnRemoveClick()
	{
	    ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
		// The menu closes and the wait screen shows before the delete request. On success,
		// onUpdate reloads the list, and UpdateData then hides the wait screen.
		instance.Close();
		SocialManager.SocialService.Instance.DeleteFriend(friend.socialId, null, OnSuccess, OnFail, null);
	}

	public void OnInviteClick()
	{
		ClanService.Instance.InviteToClanByTag(
			TriHex.GetCode(friend.userId),
			null,
			(result) =>
                {
                    FastPopup.Show(Localization.Get("clanInviteMenu.okSendInviteByTagSuccessfully"), string.Empty, null, null, null, 0.5f);
                },
			(result) =>
			    {
					DialogScreen.ShowInfo(Localization.Get(result.ErrorKey), null, null, null, null);
			    },
			null);
	}

	public void OnClick()
	{
		instance.Close();
	}

    private void OnSuccess(RequestResult result)
    {
        if (onUpdate!=null)
        {
            onUpdate();    
        }
    }

    private void OnFail(RequestResult result)
    {
        DialogScreen.ShowInfo(Localization.Get(result.ErrorKey), null, null, null, null);
    }
}
