/*
 * Further names of a VIP table row's columns: the market refreshes a day allowed at that VIP level,
 * the column VipPopup shows as the shop refresh bonus (VIPdata.MarketRefreshBonus).
 */
namespace Tanks
{
    public enum VIPConfig
    {
        MarketAttempts = 8
    }
}
