/*
 * Popup for sending a gift of money and parts to a clan member. Awake adds two non-selectable,
 * double-scaled item renderers to the reward grid. SetData, queued through Init, reads both
 * amounts from Settings, marks any the user cannot afford, shows the remaining daily attempts, and
 * disables the button if either amount is out of reach. The click sends the request and closes the
 * popup at once; costs are deducted in the success callback.
 */
using System;
using UnityEngine;

public class SendGiftPopup : UIMenu
{
	/// <summary>
	/// Remaining attempts are shown as this limit minus the attempts EventService reports as used.
	/// </summary>
	private const int giftsPerDay = 3;
	
	public UILabel titleLabel;
	public UIButton sendGiftButton;
	
	public UIGrid rewardContainer;
	public UILabel countLabel;
	public GameObject itemSentPRefab;
	private ItemRenderer moneySentRenderer;
	private ItemRenderer detailsSentRenderer;
	private int memberId;

	/// <summary>
	/// SetData fills these renderers, so they must exist before it runs.
	/// </summary>
	void Awake()
	{
		GameObject item = NGUITools.AddChild(rewardContainer.gameObject, itemSentPRefab);
		moneySentRenderer = item.GetComponent<ItemRenderer>();
		moneySentRenderer.SetSelectable(false);
		moneySentRenderer.transform.localScale = new Vector3(2,2,2);
				
		NGUIToolsExt.BringForwardInParent(rewardContainer.gameObject, moneySentRenderer.gameObject);
		
		item = NGUITools.AddChild(rewardContainer.gameObject, itemSentPRefab);
		detailsSentRenderer = item.GetComponent<ItemRenderer>();
		detailsSentRenderer.SetSelectable(false);
		detailsSentRenderer.transform.localScale = new Vector3(2,2,2);
		NGUIToolsExt.BringForwardInParent(rewardContainer.gameObject, detailsSentRenderer.gameObject);
		
		rewardContainer.Reposition();
	}

	public static SendGiftPopup Show(int memberId, string name)
	{
		GameObject go = Create<UIRoot, SendGiftPopup>("GUI/popups/clan/SendGiftPopup");
		SendGiftPopup instance = go.GetComponent<SendGiftPopup>();

		instance.Init(() => {
			instance.SetData(memberId, name);
		});

	
		return instance;
	}

	public void SetData(int memberId, string name)
	{
		this.memberId = memberId;
		titleLabel.text = String.Format(Localization.Get("sendGiftPopup.title"), name);
		
		// Both amounts are JSON numbers truncated to int.
		int moneyReward = (int)Settings.Get<JSONObject>(Def.SendGiftMoney).n;
		int detailsReward = (int)Settings.Get<JSONObject>(Def.SendGiftParts).n;
		
		moneySentRenderer.SetData(Tanks.BonusType.Money, 0, moneyReward);
		detailsSentRenderer.SetData(Tanks.BonusType.Parts, 0, detailsReward);
		
		moneySentRenderer.ShowLackItems(moneyReward > Query.instance.CurrentUser.GetMoney());
		detailsSentRenderer.ShowLackItems(detailsReward > Query.instance.CurrentUser.GetDetails());
		
		countLabel.text = String.Format(Localization.Get("sendGiftPopup.attempts"),
		                                SendGiftPopup.giftsPerDay - EventService.Instance.GetBonusAdsAttempt(Cell.BonusType.Gift),
		                                SendGiftPopup.giftsPerDay);
		
		 // The button stays enabled only when the user has at least both amounts.
		 sendGiftButton.enabled = (moneyReward <= Query.instance.CurrentUser.GetMoney() && detailsReward <= Query.instance.CurrentUser.GetDetails());
	}

	public void OnButtonClick()
	{
		ClanService.Instance.SendGift(memberId,
		                              () => {
			// Amounts are read again from Settings when the request succeeds rather than reused
			// from SetData.
			int moneyReward = (int)Settings.Get<JSONObject>(Def.SendGiftMoney).n;
			int detailsReward = (int)Settings.Get<JSONObject>(Def.SendGiftParts).n;
			
			FastPopup.Show(Localization.Get("SUCCESS"), string.Empty);
			Query.instance.CurrentUser.SpendMoney(moneyReward);
			Query.instance.CurrentUser.SpendDetails(detailsReward);
			Query.instance.MoneyChanged();
		});
		
		// The popup closes right after the request starts, without waiting for the reply.
		Close();
	}
}
