/*
 * Drives the sliding chat panel. It shows the messages ChatManager keeps for the active channel
 * (global, clan or support) in an NGUI table, posts the player's input, and shows the active
 * channel's new-message icon when the user has scrolled away. Awake wires handlers to the IRC
 * client and ChatManager and selects the global channel, and OnDestroy removes them. SwitchChannel
 * rebuilds the whole table from ChatManager.channelsMessages, while DrawMessage appends one row
 * and trims the list to messageCountPerChannel. Update polls the connection state every frame to
 * enable or disable input, and about once a minute refreshes the relative timestamps on every row.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Tanks;
using Utility;
using System.Timers;
using yIRC;
using Chat.Message;

public class ChatMenu : MonoBehaviour {

	public GameObject chatMessageRendererPrefab;
	public GameObject systemChatMessageRendererPrefab;
	public UITable grid;
	public UIScrollView chatScrollView;
	public UIInput inputChatMessage;
	public UISprite iconNewMessagesExpandButton;
	public UISprite iconNewMessagesClan;
	public UISprite iconNewMessagesSupport;
	public UISprite tabClanMessagesFrame;
	public UIButton tabClanMessagesBg;
	public UISprite tabClanMessagesIcon;
	public UISprite tabGlobalMessagesFrame;
	public UIButton tabGlobalMessagesBg;
	public UISprite tabGlobalMessagesIcon;
	public UISprite tabSupportMessagesFrame;
	public UIButton tabSupportMessagesBg;
	public UISprite tabSupportMessagesIcon;
	public UIPanel colliderLayer;

	/// <summary>
	/// Cap on stored messages per channel. TryToRemoveMessage drops the oldest one once the active
	/// channel's list grows past it.
	/// </summary>
	public int messageCountPerChannel;
	/// <summary>
	/// Whether the panel sits at its collapsed position. Expand flips it only when the slide tween
	/// finishes, not when the slide starts.
	/// </summary>
	public bool isChatWindowCollapsed = true;
	/// <summary>
	/// True while a slide tween runs, so Expand ignores clicks in the middle of the animation.
	/// </summary>
	public bool isTweening;
	
	int currentUserId;

	/// <summary>
	/// Set while the empty-message dialog is open, so further post clicks are ignored until that
	/// dialog is dismissed.
	/// </summary>
	bool stopAddPost;
	/// <summary>
	/// Mirrors whether input is enabled. Update compares it with ChatManager.IsConnected so it only
	/// toggles on a change, and the clan and support tabs refuse to switch while it is false.
	/// </summary>
	bool isChatEnabled;
	/// <summary>
	/// Set by ApplyScroll when the scroll bar is at its start. While it is true, DrawMessage
	/// scrolls to new messages instead of showing a new-message icon.
	/// </summary>
	bool canAutoScroll;

	/// <summary>
	/// Time of the last timestamp refresh; Update compares the current time against it.
	/// </summary>
	DateTime timeElapsedToUpdateMessages = DateTime.Now;

	public Color activeLabelColor;
	public Color inactiveLabelColor;
	public Color activeBgColor;
	public Color inactiveBgColor;

	void Awake () {
		UIRoot uiroot = FindObjectOfType<UIRoot>();

		// Anchors the collider layer to the UI root with zero offsets so it matches the root's
		// bounds.
		this.colliderLayer.SetAnchor(uiroot.gameObject, 0,0,0,0);

		this.currentUserId = Query.instance.CurrentUser.id;
		this.inputChatMessage.label.maxLineCount = 1;

		RegisterHandlers();

		// Starts on the global tab with input disabled; OnConnected or the connection poll in
		// Update enables input later.
		SetGlobalTabActive();
		SwitchChannel(ChatManager.GetGlobalChannel());
		DisableChatWindow();
	}

	void OnDestroy() {
		UnregisterHandlers();
	}

	public void RegisterHandlers() {
		ChatManager.Instance.ircClient.OnConnected += OnConnected;
		ChatManager.Instance.ircClient.OnPart += OnPart;
		ChatManager.Instance.OnReceiveMessage += DrawMessage;
		// Replaces the scroll bar's whole callback list rather than appending to it, so
		// ApplyScroll runs on every scroll. UnregisterHandlers clears the list again.
		chatScrollView.verticalScrollBar.onChange = new List<EventDelegate>(new [] { new EventDelegate(ApplyScroll) });
	}

	public void UnregisterHandlers() {
		ChatManager.Instance.ircClient.OnConnected -= OnConnected;
		ChatManager.Instance.ircClient.OnPart -= OnPart;
		if (ChatManager.Instance.OnReceiveMessage != null) {
			ChatManager.Instance.OnReceiveMessage -= DrawMessage;
		}
		chatScrollView.verticalScrollBar.onChange = null;
	}

	public void EnableChatWindow() {
		isChatEnabled = true;
		inputChatMessage.enabled = true;
	}

	public void DisableChatWindow() {
		isChatEnabled = false;
		inputChatMessage.enabled = false;
	}

	void OnConnected(object sender, EventArgs eventArgs) {
		EnableChatWindow();
	}

	/// <summary>
	/// Leaving any IRC channel sends the view back to the global channel.
	/// </summary>
	void OnPart(object sender, PartEventArgs partEventArgs) {
		OnBtnClickSwitchToGlobalChannel();
	}

	public void OnBtnClickSwitchToGlobalChannel() {
		// Unlike the clan and support tabs, this tab may be opened while chat is disabled, so
		// OnPart can always fall back to it.
		if (ChatManager.Instance.activeChannel == ChatManager.GetGlobalChannel()) {
			return;
		}
		SetGlobalTabActive();
		SwitchChannel(ChatManager.GetGlobalChannel());
		chatScrollView.ResetPosition();
	}

	public void OnBtnClickSwitchToClanChannel() {
		if (ChatManager.Instance.activeChannel == ChatManager.ChatChannelClan || !isChatEnabled) {
			return;
		}
		SetClanTabActive();
		SwitchChannel(ChatManager.ChatChannelClan);
		chatScrollView.ResetPosition();
	}

	public void OnBtnClickSwitchToSupportChannel() {
		if (ChatManager.Instance.activeChannel == ChatManager.GetSupportChannel() || !isChatEnabled) {
			return;
		}
		// The support channel is joined on the IRC client each time this tab is opened; the other
		// two tabs join nothing here.
		ChatManager.Instance.ircClient.Join(ChatManager.GetSupportChannel());
		SetSupportTabActive();
		SwitchChannel(ChatManager.GetSupportChannel());
		chatScrollView.ResetPosition();
	}

	public void OnBtnClickPostMessage() {
		// Ignored while input is disabled or while the empty-message dialog is open.
		if (!inputChatMessage.enabled || stopAddPost) {
			return;
		}
		User user = Query.instance.CurrentUser;
		// Banned users may still post in the clan channel; elsewhere they get a dialog with the
		// remaining ban time. Example: 61,500 ms left gives Ceiling(61.5) = 62 seconds passed to
		// FormatSingleTime.
		if (ChatManager.Instance.IsBanned(user) && ChatManager.Instance.activeChannel != ChatManager.ChatChannelClan) {
			double remainingBanTime = Query.ServerTimeToLocal(user.banEndTime) - TimeUtility.GetMs();
			DialogScreen.ShowInfo(string.Format(Localization.Get("chatMenu.warningBan"), TimeUtility.FormatSingleTime((int)Math.Ceiling(remainingBanTime / 1000d))));
			return;
		}
		// NGUI symbol codes are stripped first. If the text is empty or only whitespace after
		// that, input is disabled until the dialog's Ok callback enables it again.
		string filteredMessageText = NGUIText.StripSymbols(this.inputChatMessage.value);
		if (string.IsNullOrEmpty(filteredMessageText) || string.IsNullOrEmpty(filteredMessageText.Trim())) {
			inputChatMessage.enabled  = false;
			stopAddPost = true;
			DialogScreen.ShowInfo(Localization.Get("chatMenu.labelMessageIsEmpty"), string.Empty, "Ok", delegate {
				inputChatMessage.enabled = true;
				stopAddPost = false;
			});
			return;
		}
		// On success the sent message is drawn locally and the view scrolls to it. The input is
		// then cleared and refocused for the next message.
		ChatManager.Instance.PostMessage(
			user,
			Query.instance.clan,
			filteredMessageText,
			delegate(ChatMessage chatMessage) {
				DrawMessage(chatMessage);
				chatScrollView.ResetPosition();
				inputChatMessage.value = string.Empty;
				inputChatMessage.isSelected = true;
			});
	}

	/// <summary>
	/// Toggles the panel by tweening it sideways by its own UIWidget width over 0.2 s. It moves
	/// right when collapsed and left when expanded.
	/// </summary>
	public void Expand() {
		float tempPlayTime = 0.2f;
		if (isTweening) {
			return;
		}
		if (isChatWindowCollapsed) {
			// Rebuilds the active channel's rows before sliding in, so the list is current when it
			// appears.
			SwitchChannel(ChatManager.Instance.activeChannel);
			isTweening = true;
			TweenPosition.Begin(gameObject, tempPlayTime, new Vector3(gameObject.transform.localPosition.x + GetComponent<UIWidget>().width, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z)).SetOnFinished(delegate {
				this.isChatWindowCollapsed = false;
				isTweening = false;
				grid.gameObject.SetActive(false);
				grid.gameObject.SetActive(true);
			});
		} else {
			isTweening = true;
			TweenPosition.Begin(gameObject, tempPlayTime, new Vector3(gameObject.transform.localPosition.x - GetComponent<UIWidget>().width, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z)).SetOnFinished(delegate {
				this.isChatWindowCollapsed = true;
				isTweening = false;
			});
		}
	}

	/// <summary>
	/// Click target passed to each message row. It opens the profile only for other users with a
	/// positive id, then calls Expand, which collapses the panel if it is open.
	/// </summary>
	public void ViewRemoteUserProfile(int userId) {
		Debug.Log("ViewRemoteUserProfile");
		if (currentUserId != userId && userId > 0) {
			RemoteUserProfileMenu.Show(userId);
			Expand();
		}
	}

	/// <summary>
	/// Appends a row without checking the message's channel; both ChatManager.OnReceiveMessage and
	/// the PostMessage callback route here. If the view is not at its start, the icon for whichever
	/// channel is active is shown instead of scrolling.
	/// </summary>
	void DrawMessage(ChatMessage chatMessage) {
		GameObject newChild = NGUITools.AddChild(grid.gameObject, chatMessageRendererPrefab);
		ChatMessageRenderer chatMessageRenderer = newChild.GetComponent<ChatMessageRenderer>();
		chatMessageRenderer.SetData(chatMessage, ViewRemoteUserProfile);
		// Trimming happens before Reposition so the table is laid out only once, after the oldest
		// row is gone.
		TryToRemoveMessage();
		grid.Reposition();

		if (canAutoScroll) {
			chatScrollView.ResetPosition();
		}			
		else if (ChatManager.Instance.activeChannel == ChatManager.GetGlobalChannel()) {
			iconNewMessagesExpandButton.gameObject.SetActive(true);
		}
		else if (ChatManager.Instance.activeChannel == ChatManager.ChatChannelClan) {
			iconNewMessagesClan.gameObject.SetActive(true);
		}
		else if (ChatManager.Instance.activeChannel == ChatManager.GetSupportChannel()) {
			iconNewMessagesSupport.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Sets ChatManager.activeChannel first, then clears the table and rebuilds it from the stored
	/// list. A channel with no stored list leaves the table empty and returns early, skipping the
	/// icon reset and the reposition.
	/// </summary>
	public void SwitchChannel(string channelId) {
		ChatManager.Instance.activeChannel = channelId;
		UIUtility.ClearUIGridOrTable(grid.transform);
		List<ChatMessage> chatMessages;
		if (!ChatManager.Instance.channelsMessages.TryGetValue(channelId, out chatMessages)) {
			return;
		}

		// Iterates over a copy, so the stored list can change while the rows are being created.
		foreach (ChatMessage message in new List<ChatMessage>(chatMessages)) {
			GameObject newChild = NGUITools.AddChild(grid.gameObject, chatMessageRendererPrefab);
			ChatMessageRenderer chatMessageRenderer = newChild.GetComponent<ChatMessageRenderer>();
			chatMessageRenderer.SetData(message, ViewRemoteUserProfile);
		}

		// Opening a channel counts as reading it, so its new-message icon is hidden.
		if (ChatManager.Instance.activeChannel == ChatManager.GetGlobalChannel()) {
			iconNewMessagesExpandButton.gameObject.SetActive(false);
		}
		else if (ChatManager.Instance.activeChannel == ChatManager.ChatChannelClan) {
			iconNewMessagesClan.gameObject.SetActive(false);
		}
		else if (ChatManager.Instance.activeChannel == ChatManager.GetSupportChannel()) {
			iconNewMessagesSupport.gameObject.SetActive(false);
		}

		grid.Reposition();
		chatScrollView.ResetPosition();
	}

	/// <summary>
	/// Refreshes the relative time text of each row. Any row without a ChatMessageRenderer is
	/// treated as having a SystemChatMessageRenderer.
	/// </summary>
	void UpdateReceivedMessages() {
		for (int i = 0; i < grid.transform.childCount; ++i) {
			if (grid.transform.GetChild(i).GetComponent<ChatMessageRenderer>() != null) {
				grid.transform.GetChild(i).GetComponent<ChatMessageRenderer>().UpdateTime();
			} else {
				grid.transform.GetChild(i).GetComponent<SystemChatMessageRenderer>().UpdateTime();
			}
		}
	}

	/// <summary>
	/// Keeps the stored list and the table in step by dropping index 0 from both, which assumes
	/// child 0 is the oldest row. It removes at most one message per call. Example: with a cap of
	/// 50, the list reaching 51 removes the first message and the first row.
	/// </summary>
	void TryToRemoveMessage() {
		List<ChatMessage> chatMessages;
		if (ChatManager.Instance.channelsMessages.TryGetValue(ChatManager.Instance.activeChannel, out chatMessages)) {
			if (chatMessages.Count > messageCountPerChannel) {
				chatMessages.RemoveAt(0);
				Transform toDestroy = grid.transform.GetChild(0);
				NGUITools.Destroy(toDestroy == null ? null : toDestroy.gameObject);
			}
		}
	}

	void Update() {
		// Fires once more than one minute has passed since the last refresh.
		if ((DateTime.Now - timeElapsedToUpdateMessages).TotalMinutes > 1) {
			UpdateReceivedMessages();
			timeElapsedToUpdateMessages = DateTime.Now;
		}

		// Polls the connection every frame and toggles input only when the state differs. A
		// dropped connection disables posting, and a reconnect enables it again.
		bool chatAvailability = ChatManager.Instance.IsConnected();
		
		if (!isChatEnabled && chatAvailability) {
			EnableChatWindow();
		} else if (isChatEnabled && !chatAvailability) {
			DisableChatWindow();
		}
	}

	/// <summary>
	/// Each Set*TabActive method colours its own tab's frame, icon and background as active and the
	/// other two tabs as inactive.
	/// </summary>
	void SetClanTabActive() {
		tabClanMessagesFrame.color = tabClanMessagesIcon.color = activeLabelColor;
		tabClanMessagesBg.defaultColor = activeBgColor;

		tabGlobalMessagesFrame.color = tabGlobalMessagesIcon.color = inactiveLabelColor;
		tabGlobalMessagesBg.defaultColor = inactiveBgColor;

		tabSupportMessagesFrame.color = tabSupportMessagesIcon.color = inactiveLabelColor;
		tabSupportMessagesBg.defaultColor = inactiveBgColor;
	}

	void SetGlobalTabActive() {
		tabGlobalMessagesFrame.color = tabGlobalMessagesIcon.color = activeLabelColor;
		tabGlobalMessagesBg.defaultColor = activeBgColor;

		tabClanMessagesFrame.color = tabClanMessagesIcon.color = inactiveLabelColor;
		tabClanMessagesBg.defaultColor = inactiveBgColor;

		tabSupportMessagesFrame.color = tabSupportMessagesIcon.color = inactiveLabelColor;
		tabSupportMessagesBg.defaultColor = inactiveBgColor;
	}

	void SetSupportTabActive() {
		tabSupportMessagesFrame.color = tabSupportMessagesIcon.color = activeLabelColor;
		tabSupportMessagesBg.defaultColor = activeBgColor;

		tabClanMessagesFrame.color = tabClanMessagesIcon.color = inactiveLabelColor;
		tabClanMessagesBg.defaultColor = inactiveBgColor;

		tabGlobalMessagesFrame.color = tabGlobalMessagesIcon.color = inactiveLabelColor;
		tabGlobalMessagesBg.defaultColor = inactiveBgColor;
	}

	/// <summary>
	/// Called on every scroll bar change. A value at or below 0.001 means the bar rests at its
	/// start, so auto-scroll resumes and the active channel's new-message icon is cleared.
	/// </summary>
	void ApplyScroll() {
		canAutoScroll = chatScrollView.verticalScrollBar.value <= 0.001;
		if (canAutoScroll) {
			if (ChatManager.Instance.activeChannel == ChatManager.GetGlobalChannel()) {
				iconNewMessagesExpandButton.gameObject.SetActive(false);
			}
			else if (ChatManager.Instance.activeChannel == ChatManager.ChatChannelClan) {
				iconNewMessagesClan.gameObject.SetActive(false);
			}
			else if (ChatManager.Instance.activeChannel == ChatManager.GetSupportChannel()) {
				iconNewMessagesSupport.gameObject.SetActive(false);
			}
		}
	}

}
