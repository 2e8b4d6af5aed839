/*
 * Draws one resource-pack slot that is bought with gold. SetData fills labels from a Shop entry,
 * with a struck-through old price when a special price applies. When the pack would exceed the
 * user's remaining storage, the amount turns red and a block overlay appears. Refresh checks the
 * room again after purchases. OnClick forwards to the selection callback, and OnBlockClick shows
 * the limit dialog.
 */
using System;
using Tanks;
using UnityEngine;

public class ResourceOfferItem : OfferItem
{
	public UILabel offerName;
	public UILabel amount;
	public UILabel costLabel;
    public UILabel labelOldPrice;
    public UITexture offerIcon;
    public UISprite currencyIcon;
	public GameObject mostPopular;
    public GameObject bestOffer;
	public GameObject block;
    public UITexture background;
	Shop offer;
	Action onSelect;

	public void SetData(Shop offer, Action onSelect)
	{
		this.offer = offer;
		this.onSelect = onSelect;
		offerName.text = Localization.Get(offer.name);
        offerIcon.mainTexture = DLCManager.GetData<Texture>(offer.icon);
        background.mainTexture = DLCManager.GetData<Texture>("purhcase_slot_02");
		amount.text = string.Empty + offer.GetNumber();
		mostPopular.SetActive(offer.mostPopular);
		costLabel.text = string.Empty + offer.GetPrice();
		currencyIcon.spriteName = GetIcon(offer);
		labelOldPrice.gameObject.SetActive(offer.useSpecial);
		// The old price is GetNumber() times price, rounded up, inside NGUI strike tags: 300 *
		// 0.125 = 37.5 gives "[s]38[/s]".
		labelOldPrice.text = !offer.useSpecial ? string.Empty : string.Format("[s]{0}[/s]", Math.Ceiling(offer.GetNumber() * offer.price));
        bestOffer.SetActive(offer.specialOffer);
		UpdateCanBuy(offer);
	}

	void UpdateCanBuy(Shop offer)
	{
		bool canBuy = CanBuy(offer);
		amount.color = canBuy ? Color.white : Color.red;
		block.SetActive(!canBuy);
	}
	
	string GetIcon(Shop offer)
	{
		switch (offer.type)
		{
			case ShopType.Money:
				return "money";
			case ShopType.ProductionPoints:
				return "production_01";
			default:
				return string.Empty;
		}
	}

	bool CanBuy(Shop offer)
	{
		var user = Query.instance.CurrentUser;
		switch (offer.type)
		{
			case ShopType.ProductionPoints:
				// The whole pack must fit under the limit: with limit 1000 and 800 held, a pack of
				// 250 is refused and a pack of 200 is allowed.
				return offer.GetNumber() <= (Query.instance.LimitDetails - user.GetDetails());
			case ShopType.Money:
				return offer.GetNumber() <= (Query.instance.LimitMoney - user.GetMoney());
			default:
				// Other shop types are never buyable, so they always show the block.
				return false;
		}
	}

	public override void Refresh()
	{
		UpdateCanBuy(offer);
	}

	public void OnClick()
	{
		if (onSelect != null) onSelect();
	}

	public void OnBlockClick()
	{
		DialogScreen.ShowInfo(Localization.Get("purchaseMenu.limitResourcesText"), Localization.Get("purchaseMenu.limitResourcesTitle"));
	}

    public void OnDestroy()
    {
        offerIcon.mainTexture = null;
        background.mainTexture = null;
    }
}
