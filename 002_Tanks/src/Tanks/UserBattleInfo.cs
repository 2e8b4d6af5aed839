/*
 * Holds one player's entry in a battle: side, profile, rating and attack or defence bonuses, plus
 * the squad's units, crews and total power.
 */
using System.Collections.Generic;

namespace Tanks
{
    public class UserBattleInfo
    {
        public int squadPower;
        
        public _PlayerSide side;
        
        public UserProfile userProfile;
        
        public List<UserUnit> squadUnits;

		public List<UserCrew> squadCrews;

        public bool hasAttackBonus;
        
        public bool hasDefenceBonus;

		public int rating;

        public UserBattleInfo()
        {
        }
    }
}
