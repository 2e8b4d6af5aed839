/*
 * The class of a combat unit. The server sends it as a number ("t"); the research tree puts the six
 * classes in columns by that number less one, in the order below.
 */
namespace Tanks
{
    public enum TankType
    {
        None = 0,
        Car = 1,
        Light = 2,
        Medium = 3,
        Heavy = 4,
        Artillery = 5,
        AntiTank = 6
    }
}
