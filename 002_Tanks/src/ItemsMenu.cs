/*
 * Inventory popup that lists the user's items in a grid and shows details of the selected one in a
 * right panel, where it can be used, sold or exchanged. Show creates the menu and passes SetData
 * to Init. Awake builds the preview renderer, maps use-handler types to follow-up actions and
 * subscribes Refresh to bag changes, so the grid is rebuilt with the same selection kept. The
 * button handlers all share the selection state (item, parameters, grid cell, amount), which
 * SetData, OnSelectItem and OnDeselectItem reset. Server replies arrive in callbacks that either
 * update the shown amounts or rebuild the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tanks;
using UnityEngine;

public class ItemsMenu : UIMenu
{
    /// <summary>
    /// Four columns per row, and a page of at least 16 cells (four full rows) padded with
    /// placeholders.
    /// </summary>
    const int ItemsPerLine = 4;
    const int ItemsCountPerPage = 16;
    public GameObject itemPrefab;
    public GameObject itemBonusPrefab;
    public UIWidget normalContainer;
    public ComponentExchangeContainer exchangeContainer;

    public GameObject rightPanel;
    public UIScrollView itemBonusDescriptionSrollView;
    public UILabel labelItemBonusDescription;
    public UILabel labelItemPrice;
    public UIWidget itemRendererContainer;
    public UIScrollView itemBonusSrollView;
    public UIGrid itemBonusGrid;
    public UIScrollView itemsScrollView;
    public UIGrid itemsGrid;
    public UIButton btnUse;
    public UIButton btnSell;
    public UIButton btnExchange;
    public UILabel labelAmount;
    public UIGrid buttonsGrid;

    private UserItem selectedUserItem;
    private ItemParameters selectedItemParameters;
    /// <summary>
    /// Large preview renderer in the right panel, separate from the renderers in the grid cells.
    /// </summary>
    private ItemRenderer itemRenderer;
    /// <summary>
    /// Maps the type of an on-use handler to the action run with that handler's result after a
    /// successful use.
    /// </summary>
    private readonly Dictionary<Type, Action<object>> itemAfterUserHandlers = new Dictionary<Type, Action<object>>();
    /// <summary>
    /// Grid cell of the current selection, kept so its amount can be updated without rebuilding the
    /// grid.
    /// </summary>
    private ItemRenderer selectedItemRenderer;
    private Action onClose;
    /// <summary>
    /// Quantity to sell; reset to 1 whenever the selection changes or an action completes.
    /// </summary>
    int amount = 1;

    public static ItemsMenu Show(Action onClose = null)
    {
        GameObject go = Create<UIRoot, ItemsMenu>("GUI/popups/items/ItemsMenu", Vector4.zero, true);
        ItemsMenu instance = go.GetComponent<ItemsMenu>();
        instance.onClose = onClose;
        instance.Init(() => instance.SetData());
        return instance;
    }

    void Awake()
    {
        // Created once; later selections only call SetData on it.
        GameObject goItemRender = NGUITools.AddChild(itemRendererContainer.gameObject, itemPrefab);
        itemRenderer = goItemRender.GetComponent<ItemRenderer>();
        NGUIToolsExt.BringForwardInParent(itemRendererContainer.gameObject, goItemRender);

        itemAfterUserHandlers.Add(typeof(ChestOnUseItemHandler), OnUseChest);
        itemAfterUserHandlers.Add(typeof(OrderItemOnUseItemHandler), OnUseOrder);

        // Removed in OnDestroy so a destroyed menu is not refreshed.
        Query.onItemsBagChanged += Refresh;
    }

    void OnDestroy()
    {
        Query.onItemsBagChanged -= Refresh;
    }

    /// <summary>
    /// Rebuilds the grid and clears the selection, then reselects the item whose id equals
    /// selectedItemId; Refresh uses this to restore the previous selection.
    /// </summary>
    void SetData(int selectedItemId = 0)
    {
        normalContainer.gameObject.SetActive(true);
        exchangeContainer.gameObject.SetActive(false);
        UIUtility.ClearUIGridOrTable(itemsGrid.transform);
        selectedUserItem = null;
        selectedItemParameters = null;
        amount = 1;
        rightPanel.SetActive(false);
        labelAmount.text = string.Empty + amount;
		
		// A null item dictionary is treated as empty, so placeholders still fill the page.
		var userItems = Query.instance.userItems ?? new Dictionary<int, UserItem>();

        foreach (KeyValuePair<int, UserItem> pair in userItems)
        {
            UserItem userItem = pair.Value;
            GameObject goItem = NGUITools.AddChild(itemsGrid.gameObject, itemPrefab);
            ItemRenderer itemRenderer = goItem.GetComponent<ItemRenderer>();
            // userItem and itemRenderer belong to this iteration, so each click handler selects
            // its own cell.
            itemRenderer.SetData(Tanks.BonusType.Item, userItem.itemId, userItem.amount, () => { OnSelectItem(userItem, itemRenderer); });
            itemRenderer.gameObject.AddComponent<UIDragScrollView>();

            if (userItem.id == selectedItemId)
            {
                OnSelectItem(userItem, itemRenderer);
                itemRenderer.SetSelected(true);
            }
        }

        // With 5 items, 11 placeholders fill the 16-cell page. With 18 items, (4 - 18 % 4) % 4 = 2
        // fill the last row. With 20 items, the outer % 4 turns 4 into 0.
        int placeholdersCount = userItems.Count <= ItemsCountPerPage
            ? ItemsCountPerPage - userItems.Count
            : (ItemsPerLine - (userItems.Count % ItemsPerLine)) % ItemsPerLine;
        for (int i = 0; i < placeholdersCount; i++)
        {
            GameObject goItem = NGUITools.AddChild(itemsGrid.gameObject, itemPrefab);
            // Placeholder cells hold no item, and clicking one clears the selection.
            goItem.GetComponent<ItemRenderer>().SetData(Tanks.BonusType.None, 0, 0, OnDeselectItem);
        }


        // The scroll view returns to its start after the grid lays out.
        itemsGrid.onReposition = itemsScrollView.ResetPosition;
        itemsGrid.Reposition();
    }

    /// <summary>
    /// Needs an item to be selected, since it reads the selected parameters. It lowers the quantity
    /// by one (not below 1) and updates the total price.
    /// </summary>
    public void OnBtnClickRemoveAmount()
    {
        Debug.Log("OnBtnClickRemoveAmount");
        amount = Mathf.Max(amount -= 1, 1);
        labelAmount.text = string.Empty + amount;
        labelItemPrice.text = string.Empty + (selectedItemParameters.itemConfig.price*amount);
        // Use is enabled only at quantity 1 and only for items that have on-use handlers.
        btnUse.isEnabled = amount == 1 && selectedItemParameters.ListOnUseHandlers().Count > 0;
    }

    public void OnBtnClickAddAmount()
    {
        Debug.Log("OnBtnClickAddAmount");
        // Raises the quantity by one, capped at the owned amount.
        amount = Mathf.Min(amount += 1, selectedUserItem.amount);
        labelAmount.text = string.Empty +amount;
        labelItemPrice.text = string.Empty + (selectedItemParameters.itemConfig.price * amount);
        btnUse.isEnabled = amount == 1 && selectedItemParameters.ListOnUseHandlers().Count > 0;
    }

    public void OnBtnClickSellItem()
    {
        Debug.Log("OnBtnClickSellItem!");
        if (selectedUserItem == null)
        {
            DialogScreen.ShowInfo(Localization.Get("itemsMenu.errorItemNotSelected"));
            return;
        }

        User user = Query.instance.CurrentUser;
        // Computed before confirmation, so the money-limit check uses the value of the full
        // quantity.
        int price = selectedItemParameters.itemConfig.price * amount;

        // The sale request, which runs at once or after the player confirms the money-limit
        // dialog.
        Action sellAction = delegate
        {
            ActionScreen.Show(Localization.Get("LOAD"), string.Empty, string.Empty);
            ItemService.Instance.SellItem(user, selectedUserItem, amount, null, result =>
            {
                amount = 1;
                labelAmount.text = string.Empty+amount; 
                labelItemPrice.text = string.Empty + (selectedItemParameters.itemConfig.price * amount);
                btnUse.isEnabled = amount == 1 && selectedItemParameters.ListOnUseHandlers().Count > 0;
                // If the stack is gone, the grid is rebuilt and the selection cleared. Otherwise
                // the preview and the grid cell both show the new amount.
                if (selectedUserItem.amount <= 0) SetData();
                else { itemRenderer.SetAmount(selectedUserItem.amount); selectedItemRenderer.SetAmount(selectedUserItem.amount); }
                ActionScreen.Hide();
                FastPopup.Show(Localization.Get("itemsMenu.itemSoldOk"));
            }, result =>
            {
                ActionScreen.Hide();
                DialogScreen.ShowInfo(Localization.Get(result.ErrorKey));
            });
        };

        // If the sale would go past the user's money limit, the player is warned and must confirm
        // before selling.
        if (!user.CanAddMoney(price))
            MissionResourceLimitDialog.Show(Localization.Get("fullStoragePopup.title"), Localization.Get("itemsMenu.errorMoneyLimit"), Localization.Get("itemsMenu.errorMoneyLose"), Localization.Get("YES"), Localization.Get("NO"), sellAction);
        else sellAction();
    }

    public void OnBtnClickUseItem()
    {
        Debug.Log("OnBtnClickUseItem!");
        if (selectedUserItem == null)
        {
            DialogScreen.ShowInfo(Localization.Get("itemsMenu.errorItemNotSelected"));
            return;
        }

        ActionScreen.Show(Localization.Get("LOAD"), string.Empty, string.Empty);
        // Sends no quantity, unlike SellItem. On success, the callback gets a result for each
        // handler.
        ItemService.Instance.UseItem(Query.instance.CurrentUser, selectedUserItem, null, (requestResult, handlersResult) =>
        {
            amount = 1;
            labelAmount.text = string.Empty + amount;
            labelItemPrice.text = string.Empty + (selectedItemParameters.itemConfig.price * amount);
            if (selectedUserItem.amount <= 0) SetData();
            else { itemRenderer.SetAmount(selectedUserItem.amount); selectedItemRenderer.SetAmount(selectedUserItem.amount); }
            ActionScreen.Hide();
            // Handler results trigger follow-up screens such as chest rewards; without any, a
            // plain success popup is shown.
            if (handlersResult != null && handlersResult.Count > 0)
                ProcessItemAfterUserHandlers(handlersResult);
            else
                FastPopup.Show(Localization.Get("itemsMenu.itemUsedOk"));
        }, result =>
        {
            ActionScreen.Hide();
            DialogScreen.ShowInfo(Localization.Get(result.ErrorKey));
        });
    }

    public void OnBtnClickExchange()
    {
        exchangeContainer.gameObject.SetActive(true);
        normalContainer.gameObject.SetActive(false);
        // Switches to the exchange panel for the selected item. The callbacks either return to the
        // normal panel or send the exchange.
        exchangeContainer.SetData(selectedUserItem, OnBackClickCallback, OnItemExchangeCallback);
    }

    public void OnBtnClickClose()
    {
        Debug.Log("OnBtnClickClose!");
        // The close callback runs through ProcessAction before the menu closes.
        ProcessAction(onClose);
        Close();
    }

    /// <summary>
    /// Fills the right panel for the chosen item with its description, the price for quantity 1 and
    /// a bonus list, and sets which buttons are shown and enabled.
    /// </summary>
    void OnSelectItem(UserItem userItem, ItemRenderer itemRenderer)
    {
        normalContainer.gameObject.SetActive(true);
        exchangeContainer.gameObject.SetActive(false);
        UIUtility.ClearUIGridOrTable(itemBonusGrid.transform);
        ItemParameters itemParameters;
        ItemService.Instance.GetItemParametersByItemId(userItem.itemId, out itemParameters);

        rightPanel.SetActive(true);
        selectedUserItem = userItem;
        selectedItemParameters = itemParameters;
        selectedItemRenderer = itemRenderer;
        amount = 1;
        labelAmount.text = string.Empty+amount;
        this.itemRenderer.SetData(Tanks.BonusType.Item, userItem.itemId, userItem.amount, null);
        // Power-ups take their description from their presentation; other items use a localized
        // key built from the config name.
        if(itemParameters.type == UserItem.Type.PowerUp)
        {
            Tanks.PowerUp powerUp = Query.instance.GetPowerUp(ItemService.Instance.GetItemCustomIdByUserItem(userItem));
            labelItemBonusDescription.text = PowerUpPresentation.Get(powerUp.type).GetDescription(powerUp);
        }
        else
        {
            labelItemBonusDescription.text = Localization.Get("item.descr." + itemParameters.itemConfig.name);
        }
        itemBonusDescriptionSrollView.ResetPosition();
        labelItemPrice.text = string.Empty+(itemParameters.itemConfig.price*amount);

        if (itemParameters.ListOnUseHandlers().Count > 0)
        {
            foreach (IOnUseItemHandler onUseItemHandler in itemParameters.ListOnUseHandlers())
            {
                foreach (Bonus bonus in onUseItemHandler.ListBonus())
                {
                    // Bonuses with an amount of zero or less are not listed.
                    if (bonus.num <= 0) continue;
                    GameObject goItemBonus = NGUITools.AddChild(itemBonusGrid.gameObject, itemBonusPrefab);
                    goItemBonus.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                    goItemBonus.GetComponent<ItemBonusRenderer>().SetData(itemParameters, bonus);
                }
            }
        }
        else
        {
            // Items without on-use handlers get one line naming their action. Construction items
            // also get a second line: either the instant-construction text or a duration made from
            // param in minutes (param 30 gives 1800 seconds).
            bool instantConstructionItem = itemParameters.itemConfig.param >= ItemHelper.InstantConstruction;
            GameObject goItemBonus = NGUITools.AddChild(itemBonusGrid.gameObject, itemBonusPrefab);
            goItemBonus.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            goItemBonus.GetComponent<ItemBonusRenderer>().SetData(Localization.Get("item.action." + itemParameters.type), string.Empty + itemParameters.type);
            if(itemParameters.type == UserItem.Type.Construction)
            {
                GameObject goItemBonus2 = NGUITools.AddChild(itemBonusGrid.gameObject, itemBonusPrefab);
                goItemBonus2.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                goItemBonus2.GetComponent<ItemBonusRenderer>().SetData(instantConstructionItem? Localization.Get("item.onRequired.InstantConstruction"): Localization.Get("item.onRequired." + itemParameters.type),
                    Localization.Get("item.onRequired.image." + itemParameters.type),
                    !instantConstructionItem && itemParameters.type != UserItem.Type.EvolvePart ? Utility.TimeUtility.FormatSingleTime(itemParameters.itemConfig.param * 60) : string.Empty);
            }
        }

        itemBonusGrid.onReposition = itemBonusSrollView.ResetPosition;
        itemBonusGrid.Reposition();

        // Evolve parts cannot be used, and only tier-1 evolve parts can be exchanged. Use needs
        // on-use handlers, and Sell needs a positive price.
        btnUse.gameObject.SetActive(!(itemParameters.type == UserItem.Type.EvolvePart));
        btnExchange.gameObject.SetActive(itemParameters.type == UserItem.Type.EvolvePart&&itemParameters.itemConfig.tier ==1);
        btnUse.isEnabled = itemParameters.ListOnUseHandlers().Count > 0;
        btnSell.isEnabled = itemParameters.itemConfig.price > 0;
        buttonsGrid.Reposition();
    }

    void OnDeselectItem()
    {
        rightPanel.SetActive(false);
        selectedUserItem = null;
        selectedItemParameters = null;
        amount = 1;
    }

    void Refresh()
    {
        // Rebuilds the grid and keeps the current selection by id.
        SetData(selectedUserItem == null ? 0 : selectedUserItem.id);
    }

    /// <summary>
    /// Only handler types registered in Awake get an action; any others are skipped.
    /// </summary>
    private void ProcessItemAfterUserHandlers(Dictionary<Type, object> handlersResult)
    {
        foreach (KeyValuePair<Type, object> pair in handlersResult)
        {
            Action<object> action;
            if (!itemAfterUserHandlers.TryGetValue(pair.Key, out action)) continue;
            object handlerResult = pair.Value;
            // handlerResult is a per-iteration local, so the deferred lambda uses this entry's
            // value.
            ProcessAction(() => action(handlerResult));
        }
    }

    private void OnUseChest(object data)
    {
        // Chest handlers return the rewarded bonuses as an array.
        Bonus[] bonuses = (Bonus[]) data;
        ShopPurchaseComplete.ShowChestRewards(bonuses);
    }

    private void OnUseOrder(object data)
    {
        Bonus[] bonuses = (Bonus[])data;
        // An order can grant a tank and a crew. When both arrive, the crew is assigned to that
        // tank in the hangar, and then the result screen shows whichever of the two were granted.
        Bonus bonusTank = bonuses.FirstOrDefault(bonus => bonus.type == BonusType.Tank);
        Bonus bonusCrew = bonuses.FirstOrDefault(bonus => bonus.type == BonusType.Crew);

        if(bonusTank != null && bonusCrew != null && bonusTank.userUnit != null && bonusCrew.userCrew != null) Query.instance.AddCrew(Query.instance.GetHangarUnitByID(bonusTank.userUnit.id), bonusCrew.userCrew);
        ShopPurchaseComplete.ShowOrderItems(bonusTank == null ? null : bonusTank.userUnit, bonusCrew == null ? null : bonusCrew.userCrew);
    }

    void OnBackClickCallback()
    {
        normalContainer.gameObject.SetActive(true);
        exchangeContainer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sends the exchange request: id is the item given up, d the quantity and n the component
    /// wanted.
    /// </summary>
    void OnItemExchangeCallback(int itemId, int amount)
    {
        ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);

        Dictionary<string, object> data = new Dictionary<string, object>()
        {
            { "id", string.Empty +selectedUserItem.itemId },
            { "d", string.Empty + amount},
            { "n", string.Empty + itemId}
        };

        NetworkHelper.SendReceiveData<RequestResult>(
            "ExchangeItemForGold",
            JsonHelper.ToJson(data),
            (receivedData, serverTime) =>
            {
                if(receivedData!=null)
                {
                    // The response data is parsed as an integer, and the exchange is applied
                    // locally only when it is positive.
                    int gold = int.Parse(receivedData.Data);
                    if (gold > 0)
                    {
                        // Mirrors the exchange locally: the configured price comes off gold, the
                        // component is added, the given-up items are removed and the grid is
                        // rebuilt.
                        Query.instance.CurrentUser.gold -= (int)Settings.Get<JSONObject>(Def.ExchangeComponentPrice).n;
                        Query.instance.MoneyChanged();
                        ItemService.Instance.AddItem(Query.instance.CurrentUser.id, gold, itemId, amount);
                        ItemService.Instance.RemoveItem(Query.instance.CurrentUser.id, selectedUserItem.id, selectedUserItem.itemId, amount);
                        Heap.refreshItemInventory = true;
                        SetData();
                    }
                }
                // The loading screen hides after any server reply, including a null one.
                ActionScreen.Hide();
            },
            error =>
            {
                ActionScreen.Hide();
            },
            error =>
            {
                ActionScreen.Hide();
            });
    }
}
