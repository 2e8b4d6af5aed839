using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

namespace Tanks
{
    public class User
    {
        public int id;
        public string name;
        public string socid;
        public int rating;
        public int ratingDeltaWin;
        public int ratingDeltaLose;
        public int level;
        public float gold;
        private float money;
        public string locale;
        public int experience;
        public int victories;
        public int defeats;
        public int slots;
        public int flags;
        public int draws;
        public string FB;
        public string TW;
        public int powerSlots;
		public int clan_id;
		public int clan_position;
        private int ProductionPoints;
        public int Tier;
        private int zones1;
        public int hiredTanks;
        public int scanAttempt;
        public double scanTime;
        public int synPVP;
		public List<int> battleSquad;
        public int battlesCount;
        public double battlesLastTime;
        public double battleDailyRewardTime;
        public double battleBestReward;
        public int multipleDefeatsCount;
        public int multipleVictoriesCount;
        public double banEndTime;
        public double dailyRewardTime;
        public int dailyRewardIndex;
        public int eventReputation;
        public List<int> eventRewards;
        public int EventFuelRestoreAttempt;
        public int marketBuyAttempts;
        public double VIPgold;
        public double VIPsubscription;
        public Dictionary<string, TutorialManager.TutorialStatus> tutorialState = new Dictionary<string, TutorialManager.TutorialStatus>();
        public Dictionary<int, int> todoState;
        public List<int> todoReward;
        public double gameTime;

        public Dictionary<Clan.Skills, int> skills = new Dictionary<Clan.Skills, int>();


        public User(int id,
            string name,
            string socid,
            int rating,
            int level,
            float gold,
            float money,
            string locale,
            int experience,
            int victories,
            int defeats,
            int slots,
            int draws,
            string FB,
            string TW,
            int flags,
            int powerSlots,
            int ProductionPoints,
            int Tier,
            int clan_id,
            int clan_position,
            int zones1,
            int hiredTanks,
            int scanAttempt,
            double scanTime,
            int synPVP,
			List<int> battleSquad,
            int battlesScan,
            double battlesLastScan,
            int battlesCount,
            double battleTime,
            double battlesLastTime,
            double battleDailyRewardTime,
            double battleBestReward,
            string tutorialState,
            Dictionary<int, int> todoState,
            int[] todoReward,
            double gameTime,
            double banEndTime,
            List<int> clanSkillData,
            double dailyRewardTime,
            int dailyRewardIndex,
            int eventReputation,
            double VIPgold,
            double VIPsubscription,
            int EventFuelRestoreAttempt,
            int marketBuyAttempts,
            int[] eventReward)
        {
            this.id = id;
            this.name = name;
            this.socid = socid;
            this.rating = rating;
            this.level = level;
            this.money = money;
            this.gold = gold;
            this.locale = locale;
            this.experience = experience;
            this.victories = victories;
            this.defeats = defeats;
            this.slots = slots;
            this.draws = draws;
            this.FB = FB;
            this.TW = TW;
            this.flags = flags;
            this.powerSlots = powerSlots;
			this.clan_id = clan_id;
			this.clan_position = clan_position;
            this.ProductionPoints = ProductionPoints;
            this.Tier = Tier;
            this.zones1 = zones1;
            this.hiredTanks = hiredTanks;
            this.scanAttempt = scanAttempt;
            this.scanTime = scanTime;
            this.synPVP = synPVP;
			this.battleSquad = battleSquad;
            this.battlesCount = battlesCount;
            this.battlesLastTime = battlesLastTime;
            this.battleDailyRewardTime = battleDailyRewardTime;
            this.battleBestReward = battleBestReward;
            this.tutorialState = StringToDictionary(tutorialState);
            this.todoState = todoState ?? new Dictionary<int, int>();
            this.todoReward = todoReward != null ? new List<int>(todoReward) : new List<int>();
            this.gameTime = gameTime;
            this.banEndTime = banEndTime;
            this.dailyRewardTime = dailyRewardTime;
            // Indexes above 7 are stored as 7.
            this.dailyRewardIndex = dailyRewardIndex <= 7 ? dailyRewardIndex : 7;
            this.eventReputation = eventReputation;
            this.VIPgold = VIPgold;
            this.VIPsubscription = VIPsubscription;
            this.EventFuelRestoreAttempt = EventFuelRestoreAttempt;
            this.marketBuyAttempts = marketBuyAttempts;
            this.eventRewards = eventReward != null ? new List<int>(eventReward) : new List<int>();

            // Flags from 11 upward map one-to-one onto pushSettings: flag 11 goes to slot 0, flag
            // 12 to slot 1, and so on, as 1 when set and 0 when clear.
            for (int i = 11; i < 11 + Heap.pushSettings.Length; i++)
                Heap.pushSettings[i - 11] = HasFlag((Flags)i) ? (byte)1 : (byte)0;

            // Skill levels are paired with Clan.Skills in enum order, and skills beyond the end of
            // clanSkillData get level 0. Every skill therefore has a key for the skill methods'
            // indexers. clanSkillData must not be null.
            int index = 0;
            foreach (Clan.Skills skill in Enum.GetValues(typeof(Clan.Skills)))
            {
                skills.Add(skill, index >= clanSkillData.Count ? 0 : clanSkillData[index]);
                index++;
            }
        }

