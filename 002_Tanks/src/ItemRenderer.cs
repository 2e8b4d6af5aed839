/*
 * Renders one reward slot: icon, tier-colored overlay, count and optional value label, chosen from
 * a bonus type and item id. SetData first clears the lack marker and crew texture, then picks
 * atlas, sprite and labels per case, and ends by writing the amount. The stored onSelect callback
 * runs on click. The other public methods adjust the slot afterwards: toggle state, collider, the
 * lack-of-items marker, or an unknown placeholder.
 */
using System;
using UnityEngine;

/**
 * Visual item rendering
 */
[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(UIToggle))]
public class ItemRenderer : MonoBehaviour
{
    public UISprite overlay;
    /**
     * Icon
     * Sprite of item
     */
	public UISprite icon;
 
    public UITexture crewIcon;
    public UILabel labelCount;
    public UILabel labelValue;
    public UISprite packBg;
    public GameObject fullContainer;
    public UISprite notEnoughIcon;

    public UIAtlas itemAtlas;
    public UIAtlas powerUpAtlas;
    public UIAtlas crewAtlas;
    public UIAtlas defaultAtlas;

    /// <summary>
    /// Set by each SetData call; when null, clicks do nothing.
    /// </summary>
    private Action onSelect;

    public void SetData(Tanks.BonusType type, int itemId, int amount, Action onSelect = null)
    {
        // Reset first because the renderer may be reused; only the crew case turns the crew
        // texture back on.
        ShowLackItems(false);
        crewIcon.enabled = false;

        this.onSelect = onSelect;
        switch (type)
        {
            case Tanks.BonusType.Item:

                fullContainer.SetActive(true);
                icon.atlas = itemAtlas;
                ItemParameters itemParameters;
                ItemService.Instance.GetItemParametersByItemId(itemId, out itemParameters);
                // Unknown item ids return before icon and amount are set, so the count label keeps
                // its old text.
                if (itemParameters == null) return;

                // Default sprite name. The power-up cases replace it, and the default case
                // prefixes it with pack_.
                string name = ItemHelper.GetImage(itemParameters);

                switch (itemParameters.type)
                {
                    case UserItem.Type.Construction:
                        // Param is multiplied by 60 before formatting, so 5 becomes 300. Values at
                        // or above InstantConstruction show no time.
                        labelValue.text = itemParameters.itemConfig.param < ItemHelper.InstantConstruction ? Utility.TimeUtility.FormatSingleTime(itemParameters.itemConfig.param * 60) : string.Empty;
                        packBg.gameObject.SetActive(true);
                        overlay.color = ItemHelper.GetItemColorByTier(1);
                        break;
                    case UserItem.Type.ResurrectTank:
                    case UserItem.Type.OrderItem:
                        labelValue.gameObject.SetActive(false);
                        packBg.gameObject.SetActive(false);
                        overlay.color = ItemHelper.GetItemColorByTier(1);
                        break;
                    case UserItem.Type.ShopItem:
                        labelValue.gameObject.SetActive(false);
                        packBg.gameObject.SetActive(false);
                        ItemParameters shopItemParameters;
                        // Shop items wrap another item whose id is in itemConfig.param. The
                        // overlay color comes from that inner item, and if it cannot be resolved
                        // the overlay keeps its previous color.
                        if (ItemService.Instance.GetItemParametersByItemId(itemParameters.itemConfig.param, out shopItemParameters))
                        {
                            switch (shopItemParameters.type)
                            {
                                case UserItem.Type.PowerUp:
                                    fullContainer.SetActive(true);
                                    labelValue.gameObject.SetActive(false);
                                    packBg.gameObject.SetActive(false);
                                    int powerUpId = ItemService.Instance.GetItemCustomIdByItemId(itemParameters.itemConfig.param);
                                    Tanks.PowerUp powerUp = Query.instance.GetPowerUp(powerUpId);
                                    icon.atlas = powerUpAtlas;
                                    // A missing power-up gives an empty sprite name and the tier 1
                                    // color.
                                    name = powerUp != null ? powerUp.GetIcon() : string.Empty;
                                    overlay.color = ItemHelper.GetItemColorByTier(powerUp != null ? powerUp.tier : 1);
                                    break;
                                default:
                                    overlay.color = ItemHelper.GetItemColorByTier(shopItemParameters.itemConfig.tier);
                                    break;
                            }
                        }
                        break;
                    case UserItem.Type.EvolvePart:
                    case UserItem.Type.Chest:
                    case UserItem.Type.Book:
                    case UserItem.Type.Exp:
                        labelValue.gameObject.SetActive(false);
                        packBg.gameObject.SetActive(false);
                        overlay.color = ItemHelper.GetItemColorByTier(itemParameters.itemConfig.tier);
                        break;
                    case UserItem.Type.PowerUp:
                        fullContainer.SetActive(true);
                        labelValue.gameObject.SetActive(false);
                        packBg.gameObject.SetActive(false);
                        // Direct power-ups look up their custom id from itemId itself, unlike the
                        // shop case, which uses param.
                        int powerUpCustoimId = ItemService.Instance.GetItemCustomIdByItemId(itemId);
                        Tanks.PowerUp tempPowerUp = Query.instance.GetPowerUp(powerUpCustoimId);
                        icon.atlas = powerUpAtlas;
                        name = tempPowerUp != null ? tempPowerUp.GetIcon() : string.Empty;
                        overlay.color = ItemHelper.GetItemColorByTier(tempPowerUp != null ? tempPowerUp.tier : 1);
                        break;
                    default:
                        int profit = ItemHelper.GetValue(itemParameters);
                        // Values below 1000 show as they are. Larger ones are divided by 1000 with
                        // integer division, so 2500 shows as 2k.
                        labelValue.text = profit < 1000 ? "" + profit : String.Format("{0}k", profit / 1000);
                        packBg.gameObject.SetActive(true);
                        name = "pack_" + name;
                        overlay.color = ItemHelper.GetItemColorByTier(1);
                        break;
                }

                icon.spriteName = name;

                break;
            // An empty slot hides its content, is deselected, and is made unclickable by turning
            // off its collider.
            case Tanks.BonusType.None:
                fullContainer.SetActive(false);
                SetSelected(false);
                SetEnabled(false);
                break;
            case Tanks.BonusType.Money:
            case Tanks.BonusType.Gold:
                labelValue.gameObject.SetActive(false);
                packBg.gameObject.SetActive(false);
                fullContainer.SetActive(true);
                icon.atlas = itemAtlas;
                icon.spriteName = Tanks.Bonus.GetBonusImage(type);
                break;
            case Tanks.BonusType.Crew:
                labelValue.gameObject.SetActive(false);
                packBg.gameObject.SetActive(false);
                fullContainer.SetActive(true);
                Tanks.Crew crewData = Query.instance.GetDefaultCrewByID(itemId);
                crewIcon.enabled = true;
                crewIcon.mainTexture = DLCManager.GetData<Texture>(crewData.name);
                // Crews with an elite skill get the tier 3 color; others get tier 1.
                overlay.color = ItemHelper.GetItemColorByTier(crewData.eliteSkillId > 0 ? 3 : 1);
                break;
            default:
                fullContainer.SetActive(true);
                icon.atlas = itemAtlas;
                icon.spriteName = Tanks.Bonus.GetBonusImage(type);
                break;
        }
        // Runs for every type except unresolved items, including None.
        SetAmount(amount);
    }

