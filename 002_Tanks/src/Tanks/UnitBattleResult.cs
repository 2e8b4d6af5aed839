/*
 * Holds one unit's per-battle outcome. It is serialized to JSON under short field keys, and fields
 * marked JsonIgnore are left out of that JSON. A result is built either from a hangar unit and its
 * crew, with name, health and class taken from the unit's default definition, or from explicit
 * values. Helpers turn the damaged-target list and the six three-slot damage arrays into
 * comma-separated strings and back. GetMedals grades medalStats against the tier table in
 * Heap.medalValues. The crew is stored as JSON inside otherJSONStats and read back by
 * GetCrewFromJSON.
 */
using System;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

namespace Tanks
{
    public class UnitBattleResult
    {
        [JsonName(Name = "nm")]
        public string name;
        [JsonName(Name = "hi")]
        public int hangarId;
        [JsonName(Name = "hp")]
        public int HP;
        [JsonName(Name = "mh")]
        public int maxHP;
        [JsonName(Name = "sn")]
        public int shell_num;
        /// <summary>
        /// The extra shell counts are JsonIgnore, so they are never written and stay 0 after JSON
        /// deserialization through the default constructor.
        /// </summary>
        [JsonIgnore]
        public int extra_shell_num;
        /// <summary>
        /// Both value constructors set this equal to shell_num, so the two start equal and differ
        /// only once shell_num changes.
        /// </summary>
        [JsonName(Name = "sns")]
        public int shell_num_onStart;
        [JsonIgnore]
        public int extra_shell_num_onStart;

        [JsonName(Name = "hc")]
        public int hitCount;
        [JsonName(Name = "mc")]
        public int missCount;
        [JsonName(Name = "dun")]
        public int destroyedUnits;
        [JsonName(Name = "id")]
        public int inflictedDamage;
        [JsonName(Name = "cdt")]
        public int crewDamageType; //Тип повреждений экипажа.

        [JsonName(Name = "exp")]
        public int exp;
        [JsonName(Name = "r")]
        public int rating;
        [JsonName(Name = "m")]
        public double money;
        [JsonName(Name = "tt")]
        public int vehicleClass;
        [JsonName(Name = "bw")]
        public string battleWounds;
        [JsonName(Name = "dui")]
        public int defaultUnitID;
        [JsonName(Name = "rc")]
        public int respawnCount;
        [JsonName(Name = "er")]
        public bool exchangedResult;
        [JsonName(Name = "npt")]
        public int noPiercingTaken;
        [JsonIgnore]
        public string otherJSONStats;
        [JsonName(Name = "td")]
        public float totalDistance;
        [JsonName(Name = "rhg")]
        public int rearHitsGiven;
        /// <summary>
        /// Initialized inline so AddDamagedTankID and DamagedTanksToString work on a fresh
        /// instance.
        /// </summary>
        [JsonName(Name = "dti")]
        public List<int> damagedTanksIDs = new List<int>();
        [JsonName(Name = "dts")]
        public string damagedTanksStr;
        [JsonName(Name = "mhd")]
        public float maxHitDistance;
        [JsonName(Name = "hwm")]
        public int hitsWhileMoving;
        [JsonName(Name = "pw")]
        public int power;
        
        //Статистика для убывания -------------------------
        [JsonName(Name = "dm")]
        public int[] damageMade = new int[3];
        [JsonName(Name = "dt")]
        public int[] damageTaken = new int[3];
        [JsonName(Name = "pm")]
        public int[] piercingMade = new int[3];
        [JsonName(Name = "pt")]
        public int[] piercingTaken = new int[3];
        [JsonName(Name = "npm")]
        public int[] noPiercingMadeS = new int[3];
        [JsonName(Name = "npts")]
        public int[] noPiercingTakenS = new int[3]; //Получено непробитий
        /// <summary>
        /// Indexed by the integer value of MedalGroup. Until it is assigned it is null, and
        /// GetMedal then returns null for every group.
        /// </summary>
        [JsonName(Name = "ms")]
        public float[] medalStats;

        [JsonIgnore]
        public UserBattleResult currUser;
        [JsonIgnore]
        public int[] upgrades = new int[3];
        //Конец статистики для убывания----------------------

        [JsonName(Name = "bmr")]
        public int battleMedalResult;

        [JsonName(Name = "uc")]
        public int upgradesCount;

        [JsonIgnore]
        public UserCrew crew;

