/*
 * Panel for trading a quantity of the current item for a chosen component of the same tier.
 * SetData must run first: it clears the target, resets the amount and step, shows the price from
 * settings and rebuilds the grid of candidate components. The plus and minus buttons change the
 * amount. Clicking a component records it as the target. The exchange button passes the target id
 * and amount to the callback given to SetData.
 */
using System;

using UnityEngine;

public class ComponentExchangeContainer : MonoBehaviour
{

    public UILabel priceLabel;
    public UIGrid componentGrid;
    public UILabel amountLabel;
    public UIButton plusButton;
    public UIButton minusButton;
    public ItemRenderer itemPrefab;
    UserItem item;
    Action onBackClick;
    Action<int, int> onExchangeClick;
    int amount;
    int targetItemId;
    int counter;

    public void SetData(UserItem item, Action onBackClick, Action<int, int> onExchangeClick)
    {
        // -1 means no target is chosen, and OnExchangeClick shows an error until a grid item is
        // clicked.
        targetItemId = -1;
        this.item = item;
        this.onBackClick = onBackClick;
        this.onExchangeClick = onExchangeClick;

        amount = 1;
        counter = 1;
        amountLabel.text = amount.ToString();
        priceLabel.text = Settings.Get<JSONObject>(Def.ExchangeComponentPrice).n.ToString();
        PopulateComponentList();

    }

    void PopulateComponentList()
    {
        UIUtility.ClearUIGridOrTable(componentGrid.transform);
        ItemParameters itemParameters;

        // If the item has no parameters, the grid stays empty.
        if (!ItemService.Instance.GetItemParametersByItemId(item.itemId, out itemParameters))return;
        int tier = itemParameters.itemConfig.tier;

        var items = Query.instance.itemSettings;

        foreach (ItemParameters itemSettings in items.Values)
        {
            // Lists only evolve parts of the same tier, leaving out the item being exchanged.
            if(itemSettings.type!= global::UserItem.Type.EvolvePart || itemSettings.itemConfig.tier!=tier ||itemSettings.itemConfig.id ==item.itemId)
            {
                continue;
            }

            GameObject goItem = NGUITools.AddChild(componentGrid.gameObject, itemPrefab.gameObject);
            
            UserItem UserItem = ItemService.Instance.GetUserItemByItemId(itemSettings.itemConfig.id);

            // Each click closure captures this per-iteration copy of the id.
            int localId = itemSettings.itemConfig.id;
            goItem.GetComponent<ItemRenderer>().SetData(Tanks.BonusType.Item, itemSettings.itemConfig.id, UserItem!=null?UserItem.amount:0, () =>
            {
                OnItemSelect(localId);
            });

            NGUIToolsExt.BringForwardInParent(componentGrid.gameObject, goItem);
        }

        componentGrid.Reposition();
    }

    void OnItemSelect(int itemId)
    {
        targetItemId = itemId;
    }

    public void OnPlusClick()
    {
        // The step grows with the amount, as amount / 10 clamped to 1..50, and the total is
        // clamped to 1..min(owned, 10000). For example, the step stays 1 until the amount reaches
        // 20, and at 35 the next step is 3.
        amount +=counter;
        amount = Mathf.Clamp(amount, 1, Math.Min( item.amount,10000));
        amountLabel.text = string.Empty+amount;
        counter = Mathf.Clamp(amount/10,1,50);
    }

    public void OnMinusClick()
    {
        // Minus always steps by one and does not go below 1.
        amount = Mathf.Max(amount -= 1, 1);
        amountLabel.text = string.Empty+amount;
    }

    public void OnBackClick()
    {
        if (onBackClick != null)onBackClick();
    }

    public void OnExchangeClick()
    {
        // Resets the plus step even when no target is selected.
        counter = 1;
        if(targetItemId == -1)
        {
            DialogScreen.ShowInfo(Localization.Get("ERRITEMID"));
            return;
        }
        if (onExchangeClick != null) onExchangeClick(targetItemId, amount);
    }
}
