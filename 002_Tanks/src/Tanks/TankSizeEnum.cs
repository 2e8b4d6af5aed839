/*
 * Vehicle size classes. A default unit's size number is also its tier, so the classes count from 1.
 */
namespace Tanks
{
    public enum TankSize
    {
        Scout = 1,
        Light = 2,
        Medium = 3,
        Heavy = 4
    }
}
