/*
 * Describes one skill as up to six typed parameter slots, each pairing a ParamType with a double
 * value, and classifies the skill by which parameters it carries. Values are read through a
 * ParamType-to-value dictionary built on the first GetParamValueByType or GetParams call and
 * reused afterwards. The Is...Skill checks all rest on GetParamValueByType and its -1 result for
 * absent parameters, and IsSupportSkill is whatever is not repair, shell or debuff removal.
 * ParamsToDictionary is a separate static parser that turns a JSON object of parameter names and
 * numbers into the same kind of dictionary.
 */
using System.Collections.Generic;
using System;
using System.Linq;

namespace Tanks
{
    public class Skills
    {
        public int id;                             //ид навыка
        public int skillId;                        //ид тиера
        public string name;                        //навзвание навыка
        public SkillType type;                     //тип навыка passive/active
        public int lvl;                            //ур проходит 1к2к3к4к5к - тиры
        public ParamType param1;                   //тип возможных параметров
        public double value1;                      //значение параметра
        public ParamType param2;                   //тип возможных параметров
        public double value2;                      //значение параметра
        public ParamType param3;                   //тип возможных параметров
        public double value3;                      //значение параметра
        public ParamType param4;                   //тип возможных параметров
        public double value4;                      //значение параметра
        public ParamType param5;                   //тип возможных параметров
        public double value5;                      //значение параметра
        public ParamType param6;                   //тип возможных параметров
        public double value6;                      //значение параметра

        /// <summary>
        /// Filled by ConvertDoDict on first read and never rebuilt, so paramN/valueN changes made
        /// after that are not seen by the getters.
        /// </summary>
        Dictionary<ParamType, double> prm;//словарь с параметрами скила. удобно гетать значения напрямую

        /// <summary>
        /// Member order sets the numbers: the int constructor casts raw numbers straight to this
        /// enum, so None is 0, time is 1 and so on, and inserting or reordering members shifts
        /// every later value. ParamsToDictionary matches the names case-insensitively.
        /// </summary>
        public enum ParamType
        {
            None,

            time,
            cooldown,
            frontArmor,
            backArmor,
            sideArmor,
            maxHP,
            speed,
            turnSpeed,
            minAccuracy,
            maxAccuracy,
            visibilityRadius,
            range,
            aimingTime,
            reloadDuration,
            piercing,
            damage,
            allArmor,

            frontArmorPr,
            backArmorPr,
            sideArmorPr,
            maxHPPr,
            speedPr,
            turnSpeedPr,
            minAccuracyPr,
            maxAccuracyPr,
            visibilityRadiusPr,
            rangePr,
            aimingTimePr,
            reloadDurationPr,
            piercingPr,
            damagePr,
            allArmorPr,

            HPRestore,  //восстановление хп одноразовый бонус
            HidingRangePr,
            AOEDamage,
            ChanceToStopPr,
            NumberOfTargets,
            AdditionalArmor,
            HPRestorePr,
            shellID,
            shellCount,
            shellCooldown,
            DamageMultiplier,
            Sniper,
            shellType,

            buffChance, // вероятность накладывания баффа
            isDebuff,   // отрицательный эффект
            ReplaceBuffByID, // заменить скилл другим с ИД
            
			HPRestoreFrequency,
            AntiTankMine,
            binocular,
            PassiveStatsMultiplierPr,
            chanceToBlockNegativeEffectsPr,
            damageIgnoreArmorPr,

            turretTurnSpeed,
            turretTurnSpeedPr,

            minMaxAccuracy,
            minMaxAccuracyPr,
            InverseStatsAfterBuff,
            RemoveAllDebuffs,
            MineTime,
            HPCondition,
            
			OneShot,
            VehicleType,
            Evasion,
            AOEDamagePr,
            Freeze
        };

        /// <summary>
        /// Also cast from a raw int in the int constructor, so 0 is Passive and 3 is
        /// VehicleAbility.
        /// </summary>
        public enum SkillType
        {
            Passive,
            Active,
            Auto,
            VehicleAbility,
        };

        public enum ActiveSkillType
        {
            Attack,
            Repair,
            Support,
            RemoveDebuff,
        }

        public Skills()
        {

        }

        /// <summary>
        /// Copies only the public fields; prm stays null, so the copy builds its own cache on first
        /// read. A null source yields all defaults: id 0 and every param None.
        /// </summary>
        public Skills(Skills skill)
        {
            if (skill == null)
            {
                return;
            }

            id = skill.id;
            skillId = skill.skillId;
            name = skill.name;
            type = skill.type;
            lvl = skill.lvl;
            param1 = skill.param1;
            value1 = skill.value1;
            param2 = skill.param2;
            value2 = skill.value2;
            param3 = skill.param3;
            value3 = skill.value3;
            param4 = skill.param4;
            value4 = skill.value4;
            param5 = skill.param5;
            value5 = skill.value5;
            param6 = skill.param6;
            value6 = skill.value6;
        }

