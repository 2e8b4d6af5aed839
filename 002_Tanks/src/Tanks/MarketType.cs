/*
 * The kinds of goods the component market sells.
 */
namespace Tanks
{
    public enum MarketType
    {
        Tank = 0,
        Crew = 1,
        Item = 2,
        PowerUp = 3
    }
}
