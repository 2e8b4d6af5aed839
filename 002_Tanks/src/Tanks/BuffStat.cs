/*
 * Holds one buff on a tank: id, name, expiry, category and a map from Skills.ParamType to a
 * percentage-style value. The long constructor turns fractional modifiers into percentages and
 * skips zeros, while the short one takes a ready map. Short JsonName keys cover the scalar fields.
 * The stats map is excluded from that serialization and is written and read by BuffStatToJson and
 * BuffStatToDictionary instead.
 */
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using System;
using System.Globalization;

namespace Tanks {
	[Serializable]
	public class BuffStat {
		public BuffStat() {
		}

		public BuffStat(int defaultID, int id, string name,double expireTime, float frontArmorBuff
			, float backArmorBuff, float rightArmorBuff, float maxHPBuff
			, float speedBuff, float reloadDurationBuff, float piercingBuff
			, float minAccuracyBuff, float maxAccuracyBuff
			, float visibilityRBuff, float rangeBuff, float minDamageBuff
			, float maxDamageBuff, PowerUpBuffCategory buffCategory, float camouflage = 0) {
				
			this.defaultID = defaultID;
			buffID = id;
			this.name = name;
			this.expireTime = expireTime;
			this.buffCategory = buffCategory;
			// Each nonzero fraction is stored times 100, e.g. speedBuff 0.15 becomes speedPr 15; a
			// zero leaves the key absent.
			if (frontArmorBuff != 0) {
				stats.Add(Skills.ParamType.frontArmorPr, frontArmorBuff * 100);
			} 
			if (backArmorBuff != 0) {
				stats.Add(Skills.ParamType.backArmorPr, backArmorBuff * 100);
			} 
			if (rightArmorBuff != 0) {
				stats.Add(Skills.ParamType.sideArmorPr, rightArmorBuff * 100);
			}
			if (maxHPBuff != 0) {
				stats.Add(Skills.ParamType.maxHPPr, maxHPBuff * 100);
			}
			if (speedBuff != 0) {
				stats.Add(Skills.ParamType.speedPr, speedBuff * 100);
			}
			if (reloadDurationBuff != 0) {
				stats.Add(Skills.ParamType.reloadDurationPr, reloadDurationBuff * 100);
			}
			if (piercingBuff != 0) {
				stats.Add(Skills.ParamType.piercingPr, piercingBuff * 100);
			}
			if (minAccuracyBuff != 0) {
				stats.Add(Skills.ParamType.minAccuracyPr, minAccuracyBuff * 100);
			}
			if (maxAccuracyBuff != 0) {
				stats.Add(Skills.ParamType.maxAccuracyPr, maxAccuracyBuff * 100);
			}
			if (visibilityRBuff != 0) {
				stats.Add(Skills.ParamType.visibilityRadiusPr, visibilityRBuff * 100);
			}
			if (rangeBuff != 0) {
				stats.Add(Skills.ParamType.rangePr, rangeBuff * 100);
			}
			// Only one damage entry is made: with min 0.1 and max 0.2 it is 20, and min is used
			// only when max is 0.
			if (minDamageBuff != 0 || maxDamageBuff != 0) {
				stats.Add(Skills.ParamType.damagePr, (maxDamageBuff != 0 ? maxDamageBuff : minDamageBuff) * 100);
			}
			if (camouflage != 0) {
				stats.Add(Skills.ParamType.HidingRangePr, camouflage * 100);
			}
		}

		public BuffStat(int id, string name, double expireTime
			, PowerUpBuffCategory buffCategory
			, Dictionary<Skills.ParamType, double> buffStats) {
				
			buffID = id;
			this.name = name;
			this.expireTime = expireTime;
			this.buffCategory = buffCategory;
			// The caller's dictionary is kept by reference, not copied, and defaultID stays 0.
			stats = buffStats;
		}
		[JsonName (Name = "i")]
		public int buffID;
		[JsonName (Name = "n")]
		public string name = string.Empty;
		[JsonName (Name = "t")]
		public double expireTime;
		[JsonName (Name = "m")]
		public int defaultID;
		[JsonName (Name = "c")]
		public PowerUpBuffCategory buffCategory;
		[JsonName (Name = "d")]
		public bool isDebuff;
		[JsonIgnore]
		public Dictionary<Skills.ParamType, double> stats = new Dictionary<Skills.ParamType, double>();

		public float GetBuffStatValue(Skills.ParamType statType) {
			double value = 0;
			// A missing stat leaves value at 0, so absent stats read as no change.
			stats.TryGetValue (statType, out value);
			return (float)value;
		}

		public string BuffStatToJson()
		{
			if(stats.Count == 0)
				return string.Empty;

			string json = "{";
			int written = 0;
			foreach ( var item in stats ) {
				// Keys are written as the enum's integer and values in invariant culture, giving
				// text of the form {"<int>":15,"<int>":2.5}; an empty map returned earlier as an
				// empty string, not "{}".
				json += (written++ <= 0? string.Empty : ",")
					+ "\"" + (int)item.Key + "\":" + item.Value.ToString(CultureInfo.InvariantCulture);
			}
			json += "}";
			return json;
		}

		public Dictionary<Skills.ParamType, double> BuffStatToDictionary( string buffStr){
			Dictionary<Skills.ParamType, double> stats = new Dictionary<Skills.ParamType, double>();

			// Empty input is what BuffStatToJson writes for an empty map, so it yields an empty
			// dictionary.
			if (buffStr == string.Empty)
				return stats;

			JSONObject jo = new JSONObject(buffStr, false);
			Dictionary<string, string> jsonMap = jo.ToDictionary();
			foreach (var item in jsonMap) {
				// Reverses BuffStatToJson; a key that is not an integer string makes
				// Convert.ToInt32 throw. This local map shadows the stats field, which is left
				// unchanged.
				stats.Add((Skills.ParamType)Convert.ToInt32(item.Key), Convert.ToDouble(item.Value, CultureInfo.InvariantCulture));
			}
			return stats;
		}
	}
}
