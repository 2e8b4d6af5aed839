/*
 * Popup shop with two tabs, gold packs and resource packs, that share one grid. Show creates the
 * popup and hands the tab set-up to Init. Each tab clears the grid, refreshes the balance header
 * and adds one slot per offer. A slot click leads to GoldItemSelected, a store purchase through
 * PaymentManager, or to ResourceItemSelected, which spends gold after a confirmation. After a
 * successful purchase, the header and every slot are refreshed. Index updates from the centring
 * component show or hide the scroll arrows.
 */
using System.Collections.Generic;
using Tanks;
using UnityEngine;


public class PurchaseMenu : UIMenu
{
	public GameObject goldOfferPrefab;
	public GameObject resourceOfferPrefab;

	public Color32 goldTitleBg;
	public Color32 normalTitleBg;
	public UISprite titleBg;

	public UISprite progressProductionPoints;
	public UILabel labelProductionPoints;
	public UILabel labelProductionPointsMax;
	public UISprite progressMoney;
	public UILabel labelMoney;
	public UILabel labelMoneyMax;
	public UILabel labelGold;
	public UIScrollView scrollView;
	public UIGrid grid;
	public FilterButtonsGroup tabFilterButtonsGroup;
	public FilterButton filterButtonGold;
	public FilterButton filterButtonResources;
	public UIButton buttonLeftArrow;
	public UIButton buttonRightArrow;
	public UISprite oneTimeOfferIcon;
	public GameObject hintSpawnPoint;
	public GameObject hintImage;
	UIMenu currentHint;

	/// <summary>
	/// Called by the close button just before the menu closes; may be null.
	/// </summary>
	System.Action onClose;

	public static PurchaseMenu Show(bool isGold = true, System.Action onClose = null)
	{
		var menuObj = Create<UIRoot, PurchaseMenu>("GUI/popups/purchase/PurchaseMenu");
		var instance = menuObj.GetComponent<PurchaseMenu>();
		instance.onClose = onClose;
		instance.Init(() => instance.SetData(isGold));

		return instance;
	}

	void SetData(bool isGold)
	{
		// Lets the centring component report the centred index, so the arrows follow scrolling.
		grid.GetComponent<UICenterOnChildExt>().onIndexUpdate += OnIndexUpdateInTable;
		if (isGold)
		{
			OnBtnClickShowGoldOffers();
			return;
		}
		OnBtnClickShowOtherOffers();
	}

	public void OnBtnClickClose()
	{
		if (onClose != null) onClose();
		Close();
	}

	public void OnBtnClickShowGoldOffers()
	{
		titleBg.color = goldTitleBg;
		tabFilterButtonsGroup.SetSelected(filterButtonGold);
		filterButtonGold.GetComponent<UIToggle>().value = true;
		// The shop offers are copied, or an empty list is used when none are loaded, and only gold
		// offers are kept.
		var offers = Query.instance.shopOffers != null ? new List<Offer>(Query.instance.shopOffers) : new List<Offer>();
		FillGoldOffers(offers.FindAll(offer => offer.gold == true));
	}

	public void OnBtnClickShowOtherOffers()
	{
		titleBg.color = normalTitleBg;
		tabFilterButtonsGroup.SetSelected(filterButtonResources);
		filterButtonResources.GetComponent<UIToggle>().value = true;
		var offers = Query.instance.ShopItems != null ? new List<Shop>(Query.instance.ShopItems) : new List<Shop>();
		FillResourceOffers(offers);
	}


