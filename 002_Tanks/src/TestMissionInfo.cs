/*
 * Describes a single mission: its type, map, rewards and power, the enemy's identity and levels,
 * the enemy squad, and defences given by type, level and shell ID. Numbers default to 0, and both
 * lists start empty rather than null.
 */
using System.Collections.Generic;
using Tanks;

public class TestMissionInfo
{
    public enum MissionType
    {
        Attack,
        Convoy
    };

    public enum DefenceType
    {
        none,
        Mines,
        TurretTower,
        Gun,
        Unit,
        ArtilleryStrike,
        Alarm,
        Ambush
    }

    public class TestDefenceInfo
    {
        public DefenceType type = DefenceType.none;
        public int lvl = 0;
        public int shellID = 0;
    }

    public MissionType missionType = MissionType.Attack;
    public string mapName;
    public int resourceMoney = 0;
    public int resourceProdPts = 0;
    public int power = 0;
    public string enemyName; 
    public string enemyClanName; 
    public int enemyClanLvl = 0;
    public int enemyLvl = 0;
    public int enemyId = 0;

    public List<UserUnit> enemySquad = new List<UserUnit>();
    public List<TestDefenceInfo> defenceObjects = new List<TestDefenceInfo>();
}
