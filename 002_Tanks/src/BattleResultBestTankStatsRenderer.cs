/*
 * Fills eight labels from one unit's battle result in a single SetData call. Damage made, damage
 * taken and armor pierced are shown as three-value strings, accuracy as a whole percentage,
 * distance to two decimals, and hits are split into standing and moving.
 */
using System;
using UnityEngine;

public class BattleResultBestTankStatsRenderer : MonoBehaviour
{
	public UILabel damageMadeLabel;

	public UILabel damageTakenLabel;

	public UILabel armorPenetratedLabel;

	public UILabel accuracyLabel;

	public UILabel shotsCountLabel;

	public UILabel distanceMovedLabel;

	public UILabel hitStandingLabel;

	public UILabel hitMovingLabel;

	public void SetData(Tanks.UnitBattleResult unit)
	{
		damageMadeLabel.text = string.Format(Localization.Get("battleResultMenu.tripletValue"), unit.damageMade[0], unit.damageMade[1], unit.damageMade[2]);
		damageTakenLabel.text = string.Format(Localization.Get("battleResultMenu.tripletValue"), unit.damageTaken[0], unit.damageTaken[1], unit.damageTaken[2]);
		armorPenetratedLabel.text = string.Format(Localization.Get("battleResultMenu.tripletValue"), unit.piercingMade[0], unit.piercingMade[1], unit.piercingMade[2]);
		// Shots are hits plus misses, and accuracy is hits over shots times 100, rounded; for
		// example, 3 hits and 1 miss give 75. With no shots it shows 0 instead of dividing by
		// zero.
		accuracyLabel.text = ((unit.hitCount + unit.missCount > 0) ? Math.Round((decimal)unit.hitCount / (decimal)(unit.hitCount + unit.missCount) * 100m).ToString() : "0");
		shotsCountLabel.text = (unit.hitCount + unit.missCount).ToString();
		distanceMovedLabel.text = (Math.Round((double)(unit.totalDistance * 100f)) / 100.0).ToString();
		hitStandingLabel.text = (unit.hitCount - unit.hitsWhileMoving).ToString();
		hitMovingLabel.text = unit.hitsWhileMoving.ToString();
	}
}
