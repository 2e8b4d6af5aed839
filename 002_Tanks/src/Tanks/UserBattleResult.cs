/*
 * Holds one player's battle outcome as mutable state. That state covers the player's identity,
 * damage and reconnect counts, end-of-game flags, the reward, unit results, power-up lists and
 * tallies of enemy units hit. The constructor builds either an empty player record or a fixed bot
 * record. Three methods merge repeated events into existing list entries instead of appending
 * duplicates: power-up use is counted by shop id and also stamps an expiry, expiry times are kept
 * one per id, and enemy damage is summed per unit id. The nested User, Reward, Statistics and
 * GameStatus types are plain containers apart from two derived flags.
 */
using System.Collections.Generic;

namespace Tanks
{
    public class UserBattleResult
    {
        private int _zoneUnlock;
        /// <summary>
        /// _crew starts null, unlike the other reference fields, which start as empty objects or
        /// lists.
        /// </summary>
        private UserCrew _crew;

        private User _user = new User();
        private Statistics _statistics = new Statistics();
        private GameStatus _gameStatus = new GameStatus();
        private Reward _reward = new Reward();
        private List<UnitBattleResult> _units = new List<UnitBattleResult>();
        private List<UserItem> _powerUps = new List<UserItem>();//осталось у игрока и выданные за бой
        private List<UserItem> _usedPowerUps = new List<UserItem>(); // использованные на миссии power ups
        private List<UserItem> _totalPowerUps = new List<UserItem>();
        /// <summary>
        /// Holds one entry per power-up id as long as it is filled only through
        /// SavePowerUpExpireTime.
        /// </summary>
        private List<PowerUpExpireTime> _powerUpsExpireTime = new List<PowerUpExpireTime>();
        private int _researchPoints;
        private int _currentClanTax;
        private bool _isThereAnyQuestCompleted;
        private int _controlPointsCount;
        private bool _exchangedResults;
        /// <summary>
        /// Filled through AddEnemyDamageTaken, each DestroyedUnit accumulating destroy count and
        /// damage for one enemy unit id.
        /// </summary>
        private List<DestroyedUnit> _enemyDamageTaken = new List<DestroyedUnit>();
        private int _platformNum;
        /// <summary>
        /// Starts as an empty string rather than null, so reading it needs no null check.
        /// </summary>
        private string _singleResultStr = string.Empty;

        /// <summary>
        /// With the defaults a plain User is created and userName is ignored. With bot set, the
        /// record gets the passed name, level 99, ID -1, side B and the bot flag.
        /// </summary>
        public UserBattleResult(string userName = "", bool bot = false)
        {
            user = new User();
            if(bot) {
                user.Name = userName;
                user.Level = 99;
                user.ID = -1;
                user.Side = _PlayerSide.SideB;
                user.IsBot = true;
            }
        }

        /// <summary>
        /// Counts one use of a power-up in usedPowerUps and stamps its expiry. Each stored entry's
        /// itemId is mapped to a shop id through ItemService and compared with powerUpShopID, and
        /// the first match has its amount raised by one. With no match, a new UserItem built from
        /// the user id and shop id is appended. Two calls with the same shop id therefore leave one
        /// entry, bumped by the second call. The expiry is saved either way, so the last call's
        /// expireTime wins.
        /// </summary>
        public void UsePowerUp(int currentUserId, int powerUpShopID, double expireTime)
        {
            bool isAdded = false;
            
            for(int i=0; i < usedPowerUps.Count; i++)
            {
                int itemShopId = ItemService.Instance.GetItemCustomIdByItemId(usedPowerUps[i].itemId);
                
                if(itemShopId == powerUpShopID)
                {
                    usedPowerUps[i].amount++;
                    isAdded = true;
                    break;
                }
            }

            if (isAdded == false)
            {
                usedPowerUps.Add(new UserItem(currentUserId, 0, powerUpShopID, 1));
            }

            SavePowerUpExpireTime(powerUpShopID, expireTime);
        }

        /// <summary>
        /// Upserts the expiry for powerUpID: an entry with that id has its time overwritten,
        /// otherwise a new entry is added. Repeated calls keep one entry holding the latest time.
        /// </summary>
        public void SavePowerUpExpireTime(int powerUpID, double expireTime)
        {
            bool isAdded = false;

            foreach(PowerUpExpireTime p in powerUpsExpireTime)
            {
                if(p.id == powerUpID)
                {
                    p.time = expireTime;
                    isAdded = true;
                    break;
                }
            }

            if(isAdded == false)
            {
                powerUpsExpireTime.Add(new PowerUpExpireTime(powerUpID, expireTime));
            }
        }