        /// <summary>
        /// The strings start empty rather than null because DamagedTanksFromString with no argument
        /// compares damagedTanksStr with the empty string before calling Split, and a null would
        /// reach Split.
        /// </summary>
        public UnitBattleResult()
        {
            battleWounds = string.Empty;
            damagedTanksStr = string.Empty;
            otherJSONStats = string.Empty;
        }

        /// <summary>
        /// Starts the unit at full health, with HP equal to the default unit's maxHP, and copies
        /// the shell counts into both the current and on-start fields. All battle counters are
        /// zeroed. The crew is kept only as JSON in otherJSONStats. GetDefaultUnit must return a
        /// definition, because its fields are read without a null check.
        /// </summary>
        public UnitBattleResult(UserUnit unit,UserCrew crew)
        {
            DefaultUnit defUnit = Query.instance.GetDefaultUnit(unit.unit);
            this.name = defUnit.name;
            this.hangarId = unit.id;
            this.HP = defUnit.maxHP;
            this.maxHP = defUnit.maxHP;
            this.shell_num = unit.shell_num;
            this.extra_shell_num = unit.extra_shell_num;
            this.shell_num_onStart = unit.shell_num;
            this.extra_shell_num_onStart = unit.extra_shell_num;
            this.hitCount = 0;
            this.missCount = 0;
            this.destroyedUnits = 0;
            this.inflictedDamage = 0;
            this.crewDamageType = 0;
            this.exp = 0;
            this.rating = 0;
            this.money = 0;
            this.vehicleClass = (int)defUnit.type;
            this.battleWounds = string.Empty;
            this.defaultUnitID = unit.unit;
            this.respawnCount = 0;
            this.exchangedResult = false;
            this.damagedTanksStr = string.Empty;
            this.otherJSONStats = HangarUnit.GetJSONStatsFromCrew(crew);
            this.power = unit.power;
        }

        public UnitBattleResult(string name,
            int hangID,
            int HP,
            int maxHP,
            int shell_num,
            int extra_shell_num,
            int hitCount,
            int missCount,
            int destroyedUnits,
            int inflictedDamage,
            int crewDamageType,
            int exp,
            int rating,
            double money,
            TankType vehicleClass,
            int defaultUnitID,
            string otherJSONStats,
            int power)
        {
            this.name = name;
            this.hangarId = hangID;
            this.HP = HP;
            this.maxHP = maxHP;
            this.shell_num = shell_num;
            this.extra_shell_num = extra_shell_num;
            this.shell_num_onStart = shell_num;
            this.extra_shell_num_onStart = extra_shell_num;
            this.hitCount = hitCount;
            this.missCount = missCount;
            this.destroyedUnits = destroyedUnits;
            this.inflictedDamage = inflictedDamage;
            this.crewDamageType = crewDamageType;
            this.exp = exp;
            this.rating = rating;
            this.money = money;
            this.vehicleClass = (int)vehicleClass;
            this.battleWounds = string.Empty;
            this.defaultUnitID = defaultUnitID;
            this.respawnCount = 0;
            this.exchangedResult = false;
            this.damagedTanksStr = string.Empty;
            this.otherJSONStats = otherJSONStats;
            this.power = power;
        }

        /// <summary>
        /// Each target hangar ID is stored once, so repeated hits on the same tank leave the list
        /// unchanged and Count is the number of distinct tanks damaged.
        /// </summary>
        public void AddDamagedTankID(int targetHangarID)
        {
            if (!this.damagedTanksIDs.Contains(targetHangarID))
            {
                this.damagedTanksIDs.Add(targetHangarID);
            }
        }

        /// <summary>
        /// Joins the IDs with commas and no spaces. For example, IDs 5, 12 and 7 give "5,12,7", and
        /// an empty list gives the empty string.
        /// </summary>
        public string DamagedTanksToString()
        {
            string strIDs = string.Empty;

            for (int i = 0; i < this.damagedTanksIDs.Count; i++)
            {
                strIDs += (i == 0 ? string.Empty : ",");
                strIDs += this.damagedTanksIDs[i];
            }

            return strIDs;
        }

        /// <summary>
        /// Reverses DamagedTanksToString and, with no argument, parses damagedTanksStr. "5,12,7"
        /// yields [5, 12, 7] and the empty string yields an empty list. A piece that is not an
        /// integer, including the empty piece left by a trailing comma, makes Convert.ToInt32 throw
        /// FormatException.
        /// </summary>
        public List<int> DamagedTanksFromString(string strIDs = null)
        {
            List<int> ids = new List<int>();

            if (strIDs == null)
            {
                strIDs = this.damagedTanksStr;
            }

            if (strIDs != string.Empty)
            {
                var strIDsArray = strIDs.Split(',');
                foreach (var idStr in strIDsArray)
                {
                    ids.Add(Convert.ToInt32(idStr));
                }
            }

            return ids;
        }

