/*
 * Columns of a row of the server's VIP table (Query.VIPMatrix), one row per VIP level: the level,
 * the gold spent from which it applies, the gold prices of 1, 7 and 30 days of subscription (the
 * columns VipPopup shows), the subscription bonuses in percent, the fuel capacity bonus (above 700
 * the fuel is unlimited, so the same column also tells that), the market refresh bonus and the event
 * fuel restores a day (which FillFuelPopup reads as column 9).
 */
namespace Tanks
{
    public enum VIPdata
    {
        LevelVIP = 0,
        GoldStart = 1,
        GoldFor1Day = 2,
        GoldFor7Day = 3,
        GoldFor30Day = 4,
        SubscriptionBonus = 5,
        SubscriptionDropBonus = 6,
        FuelBonus = 7,
        UnlimitedFuelEndDays = 7,
        MarketRefreshBonus = 8,
        EventFuelBonus = 9
    }
}
