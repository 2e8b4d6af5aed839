/*
 * A component-shop slot that sells one power-up item. Awake creates one item renderer, and every
 * later SetData call reuses it. SetData resolves the market item to its power-up to show the tier.
 * It then works out the plain or discounted price and colors it by whether the user can afford it.
 * OnClick opens the purchase popup, and only that popup's confirm callback starts the market
 * purchase; OnSuccess then opens the purchase-complete popup.
 */
using Tanks;
using UnityEngine;



public class ComponentShopPowerUp : ComponentShopBase
{
    public UIWidget itemContainer;
    public GameObject itemPrefab;
    public UILabel tierLabel;
    public UIWidget tierContainer;

    /// <summary>
    /// Created once in Awake, so SetData can run before it only if Awake has already happened.
    /// </summary>
    private ItemRenderer renderer;

    private UserAction action;

    public void Awake()
    {   
        // The renderer is a child of itemContainer, drawn at twice its prefab scale.
        renderer = NGUITools.AddChild(itemContainer.gameObject, itemPrefab).GetComponent<ItemRenderer>();
        NGUIToolsExt.BringForwardInParent(itemContainer.gameObject, renderer.gameObject);
        renderer.transform.localScale = new Vector3(2f, 2f, 2f);
    }

    public override void SetData(UserMarket item)
    {
        base.SetData(item);
        tierContainer.gameObject.SetActive(true);

        // Disabling the collider and clearing selection keep the preview from reacting like a
        // selectable inventory item.
        renderer.SetData(BonusType.Item, item.itemId, item.count);
        renderer.collider.enabled = false;
        renderer.SetSelected(false);

        ItemParameters itemParameters;
        // The first lookup gives the market item's own title. The second replaces itemParameters
        // with the item named by its config's param, whose customId is the power-up id and whose
        // type picks the discount action.
        ItemService.Instance.GetItemParametersByItemId(item.itemId, out itemParameters);
        itemNameLabel.text = Localization.Get("item.title." + itemParameters.itemConfig.name);
        ItemService.Instance.GetItemParametersByItemId(itemParameters.itemConfig.param, out itemParameters);

        var powerUp = Query.instance.GetPowerUp(itemParameters.itemConfig.customId);
        tierLabel.text = Heap.romanTierSymbols[powerUp.tier];
        // A positive gold price wins; otherwise the money price is used, and the same choice later
        // picks the icon and the balance checked.
        var itemCost = item.gold <= 0 ? item.money : item.gold;

        var discountCost = 0;

        // The last argument tells the lookup whether the price is in gold.
        action = Query.instance.GetUserActionByItem(Actions.ActionsData[itemParameters.type], item.itemId, item.gold > 0);

        if (action != null)
        {
            discountContainer.gameObject.SetActive(true);
            // Discounted price rounds up: cost 250 at 15% gives 250 - 37.5 = 212.5, shown as 213.
            discountCost = Mathf.CeilToInt((itemCost - itemCost * (action.discount / 100f)));
            itemCostLabel.color = discountColor;
            // The price table shifts left when the discount container is shown, and back to -80
            // without it, before Reposition re-lays it out.
            priceCenterTable.transform.localPosition = new Vector3(-157f, -123f, 0f);
        }
        else
        {
            discountContainer.gameObject.SetActive(false);
            discountCost = itemCost;
            priceCenterTable.transform.localPosition = new Vector3(-80f, -123f, 0f);
        }
        priceCenterTable.Reposition();

        var numberFormatInfo = new System.Globalization.NumberFormatInfo
        {
            NumberGroupSeparator = " "
        };
        itemCostLabel.text = itemCost.ToString("d", numberFormatInfo);
        discountLabel.text = discountCost.ToString("d", numberFormatInfo);
        resourceIcon.spriteName = item.gold <= 0 ? "money" : "gold";

        // Affordability is checked against the discounted cost, in the same currency as the price.
        bool hasMoney;
        if (item.gold > 0)
        {
            hasMoney = Query.instance.CurrentUser.gold >= discountCost;
        }
        else
        {
            hasMoney = Query.instance.CurrentUser.GetMoney() >= discountCost;
        }

        // Only the label holding the price actually charged gets the enough/not-enough color; with
        // a discount that is discountLabel.
        if (action == null)
        {
            itemCostLabel.color = !hasMoney ? notEnoughMoneyColor : enoughMoneyColor;
        }
        else
        {
            discountLabel.color = !hasMoney ? notEnoughMoneyColor : enoughMoneyColor;
        }
    }

    public void OnClick()
    {
        // The purchase request is sent only from the popup's buy callback, with discount 0 when no
        // action applies.
        ShopPurchaseItemPopup.Show(item, action, () =>
        {
            ActionScreen.Show(Localization.Get("WAIT"), "", "");
            MarketService.Instance.BuyItemFromMarket(item, action == null ? 0 : action.discount, null, OnSuccess, OnError);
        });
    }

    protected override void OnSuccess(MarketService.BuyRequestResult result)
    {
        base.OnSuccess(result);
        var powerUp = Query.instance.GetPowerUp(item.itemId);
        ShopPurchaseComplete.ShowItem(item.itemId, item.count, Localization.Get("purchaseComplete.labelTitle"));
    }

    public override void SetLocked(int level)
    {
        // The tier is hidden for locked slots; SetData turns it back on.
        tierContainer.gameObject.SetActive(false);
        base.SetLocked(level);
    }
}