        /// <summary>
        /// Adds destroyCount and damage to the tally for du, matched by du.id. The loop does not
        /// stop at a match, so every entry with that id is updated, and a new entry is created only
        /// when none match. Example: an entry with count 1 and damage 50, then a call with 2 and
        /// 30, leaves count 3 and damage 80.
        /// </summary>
        public void AddEnemyDamageTaken(DefaultUnit du, int destroyCount, int damage)
        {
            bool isAdded = false;
            foreach(DestroyedUnit craft in enemyDamageTaken)
            {
                if(craft.du.id == du.id)
                {
                    craft.count += destroyCount;
                    craft.damage += damage;
                    isAdded = true;
                }
            }

            if (isAdded == false)
            {
                enemyDamageTaken.Add(new DestroyedUnit(du, destroyCount, damage));
            }
        }

        /// <summary>
        /// The setter replaces the whole object, so a reference taken from an earlier get no longer
        /// reflects this result.
        /// </summary>
        public User user
        {
            set { _user = value; }
            get { return _user; }
        }

        public Statistics statistics
        {
            set { _statistics = value; }
            get { return _statistics; }
        }

        public GameStatus gameStatus
        {
            set { _gameStatus = value; }
            get { return _gameStatus; }
        }

        public Reward reward
        {
            set { _reward = value; }
            get { return _reward; }
        }

        public int zoneUnlock
        {
            get { return _zoneUnlock; }
            set { _zoneUnlock = value; }
        }

        public List<UnitBattleResult> units
        {
            get { return _units; }
            set { _units = value; }
        }

        public List<UserItem> powerUps
        {
            get { return _powerUps; }
            set { _powerUps = value; }
        }

        public UserCrew crew
        {
            get { return _crew; }
            set { _crew = value; }
        }

        public int researchPoints
        {
            get { return _researchPoints; }
            set { _researchPoints = value; }
        }
        public int currentClanTax
        {
            get { return _currentClanTax; }
            set { _currentClanTax = value; }
        }

        public bool isThereAnyQuestCompleted
        {
            get { return _isThereAnyQuestCompleted; }
            set { _isThereAnyQuestCompleted = value; }
        }

        public int controlPointsCount
        {
            get { return _controlPointsCount; }
            set { _controlPointsCount = value; }
        }

        /// <summary>
        /// This and the other list setters swap in a new list. UsePowerUp, SavePowerUpExpireTime
        /// and AddEnemyDamageTaken reach their lists through these properties, so they work on
        /// whatever list was last assigned, and assigning null makes them throw.
        /// </summary>
        public List<UserItem> usedPowerUps
        {
            get { return _usedPowerUps; }
            set { _usedPowerUps = value; }
        }

        public List<UserItem> totalPowerUps
        {
            get { return _totalPowerUps; }
            set { _totalPowerUps = value; }
        }

        public List<PowerUpExpireTime> powerUpsExpireTime
        {
            get { return _powerUpsExpireTime; }
            set { _powerUpsExpireTime = value; }
        }

        public bool exchangedResults
        {
            get { return _exchangedResults; }
            set { _exchangedResults = value; }
        }

        public List<DestroyedUnit> enemyDamageTaken
        {
            get { return _enemyDamageTaken;}
            set { _enemyDamageTaken = value;}
        }

        public int platformNum
        {
            get { return _platformNum; }
            set { _platformNum = value; }
        }

        public string singleResultStr
        {
            get { return _singleResultStr; }
            set { _singleResultStr = value; }
        }

        public class User
        {
            private int id;
            private string name;
            private bool isBot;
            private string clanName;
            private int clanLVL;
            private int level;
            private _PlayerSide _side;

            private int _syncPVPBattles;

            /// <summary>
            /// Only clanName is initialised, to an empty string. name stays null until set, which
            /// is the case for non-bot results built by the outer constructor.
            /// </summary>
            public User()
            {
                clanName = string.Empty;
            }

            public int ID
            {
                get { return id; }
                set { id = value; }
            }

            public string Name
            {
                get { return name; }
                set { name = value; }
            }

            public bool IsBot
            {
                get { return isBot; }
                set { isBot = value; }
            }

            public string ClanName
            {
                get { return clanName; }
                set { clanName = value; }
            }

            public int ClanLvl
            {
                get { return clanLVL; }
                set { clanLVL = value; }
            }

            public int Level
            {
                set { level = value; }
                get { return level; }
            }

            public _PlayerSide Side
            {
                get { return _side; }
                set { _side = value; }
            }

            public int SyncPVPBattles
            {
                set { _syncPVPBattles = value; }
                get { return _syncPVPBattles; }
            }

