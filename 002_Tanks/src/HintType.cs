/*
 * Groups of loading-screen hints that HintService builds from the localization keys.
 */
public enum HintType
{
    Invalid = -1,
    General = 0,
    Campaign = 1,
    RadarMissions = 2,
    Deathmatch = 3,
    Domination = 4,
    BaseVsBase = 5
}
