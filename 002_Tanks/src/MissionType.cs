/*
 * Mission kinds of a game room or a battle result; the server sends them as numbers ("mt", "tp").
 */
public enum MissionType
{
    None = 0,
    Campaign = 1,
    Attack = 2,
    EnemyDemoliton = 3,
    PvEmission3 = 4,
    AsynchronousPvP = 5,
    PvPDeathmatch = 6,
    PvPDomination = 7,
    PvPBaseVsBase = 8,
    PvPDeathmatch2x2 = 9,
    PvPDomination2x2 = 10,
    PvPBaseVsBase2x2 = 11
}