	void FillGoldOffers(IList<Offer> offers)
	{
		UpdateCurrentWealthBalance();
		grid.transform.ClearUIGridOrTable();
		if (offers == null)
			return;

		var actions = Query.instance.userActions;
		// When there is a Gold user action, the whole tab switches to the discount set, and that
		// action is passed to every slot for its bonus display.
		UserAction action = actions.Find(ua => ua.offerType == Tanks.Actions.OfferType.Gold);
		bool isDiscountSpecialOffer = action != null;
		for (int i = 0; i < offers.Count; i++)
		{
			Offer offer = offers[i];
			// Bit 0 of mask must be set for an offer to be listed, so mask 3 is shown and mask 2
			// is skipped.
			if ((offer.mask & 1) != 1)
				continue;
			// The name suffix splits the offers: with a gold action, only names ending in
			// "discount" are shown; without one, only the others.
			if (isDiscountSpecialOffer && !offer.name.EndsWith("discount"))
				continue;
			if (!isDiscountSpecialOffer && offer.name.EndsWith("discount"))
				continue;
			var go = NGUITools.AddChild(grid.gameObject, goldOfferPrefab);
			// Slot names use the zero-padded source index, such as "slot007", so skipped offers
			// leave gaps in the numbering.
			go.name = "slot" + string.Format("{0:000}", i);
			go.GetComponent<GoldOfferItem>().SetData(offer, action, () => GoldItemSelected(offer));
		}
		oneTimeOfferIcon.gameObject.SetActive(isDiscountSpecialOffer);
		grid.onReposition = scrollView.ResetPosition;
		grid.Reposition();
		// The arrows are set as if the first slot were centred.
		OnIndexUpdateInTable(0, grid.transform.childCount);
	}

	void FillResourceOffers(IList<Shop> offers)
	{
		UpdateCurrentWealthBalance();
		grid.transform.ClearUIGridOrTable();
		if (offers == null)
			return;

		var actions = Query.instance.userActions;
		for (int i = 0; i < offers.Count; i++)
		{
			var offer = offers[i];
			// ProductionPoints packs take the first Parts action, and all other shop types take
			// the first Money action.
			var action = actions.Find(ua => offer.type == ShopType.ProductionPoints ? ua.offerType == Tanks.Actions.OfferType.Parts : ua.offerType == Tanks.Actions.OfferType.Money);
			bool isSpecialOffer = action != null;
			offer.useSpecial = isSpecialOffer;
			// The discount is a percentage off price: price 40 with discount 25 gives 40 * 0.75 =
			// 30. Without an action, specialPrice is 0.
			offer.specialPrice = !isSpecialOffer ? 0d : offer.price * (1d - action.discount / 100d);
			var go = NGUITools.AddChild(grid.gameObject, resourceOfferPrefab);
			go.name = "slot" + string.Format("{0:000}", i);
			go.GetComponent<ResourceOfferItem>().SetData(offer, () => ResourceItemSelected(offer));
		}
		grid.onReposition = scrollView.ResetPosition;
		grid.Reposition();
		oneTimeOfferIcon.gameObject.SetActive(false);
		OnIndexUpdateInTable(0, grid.transform.childCount);
	}

	void UpdateCurrentWealthBalance()
	{
		User user = Query.instance.CurrentUser;
		float max = Query.instance.LimitDetails;
		float maxGold = Query.instance.LimitMoney;
		labelProductionPoints.text = string.Empty + Mathf.RoundToInt(user.GetDetails());
		labelMoney.text = string.Empty + Mathf.RoundToInt(user.GetMoney());
		labelGold.text = string.Empty + Mathf.RoundToInt(user.gold);
		string limitBaage = Localization.Get("goldMenu.labelMaxParam");
		labelProductionPointsMax.text = string.Format(limitBaage, max);
		labelMoneyMax.text = string.Format(limitBaage, maxGold);

		// Each bar is scaled by balance over limit, capped at 1: 750 of 1000 gives 0.75, and 1200
		// of 1000 gives 1.
		progressProductionPoints.transform.localScale = new Vector3(Mathf.Min(1, user.GetDetails() / max), 1, 1);
		progressMoney.transform.localScale = new Vector3(Mathf.Min(1, user.GetMoney() / maxGold), 1, 1);
	}

	void UpdateOffers()
	{
		for (int i = 0; i < grid.transform.childCount; i++)
		{
			Transform child = grid.transform.GetChild(i);
			// Every grid child needs an OfferItem, because Refresh is called without a null check.
			OfferItem item = child.GetComponent<OfferItem>();
			item.Refresh();
		}
	}

