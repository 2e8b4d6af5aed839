/*
 * Tournament lineup rules: no mercenaries, power-ups or auto-fill. Any unit above tier 3 blocks
 * the start before the base count check runs.
 */
using UnityEngine;
using Tanks;

public class TournamentContext : SelectionContext
{
	public TournamentContext()
	{
		canUseMercenaries = false;
		isBattle = false;
		maxTanksAllowed = 5;
		powerUpsAvailable = false;
		useAutoFill = false;
	}

	public override bool CanStartFight(int[] selectedTankIds)
	{
		bool result = true;
		foreach (int tankId in selectedTankIds)
		{
			// Ids that resolve to no unit are skipped here and left to the base count.
			HangarUnit tank = Query.instance.GetHangarUnitByID(tankId);
			if(tank != null && tank.unit.tier > 3)
			{
				FastPopup.Show (string.Format (Localization.Get("REQUIRED_MAX_LEVEL_3"), minTanksAllowed), string.Empty, delay: 3f);
				return false;
			}
		}
		
		return result && base.CanStartFight(selectedTankIds);
	}
}
