/*
 * Shows a popup that prices a building action in gold and runs the action when the player can
 * afford it. The price is the requested amount multiplied by the price of a named shop offer. If
 * that offer is missing, the popup closes at once and an error dialog is shown instead. If the
 * player has too little gold, the popup closes and opens the purchase menu.
 */
using System;
using Tanks;
using UnityEngine;

public class BuildingActionForGoldPopup : UIMenu
{
    public UILabel labelButtonPrice;
    public UILabel labelButtonDesc;
    public UIButton buildButton;
    public UILabel desc1Label;
    private Action onUse;
    private int reqGold;

    public static void Show(int reqMoney, string descKey, string intro, Action onOk, string baseShopOffer = "money_offer_02")
    {
        GameObject popupObject = UIMenu.Create<UIRoot, BuildingActionForGoldPopup>("GUI/popups/buildings/BuildingActionForGoldPopup", Vector4.zero, true);
        BuildingActionForGoldPopup popup = popupObject.GetComponent<BuildingActionForGoldPopup>();
        popup.Init(null);
        float ratio = calculateRatio(baseShopOffer);
        // A ratio of zero means no shop item matched the offer name, or its price is zero.
        if (ratio == 0f)
        {
            popup.Close();
            DialogScreen.ShowInfo(Localization.Get("ERROFFER"), null, null, null, null);
            return;
        }
        popup.desc1Label.text = intro;
        // Rounds up, so a fractional cost is never undercharged; for example 3 × 2.5 = 7.5 becomes
        // 8 gold.
        popup.reqGold = (int)Mathf.Ceil((float)reqMoney * ratio);
        popup.labelButtonDesc.text = Localization.Get(descKey);
        popup.labelButtonPrice.text = popup.reqGold.ToString();
        popup.onUse = onOk;
    }

    public static float calculateRatio(string baseShopOffer)
    {
        float result = 0f;
        // The first shop item with a matching name wins; later duplicates are ignored.
        foreach (Shop item in Query.instance.ShopItems)
        {
            if (!(item.name == baseShopOffer))
            {
                continue;
            }
            result = (float)item.price;
            break;
        }

        return result;
    }

    public void OnBtnClickUpgrade()
    {
        // Equal gold is enough to pay.
        if (reqGold <= global::Query.instance.CurrentUser.gold)
        {
            // With no onUse callback set, the popup stays open and nothing happens.
            if (onUse != null)
            {
                onUse();
                Close();
            }
        }
        else
        {
            Close();
            PurchaseMenu.Show(true, null);
            AnaliticsManager.BankLaunchPlacement();
        }
    }
}
