/*
 * Draws one entry of an item pack. SetData picks an atlas, sprite, background tint and count text
 * from the ItemType and, for Item entries, from the item's own parameter type. It then stores the
 * type, id and click callback. OnClick passes this game object, the type and the id back to the
 * callback, so the owner can anchor a hint here. Each call starts from the simple layout, and only
 * the Resources case switches to the item container.
 */
using Tanks;
using UnityEngine;
using Random = UnityEngine.Random;

public class ItemPackBonusRenderer : MonoBehaviour
{
    public GameObject simpleContainer;

    public GameObject itemContainer;

    public UISprite simpleIcon;
    public UISprite itemIcon;
    public UISprite itemBg;
    public UITexture crewIcon;
    public UILabel labelCount;

    public UILabel labelAmountInPack;

    public UIAtlas itemAtlas;
    public UIAtlas powerUpAtlas;
    public UIAtlas crewAtlas;
    public UIAtlas defaultAtlas;
    public UIAtlas vipAtlas;
    /// <summary>
    /// Optional callback that takes this game object as an anchor plus the stored type and id; when
    /// null, clicks do nothing.
    /// </summary>
    private System.Action<GameObject, ItemType, int> onClick;

    private ItemType type;
    private int itemId;

    public void SetData(ItemType itemType, int itemId, int count, System.Action<GameObject, ItemType, int> onClick = null)
    {
        this.type = itemType;
        this.itemId = itemId;
        simpleContainer.SetActive(true);
        itemContainer.SetActive(false);
        switch (itemType)
        {
            case ItemType.Gold:
                simpleIcon.atlas = defaultAtlas;
                simpleIcon.spriteName = "gold";
                labelCount.text = count.ToString();
                break;
            case ItemType.Item:
                // The atlas is set before the inner switch, which may replace it; PowerUp uses the
                // power-up atlas.
                simpleIcon.atlas = itemAtlas;
                ItemParameters itemParameters;
                ItemService.Instance.GetItemParametersByItemId(itemId, out itemParameters);
                switch (itemParameters.type)
                {
                    case UserItem.Type.Resources:
                        simpleIcon.atlas = itemAtlas;
                        simpleContainer.SetActive(false);
                        itemContainer.SetActive(true);
                        int value = ItemHelper.GetValue(itemParameters);
                        // Values of 1000 or more are shown in thousands with integer division, so
                        // 2500 becomes "2k" and 999 stays "999".
                        labelAmountInPack.text = value < 1000 ? string.Empty + value : string.Format("{0}k", value/1000);
                        itemBg.gameObject.SetActive(true);
                        // Pack sprites reuse the item image name with a "pack_" prefix.
                        itemIcon.spriteName = "pack_" + ItemHelper.GetImage(itemParameters);
                        break;
                    case UserItem.Type.PowerUp:
                        simpleIcon.atlas = powerUpAtlas;
                        // The power-up is looked up by the item's custom id, not its item id. If
                        // no power-up is found, the sprite is empty and the background tint is
                        // left as it was.
                        int customItemId = ItemService.Instance.GetItemCustomIdByItemId(itemId);
                        PowerUp powerUp = Query.instance.GetPowerUp(customItemId);
                        simpleIcon.spriteName = powerUp != null ? powerUp.GetIcon() : string.Empty;
                        if (powerUp != null)
                            itemBg.color = ItemHelper.GetItemColorByTier(powerUp.tier);
                        break;
                    default:
                        simpleIcon.atlas = itemAtlas;
                        simpleIcon.spriteName = ItemHelper.GetImage(itemParameters);
                        itemBg.color = ItemHelper.GetItemColorByTier(itemParameters.itemConfig.tier);
                        break;
                }
                labelCount.text = count.ToString();
                break;
            case ItemType.Component:
            case ItemType.Book:
                simpleIcon.atlas = itemAtlas;
                ItemService.Instance.GetItemParametersByItemId(itemId, out itemParameters);
                simpleIcon.spriteName = ItemHelper.GetImage(itemParameters);
                itemBg.color = ItemHelper.GetItemColorByTier(itemParameters.itemConfig.tier);
                labelCount.text = count.ToString();
                break;
            case ItemType.VIPSubscription:
                // VIP and crew entries use a fixed tier-3 background colour.
                itemBg.color = ItemHelper.GetItemColorByTier(3);
                simpleIcon.atlas = vipAtlas;
                simpleIcon.spriteName = "vip_big_01";
                // The count goes into the localized VIP template instead of being shown bare.
                labelCount.text = string.Format(Localization.Get("offerPopups.vip"), count);
                break;
            case ItemType.Crew:
                // Crew entries use a texture loaded by the default crew's name instead of an atlas
                // sprite.
                crewIcon.mainTexture = DLCManager.GetData<Texture>(Query.instance.GetDefaultCrewByID(itemId).name);
                labelCount.text = count.ToString();
                itemBg.color = ItemHelper.GetItemColorByTier(3);
                break;
            case ItemType.AddBuilder:
                simpleIcon.atlas = vipAtlas;
                simpleIcon.spriteName = "workers_icon_01";
                labelCount.text = count.ToString();
                break;
            default:
                // Any other type shows the count with an "x" prefix, such as "x3".
                labelCount.text = string.Format("x{0}", count);
                break;
        }
        this.onClick = onClick;
    }

    public void OnClick()
    {
        if (onClick != null) onClick(gameObject, type, itemId);
    }
}
