/*
 * Shows a popup hint describing one item and its effects. Show creates the hint under the UI root,
 * moves its renderer container to the parent's world position and hands SetData to Init as a
 * deferred action. Awake builds the item icon once, at double scale and with its renderer
 * disabled. SetData fills the description and the bonus grid: one row per positive bonus from the
 * item's on-use handlers, or, when it has none, an action row plus, for construction items, a
 * requirement row.
 */
using Tanks;
using UnityEngine;

public class ItemHint : UIMenu
{
    public GameObject itemPrefab;
    public GameObject itemBonusPrefab;

    public UIWidget rendererContainer;

    public UILabel labelItemDescription;
    public UIWidget itemRendererContainer;
    public UIGrid itemBonusGrid;

    private ItemRenderer itemRenderer;

    public static ItemHint Show(GameObject parent, int itemId, int amount)
    {
        GameObject prefab = UIMenu.Create<UIRoot, ItemHint>("GUI/common/ItemHint", Vector4.zero, true);
        ItemHint hint = prefab.GetComponent<ItemHint>();
        hint.rendererContainer.transform.position = parent.transform.position;
        // The lambda captures itemId and amount, so the data is applied through Init rather than
        // set directly here.
        hint.Init(() => hint.SetData(itemId, amount));
        return hint;
    }

    void Awake()
    {
        GameObject item = NGUITools.AddChild(itemRendererContainer.gameObject, itemPrefab);
        itemRenderer = item.GetComponent<ItemRenderer>();
        // The icon is display-only; disabling its renderer and doubling its scale separate it from
        // the regular item renderers built from the same prefab.
        itemRenderer.SetEnabled(false);
        NGUIToolsExt.BringForwardInParent(itemRendererContainer.gameObject, item);
        item.transform.localScale = new Vector3(2, 2, 2);
    }

    private void SetData(int itemId, int amount)
    {
        ItemParameters param;
        ItemService.Instance.GetItemParametersByItemId(itemId, out param);

        itemRenderer.SetData(Tanks.BonusType.Item, itemId, amount);
        labelItemDescription.text = Localization.Get("item.descr." + param.itemConfig.name);
        if (param.ListOnUseHandlers().Count > 0)
        {
            foreach (IOnUseItemHandler handler in param.ListOnUseHandlers())
            {
                foreach (Bonus bonus in handler.ListBonus())
                {
                    // Bonuses with zero or negative num get no row.
                    if (bonus.num <= 0) continue;
                    GameObject go = NGUITools.AddChild(itemBonusGrid.gameObject, itemBonusPrefab);
                    go.GetComponent<ItemBonusRenderer>().SetData(param, bonus);
                }
            }
        }
        else
        {
            // An item counts as instant once its param reaches ItemHelper.InstantConstruction;
            // otherwise param is treated as minutes and multiplied by 60 for formatting, e.g. 30
            // becomes 1800 seconds.
            bool isInstantConstruction = param.itemConfig.param >= ItemHelper.InstantConstruction;
            GameObject go = NGUITools.AddChild(itemBonusGrid.gameObject, itemBonusPrefab);
            // Action row: the label is localized from the item type and the image name is the
            // type's string form, with no third value.
            go.GetComponent<ItemBonusRenderer>().SetData(Localization.Get("item.action." + param.type), string.Empty + param.type, null);
            NGUIToolsExt.BringForwardInParent(itemBonusGrid.gameObject, go);
            if (param.type == UserItem.Type.Construction)
            {
                GameObject onRequired = NGUITools.AddChild(itemBonusGrid.gameObject, itemBonusPrefab);
                NGUIToolsExt.BringForwardInParent(itemBonusGrid.gameObject, onRequired);
                onRequired.GetComponent<ItemBonusRenderer>().SetData
                    (
                        isInstantConstruction ? Localization.Get("item.onRequired.InstantConstruction") : Localization.Get("item.onRequired." + param.type),
                        isInstantConstruction ? Localization.Get("item.onRequired.image." + param.type) : Localization.Get("item.onRequired.image." + param.type),
                        isInstantConstruction ? string.Empty : Utility.TimeUtility.FormatSingleTime(param.itemConfig.param * 60)
                    );
            }

        }
        // Repositioned only after all rows are added so the grid lays out every new child in one
        // pass.
        itemBonusGrid.Reposition();
    }
}
