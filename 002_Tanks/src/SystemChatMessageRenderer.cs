/*
 * Renders a system chat row. SetData fills the labels only for the pvp message code, and only when
 * the message's data is within 20% of the value returned by Heap.GetSummPowerMostPowerfulTanks(5).
 * UpdateTime recomputes the relative time and rewrites the sender and text on every call.
 */
using UnityEngine;
using System;
using Tanks;
using Utility;
using System.Timers;
using yIRC;
using Chat.Message;

public class SystemChatMessageRenderer : MonoBehaviour {

	public UILabel labelName;
	public UILabel labelMessage;
	public UILabel labelTime;

	SystemChatMessage chatMessage;
	Action<int> onClick;
	int systemUserId;

	public void SetData(SystemChatMessage message, Action<int> onClick) {
		this.chatMessage = message;
		this.onClick = onClick;
		if(chatMessage.messageCode == "chatmessage.pvp_message") {
			int power = Heap.GetSummPowerMostPowerfulTanks(5);
			// Both bounds are exclusive. Example: data 1000 accepts a power strictly between 800
			// and 1200.
			if(chatMessage.data * 0.8f < power && chatMessage.data * 1.2f > power) {
				labelName.text = Localization.Get("chatmessage.systemsender");
				labelMessage.text = string.Format(Localization.Get(chatMessage.messageCode), chatMessage.data, chatMessage.messageUserName);
				// The click reports systemUserId, which is set only here. A row that fails the
				// checks passes 0, and ChatMenu.ViewRemoteUserProfile ignores 0.
				systemUserId = chatMessage.userId;
				UpdateTime();
			}
		}
	}

	public void OnBtnClick() {
		if (onClick != null) {
			onClick.Invoke(systemUserId);
		}
	}

	public void UpdateTime() {
		// Uses the same local-offset conversion as ChatMessageRenderer.UpdateTime.
		double temp = chatMessage.stamp + (DateTime.Now - DateTime.UtcNow).TotalMilliseconds;
		DateTime now = TimeUtility.GetNewUnixTimeStart().AddMilliseconds(temp);
		labelTime.text = TimeUtility.TimeAgo(now);
		labelName.text = Localization.Get("chatmessage.systemsender");
		labelMessage.text = string.Format(Localization.Get(chatMessage.messageCode), chatMessage.data, chatMessage.messageUserName);
	}
}
