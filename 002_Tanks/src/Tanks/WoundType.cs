/*
 * How badly a crew is wounded; UserWound reads it as a server number.
 */
namespace Tanks
{
    public enum WoundType
    {
        None = 0,
        Light = 1,
        Heavy = 2
    }
}
