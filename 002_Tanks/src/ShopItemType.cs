/*
 * Pages of the component shop, opened by their number (ComponentShop.SetData's tabs: 0 components,
 * 1 supplies, 2 crews).
 */
public enum ShopItemType
{
    Module = 0,
    Consumable = 1,
    Crew = 2
}
