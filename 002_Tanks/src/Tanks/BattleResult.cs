/*
 * Outcomes of a battle as a player's profile counts them: UserProfile.stats holds the number of
 * each, indexed by these values.
 */
namespace Tanks
{
    public enum BattleResult
    {
        Victory = 0,
        Defeat = 1,
        Draw = 2
    }
}
