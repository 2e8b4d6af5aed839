/*
 * Kinds of reward or price a Bonus carries. The server sends them as numbers (Campaign rewards,
 * ResBonus, bonus lists), and Effects loads a prefab for each value by its name.
 * Money is 0, the default: a Bonus made without a type is money. The values run from 0
 * without gaps, as Effects walks them by number.
 */
namespace Tanks
{
    public enum BonusType
    {
        Money = 0,
        Gold = 1,
        Parts = 2,
        Experience = 3,
        Item = 4,
        Crew = 5,
        Tank = 6,
        PowerUp = 7,
        DP = 8,
        Time = 9,
        None = 10
    }
}
