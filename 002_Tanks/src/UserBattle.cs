/*
 * A player's entry in a battle table (arena top, an opponent to attack): place and rating, profile,
 * the squad's units and crews with their total power, and the attack and defence bonuses in force.
 */
using System.Collections.Generic;
using Tanks;

public class UserBattle
{
    public int id;
    public int userId;
    public int place;
    public UserProfile userProfile;
    public int squadPower;
    public int rating;
    public double attackBonus;
    public double defenseBonus;
    public List<UserUnit> squadUnits;
    public List<UserCrew> squadCrews;

    public UserBattle()
    {
    }

    /// <summary>
    /// The entry of an opponent taken from a battle's player info. The info only tells whether a bonus
    /// is active, so an active bonus counts as 1.
    /// </summary>
    public UserBattle(UserBattleInfo info)
    {
        userProfile = info.userProfile;
        userId = info.userProfile != null ? info.userProfile.id : 0;
        squadPower = info.squadPower;
        rating = info.rating;
        attackBonus = info.hasAttackBonus ? 1.0 : 0.0;
        defenseBonus = info.hasDefenceBonus ? 1.0 : 0.0;
        squadUnits = info.squadUnits != null ? new List<UserUnit>(info.squadUnits) : new List<UserUnit>();
        squadCrews = info.squadCrews != null ? new List<UserCrew>(info.squadCrews) : new List<UserCrew>();
    }
}
