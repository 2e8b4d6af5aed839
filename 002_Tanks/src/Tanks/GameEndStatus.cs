/*
 * How a battle ended for the player, or that it has not ended yet.
 */
namespace Tanks
{
    public enum GameEndStatus
    {
        None = 0,
        NoEnd = 1,
        Win = 2,
        Lose = 3,
        Tie = 4,
        Empty = 5
    }
}
