/*
 * A popup for buying one event-map bonus. Show creates it, stores the event id, bonus type and
 * update callback, then hands SetData to Init to fill the labels. The gold button asks
 * EventService to buy the bonus and calls the update callback on success. The ads button passes
 * the same callback to AdManager instead. Both buttons close the popup right after starting the
 * request, before any result arrives.
 */
using System;
using Tanks;
using UnityEngine;

/// <summary>
/// Эвент. Покупка бонуса на карте ивентов
/// </summary>
public class BuyEventBonusPopup : UIMenu {

    private const int bonusAdsAttempts = 1; // 1 раз в день на бонус можно получить бесплатно

    public UILabel bonusNameLabel;
    public UILabel bonusDescLabel;

    public UIButton adsButton;
    public UILabel goldPriceLabel;

    public UISprite bonusIcon;

    public UILabel availableLabel;
    public UIGrid grid;

    private int eventId;
    private Cell.BonusType type;
    private Action onUpdate;


    public static void Show(int eventId, Cell.BonusType type, int amount, Action onUpdate)
    {
        GameObject win = Create<UIRoot, BuyEventBonusPopup>("GUI/popups/event/BuyEventBonusPopup", Vector4.zero, true);
        BuyEventBonusPopup instance = win.GetComponent<BuyEventBonusPopup>();
        instance.eventId = eventId;
        instance.type = type;
        instance.onUpdate = onUpdate;

        instance.Init(() => instance.SetData(amount));
    }

    public void SetData(int amount)
    {
        bonusIcon.spriteName = type.ToString();
        bonusNameLabel.text = Localization.Get("eventBonus" + type.ToString() + "Name");
        bonusDescLabel.text = Localization.Get("eventBonus" + type.ToString() + "Desc");
        // The available label shows the owned amount and the maximum limit, which is read as the
        // numeric value of a settings entry.
        availableLabel.text = string.Format(Localization.Get("buyEventBonusPopup.amount"),amount,Settings.Get<JSONObject>(Def.EventMapBonusMaxLimit).n);
        goldPriceLabel.text = Settings.Get<JSONObject>(Def.EventMapBonusPriceGold).n.ToString();

        // The ad option appears only when ads are initialised and the ad count for this bonus type
        // is below bonusAdsAttempts. With the value 1, that means no ad used yet. The grid is
        // repositioned in both branches so the remaining buttons close the gap.
        if (AdManager.AdInited && EventService.Instance.GetBonusAdsAttempt(type) < bonusAdsAttempts)
        {
            adsButton.gameObject.SetActive(true);
            grid.Reposition();
        }
        else
        {
            adsButton.gameObject.SetActive(false);
            grid.Reposition();
        }
    }

    public void OnBuyForGoldClick()
    {
        ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);

        EventService.Instance.BuyBonus(eventId, type, true, null,
            result =>
            {
                ActionScreen.Hide();
                onUpdate();
            },
            errorResult =>
            {
                ActionScreen.Hide();
                DialogScreen.ShowInfo(Localization.Get(errorResult.ErrorKey));
            });

        // Close runs as soon as the request is sent, so the success and error callbacks fire
        // later. They touch only ActionScreen, DialogScreen and onUpdate, never this popup's
        // widgets.
        Close();
    }

    public void OnBuyForAdsClick()
    {
        AdManager.Instance.ShowAd(AdManager.AdRewardType.eventbonus,eventId,type,onUpdate);
        Close();
    }
}
