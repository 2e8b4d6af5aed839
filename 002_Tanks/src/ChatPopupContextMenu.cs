/*
 * Context popup for a friend in chat, with profile, remove and clan-invite buttons. Show closes
 * any open instance, instantiates the prefab under the given parent, brings it forward and passes
 * the friend to SetData. A single static instance is kept, so at most one popup is open at a time.
 */
using static SocialManager;
using UnityEngine;
using Tanks;
using System;

public class ChatPopupContextMenu : UIMenu {

	public UIButton inviteButton;
	public UIGrid grid;

	private static FriendsPopupContextMenu instance;

	public static void Show(Tanks.Friend friend, Action onUpdate, GameObject go) {
		if (instance != null) {
			instance.Close();
		}
		GameObject menu = Resources.Load("GUI/popups/chat/ChatPopupContextMenu") as GameObject;
		instance = NGUITools.AddChild(go, menu).GetComponent<FriendsPopupContextMenu>();
		go.BringForwardInParent(instance.gameObject);
		instance.SetData(friend, onUpdate);
	}

	public static void CloseInstance() {
		if (instance != null) {
			instance.Close();
		}
	}

	private Tanks.Friend friend;
	private Action onUpdate;

	public void SetData (Tanks.Friend friend, Action onUpdate) {
		this.friend = friend;
		this.onUpdate = onUpdate;

		// Uses three buttons by default. If the friend is already in a clan, the invite button is
		// hidden, and the background is sized at 100 per button plus 6: 306 or 206.
		int buttonCount = 3;

		if (friend.clan_id != 0) {
			buttonCount = 2;
			inviteButton.gameObject.SetActive(false);
		}

		GetComponent<UISprite>().height = buttonCount * 100 + 6;

		grid.Reposition();
	}

	public void OnProfileClick() {
		RemoteUserProfileMenu.Show(friend.userId);
	}

	/// <summary>
	/// Deletes the friend by social id. On success onUpdate runs; on failure the localized error is
	/// shown.
	/// </summary>
	public void OnRemoveClick() {
		SocialManager.SocialService.Instance.DeleteFriend(friend.socialId, null, OnSuccess, OnFail);
	}

	public void OnInviteClick() {
		ClanService.Instance.InviteToClanByTag(String.Empty, null, null, null, null);
	}

	/// <summary>
	/// Any click closes the shared instance.
	/// </summary>
	public void OnClick() {
		instance.Close();
	}

	private void OnSuccess(RequestResult result) {
		if (onUpdate != null) {
			onUpdate();
		}
	}

	private void OnFail(RequestResult result) {
		DialogScreen.ShowInfo(Localization.Get(result.ErrorKey));
	}
}
