/*
 * The team a player or unit fights for in a battle. Local sides start at 0 (the server's at 1, so a
 * room the server gives no side to comes out as None); Neutral is the side remembered when no
 * battle is going on.
 */
namespace Tanks
{
    public enum _PlayerSide
    {
        None = -1,
        SideA = 0,
        SideB = 1,
        Neutral = 2
    }
}
