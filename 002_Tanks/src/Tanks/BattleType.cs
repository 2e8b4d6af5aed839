/*
 * The kind of battle being prepared or fought; NetworkMenu keeps the last multiplayer kind in
 * PlayerPrefs as a number.
 */
namespace Tanks
{
    public enum BattleType
    {
        None = 0,
        SingleTutorial = 1,
        SingleCampaign = 2,
        RadarMissions = 3,
        EventMission = 4,
        AsynchronousPvP = 5,
        DeathMatch = 6,
        Duel = 7,
        Tournament = 8
    }
}
