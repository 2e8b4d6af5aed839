/*
 * Drives the mailbox popup, which switches between three panels: the mail list, one opened mail
 * and a compose form. The list is rebuilt from Query.instance.mailboxItems. Selecting an entry
 * marks it read on the server and fills a header renderer and a body renderer that Start builds
 * once and reuses. The body renderer also receives button actions that depend on the mail's type.
 * Each server request shows a wait screen that OnComplete hides, and most successes rebuild the
 * list.
 */
using System;
using System.Collections.Generic;
using Tanks;
using UnityEngine;

public class MailPopup : UIMenu
{
	public GameObject mailPrefab;

	public GameObject mailContentPrefab;

	public UITable mailTable;

	public UITable selectedMailTable;

	public UIWidget mailListContainer;

	public UIWidget singleMailContainer;

	public UIWidget newMailContainer;

	public UIScrollView mailListScrollView;

	public UILabel battleTagLabel;

	public UILabel subjectLabel;

	public UILabel contentLabel;

	public UILabel noMailLabel;

	private MailContentRenderer selectedMailBodyRenderer;

	private MailRenderer selectedMailRenderer;

	private MailboxItem selectedMail;

	public void Start()
	{
		// Adds the header renderer, then the body renderer, to the table. Both persist, so
		// RenderSelectedMail only needs to refill them.
		GameObject gameObject = NGUITools.AddChild(this.selectedMailTable.gameObject, this.mailPrefab);
		this.selectedMailRenderer = gameObject.GetComponent<MailRenderer>();
		NGUIToolsExt.BringForwardInParent(this.selectedMailTable.gameObject, this.selectedMailRenderer.gameObject);
		gameObject = NGUITools.AddChild(this.selectedMailTable.gameObject, this.mailContentPrefab);
		this.selectedMailBodyRenderer = gameObject.GetComponent<MailContentRenderer>();
		NGUIToolsExt.BringForwardInParent(this.selectedMailTable.gameObject, this.selectedMailBodyRenderer.gameObject);
	}

	public static MailPopup Show()
	{
		GameObject gameObject = UIMenu.Create<UIRoot, MailPopup>("GUI/popups/mailbox/MailPopup", Vector4.zero, true);
		MailPopup component = gameObject.GetComponent<MailPopup>();
		component.Init(component.SetData);
		return component;
	}

	/// <summary>
	/// The tag is written after ShowNewMail because ClearSendMail would reset it to the
	/// placeholder.
	/// </summary>
	public static MailPopup Show(string battleTag)
	{
		GameObject gameObject = UIMenu.Create<UIRoot, MailPopup>("GUI/popups/mailbox/MailPopup", Vector4.zero, true);
		MailPopup component = gameObject.GetComponent<MailPopup>();
		component.Init(component.SetData);
		component.ShowNewMail();
		component.battleTagLabel.text = battleTag;
		return component;
	}

	private void SetData()
	{
		this.ShowMailList(true);
	}

	private void OnMailSelect(MailboxItem mail)
	{
		this.selectedMail = mail;
		// Passes no callbacks, so nothing waits for the response before the mail is shown.
		MailService.Instance.ReadMail(this.selectedMail.id, null, null, null, null);
		this.ShowSingleMail();
	}

	private void ShowSingleMail()
	{
		this.mailListContainer.gameObject.SetActive(false);
		this.singleMailContainer.gameObject.SetActive(true);
		this.newMailContainer.gameObject.SetActive(false);
		this.RenderSelectedMail();
	}

	/// <summary>
	/// Without forceRenew the panel just reappears with its existing entries, for example when
	/// returning from an opened mail.
	/// </summary>
	public void ShowMailList(bool forceRenew = false)
	{
		this.mailListContainer.gameObject.SetActive(true);
		this.singleMailContainer.gameObject.SetActive(false);
		this.newMailContainer.gameObject.SetActive(false);
		if (forceRenew)
		{
			this.RenderMailList();
		}
	}

	public void ShowNewMail()
	{
		this.mailListContainer.gameObject.SetActive(false);
		this.singleMailContainer.gameObject.SetActive(false);
		this.newMailContainer.gameObject.SetActive(true);
		this.ClearSendMail();
	}

	private void RenderMailList()
	{
		List<MailboxItem> mailboxItems = Query.instance.mailboxItems;
		UIUtility.ClearUIGridOrTable(this.mailTable.transform);
		// A null list starts the index at -1, so no rows are built. Otherwise rows are added from
		// the last element down to the first.
		for (int i = (mailboxItems != null) ? (mailboxItems.Count - 1) : -1; i >= 0; i--)
		{
			GameObject gameObject = NGUITools.AddChild(this.mailTable.gameObject, this.mailPrefab);
			gameObject.GetComponent<MailRenderer>().SetData(mailboxItems[i], false, this.OnMailSelect);
		}
		this.mailTable.Reposition();
		this.mailListScrollView.ResetPosition();
		this.noMailLabel.gameObject.SetActive(mailboxItems == null || mailboxItems.Count == 0);
	}

