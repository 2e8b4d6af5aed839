/*
 * The screen after a battle: whether the battle was won, lost or tied, the player's reward (its VIP part apart), both
 * teams' players with their results, and the best vehicles of the battle (the five that destroyed
 * most, then dealt most damage). The players come from NetworkMenu.BattleResults and are split into teams by the side of
 * the current player (Heap.currentResultUser). Next closes the screen and goes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Tanks;

public class BattleResultMenu : UIMenu
{
    private const int BestTanksCount = 5;

    public UILabel titleLabel;
    public UILabel rewardLabel;
    public BattleResultTeamResultContainer teamResults;
    public BattleResultBestTankWindow bestTankWindow;

    private Action onNext;

    public static BattleResultMenu Show(Action onNext)
    {
        GameObject menuObject = Create<UIRoot, BattleResultMenu>("GUI/popups/battleResult/BattleResultMenu", Vector4.zero, false);
        BattleResultMenu menu = menuObject.GetComponent<BattleResultMenu>();
        menu.onNext = onNext;
        Heap.showBattleResult = false; // shown once: MainScreen.ShowMain opens the base from now on
        menu.Init(menu.SetData);
        return menu;
    }

    protected override void AfterCreate()
    {
    }

    private void SetData()
    {
        UserBattleResult own = Heap.currentResultUser;
        _PlayerSide side = own.user.Side;
        List<UserBattleResult> results = NetworkMenu.BattleResults.Count > 0
            ? NetworkMenu.BattleResults
            : new List<UserBattleResult> { own };

        List<UserBattleResult> allies = results.Where(result => result.user.Side == side).ToList();
        List<UserBattleResult> enemies = results.Where(result => result.user.Side != side).ToList();
        List<UnitBattleResult> bestTanks = results
            .SelectMany(result => result.units)
            .OrderByDescending(unit => unit.destroyedUnits)
            .ThenByDescending(unit => unit.inflictedDamage)
            .Take(BestTanksCount)
            .ToList();

        titleLabel.text = Localization.Get("battleResultMenu.status." + own.gameStatus.VictoryStatus);
        rewardLabel.text = string.Format(Localization.Get("battleResultMenu.reward"), (int)own.reward.Money, own.reward.Exp, own.reward.Parts, (int)own.reward.Gold,
            own.reward.VIPmoney, own.reward.VIPexp, own.reward.VIPparts);
        teamResults.SetData(allies, enemies, bestTanks);
        if (bestTankWindow != null)
        {
            bestTankWindow.SetData(bestTanks, side);
        }
    }

    public void OnBtnClickNext()
    {
        Close();
        ProcessAction(onNext);
    }
}
