/*
 * The clan tables from the server's static settings: the experience each clan level needs, and the
 * price and clan level of each level of each clan skill.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ClanSettings
{
    public List<ClanLevel> clanLevelConfig;

    public List<ClanSkillLevel> clanSkillConfig;
}
