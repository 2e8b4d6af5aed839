/*
 * Shows one special-offer card in the offers carousel. SetData must run first: it loads the
 * renderer prefab named by the offer's config, fills the description and bonus labels from the
 * UserAction, computes the displayed price, picks the green or yellow buy button and starts the
 * countdown. Update then calls ProcessPackTime every half second, which refreshes the time label
 * and turns the buy buttons off once the offer has expired. A buy click hands the UserAction to
 * the config's buyCallback. Refresh forwards to the loaded renderer.
 */
using System;
using System.Linq;
using UnityEngine;
using Tanks;
using static Tanks.Actions;

public class OfferBase : UIMenu
{

    private const float fxUpdateFrequency = 0.5f;
    #region serialized fields

    public UIWidget contentContainer;

    public UILabel labelTime;
    public UILabel labelPrice;
    public UILabel labelOldPrice;

    public UISprite goldIconDiscount;
    public UISprite goldIconNormal;
    public UITexture icon;

    public UILabel descLabelLeft;
    public UILabel descLabel2;
    public UILabel descLabel3;

    public UILabel bonusLabel;
    public UILabel bonusPercentLabel;

    public UIWidget oneTimeContainer;

    public UIButton buyYellowButton;
    public UIButton buyGreenButton;


    #endregion

    #region fields

    /// <summary>
    /// Close callback given by SetData; OnBtnClickClose hands it to the inherited ProcessAction.
    /// </summary>
    private System.Action onBtnClose;
    /// <summary>
    /// Offer end time in local time, in milliseconds, since ProcessPackTime divides the difference
    /// by 1000 to get seconds.
    /// </summary>
    private double endTime;
    private OfferManager.OfferConfig oc;

    private int uniqueId;
    private UserAction userAction;

    #endregion

    #region methods

    public void SetData(OfferManager.OfferConfig oc, UserAction userAction, System.Action onBtnClose = null)
    {
        this.onBtnClose = onBtnClose;
        this.oc = oc;
        this.userAction = userAction;

        // Instantiates the type-specific renderer prefab under contentContainer and brings it
        // forward so it draws above the container's other children.
        GameObject resource = Resources.Load(oc.rendererPath) as GameObject;
        GameObject rendererInstance = NGUITools.AddChild(contentContainer.gameObject, resource);
        contentContainer.gameObject.BringForwardInParent(rendererInstance);
        renderer = rendererInstance.GetComponent<BaseOfferRenderer>();
        renderer.SetData(userAction);

        // The action's end time is a server time, so it is converted once here; ProcessPackTime
        // then compares it with the local clock.
        endTime = Query.ServerTimeToLocal(userAction.endTime);
        icon.mainTexture = DLCManager.GetData<Texture>(oc.image);
        icon.MakePixelPerfect();

        if (userAction.offerType == Actions.OfferType.Tank)
        {
            // Uses the first Tank entry; itemIds is index-aligned with itemTypes. Elite tanks get
            // the offer-type text, other tanks a generic tank title.
            int index = userAction.itemTypes.FindIndex(it => it == ItemType.Tank);
            DefaultUnit dUnit = Query.instance.GetDefaultUnit(userAction.itemIds[index]);
            descLabelLeft.text = dUnit.IsElite() ? Localization.Get("offer" + userAction.offerType + "LeftDescription") : Localization.Get("commonTank.title");
        }
        else
            descLabelLeft.text = Localization.Get("offer" + userAction.offerType + "LeftDescription");

        descLabel2.text = Localization.Get("offer" + userAction.offerType + "RightDescription");

        // Any offer containing a tank shows the tank's name, type and Roman tier, looked up by
        // tier, instead of the bottom description.
        if (userAction.itemTypes.Contains(ItemType.Tank))
        {
            int index = userAction.itemTypes.FindIndex(it => it == ItemType.Tank);
            DefaultUnit dUnit = Query.instance.GetDefaultUnit(userAction.itemIds[index]);
            descLabel3.text = string.Format(Localization.Get("offepPopups.tankName"),
                Localization.Get(dUnit.GetLocaleName()),
                Localization.Get("tankType" + dUnit.type.GetLabel()),
                Heap.romanTierSymbols[dUnit.tier]);
        }
        else
            descLabel3.text = Localization.Get("offer" +  userAction.offerType   + "BottomDescription");


        // The one-time marker is shown only when the action's counter is exactly 1.
        oneTimeContainer.gameObject.SetActive(userAction.counter == 1);
        // A positive bonus takes precedence over the discount: bonus 20 shows "+20%", bonus 0 with
        // discount 30 shows "30%".
        bonusLabel.text = Localization.Get(userAction.bonus <= 0 ? "offerPopups.labelDiscount" : "offerPopups.labelBonus");
        bonusPercentLabel.text = (userAction.bonus <= 0 ? userAction.discount.ToString() : "+" + userAction.bonus) + "%";

        // Gold-priced branch, taken for non-real-money actions and for every Gold offer.
        // Real-money offers take the store-price branch below.
        if (!userAction.isPurchase || userAction.offerType == OfferType.Gold)
        {
            if (userAction.price != 0)
            {
                // Same rounding as BuyForGold, so the card shows what is charged: price 99 with
                // discount 15 gives 99 × 0.85 = 84.15, rounded up to 85.
                float discountPrice = (100.0f - userAction.discount) / 100.0f;
                price = Mathf.Ceil(userAction.price * discountPrice);

                // "[s]" is NGUI markup that strikes the old price through.
                labelOldPrice.text = "[s]" + userAction.price.ToString();
                labelPrice.text = price.ToString();
                goldIconDiscount.gameObject.SetActive(true);
                goldIconNormal.gameObject.SetActive(true);
            }
            else
            {
                // With a zero price no amounts are shown: both labels get fixed texts and the gold
                // icons are hidden.
                labelOldPrice.text = Localization.Get("offerPopups.shop");
                labelPrice.text = Localization.Get("offerPopups.offer");
                goldIconDiscount.gameObject.SetActive(false);
                goldIconNormal.gameObject.SetActive(false);
            }
        }
        else
        {
            goldIconDiscount.gameObject.SetActive(false);
            goldIconNormal.gameObject.SetActive(false);

            var offer = Query.instance.GetOfferByName(userAction.name);
            // Starts empty, becomes "<cost>USD" when the store inventory is loaded, and is
            // replaced by the store's price string when product details exist. If the inventory is
            // not loaded it stays empty and parses to 0.
            textPrice = string.Empty;
            if (offer != null)
            {
                if (AndroidInAppPurchaseManager.Client.IsInventoryLoaded)
                {
                    textPrice = string.Concat(offer.cost, "USD");
                    var product = AndroidInAppPurchaseManager.Client.Inventory.GetProductDetails(offer.name);
                    Debug.Log("OfferName " + offer.name);
                    if (product != null)
                        textPrice = product.Price.ToString();
                    Debug.Log(textPrice);
                }
            }

            if (userAction.bonus > 0)
            {
                // With a bonus the store price is shown as the new price and the struck-through
                // figure is price × bonus / 100: "4.00" with bonus 200 shows 8.00.
                price = GetPriceFromPaymentString(textPrice) * (userAction.bonus / 100.0f);

                labelOldPrice.text = "[s]" + string.Format("{0:0.00}", price);
                labelPrice.text = textPrice;
            }
            else
            {
                // With a discount the store price is the struck-through old price and the reduced
                // price is computed from it: 10.00 with discount 25 shows 7.5.
                float discountPrice = (100.0f - userAction.discount) / 100.0f;
                price = GetPriceFromPaymentString(textPrice) * discountPrice;

                labelOldPrice.text = "[s]" + textPrice;
                labelPrice.text = price.ToString();
            }

        }
        // && binds tighter than ||, so this reads (!isPurchase && price == 0) || Gold. Free packs
        // and Gold offers get the green button, all others the yellow one.
        bool isFreePack = !userAction.isPurchase && price == 0 || userAction.offerType == OfferType.Gold;
        buyGreenButton.gameObject.SetActive(isFreePack);
        buyYellowButton.gameObject.SetActive(!isFreePack);
        ProcessPackTime();
    }

