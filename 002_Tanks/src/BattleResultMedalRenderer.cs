/*
 * Shows one medal icon with a Roman-numeral level, plus a tap hint that reports the value that
 * earned it. SetData looks the incoming medal up in a static table by Equals, and unknown medals
 * fall back to the empty-slot entry. The table entry supplies the sprite, group, localization key
 * and percent flag, while the value and level come from the incoming medal. OnClick opens at most
 * one hint at a time and clears its reference when that hint closes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Tanks;
using UnityEngine;

public class BattleResultMedalRenderer : MonoBehaviour
{
	/// <summary>
	/// This is the empty-slot entry with group none. It opens the table and is the fallback when
	/// nothing matches, and it hides both the icon and the level label.
	/// </summary>
	private static readonly UnitBattleResult.MedalParams DEFAULT_MEDAL = new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.none, 0, 0, 0f, "medal_slot_01", "medal_slot_01", false);

	/// <summary>
	/// GetMedalInfo scans this list in order and returns the first entry that Equals the incoming
	/// medal, so entry order decides which entry wins if several match.
	/// </summary>
	private static readonly List<UnitBattleResult.MedalParams> Medals = new List<UnitBattleResult.MedalParams>
	{
		DEFAULT_MEDAL,
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.DestroyedUnits, 1, 9, 0f, "kills_bronze_01", "kills_bronze_01"),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.DestroyedUnits, 2, 9, 0f, "kills_silver_01", "kills_silver_01"),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.DestroyedUnits, 3, 9, 0f, "kills_gold_01", "kills_gold_01"),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.RelativeInflictedDamage, 1, 10, 0f, "kills_bronze_01", "kills_bronze_02"),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.RelativeInflictedDamage, 2, 10, 0f, "kills_silver_01", "kills_silver_02"),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.RelativeInflictedDamage, 3, 10, 0f, "kills_gold_01", "kills_gold_02"),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.NoPiercingTaken, 1, 8, 0f, "defence_bronze_01", "defence_bronze_01"),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.NoPiercingTaken, 2, 8, 0f, "defence_silver_01", "defence_silver_01"),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.NoPiercingTaken, 3, 8, 0f, "defence_gold_01", "defence_gold_01"),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.TotalDistance, 1, 4, 0f, "speed_bronze_01", "speed_bronze_01"),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.TotalDistance, 2, 4, 0f, "speed_silver_01", "speed_silver_01"),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.TotalDistance, 3, 4, 0f, "speed_gold_01", "speed_gold_01"),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.Accuracy, 1, 7, 0f, "aim_bronze_01", "aim_bronze_01", true),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.Accuracy, 2, 7, 0f, "aim_silver_01", "aim_silver_01", true),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.Accuracy, 3, 7, 0f, "aim_gold_01", "aim_gold_01", true),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.AmmunitionSpent, 1, 6, 0f, "kills_bronze_01", "kills_bronze_03"),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.AmmunitionSpent, 2, 6, 0f, "kills_silver_01", "kills_silver_03"),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.AmmunitionSpent, 3, 6, 0f, "kills_gold_01", "kills_gold_03"),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.RearHitsGiven, 1, 5, 0f, "aim_bronze_01", "aim_bronze_03"),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.RearHitsGiven, 2, 5, 0f, "aim_silver_01", "aim_silver_03"),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.RearHitsGiven, 3, 5, 0f, "aim_gold_01", "aim_gold_03"),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.ReceivedDamage, 1, 4, 0f, "defence_bronze_01", "defence_bronze_02"),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.ReceivedDamage, 2, 4, 0f, "defence_silver_01", "defence_silver_02"),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.ReceivedDamage, 3, 4, 0f, "defence_gold_01", "defence_gold_02"),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.DamagedTanksCount, 1, 4, 0f, "kills_silver_01", "kills_silver_04"),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.DamagedTanksCount, 2, 4, 0f, "kills_gold_01", "kills_gold_04"),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.MaxHitDistance, 1, 4, 0f, "aim_gold_01", "aim_gold_04"),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.HitsWhileMoving, 1, 4, 0f, "aim_silver_01", "aim_silver_02"),
		new UnitBattleResult.MedalParams(UnitBattleResult.MedalGroup.HitsWhileMoving, 2, 4, 0f, "aim_gold_01", "aim_gold_02")
	};

	public UISprite icon;

	public UILabel labelLevel;

	private GameObject hintSpawnPosition;

	private UIMenu hintMenu;

	private UnitBattleResult.MedalParams currentMedal;

	private double medalValue;

	public void SetData(UnitBattleResult.MedalParams medal, GameObject hintPositionForMedal)
	{
		hintSpawnPosition = hintPositionForMedal;
		currentMedal = GetMedalInfo(medal);
		// Display fields come from the table entry, but the value shown in the hint and the Roman
		// level come from the incoming medal.
		medalValue = medal.Value;
		icon.spriteName = currentMedal.MedalIconName;
		if (currentMedal.Group == UnitBattleResult.MedalGroup.none)
		{
			icon.gameObject.SetActive(false);
		}
		labelLevel.gameObject.SetActive(!currentMedal.Equals(DEFAULT_MEDAL));
		// Worth indexes the Roman numeral table; for example, worth 2 picks the third symbol.
		labelLevel.text = string.Empty + Heap.romanTierSymbols[medal.Worth];
	}

	private UnitBattleResult.MedalParams GetMedalInfo(UnitBattleResult.MedalParams medal)
	{
		foreach (UnitBattleResult.MedalParams knownMedal in Medals)
		{
			if (medal.Equals(knownMedal))
			{
				return knownMedal;
			}
		}
		return DEFAULT_MEDAL;
	}

	private string GetFormattedValue(double val, bool inPercent)
	{
		// Non-percent values print in invariant culture, so 12.5 gives "12.5". Percent values are
		// scaled by 100, so 0.875 gives "87.5 %", while 0 gives " %" because # digits drop a zero.
		return (!inPercent) ? val.ToString(CultureInfo.InvariantCulture) : string.Format("{0:#.##} %", val * 100.0);
	}

	private void OnClick()
	{
		if (currentMedal.Group != UnitBattleResult.MedalGroup.none)
		{
			// The ?? stops a second tap from opening another hint while one is up, and the close
			// callback clears the field so a later tap opens a new one. The title and text come
			// from keys built on the medal's localization key, and the text is formatted with the
			// value.
			hintMenu = hintMenu ?? HintMenu.Show(hintSpawnPosition, Localization.Get("local.TitleMedal." + currentMedal.LocalizationKey), string.Format(Localization.Get("local.TitleParamName." + currentMedal.LocalizationKey), GetFormattedValue(medalValue, currentMedal.IsShowValueInPercents)), delegate
			{
				hintMenu = null;
			}, 2f);
		}
	}
}
