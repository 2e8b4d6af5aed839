/*
 * Whether a battle is played alone or over the network; NetworkMenu keeps it in PlayerPrefs.
 */
namespace Tanks
{
    public enum _GameMode
    {
        none = 0,
        Single = 1,
        Multi = 2
    }
}
