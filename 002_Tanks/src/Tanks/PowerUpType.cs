/*
 * Boosters: what a booster does (PowerUpType, the server's "type" number), whom it works on
 * (PowerUpActivation, the server's "activation" number) and which effect and sound stand for it
 * (PowerUpBuffCategory, derived from the booster's name; its values run from 0 without gaps, as
 * Effects loads one prefab for each of them).
 */
namespace Tanks
{
    public enum PowerUpType
    {
        None = 0,
        Stats = 1,
        Repair = 2,
        Airstrike = 3,
        Artillery = 4,
        Exploring = 5,
        MineField = 6,
        DamageToBase = 7
    }

    public enum PowerUpActivation
    {
        Single = 0,
        All = 1
    }

    public enum PowerUpBuffCategory
    {
        Default = 0,
        Repair,
        Fuel,
        Reload,
        Shield,
        Ration,
        Sniper,
        Piercing,
        Binocul,
        Airstrike
    }
}
