/*
 * A popup showing the shop refresh price, how many refreshes remain and a countdown to the next
 * offer refresh. Show builds it from its prefab and defers SetData to the Init callback. Update
 * redraws the countdown every half second, and a click runs the caller's refresh callback and
 * closes the popup.
 */
using System;
using UnityEngine;

public class ComponentShopRefreshPopup : UIMenu
{
    /// <summary>
    /// Redraw period in milliseconds; Update divides it by 1000, giving 0.5 seconds.
    /// </summary>
    private const float REFRESH_INTERVAL = 500;
    /// <summary>
    /// Offer cycle in milliseconds: 21600000 ms is 6 hours.
    /// </summary>
    private const float OFFER_REFRESH_INTERVAL = 21600000;

    private float totalTime;
    

    public UILabel refreshTimeLabel;
    public UILabel refreshCostLabel;
    public UILabel refreshCountLabel;
    

    private Action onRefresh;

    public static ComponentShopRefreshPopup Show(int refreshCount, int maxRefreshes, Action onRefresh = null)
    {
        var go = Create<UIRoot, ComponentShopRefreshPopup>("GUI/popups/shop/component shop/popups/ComponentShopRefreshPopup");
        var popup = go.GetComponent<ComponentShopRefreshPopup>();
        popup.Init(() =>
        {
            popup.SetData(refreshCount, maxRefreshes, onRefresh);
        });
        
        return popup;
    }

    public void SetData(int refreshCount, int maxRefreshes, Action onRefresh = null)
    {
        this.onRefresh = onRefresh;

        refreshCostLabel.text = Settings.Get<JSONObject>(Def.RefreshMarketPrice).ToString();
        // Shows remaining over maximum: refreshCount 1 and maxRefreshes 3 give "2/3".
        refreshCountLabel.text = (maxRefreshes - refreshCount) + "/" + maxRefreshes;

        UpdateTime();
    }

    public void Update()
    {
        totalTime += Time.deltaTime;

        if(totalTime >= REFRESH_INTERVAL/1000)
        {
            // Subtracting rather than resetting keeps the leftover time, so redraws stay on the
            // half-second cadence.
            totalTime -= REFRESH_INTERVAL / 1000;
            UpdateTime();
        }
    }

    private void UpdateTime()
    {
        var serverTime = Query.LocalTimeToServer(Query.GetTimeNow());
        // Time to the next multiple of the cycle, treating server time as milliseconds: 21000000
        // gives 600000 ms, shown as 600 seconds.
        long timeLeft = (long)(OFFER_REFRESH_INTERVAL - serverTime % OFFER_REFRESH_INTERVAL);
        
        refreshTimeLabel.text = String.Format(Localization.Get("componentShopRefreshPopup.waitingTime"),
            Utility.TimeUtility.FormatTimeShort((int)timeLeft / 1000));
    }

    public void OnClick()
    {
        // Without a refresh callback the click does nothing and the popup stays open.
        if (onRefresh != null)
        {
            onRefresh();
            Close();
        }
    }
}
