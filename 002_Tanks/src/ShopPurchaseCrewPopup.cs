/*
 * A confirmation popup for buying a crew. Awake creates one crew renderer. Show builds the popup
 * and defers UpdateData to the Init callback, and UpdateData works out the plain or discounted
 * price, shows the matching currency button and builds a preview crew from default crew data.
 * Buying runs the caller's callback, then closes.
 */
using System;
using Tanks;
using UnityEngine;

public class ShopPurchaseCrewPopup : UIMenu
{
    public UILabel priceLabel;
    public UIButton goldButton;
    public UIButton moneyButton;
    public UIWidget crewContainer;
    public UIWidget discountContainer;
    public UILabel oldPriceLabel;
    public GameObject crewPrefab;

    private HangarCrew itemRenderer;

    private Action onBuy;

    public void Awake()
    {   
        itemRenderer = NGUITools.AddChild(crewContainer.gameObject, crewPrefab).GetComponent<HangarCrew>();
        NGUIToolsExt.BringForwardInParent(crewContainer.gameObject, itemRenderer.gameObject);
    }

    public static void Show(UserMarket item, UserAction offer, Action onBuy)
    {
        var go = Create<UIRoot, ShopPurchaseCrewPopup>("GUI/popups/shop/component shop/popups/ShopPurchaseCrewPopup");
        var popup = go.GetComponent<ShopPurchaseCrewPopup>();
        popup.Init(() =>
        {
            popup.UpdateData(item, offer, onBuy);
        });
    }

    public void UpdateData(UserMarket item, UserAction offer, Action onBuy)
    {
        this.onBuy = onBuy;
        
        // A positive gold price wins over the money price.
        var itemCost = item.gold <= 0 ? item.money : item.gold;
        var discountCost = 0;

        if (offer != null)
        {
            oldPriceLabel.text = itemCost.ToString();
            discountContainer.gameObject.SetActive(true);
            // Discounted price rounds up: 1000 at 25% gives 750, and 999 at 25% gives 749.25,
            // shown as 750.
            discountCost = Mathf.CeilToInt((itemCost - itemCost * (offer.discount / 100f)));
            // The price label sits lower (-209 against -185) while the old price is shown above
            // it.
            priceLabel.transform.localPosition = new Vector3(60f, -209f, 0f);
        }
        else
        {
            priceLabel.transform.localPosition = new Vector3(60f, -185f, 0f);
            discountContainer.gameObject.SetActive(false);
            discountCost = itemCost;
        }
        priceLabel.text = discountCost.ToString();

        // Gold above 0 shows the gold button and gold of exactly 0 shows the money button;
        // negative gold shows neither.
        goldButton.gameObject.SetActive(item.gold > 0);
        moneyButton.gameObject.SetActive(item.gold == 0);

        var crewSkin = Query.instance.GetDefaultCrewByID(item.itemId);
        // The preview crew is built from the default crew record for the market item id, with
        // constant values for the remaining constructor arguments.
        UserCrew crew = new UserCrew(crewSkin.id, -1, crewSkin.id, 1, 0, 1, crewSkin.name, (int)crewSkin.side, crewSkin.eliteSkillId, crewSkin.skillId1, crewSkin.skillId2, crewSkin.skillId3, crewSkin.skillId4, crewSkin.skillId5, 1, 0, 0, 0, 0, 1);
        itemRenderer.SetCrew(crew);

        // The preview takes no input.
        itemRenderer.collider.enabled = false;
    }

    public void OnBuyClick()
    {
        // Without a buy callback the click does nothing and the popup stays open.
        if (onBuy != null)
        {
            onBuy();
            Close();
        }
    }
}