    /// <summary>
    /// Hides the value, count and pack background and shows a fixed placeholder sprite, leaving
    /// atlas and overlay as they were.
    /// </summary>
    public void SetUnknown()
    {
        labelValue.gameObject.SetActive(false);
        labelCount.gameObject.SetActive(false);
        packBg.gameObject.SetActive(false);
        icon.spriteName = "component_01";
    }

    public void OnBtnClickSelectItem()
    {
        if (onSelect != null)
        {
            onSelect();
        }
    }

    /// <summary>
    /// Same callback as OnBtnClickSelectItem, so either wiring reaches onSelect.
    /// </summary>
    public void OnClick()
    {
        if (onSelect != null)
        {
            onSelect();
        }
    }

    public void SetAmount(int amount)
    {
        labelCount.text = amount.ToString();
    }

    public void SetSelected(bool value)
    {
        GetComponent<UIToggle>().Set(value);
    }

    public void SetSelectable(bool value)
    {
        // The checked sprite is hidden whichever value is passed; only the toggle's enabled state
        // follows the value.
        GetComponent<UIToggle>().activeSprite.gameObject.SetActive(false);
        GetComponent<UIToggle>().enabled = value;
    }

    public void SetEnabled(bool value)
    {
        // Turning off the required BoxCollider stops the slot from receiving clicks.
        GetComponent<BoxCollider>().enabled = value;
    } 
    public void ShowLackItems(bool value) {
        // True shows the marker and switches the count label to the warning color; false restores
        // the normal color.
        notEnoughIcon.gameObject.SetActive(value);
        labelCount.color = !value ? new Color32(169, 177, 128, 255) : new Color32(246, 56, 44, 255);
    }
}