	private void RenderSelectedMail()
	{
		if (this.selectedMail != null)
		{
			// Opened mode swaps the arrow, and clicking this header returns to the list without
			// rebuilding it.
			this.selectedMailRenderer.SetData(this.selectedMail, true, delegate(MailboxItem item)
			{
				this.ShowMailList(false);
			});
			Action button1Action = null;
			Action button2Action = null;
			// These checks mirror the label order in MailContentRenderer.SetData, so each button's
			// action matches its label. A later match overwrites an earlier action.
			if (this.selectedMail.type == MailType.News)
			{
				button1Action = delegate()
				{
					this.DeleteMail();
					this.ShowMailList(false);
				};
			}
			if (this.selectedMail.rewards != null && this.selectedMail.rewards.Length > 0)
			{
				button1Action = this.ClaimReward;
			}
			if (this.selectedMail.type == MailType.UserMessage)
			{
				button1Action = delegate()
				{
					this.ShowNewMail();
					// Replying opens the compose form and fills the tag from the sender id.
					this.battleTagLabel.text = TriHex.GetCode(this.selectedMail.sender.id);
				};
				button2Action = delegate()
				{
					this.DeleteMail();
					this.ShowMailList(false);
				};
			}
			if (this.selectedMail.type == MailType.ClanMessage)
			{
				button1Action = delegate()
				{
					this.DeleteMail();
					this.ShowMailList(false);
				};
			}
			if (this.selectedMail.type == MailType.ClanInvite)
			{
				button1Action = delegate()
				{
					ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
					// On success the mail is removed locally through onDeleteMail, the list is
					// rebuilt and the wait screen is hidden.
					ClanService.Instance.RespondInvite(this.selectedMail.clan.id, this.selectedMail.id, true, delegate
					{
						Query.instance.onDeleteMail(this.selectedMail.id);
						this.ShowMailList(true);
						this.OnComplete();
					}, null, null, null);
				};
				button2Action = delegate()
				{
					ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
					ClanService.Instance.RespondInvite(this.selectedMail.clan.id, this.selectedMail.id, false, delegate
					{
						Query.instance.onDeleteMail(this.selectedMail.id);
						this.ShowMailList(true);
						this.OnComplete();
					}, null, null, null);
				};
			}
			this.selectedMailBodyRenderer.SetData(this.selectedMail, button1Action, button2Action);
		}
		// Runs even with no selection, so the table layout is refreshed either way.
		this.selectedMailTable.Reposition();
	}

	private void ClearSendMail()
	{
		// This placeholder is the text SendPrivateMail treats as a missing tag.
		this.battleTagLabel.text = Localization.Get("mailbox.battleTag");
		// Restores the subject to the localized text of its own UILocalize key.
		this.subjectLabel.text = Localization.Get(this.subjectLabel.GetComponent<UILocalize>().key);
		this.contentLabel.text = string.Empty;
	}

	private void ClaimReward()
	{
		ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
		MailService.Instance.ClaimReward(this.selectedMail, this.OnComplete, this.OnClaimRewardSuccess, this.OnError, null);
	}

	private void OnClaimRewardSuccess(Bonus[] items)
	{
		ShopPurchaseComplete.ShowChestRewards(items, null, null);
		this.ShowMailList(true);
	}

	private void DeleteMail()
	{
		ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
		MailService.Instance.DeleteMail(this.selectedMail.id, this.OnComplete, this.OnDeleteSuccess, this.OnError, null);
	}

	private void OnDeleteSuccess()
	{
		this.ShowMailList(true);
	}

	public void SendPrivateMail()
	{
		// The checks run in order: missing or placeholder tag, then tag format, then missing or
		// placeholder subject. The first failure shows a dialog and stops.
		if (string.IsNullOrEmpty(this.battleTagLabel.text) || this.battleTagLabel.text == Localization.Get("mailbox.battleTag"))
		{
			DialogScreen.ShowInfo(Localization.Get("ERRMAILNOTAG"), null, null, null, null);
			return;
		}
		if (!TriHex.IsValid(this.battleTagLabel.text, false))
		{
			DialogScreen.ShowInfo(Localization.Get("ERRINVALIDTAGFORMAT"), null, null, null, null);
			return;
		}
		if (string.IsNullOrEmpty(this.subjectLabel.text) || this.subjectLabel.text == Localization.Get("mailbox.subject"))
		{
			this.subjectLabel.text = "NOSUBJECT";
			DialogScreen.ShowInfo(Localization.Get("ERRMAILNOSUBJECT"), null, null, null, null);
			return;
		}
		ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
		// The recipient is sent as the number that TriHex.GetNumber derives from the tag.
		MailService.Instance.UserMessage(TriHex.GetNumber(this.battleTagLabel.text), this.subjectLabel.text, this.contentLabel.text, this.OnComplete, this.OnSendMailSuccess, this.OnError, null);
	}

	private void OnSendMailSuccess(RequestResult result)
	{
		FastPopup.Show(Localization.Get("mailbox.mailSent"), string.Empty, default(Color?), null, null, 0.5f);
		this.ShowMailList(true);
	}

	/// <summary>
	/// Passed to every request as its completion callback, separate from the success and error
	/// callbacks.
	/// </summary>
	private void OnComplete()
	{
		ActionScreen.Hide();
	}

	private void OnError(RequestResult result)
	{
		DialogScreen.ShowInfo(Localization.Get(result.ErrorKey), null, null, null, null);
	}
}