        /// <summary>
        /// The int arguments are cast to enums without a range check, so a number with no matching
        /// member is kept as that raw value and never equals any named ParamType.
        /// </summary>
        public Skills(int id, int skillId, string name, int skillType, int lvl,
                      int param1, double value1, int param2, double value2, int param3, double value3,
                      int param4, double value4, int param5, double value5, int param6, double value6)
        {
            this.id = id;
            this.skillId = skillId;
            this.name = name;
            this.type = (SkillType)skillType;
            this.lvl = lvl;
            this.param1 = (ParamType)param1;
            this.value1 = value1;
            this.param2 = (ParamType)param2;
            this.value2 = value2;
            this.param3 = (ParamType)param3;
            this.value3 = value3;
            this.param4 = (ParamType)param4;
            this.value4 = value4;
            this.param5 = (ParamType)param5;
            this.value5 = value5;
            this.param6 = (ParamType)param6;
            this.value6 = value6;
        }

        /// <summary>
        /// Skips None slots and keeps the first slot of a repeated type: param2 = speed with 5 and
        /// param4 = speed with 10 store speed as 5.
        /// </summary>
        void ConvertDoDict()
        {
            prm = new Dictionary<ParamType, double>();
            if(param1 != Skills.ParamType.None && !prm.ContainsKey(param1))
            {
                prm.Add(param1, value1);
            }
            if (param2 != Skills.ParamType.None && !prm.ContainsKey(param2))
            {
                prm.Add(param2, value2);
            }
            if (param3 != Skills.ParamType.None && !prm.ContainsKey(param3))
            {
                prm.Add(param3, value3);
            }
            if (param4 != Skills.ParamType.None && !prm.ContainsKey(param4))
            {
                prm.Add(param4, value4);
            }
            if (param5 != Skills.ParamType.None && !prm.ContainsKey(param5))
            {
                prm.Add(param5, value5);
            }
            if (param6 != Skills.ParamType.None && !prm.ContainsKey(param6))
            {
                prm.Add(param6, value6);
            }
        }

        /// <summary>
        /// Builds the cache on first use. Because absent types give -1, the checks below test for
        /// values of 0 or more, or above 0.
        /// </summary>
        public double GetParamValueByType(ParamType param) //получить значение параметра по типу. если не содержит - вернуть -1
        {
            if (prm == null)
            {
                ConvertDoDict();
            }
            double value = 0.0f;

            if (prm.TryGetValue(param, out value) == false)
            {
                return -1;
            }

            return value;
        }

        /// <summary>
        /// Returns the cache itself, so a caller that modifies it also changes what
        /// GetParamValueByType returns.
        /// </summary>
        public Dictionary<ParamType, double> GetParams()
        {
            if (prm == null)
            {
                ConvertDoDict();
            }
           
            return prm;
        }

        /// <summary>
        /// Any of the five shell-related types present with a value of 0 or more marks a shell
        /// skill: shellCount 2 alone gives true, and so does ChanceToStopPr alone. A present value
        /// below 0 counts as absent.
        /// </summary>
        public bool IsShellSkill()
        {
            bool value = false;
            double shellID = GetParamValueByType(ParamType.shellID);
            double shellCd = GetParamValueByType(ParamType.shellCooldown);
            double shellCount = GetParamValueByType(ParamType.shellCount);
            double shellType = GetParamValueByType(ParamType.shellType);
            double stopChange = GetParamValueByType(ParamType.ChanceToStopPr);

            if (shellID >= 0 || shellCd >= 0 || shellCount >= 0 || shellType >= 0 || stopChange >= 0)
            {
                value = true;
            }

            return value;
        }

        public static Dictionary<ParamType, double> ParamsToDictionary(string json)
        {
            Dictionary<ParamType, double> values = new Dictionary<ParamType, double>();

            if (String.IsNullOrEmpty(json))
            {
                return values;
            }

            JSONObject jsonResp = new JSONObject(json, false);
            Dictionary<string, string> items = jsonResp.ToDictionary();

            foreach (KeyValuePair<string, string> pair in items)
            {
                values.Add((ParamType)Enum.Parse(typeof(ParamType), pair.Key, true), Convert.ToDouble(pair.Value));
            }

            return values;
        }

        /// <summary>
        /// Counts as repair when any of the three HP-restore types is above zero; unlike in
        /// IsShellSkill, a present value of 0 does not count.
        /// </summary>
        public bool IsRepairSkill()
        {
            return GetParamValueByType(ParamType.HPRestore) > 0
                || GetParamValueByType(ParamType.HPRestorePr) > 0
                || GetParamValueByType(ParamType.HPRestoreFrequency) > 0;
        }

        public bool IsRemoveDebuffSkill()
        {
            return GetParamValueByType(ParamType.RemoveAllDebuffs) > 0;
        }

        /// <summary>
        /// Support is the remainder: a skill with only damagePr 10 is not repair, shell or debuff
        /// removal, so it is support, and a skill with no parameters at all is support too.
        /// </summary>
        public bool IsSupportSkill()
        {
            return !IsRepairSkill() && !IsShellSkill() && !IsRemoveDebuffSkill();
        }
    }
}
