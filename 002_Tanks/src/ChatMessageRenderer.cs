/*
 * Fills one chat row from a ChatMessage: level, name, clan status, text, VIP icon and a relative
 * time. The owning menu calls SetData once and calls UpdateTime again later. Clicking the row
 * passes the sender's user id to the callback given in SetData.
 */
using System;
using UnityEngine;
using Chat.Message;
using Tanks;
using Utility;

public class ChatMessageRenderer : MonoBehaviour {

	public UILabel labelLevel;
	public UILabel labelName;
	public UILabel labelStatus;
	public UILabel labelMessage;
	public UILabel labelTime;
	public UISprite vipIcon;

	ChatMessage chatMessage;
	Action<int> onClick;

	/// <summary>
	/// Maximum number of characters for the name plus tag.
	/// </summary>
	readonly static int NameLength = 20;

	public void SetData(ChatMessage chatMessage, Action<int> onClick) {
		this.chatMessage = chatMessage;
		this.onClick = onClick;
		User user = Query.instance.CurrentUser;
		this.labelLevel.text = string.Format("[{0}]", chatMessage.level);
		// The player's own messages get a green name with no tag. Other senders get a gold name
		// followed by a " (#code)" tag that TriHex builds from the user id.
		this.labelName.text = user != null && user.id == chatMessage.userId ? "[75cb28]" + FormatName(chatMessage.userName, string.Empty) : "[cfb32b]" + FormatName(chatMessage.userName, " (#" + TriHex.GetCode(chatMessage.userId) + ")");
		this.labelStatus.text = chatMessage.clanId != 0 ? chatMessage.clanName : Localization.Get("chatMenu.labelOpenForInvitation");
		this.labelMessage.text = chatMessage.message;
		// The VIP icon appears for vip above 1, and the level label then moves from x -232 to
		// -187.
		vipIcon.gameObject.SetActive(chatMessage.vip > 1);
		this.labelLevel.transform.localPosition = new Vector3(chatMessage.vip <= 1 ? -232f : -187f, this.labelLevel.transform.localPosition.y, this.labelLevel.transform.localPosition.z);
		UpdateTime();
	}

	/// <summary>
	/// Shortens only the user name, so the tag is always kept whole. Example: a 25-character name
	/// with a 7-character tag keeps 13 name characters, for 20 in total.
	/// </summary>
	string FormatName(string userName, string battleTag) {
		string name = userName + battleTag;
		if (name.Length <= NameLength) {
			return name;
		}
		return userName.Substring(0, Mathf.Min(userName.Length, NameLength - battleTag.Length)) + battleTag;
	}

	public void OnBtnClick() {
		if (onClick != null) {
			onClick.Invoke(chatMessage.userId);
		}
	}

	public void UpdateTime() {
		// Shifts the millisecond stamp by the local-minus-UTC offset, then adds it to the epoch
		// from GetNewUnixTimeStart to get the time passed to TimeAgo.
		double localStamp = chatMessage.stamp + (DateTime.Now - DateTime.UtcNow).TotalMilliseconds;
		DateTime now = TimeUtility.GetNewUnixTimeStart().AddMilliseconds(localStamp);
		this.labelTime.text = TimeUtility.TimeAgo(now);
	}
}