    /// <summary>
    /// Keeps only digits, '.' and ',', turns commas into dots and parses: "$1,99" becomes "1.99",
    /// which gives 1.99. A string with two separators, such as "1,234.56", becomes "1.234.56",
    /// which does not parse, so 0 is returned.
    /// </summary>
    private float GetPriceFromPaymentString(string textPrice)
    {
        string value = "1234567890.,";

        bool flag = false;
        string res = string.Empty;
        for (int i = 0; i < textPrice.Length; i++)
        {
            if (value.Contains(textPrice[i]))
            {
                flag = true;
                res = res + textPrice[i];
            }
        }
        res = res.Replace(',', '.');
        float result = 0;
        float.TryParse(res, out result);
        return result;
    }

    public void OnBtnClickBuy()
    {
        // Purchase routing is owned by OfferManager through the config's callback. Analytics is
        // called right after the callback returns, without waiting for the purchase result.
        oc.buyCallback(userAction);
        AnaliticsManager.SpecialOfferUse(userAction.name);
    }

    public void OnBtnClickClose()
    {
        ProcessAction(onBtnClose);
    }

    private void Update()
    {
        // Accumulates frame time and subtracts the period rather than resetting, so leftover time
        // carries into the next half-second tick.
        fxUpdateTime += Time.deltaTime;

        if (fxUpdateTime >= fxUpdateFrequency)
        {
            fxUpdateTime -= fxUpdateFrequency;
            ProcessPackTime();
        }
    }

    private void ProcessPackTime()
    {
        // Milliseconds to seconds. At zero or below, the UIButton components are disabled rather
        // than hidden. Otherwise the remaining seconds are truncated to an int for formatting.
        double seconds = (endTime - Query.GetTimeNow()) / 1000.0;

        if (seconds <= 0)
        {
            buyYellowButton.enabled = false;
            buyGreenButton.enabled = false;
            labelTime.text = Localization.Get("purchasePackMenu.offerExpired");
        }
        else
        {
            buyYellowButton.enabled = true;
            buyGreenButton.enabled = true;
            labelTime.text = Utility.TimeUtility.FormatTimeShort((int)seconds);
        }
    }

    #endregion

    /// <summary>
    /// Assigned in SetData; Refresh depends on it.
    /// </summary>
    private BaseOfferRenderer renderer;

    public void Refresh()
    {
        renderer.Refresh();
    }

    private float fxUpdateTime = 0.0f;

    private string textPrice;
    /// <summary>
    /// Price computed in SetData's pricing branches and read by the free-pack test at its end.
    /// </summary>
    private float price;
}