	void GoldItemSelected(Offer offer)
	{
		if (PaymentManager.IsProcessing)
			return;
		PaymentManager.BuyItem(offer.name, null,
			result => 
			{
				UpdateCurrentWealthBalance();
				UpdateOffers();
				// Discount packs are split into base and bonus using the first non-beginner action
				// that contains a Purchase item: goodsNum 1250 with bonus 25 shows 1000 base and
				// 250 bonus.
				if (offer.name.EndsWith("discount"))
				{
					var specialAction = Query.instance.userActions.Find(ua => (ua.name != PaymentManager.BEGINNER && ua.itemTypes.Contains(ItemType.Purchase)));
					int count = specialAction == null ? (int)offer.goodsNum : (int)((float)offer.goodsNum / (100f + specialAction.bonus) * 100f);
					ShopPurchaseComplete.ShowGold(count, (int)offer.goodsNum - count, Localization.Get("purchaseComplete.labelTitle"));
				}
				else
				{
					ShopPurchaseComplete.ShowResource(BonusType.Gold, (int)offer.goodsNum, Localization.Get("purchaseComplete.labelTitle"));
				}
				ActionScreen.Hide();
			},
			r =>
			{
				AndroidMessage.Create("Error", "Purchase fail");
				Debug.Log("purchase fail");
				ActionScreen.Hide();
			});
	}

	void ResourceItemSelected(Shop offer)
	{
		User user = Query.instance.CurrentUser;
		int cost = offer.GetPrice();
		if (user.gold < cost)
		{
			// With too little gold, the dialog's callback opens the gold tab.
			DialogScreen.Show(string.Format(Localization.Get("ERRINSUFFICIENTRESOURCES_PARAM"), Query.instance.PreparePriceDataStringParameters(cost, 0)),
				Localization.Get("ACTION"), () => OnBtnClickShowGoldOffers(), null, Localization.Get("YES"), Localization.Get("NO"));
			return;
		}
		string rightButton = Localization.Get("YES");
		DialogScreen.Show(Localization.Get("goldMenu.labelWantBuyResources"), Localization.Get("ACTION"), delegate()
		{
			// Callbacks in order: one shows the wait screen, one gets an error key (empty on
			// success), and one opens the gold tab.
			Query.instance.BuyShopItem(offer, 
				() => ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty),
				(messageKey) =>
				{
					ActionScreen.Hide();
					// A non-empty key means failure; its message is shown instead of the
					// completion screen.
					if (!string.IsNullOrEmpty(messageKey))
					{
						DialogScreen.ShowInfo(Localization.Get(messageKey));
						return;
					}
					UpdateCurrentWealthBalance();
					UpdateOffers();
					ShopPurchaseComplete.ShowResource(offer.type == ShopType.ProductionPoints ? BonusType.DP: BonusType.Gold, 
						offer.GetNumber(), Localization.Get("purchaseComplete.labelTitle"));
				},
				() => OnBtnClickShowGoldOffers());
		}, null, rightButton, Localization.Get("NO"));
	}

	void OnIndexUpdateInTable(int index, int size)
	{
		var centerScript = grid.GetComponent<UICenterOnChildExt>();
		// The last centrable index leaves out rightConstraint slots at the end: 6 children with
		// rightConstraint 1 give 4.
		int lastIndex = grid.GetChildList().Count - 1 - centerScript.rightConstraint;
		buttonLeftArrow.gameObject.SetActive(index > centerScript.leftConstraint);
		// The right arrow also needs lastIndex above 1.
		buttonRightArrow.gameObject.SetActive(index < lastIndex && lastIndex > 1);
	}

	public void OnOneTimeMedalClick()
	{
		if (currentHint != null)
			currentHint.Close();

		// Shows the hint with a fresh copy of hintImage, anchored at hintSpawnPoint.
		HintMenuWithImage.Show(hintSpawnPoint, Localization.Get("goldMenu.oneTimeOfferHintTitle"), Localization.Get("goldMenu.oneTimeOfferHintText"), null, 5f, 340, Instantiate(hintImage) as GameObject);
	}
}
