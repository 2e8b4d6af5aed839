/*
 * Fills the body panel of one opened mail with its message text, a grid of reward items and up to
 * two buttons. The button labels follow the mail's type and rewards, and the button callbacks come
 * from the caller. SetData stores the callbacks, and the two click handlers only forward to
 * whichever callback is stored.
 */
using System;
using Tanks;
using UnityEngine;

public class MailContentRenderer : MonoBehaviour
{
	public UIScrollView scrollView;

	public UILabel text;

	public UIGrid itemsGrid;

	public UIGrid buttonsGrid;

	public UISprite button1Container;

	public UISprite button2Container;

	public UILabel button1Label;

	public UILabel button2Label;

	public GameObject itemPrefab;

	private Action action1;

	private Action action2;

	public void SetData(MailboxItem mail, Action action1, Action action2)
	{
		this.action1 = action1;
		this.action2 = action2;
		// The same renderer is reused for every mail opened in the popup, so items left from the
		// previous mail are cleared first.
		UIUtility.ClearUIGridOrTable(this.itemsGrid.transform);
		// User and clan messages show their raw text, with literal "\n" sequences turned into real
		// line breaks. Every other type treats the message as a localization key.
		this.text.text = ((mail.type != MailType.UserMessage && mail.type != MailType.ClanMessage) ? Localization.Get(mail.message) : mail.message.Replace("\\n", Environment.NewLine));
		this.scrollView.ResetPosition();
		if (mail.rewards != null)
		{
			foreach (Bonus bonus in mail.rewards)
			{
				GameObject itemGo = NGUITools.AddChild(this.itemsGrid.gameObject, this.itemPrefab);
				itemGo.GetComponent<ItemRenderer>().SetData(bonus.type, bonus.item, bonus.num, null);
				NGUIToolsExt.BringForwardInParent(this.itemsGrid.gameObject, itemGo);
			}
		}
		this.itemsGrid.Reposition();
		// The checks run in order and a later match overwrites an earlier label. For example, a
		// News mail with rewards ends up labelled claim. A label that no check sets keeps its
		// previous text.
		if (mail.type == MailType.News)
		{
			this.button1Label.text = Localization.Get("mailbox.action.delete");
		}
		if (mail.rewards != null && mail.rewards.Length > 0)
		{
			this.button1Label.text = Localization.Get("mailbox.action.claim");
		}
		if (mail.type == MailType.UserMessage)
		{
			this.button1Label.text = Localization.Get("mailbox.action.reply");
			this.button2Label.text = Localization.Get("mailbox.action.delete");
		}
		if (mail.type == MailType.ClanInvite)
		{
			this.button1Label.text = Localization.Get("mailbox.action.accept");
			this.button2Label.text = Localization.Get("mailbox.action.decline");
		}
		if (mail.type == MailType.ClanMessage)
		{
			this.button1Label.text = Localization.Get("mailbox.action.delete");
		}
		// Visibility depends only on whether an action was given. A label set above stays hidden
		// when its action is null.
		this.button1Container.gameObject.SetActive(this.action1 != null);
		this.button2Container.gameObject.SetActive(this.action2 != null);
		this.buttonsGrid.Reposition();
	}

	/// <summary>
	/// The green button forwards to the second action and the gold button to the first.
	/// </summary>
	public void OnGreenButtonClick()
	{
		if (this.action2 != null)
		{
			this.action2();
		}
	}

	public void OnGoldButtonClick()
	{
		if (this.action1 != null)
		{
			this.action1();
		}
	}
}
