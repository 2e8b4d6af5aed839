/*
 * Sets up squad selection for a non-battle arena mode with a four-tank minimum. It rejects a squad
 * whose known tanks differ by more than one tier, then defers to the base checks.
 */
using UnityEngine;

public class ArenaContext : SelectionContext {
    public ArenaContext() {
        isBattle = false;
        canUseMercenaries = false;
        minTanksAllowed = 4;
    }

    public override bool CanStartFight(int[] selectedTankIds) {
        // check tiers
        int minTier = 10;
        int maxTier = 0;
        foreach (var t in selectedTankIds) {
            var hu = Query.instance.GetHangarUnitByID(t);
            if (hu != null) {
                int tier = hu.unit.tier;
                minTier = minTier <= tier ? minTier : tier;
                maxTier = maxTier >= tier ? maxTier : tier;
            }
            // Tested after every id, so tiers 3 then 5 fail at the second tank.
            if (maxTier - minTier > 1) {
                FastPopup.Show(string.Format(Localization.Get("MAX_TIER_DIFF"), 1), string.Empty);
                return false;
            }
        }

        return base.CanStartFight(selectedTankIds) ? true : false;
    }
}
