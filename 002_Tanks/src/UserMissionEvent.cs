/*
 * The user's progress in one event: when it started, the tier and power the event was made for, the
 * state of the map's cells, the squad's units, the missions on the map and the event bonuses owned,
 * counted per Cell.BonusType (bonus[(int)type]).
 */
using System;
using System.Collections.Generic;
using Tanks;

public class UserMissionEvent
{
    public int id;

    public int userId;

    public int eventId;

    public double startTime;

    public int userTier;

    public int userPower;

    public UserProfile lastUserProfile;

    public UserEventMapState[] map;

    public int lastCellIndex;

    public int repMultiply;

    public int[] bonus;

    public List<UnitState> squadData;

    public List<NewMission> fightMissions;

    public List<NewMission> targetMissions;

    public List<NewMission> encounterMissions;

    public int GetBonus(Cell.BonusType type)
    {
        int index = (int)type;
        if (bonus == null || index < 0 || index >= bonus.Length)
        {
            return 0;
        }
        return bonus[index];
    }

    /// <summary>
    /// Adds (or, with a negative amount, takes) bonuses of one type.
    /// </summary>
    public void AddBonus(Cell.BonusType type, int amount)
    {
        int index = (int)type;
        int length = Enum.GetValues(typeof(Cell.BonusType)).Length;
        if (bonus == null)
        {
            bonus = new int[length];
        }
        else if (bonus.Length <= index)
        {
            Array.Resize(ref bonus, Math.Max(length, index + 1));
        }
        bonus[index] += amount;
    }
}
