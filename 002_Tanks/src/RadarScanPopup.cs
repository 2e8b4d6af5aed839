/*
 * Popup for radar scans. A scan is free while the user's scanAttempt is below 1 and costs gold
 * after that, with an added ad option for attempts 1 and 2 when ads are set up. SetData picks the
 * visible buttons and shows the price. UpdateTime, called from SetData and every half second from
 * FixedUpdate, shows the countdown to the next free scan and resets scanAttempt to 0 once the
 * delay has passed. Scan actions call the callback given to Show (true after an ad reward, false
 * otherwise) and then close the popup.
 */
using System;
using Tanks;
using UnityEngine;

public class RadarScanPopup : UIMenu
{
    /// <summary>
    /// Seconds between countdown refreshes.
    /// </summary>
    private const float fxUpdateFrequency = 0.5f;

    public UILabel scanButtonLabel;
    public UILabel scanPriceLabel;
    public UILabel labelScansData;
    public UIGrid grid;
    public UIWidget freeScanButtonContainer;
    public UIWidget scanForGoldButtonContainer;
    public UIWidget scanForAdsButtonContainer;

    private Action<bool> refreshCallback;
    private float fxUpdateTime;

    public static void Show(Action<bool> refreshCallback)
    {
        var go = Create<UIRoot, RadarScanPopup>("GUI/popups/map/RadarScanPopup", Vector4.zero, true);
        var instance = go.GetComponent<RadarScanPopup>();
        instance.refreshCallback = refreshCallback;
        instance.Init(instance.SetData);
    }

    void SetData()
    {
        var user = Query.instance.CurrentUser;
        var price = CampaignMapMenu.GetScanCost();
        var isFreeAsk = user.scanAttempt < 1;
        var isAdsAsk = !isFreeAsk && user.scanAttempt < 3;
        freeScanButtonContainer.gameObject.SetActive(isFreeAsk);
        scanForAdsButtonContainer.gameObject.SetActive(AdManager.AdInited && isAdsAsk);
        // The gold button shows whenever the free scan is used up, alongside the ad button when
        // that one is visible.
        scanForGoldButtonContainer.gameObject.SetActive(!isFreeAsk);
        scanPriceLabel.text = price.ToString();
        grid.Reposition();
        UpdateTime();
    }

    public void OnBtnClickAdsScan()
    {
        AdManager.Instance.ShowAd(AdManager.AdRewardType.scanattempt, new Action(() =>
        {
            Debug.Log("Refresh radar");
            refreshCallback(true);
            Close();
        }));
    }

    public void OnBtnClickScan()
    {
        var user = Query.instance.CurrentUser;
        var isFreeAsk = user.scanAttempt < 1;
        var isAdsAsk = !isFreeAsk && user.scanAttempt < 3;

        // A gold scan without enough gold opens a dialog that offers the gold screen instead; a
        // free scan skips this check.
        if (!isFreeAsk && Query.instance.CurrentUser.gold < CampaignMapMenu.GetScanCost())
        {
            DialogScreen.Show(string.Format(Localization.Get("ERRINSUFFICIENTRESOURCES_PARAM"), Query.instance.PreparePriceDataStringParameters(CampaignMapMenu.GetScanCost())), Localization.Get("ACTION"), () => MainScreen.instance.ShowGold(), null, Localization.Get("YES"), Localization.Get("NO"));
            return;
        }

        refreshCallback(false);
        Close();
    }

    public override void Close()
    {
        var topMenu = FindObjectOfType(typeof(TopMenu)) as TopMenu;
        if (topMenu != null) topMenu.Show(false);

        base.Close();
    }

    public void FixedUpdate()
    {
        // Subtracting the interval rather than zeroing it keeps the average at one update per 0.5
        // seconds.
        fxUpdateTime += Time.deltaTime;
        if (fxUpdateTime >= fxUpdateFrequency)
        {
            fxUpdateTime -= fxUpdateFrequency;
            UpdateTime();
        }
    }

    void UpdateTime()
    {
        var isFree = Query.instance.CurrentUser.scanAttempt < 1;

        var stNow = Query.instance.CurrentUser.scanTime;
        var intNow = Query.ServerTimeToLocal(stNow);

        // The delay comes from settings and is read in milliseconds by the TimeSpan below.
        var deltaBox = Settings.Get<JSONObject>(Def.RadarScanDelay).n;
        var timeNow = Query.GetTimeNow();

        // Remaining = last scan time (local) + delay - now. For example, a scan at 1,000,000 with
        // a delay of 3,600,000 and now at 2,000,000 leaves 2,600,000 ms, about 43 minutes.
        double dayDiff = intNow + deltaBox - timeNow;
        var spanContainer = TimeSpan.FromMilliseconds(dayDiff);

        labelScansData.text = !isFree
            ? string.Format(Localization.Get("radarScanPopup.labelNoFreeScan"), Utility.TimeUtility.FormatTimeShort((int)(spanContainer.TotalSeconds)), BuildingHelper.GetRadarMissionsCount())
            : string.Format(Localization.Get("radarScanPopup.labelHasFreeScan"), BuildingHelper.GetRadarMissionsCount());

        // After the delay the free scan is restored and the buttons are rebuilt; the attempt > 0
        // check stops this from repeating on every tick.
        if (intNow + deltaBox < timeNow && Query.instance.CurrentUser.scanAttempt > 0)
        {
            Query.instance.CurrentUser.scanAttempt = 0;
            SetData();
        }

    }
}
