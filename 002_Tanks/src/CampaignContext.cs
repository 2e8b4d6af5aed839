/*
 * Takes the squad limit from the current campaign and disables power-ups when there is no campaign
 * or for one campaign, episode and difficulty. It charges the current mission's fuel cost (0 if
 * none) and accepts only crewed tanks with ammo.
 */
using Tanks;
using UnityEngine;

public class CampaignContext : SelectionContext {
    public CampaignContext() {
        if (Heap.currentCampaign != null) maxTanksAllowed = Heap.currentCampaign.maxUnits;
        powerUpsAvailable = Heap.currentCampaign != null
            && !(Heap.currentCampaign.campaign == 1 && Heap.currentCampaign.episode == 2 && Heap.currentCampaign.difficulty == ServerDifficulty.Easy);
        fuelCost = Heap.currentNewMission == null ? 0 : Heap.currentNewMission.cost;
    }

    public override bool IsTankAvailable(Tanks.HangarUnit tank) {
        return tank != null && tank.crew != null && !tank.IsNoAmmo();
    }

    public override bool CanStartFight(int[] selectedTankIds) {
        return true;
    }
}
