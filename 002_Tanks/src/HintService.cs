/*
 * Builds hint pools from the localization table and hands out hint keys for loading screens. Init
 * groups the keys for each hint type into a HintData. GetHint then returns either a random key or,
 * for campaign and radar missions, the next key in a per-id sequence whose position is kept in
 * PlayerPrefs. When an id has no hints, a general key is chosen instead and is reused by every
 * GetHint call for about two minutes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HintService : AbstractService
{
	public class HintData
	{
		public Dictionary<string, List<string>> Data { get; private set; }

		public void Add(string key, string data)
		{
			if (string.IsNullOrEmpty(key))
			{
				return;
			}
			if (Data == null)
			{
				Data = new Dictionary<string, List<string>>();
			}
			List<string> value;
			if (!Data.TryGetValue(key, out value))
			{
				value = new List<string>();
				Data.Add(key, value);
			}
			value.Add(data);
		}

		/// <summary>
		/// A group is picked uniformly and then a key inside it, so keys in small groups come up
		/// more often than keys in large ones. Random.Range with ints excludes the upper bound.
		/// Data is non-null only after an Add, so at least one non-empty group exists.
		/// </summary>
		public string GetRandomKey()
		{
			if (Data == null)
			{
				return null;
			}
			List<string>[] hintLists = Data.Values.ToArray();
			List<string> hints = hintLists[UnityEngine.Random.Range(0, hintLists.Length)];
			return hints[UnityEngine.Random.Range(0, hints.Count)];
		}

		public string GetKeyByIndex(string id, int index)
		{
			if (Data == null)
			{
				return null;
			}
			List<string> value;
			if (!Data.TryGetValue(id, out value) || index >= value.Count)
			{
				return string.Empty;
			}
			return value[index];
		}

		public bool HasData(string id)
		{
			List<string> value;
			return Data != null && Data.TryGetValue(id, out value);
		}
	}

	private static HintService instance;

	private Dictionary<HintType, HintData> data = new Dictionary<HintType, HintData>();

	private DateTime lastActiveGeneralHintTime = DateTime.Now;

	private string lastActiveGeneralHintKey = string.Empty;

	public static HintService Instance
	{
		get
		{
			return instance ?? (instance = new HintService());
		}
	}

	protected HintService()
	{
	}

	public void Init()
	{
		ParseAndPrepareConfig(HintType.General, "general");
		ParseAndPrepareConfig(HintType.Domination, "domination");
		ParseAndPrepareConfig(HintType.BaseVsBase, "basevsbase");
		ParseAndPrepareConfig(HintType.RadarMissions, "radar");
		ParseAndPrepareConfig(HintType.Campaign, "c");
	}

	public string GetHint(HintType hintType, string id = null)
	{
		// The cached fallback is returned for every hint type, not only General. Trace: the cache
		// is set at time T with a stamp of T+1 min, so at T the difference is -1 minute, and at
		// T+2 min it reaches 1 and the cache stops applying.
		if (!string.IsNullOrEmpty(lastActiveGeneralHintKey) && DateTime.Now.Subtract(lastActiveGeneralHintTime).TotalMinutes < 1)
		{
			return lastActiveGeneralHintKey;
		}
		HintData value = null;
		if (hintType == HintType.Invalid || !data.TryGetValue(hintType, out value))
		{
			hintType = HintType.General;
			data.TryGetValue(hintType, out value);
		}
		string result = string.Empty;
		switch (hintType)
		{
		case HintType.General:
		case HintType.Deathmatch:
		case HintType.Domination:
		case HintType.BaseVsBase:
			result = value.GetRandomKey();
			break;
		case HintType.Campaign:
		case HintType.RadarMissions:
			result = GetSpecificOrGeneralHint(hintType, value, id);
			break;
		}
		return result;
	}

	private string GetSpecificOrGeneralHint(HintType hintType, HintData hintData, string id)
	{
		int hintIndex = PlayerPrefs.GetInt($"{hintType}_{id}_hint_last", 0);
		string hintKey = hintData.GetKeyByIndex(id, hintIndex);
		// Past the end of the list, the sequence wraps to the first hint. Trace with three hints
		// and 3 stored: the lookup misses, HasData is true, index 0 is shown and 1 is stored.
		if (string.IsNullOrEmpty(hintKey) && hintData.HasData(id))
		{
			hintIndex = 0;
			hintKey = hintData.GetKeyByIndex(id, hintIndex);
		}
		if (!string.IsNullOrEmpty(hintKey))
		{
			hintIndex++;
			PlayerPrefs.SetInt($"{hintType}_{id}_hint_last", hintIndex);
			PlayerPrefs.Save();
			return hintKey;
		}
		// The id has no hints at all, so its counter is reset and a general hint is used instead.
		// The time is set after the recursive call, so that call picks a new general key rather
		// than returning an older stored one.
		PlayerPrefs.SetInt($"{hintType}_{id}_hint_last", 0);
		PlayerPrefs.Save();
		lastActiveGeneralHintKey = GetHint(HintType.General);
		lastActiveGeneralHintTime = DateTime.Now.AddMinutes(1.0);
		return lastActiveGeneralHintKey;
	}

	/// <summary>
	/// Keys are grouped by the text before their last "_hint_", and the full key is stored. So
	/// "radar_5_hint_2" joins group "radar_5", and callers receive localization keys, not hint
	/// text.
	/// </summary>
	private void ParseAndPrepareConfig(HintType hintType, string filter)
	{
		if (hintType == HintType.Invalid || string.IsNullOrEmpty(filter))
		{
			return;
		}
		foreach (string key in Localization.mOldDictionary.Keys)
		{
			if (key.StartsWith(filter) && key.Contains("_hint_"))
			{
				if (!data.TryGetValue(hintType, out HintData value))
				{
					value = new HintData();
					data.Add(hintType, value);
				}
				int markerIndex = key.LastIndexOf("_hint_");
				value.Add(key.Substring(0, markerIndex).Trim(), key);
			}
		}
	}
}