            /// <summary>
            /// Derived, not stored. It is true only when Heap's game mode is Multi and
            /// SyncPVPBattles has reached the daily count from settings, whose numeric value n is
            /// truncated to int. Example: a setting of 5 with 5 battles gives true and with 4 gives
            /// false; outside Multi it is false.
            /// </summary>
            public bool SyncPVPReachedMaxLimit
            {
                get
                {
                    return ((Heap.GameMode == _GameMode.Multi) &&
                            (SyncPVPBattles >= (int)Settings.Get<JSONObject>(Def.PVPDailyCount).n));
                }
            }
        }

        /// <summary>
        /// Money and Gold are float while every other amount, including the VIP ones, is int.
        /// </summary>
        public class Reward
        {
            private int _exp;
            private int _rating;
            private float _money;
            private float _gold;
            private int _parts;
            private int _itemConfigId;
            private int _amount;
            private int _itemId;
            private int _VIPexp;
            private int _VIPparts;
            private int _VIPmoney;
            private int _VIPitem;
            private int _repair;

            /// <summary>
            /// Zeroes every field, including the item and VIP values, leaving the instance as a
            /// freshly created one would be.
            /// </summary>
            public void Clean()
            {
                _exp = 0;
                _rating = 0;
                _money = 0;
                _gold = 0;
                _VIPexp = 0;
                _VIPparts = 0;
                _VIPmoney = 0;
                _VIPitem = 0;
                _parts = 0;
                _itemConfigId = 0;
                _amount = 0;
                _itemId = 0;
                _repair = 0;
            }

            public int Exp
            {
                get { return _exp; }
                set { _exp = value; }
            }
            
            public int Rating
            {
                get { return _rating; }
                set { _rating = value; }
            }

            public float Money
            {
                get { return _money; }
                set { _money = value; }
            }

            public int Repair
            {
                get { return _repair; }
                set { _repair = value; }
            }

            public int VIPexp
            {
                get { return _VIPexp; }
                set { _VIPexp = value; }
            }
            public int VIPparts
            {
                get { return _VIPparts; }
                set { _VIPparts = value; }
            }
            public int VIPmoney
            {
                get { return _VIPmoney; }
                set { _VIPmoney = value; }
            }
            public int VIPitem
            {
                get { return _VIPitem; }
                set { _VIPitem = value; }
            }

            public float Gold
            {
                get { return _gold; }
                set { _gold = value; }
            }

            public int Parts
            {
                get { return _parts; }
                set { _parts = value; }
            }

            public int ItemConfigId
            {
                get { return _itemConfigId; }
                set { _itemConfigId = value; }
            }

            public int Amount
            {
                get { return _amount; }
                set { _amount = value; }
            }

            public int ItemId
            {
                get { return _itemId; }
                set { _itemId = value; }
            }
        }

        public class Statistics
        {
            private int _damageDone;
            private int _connectAgainCount;

            public int DamageDone
            {
                get { return _damageDone; }
                set { _damageDone = value; }
            }

            public int ConnectAgainCount
            {
                get { return _connectAgainCount; }
                set { _connectAgainCount = value; }
            }
        }

        public class GameStatus
        {
            private bool _forceExit;
            private bool _disconnected;
            private bool _endGameReceive;
            private bool _aloneAndSurrender;
            private GameEndStatus _victoryStatus;

            /// <summary>
            /// True when any of force exit, disconnect or alone-and-surrender is set.
            /// EndGameReceive and VictoryStatus play no part, so a result can count as a technical
            /// defeat whatever its victory status.
            /// </summary>
            public bool IsTechnicalDefeat
            {
                get{ return _forceExit || _disconnected || AloneAndSurrender; }
            }

            public bool ForceExit
            {
                get { return _forceExit; }
                set { _forceExit = value; }
            }

            public bool Disconnected
            {
                get { return _disconnected; }
                set { _disconnected = value; }
            }

            public bool EndGameReceive
            {
                get { return _endGameReceive; }
                set { _endGameReceive = value; }
            }

            public bool AloneAndSurrender
            {
                get { return _aloneAndSurrender; }
                set { _aloneAndSurrender = value; }
            }

            public GameEndStatus VictoryStatus
            {
                get { return _victoryStatus; }
                set { _victoryStatus = value; }
            }
        }

        /// <summary>
        /// SavePowerUpExpireTime finds these entries by id and overwrites time in place, which is
        /// why both fields are public and mutable.
        /// </summary>
        public class PowerUpExpireTime
        {
            public int id;
            public double time;

            public PowerUpExpireTime(int id, double time)
            {
                this.id = id;
                this.time = time;
            }
        }
    }

    /// <summary>
    /// AddEnemyDamageTaken adds to count and damage in place, so both fields change after
    /// construction.
    /// </summary>
    public class DestroyedUnit
    {
        public DefaultUnit du;
        public int count;
        public int damage;

        public DestroyedUnit(DefaultUnit du, int count, int damage)
        {
            this.du = du;
            this.count = count;
            this.damage = damage;
        }
    }
}