        /// <summary>
        /// Scans rows from last to first and returns the level of the first row whose GoldStart is
        /// at most VIPgold, so rows must be ordered by rising GoldStart. With starts 0, 100 and 500
        /// for levels 1 to 3, VIPgold 250 fails 500, passes 100 and gives level 2. If no row
        /// matches, it returns 1.
        /// </summary>
        public int GetUserVIP()
        {
            int[][] vip = Query.instance.VIPMatrix;
            for (int i = vip.Length - 1; i >= 0; i--)
                if (VIPgold >= vip[i][(int)VIPdata.GoldStart])
                    return vip[i][(int)VIPdata.LevelVIP];
            return 1;
        }

        /// <summary>
        /// Returns the row holding the current level, or row 0 when no row holds it.
        /// </summary>
        public int[] GetVIPData()
        {
            int level = GetUserVIP();
            int[][] vip = Query.instance.VIPMatrix;
            for (int i = vip.Length - 1; i >= 0; i--)
                if (level == vip[i][(int)VIPdata.LevelVIP])
                    return vip[i];
            return vip[0];
        }

        /// <summary>
        /// Columns other than the two subscription bonuses yield 0 once VIPsubscription is earlier
        /// than stime. Otherwise the column's percentage is applied to count and rounded up: count
        /// 45 at 10 percent gives 4.5, then 5.
        /// </summary>
        public double GetVIPSubscribtionBonus(VIPdata vip, double count, double stime)
        {
            if (vip != VIPdata.SubscriptionBonus && vip != VIPdata.SubscriptionDropBonus)
            {
                if (VIPsubscription < stime)
                    return 0;
            }
            return Math.Ceiling(count * GetVIPData()[(int)vip] / 100);
        }

        /// <summary>
        /// Acts only when this purchase lifted the player into the current VIP level. If that
        /// level's UnlimitedFuelEndDays exceeds 700, the headquarters fuel is set to 1.0 at stime.
        /// </summary>
        public void CheckUnlimitFuel(double stime, int goldPurchased)
        {
            if (CheckVIPLevelUpdate(stime, goldPurchased) < 0)
                return;
            int[] vip = GetVIPData();
            if (vip[(int)VIPdata.UnlimitedFuelEndDays] > 700)
            {
                var building = Query.instance.userBuildings.Find(c => c.type == BuildingType.HeadQuarters);
                building.SetFuel(stime, 1.0f);
            }
        }

        /// <summary>
        /// Takes the gold held before the purchase, VIPgold minus goldPurchased. If that amount was
        /// below the current level's GoldStart, the purchase crossed into the level and the
        /// previous level, floored at 0, is returned; otherwise the result is -1. For example, a
        /// start of 100 with VIPgold 120 and a purchase of 50 leaves 70, which is below 100.
        /// </summary>
        public int CheckVIPLevelUpdate(double timeNow, int goldPurchased)
        {
            int[] vip = GetVIPData();
            if (VIPgold - goldPurchased < vip[(int)VIPdata.GoldStart]) 
                return Math.Max(vip[(int)VIPdata.LevelVIP] - 1, 0);
            return -1;
		}

