/*
 * Renders an item offer in a shop slot, in the same way as the crew slot. Awake spawns an enlarged
 * item renderer, and SetData fills it and sets the name. For shop items, SetData looks through to
 * the contained item's parameters, so the discount action is found by that item's type. It then
 * computes full and discounted prices and colours the price the player would pay by whether they
 * can afford it. Clicking confirms through a popup and then buys, and success shows the purchased
 * item and count.
 */
using Tanks;
using UnityEngine;

public class ComponentShopItem : ComponentShopBase
{
    public UIWidget itemContainer;
    public GameObject itemPrefab;

    private ItemRenderer renderer;
    private UserAction action;

    public void Awake()
    {
        GameObject newItem = NGUITools.AddChild(itemContainer.gameObject, itemPrefab);
        renderer = newItem.GetComponent<ItemRenderer>();
        itemContainer.gameObject.BringForwardInParent(renderer.gameObject);
        renderer.transform.localScale = new Vector3(2, 2, 2);
    }

    public override void SetData(UserMarket item)
    {
        base.SetData(item);
        renderer.SetData(BonusType.Item, item.itemId, item.count);
        renderer.collider.enabled = false;
        renderer.SetSelected(false);

        ItemParameters itemParams;
        ItemService.Instance.GetItemParametersByItemId(item.itemId, out itemParams);

        // The title comes from the listed item's config, before any redirect below.
        itemNameLabel.text = Localization.Get("item.title." + itemParams.itemConfig.name);

        if (itemParams.type == UserItem.Type.ShopItem)
        {
            // A ShopItem wraps another item through its config param, and the wrapped item's type
            // decides which action kind to look up.
            ItemService.Instance.GetItemParametersByItemId(itemParams.itemConfig.param, out itemParams);
        }

        int curCost = (item.gold <= 0) ? item.money : item.gold;

        int discountCost = 0;
        // Actions.ActionsData maps the item type to the action kind, while the lookup still uses
        // the listed item's id and currency.
        action = Query.instance.GetUserActionByItem(Actions.ActionsData[itemParams.type], item.itemId, item.gold > 0);
        if(action != null)
        {
            discountContainer.gameObject.SetActive(true);
            // Rounded up. Example: 1000 at 15% gives 850, and 999 at 15% gives 849.15, shown as
            // 850.
            discountCost = Mathf.CeilToInt(curCost - curCost * (action.discount / 100.0f));
            itemCostLabel.color = discountColor;
            priceCenterTable.transform.localPosition = new Vector3(-157, -123, 0);
        }
        else
        {
            discountContainer.gameObject.SetActive(false);
            discountCost = curCost;
            priceCenterTable.transform.localPosition = new Vector3(-80, -123, 0);
        }
        // Re-lays out the price table after it has been moved and its contents changed.
        priceCenterTable.Reposition();
        System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo()
        {
            NumberGroupSeparator = " "
        };
        itemCostLabel.text = curCost.ToString("d", provider);
        discountLabel.text = discountCost.ToString("d", provider);
        resourceIcon.spriteName = (item.gold <= 0) ? "money" : "gold";

        bool haveMoney;
        if(item.gold > 0)
        {
            haveMoney = Query.instance.CurrentUser.gold >= discountCost;
        }
        else
        {
            haveMoney = Query.instance.CurrentUser.GetMoney() >= discountCost;
        }

        if(action == null)
        {
            itemCostLabel.color = haveMoney ? enoughMoneyColor : notEnoughMoneyColor;
        }
        else
        {
            discountLabel.color = haveMoney ? enoughMoneyColor : notEnoughMoneyColor;
        }
    }

    public void OnClick()
    {
        ShopPurchaseItemPopup.Show(item, action, () =>
        {
            ActionScreen.Show(Localization.Get("WAIT"));
            MarketService.Instance.BuyItemFromMarket(item, action == null ? 0 : action.discount, null, OnSuccess, OnError);
        });
    }

    protected override void OnSuccess(MarketService.BuyRequestResult result)
    {
        base.OnSuccess(result);
        // The listed item id and count are shown, not those of the wrapped item.
        ShopPurchaseComplete.ShowItem(item.itemId, item.count, Localization.Get("purchaseComplete.labelTitle"));
    }
}
