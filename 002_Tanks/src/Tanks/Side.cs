/*
 * How a unit on the battlefield stands to the local player: his own, an ally's or an enemy's.
 */
namespace Tanks
{
    public enum Side
    {
        Self,
        Ally,
        Enemy
    }
}
