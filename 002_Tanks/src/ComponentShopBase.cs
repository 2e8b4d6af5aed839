/*
 * Holds the shared state of one shop slot: SetData shows the normal price view, and the sold-out
 * overlay when the offer is sold. SetLocked hides everything except the level requirement. A
 * successful purchase marks the offer sold and redraws it through SetData, so subclass overrides
 * run again.
 */
using Tanks;
using UnityEngine;

public class ComponentShopBase : MonoBehaviour
{
    public UILabel itemNameLabel;
    public UILabel itemCostLabel;
    public UISprite resourceIcon;
    public Color enoughMoneyColor;
    public Color notEnoughMoneyColor;
    public Color discountColor;
    public UITable priceCenterTable;
    public UIWidget normalContainer;
    public UIWidget soldOutContainer;
    public UIWidget disabledContainer;
    public UISprite costContainer;
    public UILabel levelReqLabel;
    public UIWidget discountContainer;
    public UILabel discountLabel;

    protected Tanks.UserMarket item;

    public virtual void SetData(UserMarket item)
    {
        this.item = item;
        normalContainer.gameObject.SetActive(true);
        soldOutContainer.gameObject.SetActive(item.sold);
        disabledContainer.gameObject.SetActive(false);
        costContainer.gameObject.SetActive(true);
        // NGUI delivers clicks through the collider, so disabling it in SetLocked makes locked
        // slots ignore taps.
        collider.enabled = true;
    }

    public virtual void SetLocked(int level)
    {
        collider.enabled = false;
        normalContainer.gameObject.SetActive(false);
        soldOutContainer.gameObject.SetActive(false);
        disabledContainer.gameObject.SetActive(true);
        // SetData leaves the discount container alone; the subclasses set it, so it only needs
        // hiding here.
        discountContainer.gameObject.SetActive(false);
        levelReqLabel.text = string.Format(Localization.Get("shopItem.marketLevel"), level);
    }

    protected virtual void OnSuccess(MarketService.BuyRequestResult result)
    {
        ActionScreen.Hide();
        // Clears the cached market result before marking the offer sold and redrawing it.
        MarketService.Instance.RemoveCache(typeof(MarketService.Result));
        item.sold = true;
        SetData(item);
    }

    protected virtual void OnError(RequestResult result)
    {
        ActionScreen.Hide();
        DialogScreen.ShowInfo(Localization.Get(result.ErrorKey));
    }
}