        public List<MedalParams> GetMedals()
        {
            List<MedalParams> result = new List<MedalParams>();
            // The enum has twelve members, none included. The loop starts at DestroyedUnits and
            // stops before that count, so it visits groups 1 through 11 and relies on the members
            // staying numbered contiguously from 0.
            int medalCount = Enum.GetValues(typeof(MedalGroup)).Length;
            for (int i = (int)MedalGroup.DestroyedUnits; i < medalCount; i++)
            {
                MedalParams medal = GetMedal((MedalGroup)i);
                if (medal != null)
                {
                    result.Add(medal);
                }
            }

            return result;
        }

        /// <summary>
        /// Grades one group by comparing medalStats[group] with the tiers in columns 1 to 3 of its
        /// Heap.medalValues row, highest first, and a tier of -1 is switched off. With tiers 100,
        /// 50 and 20, a value of 60 fails 100, passes 50 and earns 2, while a value of 10 earns
        /// nothing and returns null.
        /// </summary>
        private MedalParams GetMedal(MedalGroup group)
        {
            if (group == MedalGroup.none || medalStats == null) { return null; }

            int groupIndex = (int)group;
            int earnedMedal = 0;
            int medalWorth = (int)Heap.medalValues[groupIndex, 0];

            //чтобы не было null - берём дефолтные, которые потом замениться на нужные в switch
            float value = medalStats[groupIndex];

            if (Heap.medalValues[groupIndex, 1] != -1 && value >= Heap.medalValues[groupIndex, 1])
            {
                earnedMedal = 3;
            }
            else if (Heap.medalValues[groupIndex, 2] != -1 && value >= Heap.medalValues[groupIndex, 2])
            {
                earnedMedal = 2;
            }
            else if (Heap.medalValues[groupIndex, 3] != -1 && value >= Heap.medalValues[groupIndex, 3])
            {
                earnedMedal = 1;
            }

            if (earnedMedal == 0)
            {
                return null;
            }

            // After grading, some groups replace the value shown with the medal: AmmunitionSpent
            // shows total shots, ReceivedDamage shows remaining HP, and RelativeInflictedDamage
            // shows inflictedDamage. RearHitsGiven and every other group keep the graded
            // medalStats value.
            switch (group)
            {
                case MedalGroup.AmmunitionSpent:
                    value = hitCount + missCount;
                    break;
                case MedalGroup.ReceivedDamage:
                    value = HP;
                    break;
                case MedalGroup.RearHitsGiven:
                    break;
                case MedalGroup.RelativeInflictedDamage:
                    value = inflictedDamage;
                    break;
            }

            // Arguments are positional, so earnedMedal (1 to 3) becomes Worth and column 0 of the
            // row becomes Weight.
            return new MedalParams(group, earnedMedal, medalWorth, value);
        }

        /// <summary>
        /// Read-only description of one earned medal. The short constructor leaves the icon name
        /// and localization key null and the percent flag false.
        /// </summary>
        public class MedalParams
        {
            private MedalGroup group;
            private int worth;
            private int weight;
            private float value;
            private string medalIconName;
            private string localizationKey;
            private bool isShowValueInPercents;

            public MedalParams(MedalGroup group, int worth, int weight, float value)
            {
                 this.group = group;
                 this.worth = worth;
                 this.weight = weight;
                 this.value = value;
            }

            public MedalParams(MedalGroup group,
                               int worth,
                               int weight,
                               float value,
                               string medalIconName,
                               string localizationKey,
                               bool isShowValueInPercents = false) : this(group, worth, weight, value)
            {
                this.medalIconName = medalIconName;
                this.localizationKey = localizationKey;
                this.isShowValueInPercents = isShowValueInPercents;
            }

            public MedalGroup Group
            {
                get { return group; }
            }

            public int Worth
            {
                get { return worth; }
            }

            public int Weight
            {
                get { return weight; }
            }

            public float Value
            {
                get { return value; }
            }

            public string MedalIconName
            {
                get { return medalIconName; }
            }

            public string LocalizationKey
            {
                get { return localizationKey; }
            }

