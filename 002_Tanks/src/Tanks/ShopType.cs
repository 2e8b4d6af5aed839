/*
 * What a resource shop offer sells; ShellShop reads it as a server number.
 */
namespace Tanks
{
    public enum ShopType
    {
        Money = 0,
        ProductionPoints = 1
    }
}
