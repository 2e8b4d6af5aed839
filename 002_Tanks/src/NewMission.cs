/*
 * A mission record made of plain fields. It turns its reward fields into a list of Bonus entries,
 * scales a power value from the strongest tanks, and tells whether its type is one of the
 * player-versus-player modes.
 */
using System.Collections.Generic;
using Tanks;
using UnityEngine;

public class NewMission
{
    public int id;
    public int missionId;
    public string name;
    public int cost;
    public MissionType type;
    public string map;
    public double money;
    public double gold;
    public int pPoints;
    public int resPoints;
    public int itemId;
    public int itemCnt;
    public int exp;
    public int mult;
    public int difficulty;
    public int goal;
    public int power1;
    public int power1num;
    public int userLevel;
    public int unitPower;
    public bool viewed;
    public int userZone;



    public List<Bonus> GetRewards()
    {
        var rewards = new List<Bonus>(4);

        // Money is truncated to an int, and this first bonus leaves its type unset.
        rewards.Add(new Bonus { num = (int)money });
        rewards.Add(new Bonus { type = BonusType.Parts, num = pPoints });
        rewards.Add(new Bonus { type = BonusType.Experience, num = exp });
        rewards.Add(new Bonus { type = BonusType.Item, num = itemCnt, item = itemId, id = itemId });

        return rewards;
    }



    public int GetSumPower()
    {
        // The sum for the five strongest tanks is cached in Heap and is recomputed only while it
        // is zero.
        if (Heap.sumTopTanksPower == 0)
        {
            Heap.sumTopTanksPower = Heap.GetSummPowerMostPowerfulTanks(5);
        }
        // mult acts as a percentage: mult 150 with a sum of 2000 gives 3000, and integer division
        // drops any remainder.
        return (mult * Heap.sumTopTanksPower) / 100;
    }

    public bool IsMultiplayer()
    {
        switch (type)
        {
            case MissionType.PvPDeathmatch:
            case MissionType.PvPDomination:
            case MissionType.PvPBaseVsBase:
            case MissionType.PvPDeathmatch2x2:
            case MissionType.PvPDomination2x2:
            case MissionType.PvPBaseVsBase2x2:
                return true;
        }

        return false;
    }
}