            public bool IsShowValueInPercents
            {
                get { return isShowValueInPercents; }
            }

            /// <summary>
            /// Two medals are equal when group and worth match, whatever their weight, value or
            /// display fields. GetHashCode uses the same two fields, so equal medals hash alike.
            /// </summary>
            protected bool Equals(MedalParams other)
            {
                return group == other.group && worth == other.worth;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != this.GetType()) return false;
                return Equals((MedalParams)obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    return ((int)group * 397) ^ worth;
                }
            }
        }

        // ReSharper disable InconsistentNaming

        public enum MedalGroup
        {
            none                       = 0,
            DestroyedUnits             = 1,
            RelativeInflictedDamage    = 2,
            NoPiercingTaken            = 3,
            TotalDistance              = 4,
            Accuracy                   = 5,
            AmmunitionSpent            = 6,
            RearHitsGiven              = 7,
            ReceivedDamage             = 8,
            DamagedTanksCount          = 9,
            MaxHitDistance             = 10,
            HitsWhileMoving            = 11,
        }

        // ReSharper restore InconsistentNaming

        public UserCrew GetCrewFromJSON()
        {
            // Returns null when no stats were stored. Otherwise it parses otherJSONStats, takes
            // its "crew" field and deserializes that field's JSON text into a UserCrew; if the
            // field is absent the result is also null.
            if (string.IsNullOrEmpty(otherJSONStats))
            {
                return null;
            }
            JSONObject result = new JSONObject(otherJSONStats, false);
            JSONObject crewString = result.GetField("crew");
            return crewString != null ? JsonHelper.JsonTo<UserCrew>(crewString.ToString()) : null;
        }

        /// <summary>
        /// Produces 18 comma-separated integers, three from each damage array in declaration order.
        /// </summary>
        public string DamageStatsToString()
        {
            return this.damageMade[0] + "," + this.damageMade[1] + "," + this.damageMade[2] + "," +
                this.damageTaken[0] + "," + this.damageTaken[1] + "," + this.damageTaken[2] + "," +
                this.piercingMade[0] + "," + this.piercingMade[1] + "," + this.piercingMade[2] + "," +
                this.piercingTaken[0] + "," + this.piercingTaken[1] + "," + this.piercingTaken[2] + "," +
                this.noPiercingMadeS[0] + "," + this.noPiercingMadeS[1] + "," + this.noPiercingMadeS[2] + "," +
                    this.noPiercingTakenS[0] + "," + this.noPiercingTakenS[1] + "," + this.noPiercingTakenS[2];
        }
        /// <summary>
        /// Only the empty string is skipped. Any other input must hold at least 18 integers in
        /// DamageStatsToString's order, because fewer make the list indexing throw; extra values
        /// are ignored. The values are written into the existing arrays.
        /// </summary>
        public void SaveDamageStatsFromString(string str)
        {
            if (str == string.Empty)
            {
                return;
            }

            var strArr = str.Split(',');
            List<int> ints = new List<int>();
            foreach (var t in strArr)
            {
                ints.Add(Convert.ToInt32(t));
            }
            this.damageMade[0] = ints[0];
            this.damageMade[1] = ints[1];
            this.damageMade[2] = ints[2];
            this.damageTaken[0] = ints[3];
            this.damageTaken[1] = ints[4];
            this.damageTaken[2] = ints[5];
            this.piercingMade[0] = ints[6];
            this.piercingMade[1] = ints[7];
            this.piercingMade[2] = ints[8];
            this.piercingTaken[0] = ints[9];
            this.piercingTaken[1] = ints[10];
            this.piercingTaken[2] = ints[11];
            this.noPiercingMadeS[0] = ints[12];
            this.noPiercingMadeS[1] = ints[13];
            this.noPiercingMadeS[2] = ints[14];
            this.noPiercingTakenS[0] = ints[15];
            this.noPiercingTakenS[1] = ints[16];
            this.noPiercingTakenS[2] = ints[17];
        }

        public int[] GetUpgradesFromJSON()
        {
            int[] upgrades = new int[5];
            return upgrades;
        }

        /// <summary>
        /// Reads power from the default definition for defaultUnitID, or returns 0 if none is
        /// found. This can differ from the power field, which is copied from the hangar unit at
        /// construction.
        /// </summary>
        public int GetPower()
        {
            DefaultUnit unit = Query.instance.GetDefaultUnit(this.defaultUnitID);
            int power = unit != null ? unit.power : 0;
            return power;
        }
    }
}
