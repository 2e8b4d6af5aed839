/*
 * Base lineup rules that subclasses adjust in their constructors. The defaults are 1 to 5 tanks,
 * power-ups and mercenaries allowed, auto-fill on and HP unused. The initial selection is the one
 * saved on the device for the current battle type. The start check counts nonzero ids.
 */
using UnityEngine;

public class SelectionContext
{
	public int[] selectedTanks;
	public int[] selectedPowerUps;

	public bool powerUpsAvailable;
	public int  fuelCost;
	public int  maxTanksAllowed;
	public int  minTanksAllowed;
	public bool isBattle;
	public bool useHp;
	public bool canUseMercenaries;
	public bool useAutoFill;

	public SelectionContext()
	{
		useAutoFill = true;
		useHp = false;

		isBattle = true;
		minTanksAllowed = 1;
		maxTanksAllowed = 5;
		powerUpsAvailable = true;
		canUseMercenaries = true;

		selectedTanks = Tanks.Heap.GetTankSelectionFromDevice (Tanks.Heap.currentBattleType);
	}

	public virtual bool IsTankAvailable(Tanks.HangarUnit tank)
	{
		// A unit needs a crew and must not be out of ammo.
		return tank != null && tank.crew != null && !tank.IsNoAmmo();
	}

	public virtual bool CanStartFight(int[] selectedTankIds)
	{
		if (!HasEnoughTanks(selectedTankIds))
		{
			FastPopup.Show (string.Format (Localization.Get("REQUIRED_COUNT"), minTanksAllowed), string.Empty, delay: 3f);
			return false;
		}
	
		return true;
	}

	public bool HasEnoughTanks(int[] selectedTankIds)
	{
		int tanksCount = 0;
		foreach (int tankId in selectedTankIds)
		{
			// Id 0 marks an empty slot, so {12, 0, 7} counts 2 tanks.
			if (tankId != 0)
				tanksCount++;
		}

		return tanksCount >= minTanksAllowed;
	}
}
