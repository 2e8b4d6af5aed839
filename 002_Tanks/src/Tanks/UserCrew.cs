/*
 * Keeps one player's crew member on the client: level and experience, skill ids and levels in six
 * numbered slots (1–5 regular, 6 elite), battle wounds and a cache of passive skill parameters.
 * Prices, level tables and skill definitions all come from Query.instance, so those tables must be
 * loaded before these methods run. Level progress is cached and marked stale whenever level or
 * experience is assigned, then recomputed on the next read. Every skill setter rebuilds
 * passiveStats through InitStats, and GetPassiveStatValue sums that cache per parameter type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tanks
{
    /// <summary>
    /// Юзер экипажа
    /// </summary>
    public class UserCrew {
        
        
        /// <summary>
        /// Highest crew level; RecalculateLevelBasedOnExp returns at once when level equals this
        /// value.
        /// </summary>
        public const int LvlCap = 65;
        public int id;   
        public int user;
        public string name;
        public UnitSide side;        
        
        private int _level;
        private int _experience;
		public int battleLevelUps; // количество апов за бой
		public int battleLevelProgress; // двоичная строка прогресса
        /// <summary>
        /// Both the level and experience setters clear isProgressRecalculated, so the next
        /// levelProgress read asks Query for a fresh value.
        /// </summary>
        public int level {     
            get {
                return _level;
            }
            set {
                _level = value;
                isProgressRecalculated = false;
            }
		}
		public int experience {
            get {
                return _experience;
            }
            set {
                _experience = value;
                isProgressRecalculated = false;
            }
		}
        /// <summary>
        /// Cached result of Query.instance.GetCrewLevelProgress; it is valid only while
        /// isProgressRecalculated is true.
        /// </summary>
        private float _levelProgress;
        private bool isProgressRecalculated;
        /// <summary>
        /// Reading recomputes only when the cache is stale. Assigning stores the value as given and
        /// marks it fresh, so a caller can set a known progress without a lookup.
        /// </summary>
        public float levelProgress {
            get {
                if (!isProgressRecalculated) {
                    _levelProgress = Query.instance.GetCrewLevelProgress(this);
                    isProgressRecalculated = true;
                }
                return _levelProgress;
            }
            set {
                _levelProgress = value;
                isProgressRecalculated = true;
            }
		}

        /// <summary>
        /// Id passed to GetDefaultCrewByID to find the default crew used by GetName, GetIcon and
        /// IsRenamed.
        /// </summary>
        public int crewId;
        public int tier;       
        /// <summary>
        /// A value above zero marks the crew as elite and enables slot 6 in InitStats and
        /// CanUpgradeAnySkill.
        /// </summary>
        public int eliteSkillId;
        public int skillId1;
        public int skillId2;
        public int skillId3;
        public int skillId4;
        public int skillId5;
      
        public int skilllvl1;
        public int skilllvl2;
        public int skilllvl3;
        public int skilllvl4;
        public int skilllvl5;
        public int eliteSkilllvl;
        /// <summary>
        /// Every constructor leaves this list empty; GetHealCost and GetHealTime still accept a
        /// null list.
        /// </summary>
        public List<BattleWound> wounds = new List<BattleWound>();
        /// <summary>
        /// Maps each slot number (1–6) to the parameter values that slot's skill contributes.
        /// InitStats rebuilds it and GetPassiveStatValue reads it.
        /// </summary>
        public Dictionary<int, Dictionary<Skills.ParamType, double>> passiveStats = new Dictionary<int, Dictionary<Skills.ParamType, double>>();                       

        public UserCrew() {
            this.wounds = new List<BattleWound>();
        }
        
        /// <summary>
        /// Takes the server fields in order. side is cast to UnitSide, idSideBonus becomes the
        /// elite skill id and skilllvl6 becomes the elite skill level.
        /// </summary>
        public UserCrew(int id, int userid, int crewId, int lvl, int exp, int tier, String name, int side, int idSideBonus, 
			                int skillId1, int skillId2, int skillId3, int skillId4, int skillId5, 
			                int skilllvl1, int skilllvl2, int skilllvl3, int skilllvl4, int skilllvl5, int skilllvl6) {
            this.id = id;
            this.user = userid;
            this.crewId = crewId;
            this.level = lvl;
            this.experience = exp;
            this.tier = tier;
            this.name = name;
            this.side = (UnitSide)side;
            this.eliteSkillId = idSideBonus;
            this.skillId1 = skillId1;
            this.skillId2 = skillId2;
            this.skillId3 = skillId3;
            this.skillId4 = skillId4;
            this.skillId5 = skillId5;
            this.skilllvl1 = skilllvl1;
            this.skilllvl2 = skilllvl2;
            this.skilllvl3 = skilllvl3;
            this.skilllvl4 = skilllvl4;
            this.skilllvl5 = skilllvl5;
            this.eliteSkilllvl = skilllvl6;
            // Assigning level and experience above marked progress stale; this assignment computes
            // it once and marks it fresh.
            this.levelProgress = Query.instance.GetCrewLevelProgress (this);
        }

        /// <summary>
        /// Copies another crew for a new owner. The new record's id is the passed crewId, while
        /// this.crewId is set to the source crew's id. Wounds start empty, passiveStats is rebuilt
        /// on first use, and progress is copied rather than recomputed.
        /// </summary>
        public UserCrew(UserCrew crew, int userid, int crewId) {
            this.id = crewId;
            this.user = userid;
            this.crewId = crew.id;
            this.level = crew.level;
            this.experience = crew.experience;
            this.tier = crew.tier;
            this.name = crew.name;
            this.side = crew.side;
            this.eliteSkillId = crew.eliteSkillId;
            this.skillId1 = crew.skillId1;
            this.skillId2 = crew.skillId2;
            this.skillId3 = crew.skillId3;
            this.skillId4 = crew.skillId4;
            this.skillId5 = crew.skillId5;
            this.skilllvl1 = crew.skilllvl1;
            this.skilllvl2 = crew.skilllvl2;
            this.skilllvl3 = crew.skilllvl3;
            this.skilllvl4 = crew.skilllvl4;
            this.skilllvl5 = crew.skilllvl5;
            this.eliteSkilllvl = crew.eliteSkilllvl;
            this.levelProgress = crew.levelProgress;
        }
        
        /// <summary>
        /// Adds a price for every wound still running: remaining time times HealWoundPrice for the
        /// wound type, rounded up per wound. Example: 12.4 left at 3 gives ceil(37.2) = 38. Healed
        /// wounds and a null or empty list add nothing.
        /// </summary>
        public int GetHealCost() {
            int cost = 0;
            double now = Query.GetTimeNow();
            if (wounds != null) {
                foreach (BattleWound wound in wounds) {
                    // End times are stored in server time, so each is converted to local time
                    // before comparing with now, and the difference is scaled down by 1000 before
                    // pricing.
                    double timeLeft = (Query.ServerTimeToLocal(wound.timeEnd) - now) / 1000f;
                    if (timeLeft > 0) {
                        cost += Convert.ToInt32(Math.Ceiling(Query.instance.HealWoundPrice[(int)wound.type] * timeLeft));
                    }
                }
            }            
            return cost;
        }

        /// <summary>
        /// Returns the longest remaining wound time in local clock units, without the division by
        /// 1000 used in GetHealCost. Because the maximum starts at 0, a healed or unwounded crew
        /// gives 0.
        /// </summary>
        public double GetHealTime() {
            double longest = 0;
            double now = Query.GetTimeNow();
            if (wounds != null && wounds.Count > 0) {
                foreach(BattleWound wound in wounds)
                    longest = Math.Max(Query.ServerTimeToLocal(wound.timeEnd) - now, longest);
            }
            return longest;
        }
		
		/// <summary>
		/// Indexed by tier, so tier must lie within the CrewEvolvePrices table.
		/// </summary>
		public int GetEvolvePrice() {
			return Query.instance.CrewEvolvePrices[this.tier];
		}
		
        /// <summary>
        /// The price is a base entry at index 0 plus a band entry chosen by level in steps of ten.
        /// Level 37 gives band = 4, so the cost is prices[0] + prices[4]. fullTransfer picks the gold
        /// table; otherwise the money table is used.
        /// </summary>
        public int GetTransferPrice(bool fullTransfer) {
            int band = this.level / 10 + 1;
            return !fullTransfer ? Query.instance.CrewTransferExpMoneyPrices[0] + Query.instance.CrewTransferExpMoneyPrices[band] : Query.instance.CrewTransferExpGoldPrices[0] + Query.instance.CrewTransferExpGoldPrices[band];
        }
        /// <summary>
        /// Возвращает по номеру навыка id навыка
        /// </summary>
        /// <param name="skillIndex">идентификатор навыка 1-5-обычные, 6-элитный</param>        
        public int GetSkillIdByIndex(int skillIndex) {
            switch (skillIndex) {
                case 1:
                    return this.skillId1;
                case 2:
                    return this.skillId2;
                case 3:
                    return this.skillId3;
                case 4:
                    return this.skillId4;
                case 5:
                    return this.skillId5;
                case 6:
                    return this.eliteSkillId;
                default:
                    return 0;
            }        
        }
        /// <summary>
        /// Возвращает по номеру навыка уровень навыка
        /// </summary>
        /// <param name="skillIndex">идентификатор навыка 1-5-обычные, 6-элитный</param>        
        public int GetSkillLevelByIndex(int skillIndex) {
            switch (skillIndex) {
                case 1:
                    return this.skilllvl1;
                case 2:
                    return this.skilllvl2;
                case 3:
                    return this.skilllvl3;
                case 4:
                    return this.skilllvl4;
                case 5:
                    return this.skilllvl5;
                case 6:
                    return this.eliteSkilllvl;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Возвращает по номеру навыка сам навык
        /// </summary>
        /// <param name="skillIndex">идентификатор навыка 1-5-обычные, 6-элитный</param>        
        public Skills GetSkillByIndex(int skillIndex) {
            // An index outside 1–6 yields skill id 0 and level 0.
            int skillId = GetSkillIdByIndex(skillIndex);
            int lvl = GetSkillLevelByIndex(skillIndex);
            // A level of 0 or below is raised to 1, so a slot that was never upgraded still
            // resolves to its first-level skill.
            if (lvl <= 0) lvl = 1;          
            return Query.instance.GetSkill(skillId, lvl);
        }

        /// <summary>
        /// Обновляет ID навыка по его номеру
        /// </summary>
        /// <param name="skillIndex">номер навыка 1-5-обычные, 6-элитный</param>
        /// <param name="newSkillId">новый идентификатор навыка</param>
        public void UpdateSkillIdByIndex(int skillIndex, int newSkillId) {
            switch (skillIndex) {
                case 1:
                    this.skillId1 = newSkillId;
                    break;
                case 2:
                    this.skillId2 = newSkillId;
                    break;
                case 3:
                    this.skillId3 = newSkillId;
                    break;
                case 4:
                    this.skillId4 = newSkillId;
                    break;
                case 5:
                    this.skillId5 = newSkillId;
                    break;
                case 6:
                    this.eliteSkillId = newSkillId;
                    break;
            }
            // Passive stats depend on skill ids, so the cache is rebuilt after any change. An
            // index outside 1–6 changes nothing but still triggers the rebuild.
            InitStats();
        }
        /// <summary>
        /// Улучшает уровень навыка по его номеру
        /// </summary>
        /// <param name="skillIndex">номер навыка 1-5-обычные, 6-элитный</param>       
        public void UpgradeSkillByIndex(int skillIndex) {
            switch (skillIndex) {
                case 1:
                    this.skilllvl1 = this.skilllvl1 + 1;
                    break;
                case 2:
                    this.skilllvl2 = this.skilllvl2 + 1;
                    break;
                case 3:
                    this.skilllvl3 = this.skilllvl3 + 1;
                    break;
                case 4:
                    this.skilllvl4 = this.skilllvl4 + 1;
                    break;
                case 5:
                    this.skilllvl5 = this.skilllvl5 + 1;
                    break;
                case 6:
                    this.eliteSkilllvl = this.eliteSkilllvl + 1;
                    break;                
            }
            // The cache is rebuilt so the parameters of the new level replace those of the old
            // one.
            InitStats();
        }
        /// <summary>
        /// Обновляет уровень навыка по его номеру
        /// </summary>
        /// <param name="skillIndex">номер навыка 1-5-обычные, 6-элитный</param>
        /// <param name="newLevel">новый уровень навыка</param>
        public void UpdateSkillLevelByIndex(int skillIndex, int newLevel) {
            switch (skillIndex) {
                case 1:
                    this.skilllvl1 = newLevel;
                    break;
                case 2:
                    this.skilllvl2 = newLevel;
                    break;
                case 3:
                    this.skilllvl3 = newLevel;
                    break;
                case 4:
                    this.skilllvl4 = newLevel;
                    break;
                case 5:
                    this.skilllvl5 = newLevel;
                    break;
                case 6:
                    this.eliteSkilllvl = newLevel;
                    break;
            }
            InitStats();
        }

        /// <summary>
        /// Clears and refills the cache for slots 1–5, plus slot 6 only when an elite skill is set.
        /// Slot 3 is filled from its VehicleAbility skill; because its key then exists, the Passive
        /// lookup is skipped for that slot. A slot whose skill is missing or of another type still
        /// gets an empty dictionary.
        /// </summary>
        public void InitStats() {
            passiveStats.Clear();
            int addSkillNum = eliteSkillId > 0 ? 1 : 0;
            for (int i = 1; i <= 5 + addSkillNum; i++) {
                if (i == 3 && !passiveStats.ContainsKey(i)) {
                    passiveStats.Add(i, GetPassiveStats(i, Skills.SkillType.VehicleAbility));
                }
                if (!passiveStats.ContainsKey(i)) {
                    passiveStats.Add(i, GetPassiveStats(i, Skills.SkillType.Passive));
                }
            }
        }

        /// <summary>
        /// Totals one parameter across all slots, so a parameter no slot provides gives 0. After
        /// InitStats the cache always holds at least five keys, so the lazy build runs only before
        /// the first fill.
        /// </summary>
        public double GetPassiveStatValue(Skills.ParamType type) {
            if (passiveStats.Count == 0) {
                InitStats();
            }

            double sum = 0;
            foreach (KeyValuePair <int, Dictionary<Skills.ParamType, double>> pair in passiveStats) {
                if (pair.Value.ContainsKey(type)) {
                    sum += pair.Value[type];
                }
            }
            return sum;
        }

        /// <summary>
        /// Builds a fresh dictionary for one slot; an index outside 1–6 returns it empty.
        /// </summary>
        private Dictionary<Skills.ParamType, double> GetPassiveStats(int ind, Skills.SkillType type) {
            Dictionary<Skills.ParamType, double> passiveStats = new Dictionary<Skills.ParamType, double>();
            switch(ind) {
                case 1:
                    AddToPassiveStats(this.skillId1, this.skilllvl1, passiveStats, type);
                    break;
                case 2:
                    AddToPassiveStats(this.skillId2, this.skilllvl2, passiveStats, type);
                    break;
                case 3:
                    AddToPassiveStats(this.skillId3, this.skilllvl3, passiveStats, type);
                    break;
                case 4:
                    AddToPassiveStats(this.skillId4, this.skilllvl4, passiveStats, type);
                    break;
                case 5:
                    AddToPassiveStats(this.skillId5, this.skilllvl5, passiveStats, type);
                    break;
                case 6:
                    AddToPassiveStats(this.eliteSkillId, this.eliteSkilllvl, passiveStats, type);
                    break;
            }
            return passiveStats;
        }

        /// <summary>
        /// Looks up the skill at the slot's stored level and copies its parameters only when the
        /// skill exists and matches the requested type.
        /// </summary>
        private void AddToPassiveStats(int skillId, int skilllvl,
            Dictionary<Skills.ParamType, double> passiveStats, Skills.SkillType type) {
            Skills skill = Query.instance.GetSkill(skillId, skilllvl);
            if (skill != null && skill.type == type) {
                foreach (KeyValuePair<Skills.ParamType, double> pair in skill.GetParams()) {
                    // Only the first value for a given parameter is kept; later duplicates from
                    // the same skill are ignored.
                    if (!passiveStats.ContainsKey(pair.Key)) {
                        passiveStats.Add(pair.Key, pair.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Listeners are invoked by Changed, which RecalculateLevelBasedOnExp calls after each
        /// level gained. Changed does nothing when no listener is attached.
        /// </summary>
        public Action onChanged;

        public void Changed() {
            if (onChanged != null) onChanged();
        }

        /// <summary>
        /// Lists the slot numbers whose skill is Passive at its current level, in order from 1 to
        /// 6. Unlike InitStats, slot 6 is tested whatever eliteSkillId is, and slot 3 is included
        /// if its skill is Passive.
        /// </summary>
        public List<int> GetPassiveSkillsNumList() {
            List<int> listSkilIndex = new List<int>();
            if (IsPassiveSkill(skillId1, skilllvl1))
                listSkilIndex.Add(1);
            if (IsPassiveSkill(skillId2, skilllvl2))
                listSkilIndex.Add(2);
            if (IsPassiveSkill(skillId3, skilllvl3))
                listSkilIndex.Add(3);
            if (IsPassiveSkill(skillId4, skilllvl4))
                listSkilIndex.Add(4);
            if (IsPassiveSkill(skillId5, skilllvl5))
                listSkilIndex.Add(5);
            if (IsPassiveSkill(eliteSkillId, eliteSkilllvl))
                listSkilIndex.Add(6);
            return listSkilIndex;
        }

        /// <summary>
        /// Returns false when Query has no skill for that id and level, and also for any type other
        /// than Passive.
        /// </summary>
        public bool IsPassiveSkill(int skillId, int skilllvl) {
            Skills skill = Query.instance.GetSkill(skillId, skilllvl);
            if (skill != null && skill.type == Skills.SkillType.Passive) {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// True if CrewService allows any slot to reach its next level at the crew's current level.
        /// Slot 6 counts only for an elite crew, and checking stops at the first success.
        /// </summary>
        public bool CanUpgradeAnySkill() {
            return (
                CrewService.Instance.CanUpgradeSkill(1, skilllvl1 + 1, level)
                || CrewService.Instance.CanUpgradeSkill(2, skilllvl2 + 1, level)
                || CrewService.Instance.CanUpgradeSkill(3, skilllvl3 + 1, level)
                || CrewService.Instance.CanUpgradeSkill(4, skilllvl4 + 1, level)
                || CrewService.Instance.CanUpgradeSkill(5, skilllvl5 + 1, level)
                || eliteSkillId > 0 && CrewService.Instance.CanUpgradeSkill(6, eliteSkilllvl + 1, level));
        }

        /// <summary>
        /// Turns stored experience into levels. While experience covers the requirement in
        /// CrewLevels for the current level, the level rises and that requirement is subtracted.
        /// Example: level 3 with 250 experience, where CrewLevels[3] needs 200, ends at level 4
        /// with 50, and then the level-4 entry is compared. Progress is refreshed and onChanged is
        /// raised on each step.
        /// </summary>
        public void RecalculateLevelBasedOnExp() {
            if (level == LvlCap || level >= Query.instance.CrewLevels.Length) {
                return;
            }
            LevelExp needExp = Query.instance.CrewLevels[level];
            while (experience >= needExp.experience) {
                level += 1;
                experience -= needExp.experience;
                levelProgress = Query.instance.GetCrewLevelProgress (this);
                Changed();
                if (level == LvlCap || level >= Query.instance.CrewLevels.Length) break;
                needExp = Query.instance.CrewLevels[level];
            }
        }

        public bool IsElite() {
            return eliteSkillId > 0;
        }

        /// <summary>
        /// Default crew definition for crewId, fetched the first time it is needed and then reused.
        /// A lookup that returns null is retried on the next call.
        /// </summary>
        Crew crew = null;
        public string GetName () {
            if (crew == null) {
                crew = Query.instance.GetDefaultCrewByID (crewId);
            }
            // A renamed crew shows its stored name; otherwise the default crew's name is passed to
            // Localization.Get.
            return IsRenamed() ? name : Localization.Get (crew.name);
        }
        
        /// <summary>
        /// Returns the default crew's name, or null when no default crew matches crewId.
        /// </summary>
        public string GetIcon () {
            if (crew == null) {
                crew = Query.instance.GetDefaultCrewByID (crewId);
            }

            return crew == null ? null : crew.name;
        }
        
        /// <summary>
        /// A crew counts as renamed when its name differs from the default crew's name, and also
        /// when no default crew is found.
        /// </summary>
        public bool IsRenamed () {
            if (crew == null) {
                crew = Query.instance.GetDefaultCrewByID (crewId);
            }

            return crew == null || crew.name != name;
        }
	}
}
