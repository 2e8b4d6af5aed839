/*
 * Models one vehicle the player holds in the hangar. It stores the vehicle's base definition,
 * damage offset, shells, crew, spent upgrade points, research flags and sharing state, and turns
 * them into the effective combat figures. Most stat getters follow the same steps: start from the
 * DefaultUnit value, add the shell's value where one applies, add research bonuses that
 * GetParamUpgrade sums from the setUpgrades flags, add the crew's flat and percentage passive
 * bonuses, and for some stats add a clan skill percentage read through Query.instance. Upgrade
 * points are kept per UpgradeType in upgradesSet and grouped into classes by the static
 * upgradeListByClass table, which all instances share and which ReSortUpgrades may rebuild
 * whenever one of the two full constructors runs. Changed raises onChanged, but nothing in the
 * class calls it, so code that edits fields has to call it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Tanks
{
	public class HangarUnit : IStats
	{
		/// <summary>
		/// Ammo thresholds as fractions of unit.ammoSize. The no-ammo fraction is below the
		/// low-ammo one, so a unit with no ammo also counts as low on ammo.
		/// </summary>
		public const float NO_AMMO_PERCENTAGE = 0.2f;
		public const float LOW_AMMO_PERCENTAGE = 0.5f;
		/// <summary>
		/// Bit 0 of mask, set by TankJustRenamed and tested by IsRenamed.
		/// </summary>
		public const int MASK_RENAMED = 1 << 0;

		public int id;
		public DefaultUnit unit;
		public int power;
		/// <summary>
		/// Stored as an offset from the base maximum rather than as an absolute value: GetHp adds
		/// it to unit.maxHP, and GetRepairPrice charges for its negated value, so a value of zero
		/// means full health.
		/// </summary>
		public int HP;
		public int shell_num;
		public ShellShop shell_type;
		public int extra_shell_num;
		public ShellShop extra_shell_type;
		public UserCrew crew;
		public bool crewAutoHeal;
		public bool autoReload;
		public int mask;
		public string name;
		public int zone;
		public int upgradesAll; //Передаётся как есть (очки, которые не использованы)
		public int[] upgradesSet; //Сколько в какое улучшение поставлено очков
		/// <summary>
		/// Its sign gives the sharing state: positive means IsShared, negative means IsHired, and
		/// zero means neither. The copy constructor stores the negated source id here.
		/// </summary>
		public int sharingClanUnit;
		public double sharingTime;
		public int sharingUser;
		public int sharingData;
		public ClanMember clanMember;
		public int user;
		/// <summary>
		/// Bit flags indexed by research position, starting at 1. They are read by IsSetUpgrade and
		/// GetParamUpgrade and changed only through Query flag helpers.
		/// </summary>
		public int setUpgrades;
		public bool hasShield;
		public bool hasDamageBoost;

		public enum UpgradeClass
		{
			Attack,
			Defence,
			Electroparts,
			Movement,
			All
		}
		
		/// <summary>
		/// Static table shared by every instance. The All entry starts empty, which keeps
		/// ReSortUpgrades from changing anything until types are put into it.
		/// </summary>
		public static Dictionary<UpgradeClass, List<UpgradeType>> upgradeListByClass = new Dictionary<UpgradeClass, List<UpgradeType>> {
			{ UpgradeClass.Attack, new List<UpgradeType> {UpgradeType.damage, UpgradeType.aimingTime, UpgradeType.reloadDuration, UpgradeType.piercing} },
			{ UpgradeClass.Defence, new List<UpgradeType> {UpgradeType.backArmor, UpgradeType.frontArmor, UpgradeType.sideArmor, UpgradeType.maxHP} },
			{ UpgradeClass.Electroparts, new List<UpgradeType> {UpgradeType.maxAccuracy, UpgradeType.minAccuracy, UpgradeType.visibilityRadius, UpgradeType.range} },
			{ UpgradeClass.Movement, new List<UpgradeType> {UpgradeType.speed, UpgradeType.turnSpeed} },
			{ UpgradeClass.All, new List<UpgradeType>() }
		};

		/// <summary>
		/// Private backing event. The onChanged accessors below forward to it, and Changed invokes
		/// it.
		/// </summary>
		private event System.Action changedHandlers;
		public event System.Action onChanged {
			add {
				changedHandlers += value;
			}
			remove {
				changedHandlers -= value;
			}
		}

		/// <summary>
		/// Leaves upgradesSet null, which GetUpgradesSet handles by returning 0. The class-sum
		/// methods index upgradesSet without checking it.
		/// </summary>
		public HangarUnit()
		{}

		public HangarUnit(int id, DefaultUnit unit, int HP, int shell_num, ShellShop shell_type, int extra_shell_num, ShellShop extra_shell_type, bool autoReload, bool crewAutoHeal, UserCrew crew,
			int upgrades, int frontArmor, int backArmor, int sideArmor, int maxHP, int speed, int turnSpeed, int minAccuracy, int maxAccuracy, int visibilityRadius, int range, int aimingTime, int reloadDuration, int piercing, int damage, 
			int mask, string name, int zone, int power, int sharingClanUnit, double sharingTime, int sharingUser, int sharingData, int user, int setUpgrades)
		{
			this.id = id;
			this.unit = unit;
			this.HP = HP;
			this.shell_num = shell_num;
			this.shell_type = shell_type;
			this.extra_shell_num = extra_shell_num;
			this.extra_shell_type = extra_shell_type;
			this.autoReload = autoReload;
			this.crewAutoHeal = crewAutoHeal;
			this.crew = crew;
			this.upgradesAll = upgrades;
			// Sized to the number of UpgradeType names, so the casts below work as indexes only
			// while UpgradeType keeps default sequential values.
			this.upgradesSet = new int[Enum.GetNames(typeof(UpgradeType)).Length];
			this.upgradesSet[(int)UpgradeType.frontArmor] = frontArmor;
			this.upgradesSet[(int)UpgradeType.backArmor] = backArmor;
			this.upgradesSet[(int)UpgradeType.sideArmor] = sideArmor;
			this.upgradesSet[(int)UpgradeType.maxHP] = maxHP;
			this.upgradesSet[(int)UpgradeType.speed] = speed;
			this.upgradesSet[(int)UpgradeType.turnSpeed] = turnSpeed;
			this.upgradesSet[(int)UpgradeType.minAccuracy] = minAccuracy;
			this.upgradesSet[(int)UpgradeType.maxAccuracy] = maxAccuracy;
			this.upgradesSet[(int)UpgradeType.visibilityRadius] = visibilityRadius;
			this.upgradesSet[(int)UpgradeType.range] = range;
			this.upgradesSet[(int)UpgradeType.aimingTime] = aimingTime;
			this.upgradesSet[(int)UpgradeType.reloadDuration] = reloadDuration;
			this.upgradesSet[(int)UpgradeType.piercing] = piercing;
			this.upgradesSet[(int)UpgradeType.damage] = damage;
			this.name = name;
			this.mask = mask;
			this.zone = zone;
			this.power = power;
			this.sharingClanUnit = sharingClanUnit;
			this.sharingData = sharingData;
			this.sharingTime = sharingTime;
			this.sharingUser = sharingUser;
			this.user = user;
			this.setUpgrades = setUpgrades;
			// Runs after all fields are set. It touches only the static table, so the order
			// matters just for consistency with other instances.
			ReSortUpgrades ();
		}

		/// <summary>
		/// Builds a hired copy of another player's unit for the current user. The copy keeps the
		/// stats, upgrades and a snapshot of the owner's clan member data, but uses the given id,
		/// crew and sharing time.
		/// </summary>
		public HangarUnit(HangarUnit unit, double time, UserCrew crew, int unitId)
		{
			this.id = unitId;
			this.unit = unit.unit;
			this.HP = unit.HP;
			this.shell_num = unit.shell_num;
			this.shell_type = unit.shell_type;
			this.extra_shell_num = unit.extra_shell_num;
			this.extra_shell_type = unit.extra_shell_type;
			this.autoReload = unit.autoReload;
			this.crewAutoHeal = unit.crewAutoHeal;
			this.crew = crew;
			this.upgradesAll = unit.upgradesAll;
			this.upgradesSet = new int[Enum.GetNames(typeof(UpgradeType)).Length];
			this.upgradesSet[(int)UpgradeType.frontArmor] = unit.upgradesSet[(int)UpgradeType.frontArmor];
			this.upgradesSet[(int)UpgradeType.backArmor] = unit.upgradesSet[(int)UpgradeType.backArmor];
			this.upgradesSet[(int)UpgradeType.sideArmor] = unit.upgradesSet[(int)UpgradeType.sideArmor];
			this.upgradesSet[(int)UpgradeType.maxHP] = unit.upgradesSet[(int)UpgradeType.maxHP];
			this.upgradesSet[(int)UpgradeType.speed] = unit.upgradesSet[(int)UpgradeType.speed];
			this.upgradesSet[(int)UpgradeType.turnSpeed] = unit.upgradesSet[(int)UpgradeType.turnSpeed];
			this.upgradesSet[(int)UpgradeType.minAccuracy] = unit.upgradesSet[(int)UpgradeType.minAccuracy];
			this.upgradesSet[(int)UpgradeType.maxAccuracy] = unit.upgradesSet[(int)UpgradeType.maxAccuracy];
			this.upgradesSet[(int)UpgradeType.visibilityRadius] = unit.upgradesSet[(int)UpgradeType.visibilityRadius];
			this.upgradesSet[(int)UpgradeType.range] = unit.upgradesSet[(int)UpgradeType.range];
			this.upgradesSet[(int)UpgradeType.aimingTime] = unit.upgradesSet[(int)UpgradeType.aimingTime];
			this.upgradesSet[(int)UpgradeType.reloadDuration] = unit.upgradesSet[(int)UpgradeType.reloadDuration];
			this.upgradesSet[(int)UpgradeType.piercing] = unit.upgradesSet[(int)UpgradeType.piercing];
			this.upgradesSet[(int)UpgradeType.damage] = unit.upgradesSet[(int)UpgradeType.damage];
			this.name = unit.name;
			this.mask = unit.mask;
			this.zone = 0;
			this.power = unit.power;
			// Negating the source id makes IsHired true for any positive source id. The original
			// owner is kept in sharingUser.
			this.sharingClanUnit = -unit.id;
			this.sharingData = 0;
			this.sharingTime = time;
			this.sharingUser = unit.user;
			this.user = Query.instance.CurrentUser.id;
			this.setUpgrades = unit.setUpgrades;
			// Copies the source's clanMember field by field, so the source must have a non-null
			// clanMember or this line throws.
			this.clanMember = new ClanMember {
				id = unit.clanMember.id,
				name = unit.clanMember.name,
				lastLogin = unit.clanMember.lastLogin,
				level = unit.clanMember.level,
				position = unit.clanMember.position,
				power = unit.clanMember.power,
				isOnline = unit.clanMember.isOnline
			};
			ReSortUpgrades ();
		}

		/// <summary>
		/// Null check avoids invoking an event with no subscribers.
		/// </summary>
		public void Changed()
		{
			if (changedHandlers != null) {
				changedHandlers ();
			}
		}

		/// <summary>
		/// When the All list has types, removes the four named classes and gives each type in All a
		/// class of its own. The key is the dictionary count minus one, cast to UpgradeClass. For
		/// example, with only All left, the count is 1, so the first type gets key 0 (Attack), the
		/// next gets Defence, and so on. A fifth type would compute All, which already exists, so
		/// it is skipped, as is every later type.
		/// </summary>
		public void ReSortUpgrades()
		{
			if (upgradeListByClass[UpgradeClass.All].Count == 0)
				return;
			upgradeListByClass.Remove(UpgradeClass.Attack);
			upgradeListByClass.Remove(UpgradeClass.Defence);
			upgradeListByClass.Remove(UpgradeClass.Electroparts);
			upgradeListByClass.Remove(UpgradeClass.Movement);
			foreach (UpgradeType uType in upgradeListByClass[UpgradeClass.All]) {
				List<UpgradeType> uList = new List<UpgradeType>();
				uList.Add(uType);
				if (!upgradeListByClass.ContainsValue(uList)) {
					UpgradeClass uClass = (UpgradeClass)upgradeListByClass.Count - 1;
					if (!upgradeListByClass.ContainsKey(uClass)) {
						upgradeListByClass.Add(uClass, uList);
					}
				}
			}
		}

		/// <summary>
		/// Charges the missing share of repair. Example: maxHP 1000, HP -250 and repair 400 give
		/// 250 * 400 / 1000 = 100, rounded up.
		/// </summary>
		public float GetRepairPrice()
		{
			return (float) Math.Ceiling((double)(-this.HP) * this.unit.repair / this.unit.maxHP);
		}

		/// <summary>
		/// Multiplying by maxHP and then dividing by it again leaves unit.repair rounded up, as
		/// long as maxHP is not zero.
		/// </summary>
		public float GetFullRepairPrice()
		{
			return (float) Math.Ceiling((double)this.unit.maxHP * this.unit.repair / this.unit.maxHP);
		}

		/// <summary>
		/// Example: maxHP 1000. An offset of -250 gives 750, an offset of +50 is clamped to 1000,
		/// and -1200 is clamped to 0.
		/// </summary>
		public int GetHp()
		{
			int hp = this.HP + GetBaseMaxHp();
			return Mathf.Clamp (hp, 0, GetBaseMaxHp());
		}

		public int GetBaseMaxHp()
		{
			return this.unit.maxHP;
		}

		/// <summary>
		/// Selectable only when a crew is assigned and the total of both shell kinds is above 20%
		/// of ammoSize.
		/// </summary>
		public bool AvailableForSelection {
			get {
				return crew != null && !IsNoAmmo ();
			}
		}

		/// <summary>
		/// Example: ammoSize 40. Low ammo holds at 20 shells or fewer in total, and no ammo at 8 or
		/// fewer.
		/// </summary>
		public bool IsLowAmmo()
		{
			return shell_num + extra_shell_num <= unit.ammoSize * LOW_AMMO_PERCENTAGE;
		}

		public bool IsNoAmmo()
		{
			return shell_num + extra_shell_num <= unit.ammoSize * NO_AMMO_PERCENTAGE;
		}

		/// <summary>
		/// Unspent points plus the unit type's default allowance.
		/// </summary>
		public int GetUpgradesAvailable()
		{
			return upgradesAll + unit.upgradesDefault;
		}

		public int GetUpgradesSet()
		{
			if (upgradesSet == null) {
				return 0;
			} else {
				int sum = 0;
				foreach (int upgradeValue in upgradesSet) {
					sum += upgradeValue;
				}
				return sum;
			}
		}

		/// <summary>
		/// Walks the research config for this unit's type and tier. It adds Value2 of each entry
		/// whose type matches and whose position flag is set. Example: entries [damage 5, range 2,
		/// damage 3] with flags 1 and 3 set give 8 for damage. With no config, the result is 0.
		/// </summary>
		public float GetParamUpgrade(UpgradeType type)
		{
			UpgradeConfig config = ResearchService.Instance.GetUpgradeConfig(this.unit.type, this.unit.tier);
			if (config != null) {
				float value = 0f;
				int researchIndex = 1;
				foreach (DataHolder<UpgradeType, float> item in config.upgrades) {
					if (item.Value1 == type && IsSetUpgrade(researchIndex)) {
						value += item.Value2;
					}
					// Advances for every entry, not only matching ones, so an entry's index is its
					// position in config.upgrades.
					researchIndex++;
				}
				return value;
			}
			return 0f;
		}

		/// <summary>
		/// Returns the first class whose list contains the type, and All when no list does.
		/// </summary>
		public static HangarUnit.UpgradeClass GetUpgradeClassByType(UpgradeType type)
		{
			foreach (var item in upgradeListByClass) {
				foreach (var uType in item.Value) {
					if (uType == type) {
						return item.Key;
					}
				}
			}
			return HangarUnit.UpgradeClass.All;
		}

		public int GetUpgradesByClass (HangarUnit.UpgradeClass c)
		{
			if (upgradeListByClass.ContainsKey (c)) {
				return GetUpgradesByList (upgradeListByClass [c]);
			}
			// Falls back to the All list when the class key is missing, which happens after
			// ReSortUpgrades has removed the named classes.
			return GetUpgradesByList (upgradeListByClass [HangarUnit.UpgradeClass.All]);
		}

		private int GetUpgradesByList(IEnumerable<UpgradeType> typeList)
		{
			int result = 0;
			foreach (UpgradeType type in typeList) {
				result = result + upgradesSet [(int)type];
			}
			return result;
		}

		public bool IsRenamed()
		{
			if ((mask & MASK_RENAMED) > 0)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Sets the renamed bit before storing the name, so GetName will prefer the new name.
		/// </summary>
		public void TankJustRenamed(string newname)
		{
			if((mask & MASK_RENAMED) == 0)
				mask |= MASK_RENAMED;
			name = newname;
		}

		/// <summary>
		/// A custom name is used only when the renamed bit is set and the name is non-empty.
		/// Otherwise the localization key is the unit's locale name with localePrefix appended; a
		/// null prefix adds nothing.
		/// </summary>
		public string GetName(string localePrefix = null)
		{
			return IsRenamed () && ! string.IsNullOrEmpty (name) ? name : Localization.Get (unit.GetLocaleName () + localePrefix);
		}

		/// <summary>
		/// Ignores any custom name and always returns the localized unit name.
		/// </summary>
		public string GetRealName (string localePrefix = null)
		{
			return Localization.Get (unit.GetLocaleName () + localePrefix);
		}

		/// <summary>
		/// Uses the unit's own crew when none is given. Output looks like
		/// {"upgr":[a,d,e,m],"crew":{...}}, with point totals in the order Attack, Defence,
		/// Electroparts, Movement.
		/// </summary>
		public string GetJSONStats(UserCrew c = null)
		{
			if (c == null) {
				c = this.crew;
			}
			string result = "{";
			result += "\"upgr\":[" + GetUpgradesByClass (HangarUnit.UpgradeClass.Attack) + "," + GetUpgradesByClass (HangarUnit.UpgradeClass.Defence) + "," + GetUpgradesByClass (HangarUnit.UpgradeClass.Electroparts) + "," + GetUpgradesByClass (HangarUnit.UpgradeClass.Movement) + "]";
			
			if (c != null) {
				string crewJson = GetJSONStatsFromCrew (c);
				// Strips the fixed opening and the final closing brace from the crew JSON, leaving
				// ,"crew":{...}. If GetJSONStatsFromCrew changes its opening text, this length
				// must change with it.
				string emptyPrefix = "{\"upgr\":[]";
				result += crewJson.Substring (emptyPrefix.Length, crewJson.Length - emptyPrefix.Length - 1);
			}
		
			result += "}";
			return result;
		}

		/// <summary>
		/// Builds the text by concatenation, with an always-empty upgr array so that GetJSONStats
		/// can cut it off. Values are inserted as they are, and only the name and crew id are
		/// quoted.
		/// </summary>
		public static string GetJSONStatsFromCrew (UserCrew c)
		{
			string result = "{";
			result += "\"upgr\":[]";
			if (c != null) {
				result += ",\"crew\":{";
				result += "\"ci\":\"" + c.crewId + "\",\"n\":\"" + c.GetName () + "\",\"l\":" + c.level + ",\"s\":" + ((int)c.side) + ",\"t\":" + c.tier + ",\"is\":" + c.eliteSkillId + ",\"s1\":" + c.skillId1 + ",\"s2\":" + c.skillId2 + ",\"s3\":" + c.skillId3 + ",\"s4\":" + c.skillId4 + ",\"s5\":" + c.skillId5 + ",\"sl1\":" + c.skilllvl1 + ",\"sl2\":" + c.skilllvl2 + ",\"sl3\":" + c.skilllvl3 + ",\"sl4\":" + c.skilllvl4 + ",\"sl5\":" + c.skilllvl5 + ",\"sl6\":" + c.eliteSkilllvl + ",\"i\":" + c.id;
				// Only the first wound is written, and only when the wound list is non-empty.
				if (c.wounds.Count > 0)
					result += ",\"wt\":" + ((int)c.wounds [0].type) + ",\"ws\":" + c.wounds [0].skillsDisabled;
				result += "}";
			}
			result += "}";
			return result;
		}

		public bool IsShared()
		{
			return this.sharingClanUnit > 0;
		}

		public bool IsHired()
		{
			return this.sharingClanUnit < 0;
		}

		/// <summary>
		/// Research positions start at 1, matching the counter in GetParamUpgrade.
		/// </summary>
		public bool IsSetUpgrade(int researchIndex)
		{
			return Query.HasFlag (this.setUpgrades, researchIndex);
		}

		/// <summary>
		/// Adds the flag only when it is not already set, and otherwise keeps setUpgrades
		/// unchanged. RemoveUpgradeFlag below mirrors this.
		/// </summary>
		public void SetUpgradeFlag(int researchIndex)
		{
			this.setUpgrades = IsSetUpgrade (researchIndex) ? this.setUpgrades : Query.AddFlag (this.setUpgrades, researchIndex);
		}

		public void RemoveUpgradeFlag(int researchIndex)
		{
			this.setUpgrades = ! IsSetUpgrade (researchIndex) ? this.setUpgrades : Query.RemoveFlag (this.setUpgrades, researchIndex);
		}

		public int GetUnitId()
		{
			return this.unit.id;
		}

		/// <summary>
		/// Turns the average of min and max accuracy into a hit chance in percent at the given
		/// distance, rounded down to one decimal. Example: min 40, max 60 and dist 300 give avg 50,
		/// glare 1/28 * 105 = 3.75, area about 44.18, and a hit chance of 2.263, which becomes 2.2.
		/// </summary>
		public double GetAccuracy (float dist, float min, float max)
		{
			float avg = (min + max) / 2;
			float iGw = 1 / (avg * 0.56f);
			float glareCm = iGw * (5f + (dist / 3));
			float areaCm = Mathf.PI * (glareCm * glareCm);
			// Clamp01 caps the chance at 100% when the glare area is below 1.
			float initialP = Mathf.Clamp01 (1 / areaCm) * 100f;
			return Math.Floor (initialP * 10f) / 10f;
		}

		/// <summary>
		/// Shots per minute. Research, crew and clan cuts and the extra bonus are all subtracted
		/// from the base reload before a full clip cycle is timed. Example: clipsize 3, cooldown 1
		/// and a net reload of 6 give a cycle of 9, so 180 / 9 = 20.
		/// </summary>
		public float GetRate(float bonus = 0f)
		{
			float researchReloadDurationBonus = GetParamUpgrade(UpgradeType.reloadDuration);
			// The crew's flat reduction, plus its percentage applied to the base reload duration.
			float passiveCrewBonus = this.crew != null ? (float) this.crew.GetPassiveStatValue(Skills.ParamType.reloadDuration) + this.unit.reloadDuration * (float) this.crew.GetPassiveStatValue(Skills.ParamType.reloadDurationPr) / 100 : 0f;

			int clanRechargePercent = 0;
			// The clan skill is chosen by vehicle type: Car and Light use one recharge skill, and
			// every other type uses another. Without a clan, the cut stays zero.
			if(Query.instance.clan != null)
			{
				switch(this.unit.type)
				{
				case TankType.Car:
				case TankType.Light:
					clanRechargePercent = Query.instance.CurrentUser.GetCurrentSkillBonus(Clan.Skills.RechargeCarsLight);
					break;
				default:
					clanRechargePercent = Query.instance.CurrentUser.GetCurrentSkillBonus(Clan.Skills.RechargeOthers);
					break;
				}
			}
			float clanRechargeCut = this.unit.reloadDuration * ((float)clanRechargePercent/100f);
			
			float biasedReloadDuration = (this.unit.reloadDuration - researchReloadDurationBonus - passiveCrewBonus - bonus - clanRechargeCut);
			float cycleDuration = this.unit.clipsize * this.unit.cooldown + biasedReloadDuration;
			return 60f * this.unit.clipsize / cycleDuration;
		}

		/// <summary>
		/// Base damage plus the shell's minimum damage. The crew's flat bonus and percentage are
		/// applied to that sum, the crew part is truncated to an integer, and research is added.
		/// Example: 100 + 20 with crew 5 flat and 10% gives 5 + 12 = 17, so 137 plus research.
		/// GetMaxDamage does the same with the shell's maximum.
		/// </summary>
		public float GetMinDamage()
		{
			float damageWithoutCrew = this.unit.damage + (this.shell_type == null ? 0 : this.shell_type.mindamage);
			double passiveCrewBonus = this.crew != null ? this.crew.GetPassiveStatValue(Skills.ParamType.damage) + damageWithoutCrew * this.crew.GetPassiveStatValue(Skills.ParamType.damagePr) / 100 : 0d;
			return (damageWithoutCrew + (int) passiveCrewBonus) + GetParamUpgrade(UpgradeType.damage);
		}

		public float GetMaxDamage()
		{
			float damageWithoutCrew = this.unit.damage + (this.shell_type == null ? 0 : this.shell_type.maxdamage);
			double passiveCrewBonus = this.crew != null ? this.crew.GetPassiveStatValue(Skills.ParamType.damage) + damageWithoutCrew * this.crew.GetPassiveStatValue(Skills.ParamType.damagePr) / 100 : 0d;
			return (damageWithoutCrew + (int) passiveCrewBonus) + GetParamUpgrade(UpgradeType.damage);
		}

		/// <summary>
		/// Same steps as the damage getters, using the shell's koef_piercing. GetMaxArmorPen uses
		/// armor_piercing instead.
		/// </summary>
		public float GetMinArmorPen()
		{
			float piercingWithoutCrew = this.unit.piercing + (this.shell_type == null ? 0 : this.shell_type.koef_piercing);
			double passiveCrewBonus = this.crew != null ? this.crew.GetPassiveStatValue(Skills.ParamType.piercing) + piercingWithoutCrew * this.crew.GetPassiveStatValue(Skills.ParamType.piercingPr) / 100 : 0d;
			return (piercingWithoutCrew + (int) passiveCrewBonus) + GetParamUpgrade(UpgradeType.piercing);
		}

		public float GetMaxArmorPen()
		{
			float piercingWithoutCrew = this.unit.piercing + (this.shell_type == null ? 0 : this.shell_type.armor_piercing);
			double passiveCrewBonus = this.crew != null ? this.crew.GetPassiveStatValue(Skills.ParamType.piercing) + piercingWithoutCrew * this.crew.GetPassiveStatValue(Skills.ParamType.piercingPr) / 100 : 0d;
			return (piercingWithoutCrew + (int) passiveCrewBonus) + GetParamUpgrade(UpgradeType.piercing);
		}

		/// <summary>
		/// Shell range and research range are multiplied by 30. The crew percentage applies to base
		/// plus shell range, but not to research.
		/// </summary>
		public float GetRange()
		{
			float rangeWithoutCrew = this.unit.GetRange() + (this.shell_type == null ? 0 : this.shell_type.range) * 30f;
			double passiveCrewBonus = this.crew != null ? this.crew.GetPassiveStatValue(Skills.ParamType.range) + rangeWithoutCrew * this.crew.GetPassiveStatValue(Skills.ParamType.rangePr) / 100 : 0d;
			return (rangeWithoutCrew + (int) passiveCrewBonus) + GetParamUpgrade(UpgradeType.range) * 30f;
		}

		/// <summary>
		/// Research is scaled by 30. The crew percentage and the clan SensorSystems percentage both
		/// apply to the base radius only. Unlike the other getters, the crew bonus is not truncated
		/// to an integer.
		/// </summary>
		public float GetVisibilityRadius()
		{
			float visibilityRadiusWithoutCrew = this.unit.GetVisibilityRadius() + GetParamUpgrade(UpgradeType.visibilityRadius) * 30f;
			double passiveCrewBonus = this.crew != null ? this.crew.GetPassiveStatValue(Skills.ParamType.visibilityRadius) + this.unit.GetVisibilityRadius() * this.crew.GetPassiveStatValue(Skills.ParamType.visibilityRadiusPr) / 100 : 0d;
			int clanVisibilityPercent = 0;
			if(Query.instance.clan != null)
			{
				clanVisibilityPercent = Query.instance.CurrentUser.GetCurrentSkillBonus(Clan.Skills.SensorSystems);
			}
			float clanVisibilityBonus = this.unit.GetVisibilityRadius() * ((float)clanVisibilityPercent/100f);
			return visibilityRadiusWithoutCrew + (float) passiveCrewBonus + clanVisibilityBonus;
		}

		/// <summary>
		/// Adds two crew bonuses, one for front armor and one for all armor. Each takes its
		/// percentage of base armor only and is truncated separately. The side and back getters
		/// below follow the same steps.
		/// </summary>
		public float GetFrontArmor()
		{
			float armorWithoutCrew = this.unit.GetFrontArmor() + GetParamUpgrade(UpgradeType.frontArmor);
			double passiveCrewBonusToFront = this.crew != null ? this.crew.GetPassiveStatValue(Skills.ParamType.frontArmor) + this.unit.GetFrontArmor() * this.crew.GetPassiveStatValue(Skills.ParamType.frontArmorPr) / 100 : 0d;
			double passiveCrewBonusToAll = this.crew != null ? this.crew.GetPassiveStatValue(Skills.ParamType.allArmor) + this.unit.GetFrontArmor() * this.crew.GetPassiveStatValue(Skills.ParamType.allArmorPr) / 100 : 0d;

			return armorWithoutCrew + (int) passiveCrewBonusToFront + (int) passiveCrewBonusToAll;
		}

		public float GetSideArmor()
		{
			float armorWithoutCrew = this.unit.GetSideArmor() + GetParamUpgrade(UpgradeType.sideArmor);
			double passiveCrewBonusToSide = this.crew != null ? this.crew.GetPassiveStatValue(Skills.ParamType.sideArmor) + this.unit.GetSideArmor() * this.crew.GetPassiveStatValue(Skills.ParamType.sideArmorPr) / 100 : 0d;
			double passiveCrewBonusToAll = this.crew != null ? this.crew.GetPassiveStatValue(Skills.ParamType.allArmor) + this.unit.GetSideArmor() * this.crew.GetPassiveStatValue(Skills.ParamType.allArmorPr) / 100 : 0d;
			return armorWithoutCrew + (int) passiveCrewBonusToSide + (int) passiveCrewBonusToAll;
		}

		public float GetBackArmor()
		{
			float armorWithoutCrew = this.unit.GetBackArmor() + GetParamUpgrade(UpgradeType.backArmor);
			double passiveCrewBonusToBack = this.crew != null ? this.crew.GetPassiveStatValue(Skills.ParamType.backArmor) + this.unit.GetBackArmor() * this.crew.GetPassiveStatValue(Skills.ParamType.backArmorPr) / 100 : 0d;
			double passiveCrewBonusToAll = this.crew != null ? this.crew.GetPassiveStatValue(Skills.ParamType.allArmor) + this.unit.GetBackArmor() * this.crew.GetPassiveStatValue(Skills.ParamType.allArmorPr) / 100 : 0d;
			return armorWithoutCrew + (int) passiveCrewBonusToBack + (int) passiveCrewBonusToAll;
		}

		public float GetMaxHP()
		{
			float hpWithoutCrew = this.unit.GetMaxHP() + GetParamUpgrade(UpgradeType.maxHP);
			double passiveCrewBonus = this.crew != null ? this.crew.GetPassiveStatValue(Skills.ParamType.maxHP) + this.unit.GetMaxHP() * this.crew.GetPassiveStatValue(Skills.ParamType.maxHPPr) / 100 : 0d;
			int clanMaxHPPercent = 0;
			if(Query.instance.clan != null)
			{
				// The clan bonus percentage depends on the vehicle group: cars,
				// light/medium/anti-tank, or heavy/artillery. Any other type gets 0.
				switch(this.unit.type)
				{
				case TankType.Car:
					clanMaxHPPercent = Query.instance.CurrentUser.GetCurrentSkillBonus(Clan.Skills.CurrentMaterialsCars);
					break;
				case TankType.Light:
				case TankType.Medium:
				case TankType.AntiTank:
					clanMaxHPPercent = Query.instance.CurrentUser.GetCurrentSkillBonus(Clan.Skills.CurrentMaterialsMiddle);
					break;
				case TankType.Heavy:
				case TankType.Artillery:
					clanMaxHPPercent = Query.instance.CurrentUser.GetCurrentSkillBonus(Clan.Skills.CurrentMaterialsHeavy);
					break;
				}
			}
			
			// Truncated to an integer. Example: base 1000 with 5% gives 50.
			int clanHPBonus = (int)((float)this.unit.GetMaxHP() * ((float)clanMaxHPPercent/100f));
			
			return hpWithoutCrew + (int) passiveCrewBonus + clanHPBonus;
		}

		/// <summary>
		/// No crew bonus applies here. Research is scaled by 30, and the clan suspension percentage
		/// applies to base speed.
		/// </summary>
		public float GetSpeed()
		{
			int clanSpeedPercent = 0;
			if(Query.instance.clan != null)
			{
				clanSpeedPercent = Query.instance.CurrentUser.GetCurrentSkillBonus(Clan.Skills.CurrentSuspension);
			}
			float clanSpeedBonus = this.unit.GetSpeed() * ((float)clanSpeedPercent/100f);
			return this.unit.GetSpeed() + GetParamUpgrade(UpgradeType.speed) * 30f + clanSpeedBonus;
		}

		/// <summary>
		/// The flat and percentage crew parts are truncated separately, and the percentage applies
		/// to base accuracy only. GetMaxAccuracy works the same way.
		/// </summary>
		public float GetMinAccuracy()
		{
			double passiveCrewBonus = this.crew != null ? this.crew.GetPassiveStatValue(Skills.ParamType.minAccuracy) : 0d;
			double passiveCrewBonusPr = this.crew != null ? this.crew.GetPassiveStatValue(Skills.ParamType.minAccuracyPr) : 0d;
			return this.unit.GetMinAccuracy() + GetParamUpgrade(UpgradeType.minAccuracy) + (int) passiveCrewBonus + (int) (this.unit.GetMinAccuracy() * passiveCrewBonusPr / 100);
		}

		public float GetMaxAccuracy()
		{
			double passiveCrewBonus = this.crew != null ? this.crew.GetPassiveStatValue(Skills.ParamType.maxAccuracy) : 0d;
			double passiveCrewBonusPr = this.crew != null ? this.crew.GetPassiveStatValue(Skills.ParamType.maxAccuracyPr) : 0d;
			return this.unit.GetMaxAccuracy() + GetParamUpgrade(UpgradeType.maxAccuracy) + (int) passiveCrewBonus + (int) (this.unit.GetMaxAccuracy() * passiveCrewBonusPr / 100);
		}

		/// <summary>
		/// Only research changes turn speed. Neither crew nor clan bonuses apply.
		/// </summary>
		public float GetTurnSpeed()
		{
			return this.unit.GetTurnSpeed() + GetParamUpgrade(UpgradeType.turnSpeed);
		}

		public float GetCaliber()
		{
			return this.unit.GetCaliber();
		}

		public float GetAmmoCount()
		{
			return this.unit.GetAmmoCount();
		}

		/// <summary>
		/// Research is subtracted, but the crew bonus is added as it is. The crew lowers aiming
		/// time only if GetPassiveStatValue returns negative values for these parameters.
		/// </summary>
		public float GetAimingTime()
		{
			float aimingTimeWithoutCrew = this.unit.GetAimingTime() - GetParamUpgrade(UpgradeType.aimingTime);
			double passiveCrewBonus = this.crew != null ? this.crew.GetPassiveStatValue(Skills.ParamType.aimingTime) + this.unit.GetAimingTime() * this.crew.GetPassiveStatValue(Skills.ParamType.aimingTimePr) / 100 : 0d;
			return aimingTimeWithoutCrew + (int) passiveCrewBonus;
		}
	}
}
