/*
 * Pages of the component shop, opened by their number.
 */
public enum ShopItemType
{
    Module = 0,
    Crew = 1,
    Consumable = 2
}
