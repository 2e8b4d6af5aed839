/*
 * Mission difficulty as the server stores it: the campaign levels, and the event map's tiers.
 */
namespace Tanks
{
    public enum ServerDifficulty
    {
        Easy = 0,
        Medium = 1,
        Hard = 2,
        Nui = 3,
        Old = 4,
        Vet = 5
    }
}
