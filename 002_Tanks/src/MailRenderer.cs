/*
 * Draws one mail header row: sender, subject, age, read or unread styling and arrow state. The row
 * stays subscribed to its mail's onChange event so it redraws whenever the mail changes. SetData
 * moves that subscription to the new mail, and OnDestroy removes it. Clicking the row passes its
 * mail to the stored callback.
 */
using System;
using Tanks;
using UnityEngine;
using Utility;

public class MailRenderer : MonoBehaviour
{
	public UILabel senderLabel;

	public UILabel subjectLabel;

	public UISprite senderIcon;

	public UILabel dateLabel;

	public UISprite arrowImage;

	public UISprite arrowImage2;

	public UISprite icon;

	public UISprite bg;

	private Action<MailboxItem> onClick;

	private MailboxItem mail;

	public void SetData(MailboxItem mail, bool isOpened = false, Action<MailboxItem> onClick = null)
	{
		// Unsubscribes from the old mail so a reused renderer stops redrawing for it.
		if (this.mail != null)
		{
			this.mail.onChange -= this.UpdateData;
		}
		this.mail = mail;
		this.onClick = onClick;
		mail.onChange += this.UpdateData;
		// Exactly one of the two arrows is shown, chosen by isOpened.
		this.arrowImage.gameObject.SetActive(!isOpened);
		this.arrowImage2.gameObject.SetActive(isOpened);
		this.UpdateData();
	}

	private void UpdateData()
	{
		this.senderIcon.gameObject.SetActive(this.mail.type == MailType.ClanInvite);
		this.senderLabel.transform.localPosition = new Vector3((float)((this.mail.type != MailType.ClanInvite) ? -191 : -164), this.senderLabel.transform.localPosition.y, this.senderLabel.transform.localPosition.z);
		// Subtracts the creation time from the current server time, and the product with 10000
		// becomes TimeSpan ticks, so the difference is in milliseconds. A difference of 90000
		// gives 900,000,000 ticks, which is 90 seconds.
		this.dateLabel.text = TimeUtility.TimeAgo(new TimeSpan((long)(Query.LocalTimeToServer(Query.GetTimeNow()) - this.mail.timeCreated) * 10000L));
		this.dateLabel.color = ((!this.mail.isRead) ? new Color32(63, 54, 23, byte.MaxValue) : new Color32(220, 198, 116, byte.MaxValue));
		this.icon.spriteName = ((!this.mail.isRead) ? "mail_icon_01" : "mail_icon_02");
		this.bg.color = ((!this.mail.isRead) ? new Color32(214, 189, 87, byte.MaxValue) : new Color32(149, 129, 61, byte.MaxValue));
		// Only user messages show a raw subject. Clan messages, unlike their bodies, are localized
		// here.
		this.subjectLabel.text = ((this.mail.type != MailType.UserMessage) ? Localization.Get(this.mail.subject) : this.mail.subject);
		// A sender id of 0 shows the localized admin name. Clan invites show the clan's name, and
		// all other mail shows the sender's name.
		this.senderLabel.text = ((this.mail.sender.id != 0) ? ((this.mail.type != MailType.ClanInvite) ? this.mail.sender.name : this.mail.clan.name) : Localization.Get("mailbox.sender.admin"));
	}

	public void OnClick()
	{
		if (this.onClick != null)
		{
			this.onClick(this.mail);
		}
	}

	public void OnDestroy()
	{
		if (this.mail != null)
		{
			this.mail.onChange -= this.UpdateData;
		}
	}
}
