/*
 * Difficulty of a campaign mission as the menus show it; a mission's number casts to it.
 */
namespace Tanks
{
    public enum Difficulty
    {
        VeryEasy = 0,
        Easy = 1,
        Medium = 2,
        Hard = 3,
        VeryHard = 4
    }
}
