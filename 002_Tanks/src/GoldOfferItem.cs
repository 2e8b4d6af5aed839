/*
 * Draws one gold-pack slot in the purchase list. SetData fills the name, icon, amount and price
 * from an Offer and switches to the bonus badge when a UserAction is passed. Once the Android
 * store inventory is loaded, the store's price for the offer name replaces the cost. OnClick calls
 * back the supplied selection action, Update centres the amount widget in its parent every frame,
 * and OnDestroy drops the texture references.
 */
using System;
using Tanks;
using UnityEngine;

public class GoldOfferItem : OfferItem
{
	public UILabel offerName;
	public UILabel amount;
	public UIWidget amountContainer;
	public UILabel costLabel;
	public UILabel labelBonusAmount;
	public UITexture offerIcon;
	public UISprite currencyIcon;
	public GameObject mostPopular;
	public GameObject bestOffer;
	public GameObject bonusOffer;
	public UILabel bonusOfferLabel;
    public UITexture background;

	Action onSelect;
	
	public void SetData(Offer offer, UserAction action, Action onSelect)
	{
		this.onSelect = onSelect;
		offerName.text = Localization.Get(offer.name);
		offerIcon.mainTexture = DLCManager.GetData<Texture>(offer.icon);
	    background.mainTexture = DLCManager.GetData<Texture>("purhcase_slot_01");

		// With an action, the bonus percentage is taken out of goodsNum: goodsNum 1250 with bonus
		// 25 gives 1250 / 125 * 100 = 1000.
		var amountInOffer = action == null ? (int)offer.goodsNum : (int)(offer.goodsNum / (100f + action.bonus) * 100f);
		amount.text = amountInOffer.ToString();
		costLabel.text = string.Empty + offer.cost;
        mostPopular.SetActive(offer.mostPopular && action == null);
        bestOffer.SetActive(offer.specialOffer && action == null);
		bonusOffer.SetActive(action != null);
		if (action != null)
		{
			bonusOfferLabel.text = string.Format(Localization.Get("goldMenu.specialOfferAmount"), 25);
		}
		else
		{
			labelBonusAmount.text = string.Empty;
		}
		if (!AndroidInAppPurchaseManager.Client.IsConnected)
			AndroidInAppPurchaseManager.Client.Connect();
		
		if (AndroidInAppPurchaseManager.Client.IsInventoryLoaded)
		{
			var parameters = AndroidInAppPurchaseManager.Client.Inventory.GetProductDetails(offer.name);
			if (parameters != null)
			{
				costLabel.text = parameters.Price.ToString();
			}
		}
	}

	public void OnClick()
	{
		if (onSelect != null) onSelect();
	}

	public void Update()
	{
		UIWidget parent = amountContainer.parent.GetComponent<UIWidget>();
		// The x offset is half the width difference, using integer division: a parent 200 wide and
		// a widget 151 wide give x = 24.
		amountContainer.transform.localPosition = new Vector3((parent.width - amountContainer.width)/2, amountContainer.transform.localPosition.y, 0);
	}

    public void OnDestroy()
    {
        offerIcon.mainTexture = null;
        background.mainTexture = null;
    }
}
