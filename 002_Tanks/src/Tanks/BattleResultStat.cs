/*
 * One player's result of a battle as it is sent to the other players and read back: who the player
 * is, the kind of mission, when, the points and outcome, the units' results and the damage the
 * enemy took. Made from the player's UserBattleResult at the end of a battle.
 */
using System;
using System.Collections.Generic;

namespace Tanks
{
    public class BattleResultStat
    {
        public int userId;
        public string name = string.Empty;
        public int lvl;
        public string clanName = string.Empty;
        public int squadPower;
        public MissionType missionType;
        public double timestamp;
        public int _controlPointsCount;
        public int _gameStatus;
        public string _singleResultStr = string.Empty;
        public List<UnitBattleResult> _units = new List<UnitBattleResult>();
        public List<DestroyedUnit> _enemyDamageTaken = new List<DestroyedUnit>();

        public BattleResultStat()
        {
        }

        public BattleResultStat(UserBattleResult result, MissionType missionType)
        {
            userId = result.user.ID;
            name = result.user.Name;
            lvl = result.user.Level;
            clanName = result.user.ClanName;
            this.missionType = missionType;
            timestamp = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
            _controlPointsCount = result.controlPointsCount;
            _gameStatus = (int)result.gameStatus.VictoryStatus;
            _singleResultStr = result.singleResultStr;
            _units = result.units;
            _enemyDamageTaken = result.enemyDamageTaken;
            foreach (UnitBattleResult unit in result.units)
            {
                squadPower += unit.power;
            }
        }
    }
}
