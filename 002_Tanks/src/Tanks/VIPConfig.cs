/*
 * Further columns of a VIP table row, after the VIPdata ones: the market purchases a day allowed at
 * that VIP level.
 */
namespace Tanks
{
    public enum VIPConfig
    {
        MarketAttempts = 10
    }
}
