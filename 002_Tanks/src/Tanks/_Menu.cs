/*
 * The screen the game is on (Heap.menu).
 */
namespace Tanks
{
    /// <summary>
    /// Each screen has a fixed number from 0 to 15, so a value kept or compared as an integer keeps
    /// its meaning only while these numbers stay as listed.
    /// </summary>
    public enum _Menu
    {
        MainMenu = 0,
        SingleMenu = 1,
        MultiPlayer = 2,
        NetworkAwait = 3,
        Battle = 4,
        BattleResult = 5,
        Hangar = 6,
        CampaignMenu = 7,
        EventMissions = 8,
        DailyMission = 9,
        Division = 10,
        Profile = 11,
        Todo = 12,
        Top = 13,
        Arena = 14,
        Practice = 15
    }
}