        /// <summary>
        /// Changes flags only when needed, so repeated calls leave it unchanged.
        /// </summary>
        public void AddFlag(Flags flag)
        {
            flags = HasFlag(flag) ? flags : Query.AddFlag(flags, (int)flag);
        }

        public void RemoveFlag(Flags flag)
        {
            flags = HasFlag(flag) ? Query.RemoveFlag(flags, (int)flag) : flags;
        }

        public bool HasFlag(Flags flag)
        {
            return Query.HasFlag(flags, (int)flag);
        }

        /// <summary>
        /// Zones are bits of a single int and valid only from 1 to 30. Outside that range
        /// IsZoneOpened returns false and OpenZone does nothing.
        /// </summary>
        public bool IsZoneOpened(int zone)
        {
            return zone <= 30 && zone > 0 && Query.HasFlag(zones1, zone);
        }
        public void OpenZone(int zone)
        {
            if (zone <= 30 && zone > 0)
                zones1 = Query.AddFlag(zones1, zone);
        }
        public bool CanAddMoney(int toAdd)
        {
            return this.money + toAdd <= Query.instance.LimitMoney;
        }
        /// <summary>
        /// Adds only what fits under LimitMoney and returns the remainder. With limit 1000, money
        /// 900 and toAdd 250, 100 is added, money becomes 1000 and 150 is returned. If money
        /// already exceeds the limit, nothing is added.
        /// </summary>
        public int AddMoney(int toAdd)
        {
            int added = (int)Math.Min(toAdd, Math.Max(0, Query.instance.LimitMoney - money));
            money += added;
            return toAdd - added;
        }
        /// <summary>
        /// Same clamping as AddMoney, applied to ProductionPoints against LimitDetails.
        /// </summary>
        public int AddDetails(int toAdd)
        {
            int added = Math.Min(toAdd, Math.Max(0, Query.instance.LimitDetails - ProductionPoints));
            ProductionPoints += added;
            return toAdd - added;
        }
        /// <summary>
        /// Money is stored as a float, and this truncates it toward zero.
        /// </summary>
        public int GetMoney()
        {
            return (int)this.money;
		}
		public int GetDetails(){
			return this.ProductionPoints;
		}
		public void SetMoney(int money){
			this.money = money;
		}
		public void SetDetails(int details){
			this.ProductionPoints = details;
		}
		/// <summary>
		/// Subtracts with no lower bound, so the balance can go below zero.
		/// </summary>
		public void SpendMoney(int toSpend){
			this.money -= toSpend;
		}
		public void SpendDetails(int toSpend){
			this.ProductionPoints -= toSpend;
		}
        public void AddGoldWithoutLimits(int toAdd)
        {
            this.gold += toAdd;
		}
		/// <summary>
		/// Adds the whole amount even past LimitMoney but returns the excess AddMoney would have
		/// returned. With limit 1000, money 900 and toAdd 250, money becomes 1150 and 150 is
		/// returned. The details variant does the same for ProductionPoints.
		/// </summary>
		public int AddMoneyWithoutLimits(int toAdd){
			int added = (int)Math.Min (toAdd, Math.Max (0, Query.instance.LimitMoney - this.money));
			money += toAdd;
			return toAdd - added;
		}
		public int AddDetailsWithoutLimits(int toAdd){
			int added = Math.Min (toAdd, Math.Max (0, Query.instance.LimitDetails - this.ProductionPoints));
			ProductionPoints += toAdd;
			return toAdd - added;
		}
        /// <summary>
        /// Subtracts the server time, converted to local, from the offer's endTime. The remaining
        /// milliseconds, floored at 0, are rounded up to whole seconds, so 1500 gives 2. With no
        /// active beginner offer, the result is 0.
        /// </summary>
        public int GetBeginnerSecondsLeft()
        {
            UserAction beginner = OfferManager.GetActiveOffers().Find(ua => ua.offerType == Actions.OfferType.BeginnerPack);
            if (beginner != null)
            {
                double milliseconds = Math.Max(0, beginner.endTime - Query.ServerTimeToLocal(Query.GetTimeNow()));
                return (int)Math.Ceiling(milliseconds / 1000f);
            }
            return 0;
        }

