/*
 * Configures death-match selection, which allows mercenaries and needs four tanks. It blocks the
 * fight when the base checks fail, when a tournament is running, or when the user cannot pay to
 * fully repair every selected tank.
 */
using Tanks;
using UnityEngine;

public class DeathMatchContext : SelectionContext {
    public DeathMatchContext() {
        isBattle = false;
        canUseMercenaries = true;
        minTanksAllowed = 4;
    }

    public override bool CanStartFight(int[] selectedTankIds) {
        if (base.CanStartFight(selectedTankIds)) {
            if (TournamentService.Instance.IsTournamentActive()) {
                FastPopup.Show(Localization.Get("deathmatch.notavalaible"), Localization.Get("deathmatch.title"));
                return false;
            }

            if (!HasEnoughMoney(selectedTankIds)) {
                FastPopup.Show(Localization.Get("multiPlayerMenu.notEnoughMoney2"), Localization.Get("multiplayerMenu.storageWarningTitle"));
                return false;
            }
        } else {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Sums each known tank's full repair price, truncated to int, skipping empty slots (id 0) and
    /// unknown ids; e.g. prices 120.7 and 80 need 200 money.
    /// </summary>
    private bool HasEnoughMoney(int[] selectedTankIds) {
        int enoughMoney = 0;

        foreach (var t in selectedTankIds) {
            if (t == 0) continue;
            
            var hu = Query.instance.GetHangarUnitByID(t);
            if (hu == null) {
                continue;
            }
            enoughMoney += (int)hu.GetFullRepairPrice();
        }

        return Query.instance.CurrentUser.GetMoney() >= enoughMoney;
    }
}
