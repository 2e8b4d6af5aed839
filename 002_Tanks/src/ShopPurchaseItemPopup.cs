/*
 * A confirmation popup for buying an item. Awake creates one item renderer at double scale. Show
 * builds the popup and defers UpdateData to the Init callback. UpdateData sets the plain or
 * discounted price and the currency button. It follows the item's param link when set, so the
 * description and owned count can come from the linked item. Buying runs the caller's callback,
 * then closes.
 */
using Tanks;
using UnityEngine;
using Action = System.Action;

public class ShopPurchaseItemPopup : UIMenu
{
    public UILabel amountLabel;
    public UILabel priceLabel;
    public UILabel descLabel;
    public UIButton goldButton;
    public UIButton moneyButton;
    public UIWidget itemContainer;
    public UIWidget discountContainer;
    public UILabel oldPriceLabel;
    public GameObject itemPrefab;

    private ItemRenderer itemRenderer;

    private Action onBuy;

    public void Awake()
    {   
        itemRenderer = NGUITools.AddChild(itemContainer.gameObject, itemPrefab).GetComponent<ItemRenderer>();
        NGUIToolsExt.BringForwardInParent(itemContainer.gameObject, itemRenderer.gameObject);
        itemRenderer.transform.localScale = new Vector3(2f, 2f, 2f);
    }

    public static void Show(UserMarket item, UserAction offer, Action onBuy)
    {
        var go = Create<UIRoot, ShopPurchaseItemPopup>("GUI/popups/shop/component shop/popups/ShopPurchaseItemPopup");
        var popup = go.GetComponent<ShopPurchaseItemPopup>();
        popup.Init(() =>
        {
            popup.UpdateData(item, offer, onBuy);
        });
    }

	public void UpdateData(UserMarket item, UserAction offer, Action onBuy)
    {
        this.onBuy = onBuy;
        
        // A positive gold price wins over the money price.
        var itemCost = item.gold <= 0 ? item.money : item.gold;
        var discountCost = 0;

        if (offer != null)
        {
            oldPriceLabel.text = itemCost.ToString();
            discountContainer.gameObject.SetActive(true);
            // Discounted price rounds up: 333 at 10% gives 299.7, shown as 300.
            discountCost = Mathf.CeilToInt((itemCost - itemCost * (offer.discount / 100f)));
            priceLabel.transform.localPosition = new Vector3(60f, -209f, 0f);
        }
        else
        {
            discountContainer.gameObject.SetActive(false);
            priceLabel.transform.localPosition = new Vector3(60f, -185f, 0f);
            discountCost = itemCost;
        }
        priceLabel.text = discountCost.ToString();

        goldButton.gameObject.SetActive(item.gold > 0);
        // Gold above 0 shows the gold button and gold of exactly 0 shows the money button;
        // negative gold shows neither.
        moneyButton.gameObject.SetActive(item.gold == 0);

        itemRenderer.SetData(BonusType.Item, item.itemId, item.count);
        itemRenderer.collider.enabled = false;
        itemRenderer.SetSelected(false);

        ItemParameters itemParameters;
        ItemService.Instance.GetItemParametersByItemId(item.itemId, out itemParameters);
        // A non-zero param replaces itemParameters with the linked item, so the title, description
        // and owned count describe that item; param 0 keeps the market item itself.
        if (itemParameters.itemConfig.param != 0)
        {
            ItemService.Instance.GetItemParametersByItemId(itemParameters.itemConfig.param, out itemParameters);
        }
        // Taken after any param resolution, so the owned count is for the resolved item.
        var clientItemId = itemParameters.itemConfig.id;
        if (itemParameters.type != UserItem.Type.PowerUp)
        {
            // NGUI color and bold markup: the title in one color and bold, then the description in
            // another color.
            descLabel.text = "[ACD147][b]" + Localization.Get("item.title." + itemParameters.itemConfig.name) +
                "[/b][C9D1A2]. " + Localization.Get("item.descr." + itemParameters.itemConfig.name);
        }
        else
        {
            // Power-ups take their description from the presentation registered for their type,
            // which fills in the power-up's own values.
            var powerUp = Query.instance.GetPowerUp(itemParameters.itemConfig.customId);
            descLabel.text = "[ACD147][b]" + Localization.Get("item.title." + itemParameters.itemConfig.name) +
                "[/b][C9D1A2]. " + PowerUpPresentation.Get(powerUp.type).GetDescription(powerUp);
        }

        var userItem = ItemService.Instance.GetUserItemByItemId(clientItemId);
        // An item the user does not own shows 0.
        amountLabel.text = string.Format(Localization.Get("shopPurchasePopup.youPossess"), userItem == null ? 0 : userItem.amount);
    }

    public void OnBuyClick()
    {
        // Without a buy callback the click does nothing and the popup stays open.
        if (onBuy != null) 
        {
            onBuy();
            Close();
        }
    }
}
