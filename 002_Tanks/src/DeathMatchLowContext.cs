/*
 * Start check for one deathmatch variant: the selection passes only if enough of its ids resolve
 * to hangar units, and the inherited check also agrees.
 */
using UnityEngine;

public class DeathMatchLowContext : DeathMatchContext
{
	public DeathMatchLowContext()
	{
	}

	public override bool CanStartFight (int[] selectedTankIds)
	{
		bool result = true;
		int tanksCount = 0;
		foreach (int tankId in selectedTankIds) {
			Tanks.HangarUnit unit = Query.instance.GetHangarUnitByID(tankId);
			if (unit != null) {
				tanksCount++;
			}
		}
		if (tanksCount < minTanksAllowed) {
			FastPopup.Show (string.Format (Localization.Get("REQUIRED_COUNT"), minTanksAllowed), string.Empty, delay: 3f);
			result = false;
		}
		// The && short-circuits, so when the count fails the base check never runs.
		return result && base.CanStartFight(selectedTankIds);
	}
}