        /// <summary>
        /// Items are not granted here; only Heap.refreshItemInventory is set. Money and parts go
        /// through the clamped adders, and any excess is dropped. Tank and crew bonuses are
        /// ignored.
        /// </summary>
        public void AddBonus(Bonus bonus)
        {
            
            switch (bonus.type)
            {
                case BonusType.Money:
                    AddMoney(bonus.num);
                    break;
                case BonusType.Gold:
                    this.gold += bonus.num;
                    break;
                case BonusType.Item:
                    Heap.refreshItemInventory = true;
                    break;
                case BonusType.Parts:
                    AddDetails(bonus.num);
                    break;
                case BonusType.Experience:
                    experience += bonus.num;
                    break;
            }
        }
        /// <summary>
        /// Unlike AddBonus, this grants items through ItemService and also adds tanks and crews,
        /// creating the lists on Query.instance when they are null. A tank is converted, appended,
        /// and passed with its new last index to ChangeSlot.
        /// </summary>
        public void AddNowBonus(Bonus bonus)
        {
            switch (bonus.type)
            {
                case BonusType.Money:
                    AddMoney(bonus.num);
                    break;
                case BonusType.Gold:
                    this.gold += bonus.num;
                    break;
                case BonusType.Item:
                    ItemService.Instance.AddItem(this.id, bonus.id, bonus.item, bonus.num);
                    break;
                case BonusType.Parts:
                    AddDetails(bonus.num);
                    break;
                case BonusType.Experience:
                    experience += bonus.num;
                    break;
                case BonusType.Tank:
                    if (bonus.userUnit != null)
                    {
                        HangarUnit u = Query.instance.UnitConvert(bonus.userUnit);

                        if (Query.instance.Units == null)
                            Query.instance.Units = new List<HangarUnit>();

                        Query.instance.Units.Add(u);
                        Query.instance.ChangeSlot(Query.instance.Units.Count - 1, false, Query.instance.Units[Query.instance.Units.Count - 1]);
                    }
                    break;
                case BonusType.Crew:
                    if (bonus.userCrew != null)
                    {
                        if (Query.instance.userCrews == null)
                            Query.instance.userCrews = new List<UserCrew>();

                        Query.instance.userCrews.Add(bonus.userCrew);
                    }
                    break;
            }
        }

        /// <summary>
        /// Parses text like "name,Status;other,Status", where each status is a TutorialStatus
        /// member name. Entries with fewer than two parts, or with a blank name or status, are
        /// skipped. Enum.Parse throws on an unknown status, and Add throws when a name repeats.
        /// </summary>
        public static Dictionary<string, TutorialManager.TutorialStatus> StringToDictionary(string stringData)
        {
            Dictionary<string, TutorialManager.TutorialStatus> state = new Dictionary<string, TutorialManager.TutorialStatus>();
            if (string.IsNullOrEmpty(stringData))
                return state;
            string[] sd = stringData.Split(';');
            foreach (var s in sd)
            {
                string[] data = s.Split(',');
                if (data.Length < 2 || string.IsNullOrEmpty(data[0].Trim()) || string.IsNullOrEmpty(data[1].Trim()))
                    continue;
                state.Add(data[0].Trim(), (TutorialManager.TutorialStatus)Enum.Parse(typeof(TutorialManager.TutorialStatus), data[1].Trim()));
            }
            return state;
        }

        /// <summary>
        /// A new id starts at 0 and is incremented at once, so the first call stores 1.
        /// </summary>
        public void UpdateTodoState(int todoId)
        {
            if (!todoState.ContainsKey(todoId))
                todoState.Add(todoId, 0);
            todoState[todoId]++;
        }

        public int UpgradeSkill(Clan.Skills skillType)
        {
            return ++skills[skillType];
        }

        public int GetCurrentSkillBonus(Clan.Skills skillType)
        {
            return skills[skillType];
        }

        /// <summary>
        /// Returns the next level if ClanService has settings for it; otherwise it returns the
        /// current level, so at the top level both values match.
        /// </summary>
        public int GetNextSkillBonus(Clan.Skills skillType)
        {
            ClanSkillLevel skillLevel = null;

            if (ClanService.Instance.GetSkillLevelSettings((int)skillType, skills[skillType] + 1, out skillLevel))
            {
                return skills[skillType] + 1;
            }

            return skills[skillType];
        }
    }
}
