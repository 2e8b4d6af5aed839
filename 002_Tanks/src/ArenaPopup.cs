/*
 * Shows the tournament arena room popup: the player's attack squad, up to three power-ups, armor
 * and damage bonus timers, remaining battles, rating and the new-log badge. Show creates the
 * popup, hands SetData to Init and then calls CheckForRewards, which reads the battleData field
 * that SetData stores. SetData copies the server's battle data into Heap and the current User,
 * then refreshes each section. Update re-runs UpdateBattles about once a second, so the daily
 * battle counter resets while the popup is open. Button handlers open child popups or the unit
 * selection screen and pass refresh methods such as UpdateBattles, UpdateSupplies or UpdateBonuses
 * as their callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tanks;
using UnityEngine;

/// <summary>
/// Попап комнаты в Турнире
/// </summary>
public class ArenaPopup : UIMenu
{
    /// <summary>
    /// Server snapshot for this room. SetData assigns it, and the bonus timers, reward checks, log
    /// badge and defence-squad logic all read it.
    /// </summary>
    private BattleRequestResult battleData;
    public UIWidget activeArmorBonusContainer;
    public UIWidget inactiveArmorBonusContainer;
    public UILabel armorBonusTimeLabel;

    public UIWidget activeDamageBonusContainer;
    public UIWidget inactiveDamageBonusContainer;
    public UILabel damageBonusTimeLabel;
    public UILabel placeLabel;

    public UILabel buttonActionLabel;
    public UILabel buttonValueLabel;

    private double endTime;
    private int maxBattles;
    private float timeRefresh;
    /// <summary>
    /// Whole-day count of the server time seen on the previous UpdateBattles call. It starts at -1,
    /// so the first call only records the day and does not reset battles.
    /// </summary>
    private int lastBattlesDay = -1;

    private const float refreshInterval = 1; // Интервал обновлялки кулдовна

    /// <summary>
    /// Battle logs from the first successful ListBattleLogs call. Later log clicks reuse this list
    /// and send no new request.
    /// </summary>
    private List<UserBattleLog> userBattleLogsCache;

    public UILabel logCountLabel;

    /// <summary>
    /// Контейнер с количество новых логов, скрывается когда логов нет
    /// </summary>
    public UIWidget logCountContainer;

    public static ArenaPopup Show(BattleRequestResult battleData)
    {
        GameObject go = Create<UIRoot, ArenaPopup>("GUI/popups/arena/ArenaPopup", Vector4.zero, false);
        var instance = go.GetComponent<ArenaPopup>();
        // Init receives SetData as a delegate, so the popup is filled through Init rather than
        // directly in Show.
        instance.Init(() => instance.SetData(battleData));
        instance.CheckForRewards();
        return instance;
    }

    private void SetData(BattleRequestResult battleData)
    {
        // Switches Heap to asynchronous PvP before the squad is loaded, because
        // GetTankSelectionFromDevice and UpdateSquad then work with the arena selection.
        Heap.currentBattleType = BattleType.AsynchronousPvP;
        Heap.GameMode = _GameMode.Multi;
        Heap.selectedUnits = Heap.GetTankSelectionFromDevice(BattleType.AsynchronousPvP);
        this.battleData = battleData;
        maxBattles = (int) Settings.Get<JSONObject>(Def.BattleMaxAttempts).n;
        User user = Query.instance.CurrentUser;
        user.battleSquad = new List<int>(battleData.squad);
        user.battleBestReward = battleData.bestLvlReward;
        // Keeps an existing positive reward time. Otherwise it stamps the current local time
        // converted to server time.
        user.battleDailyRewardTime = user.battleDailyRewardTime > 0 ? user.battleDailyRewardTime : Query.LocalTimeToServer(Utility.TimeUtility.GetMs());
        user.rating = battleData.rating;
        // UpdateSquad must run after Heap.selectedUnits is loaded above, because it filters that
        // array and writes it back.
        UpdateSquad();
        UpdateSupplies();
        UpdateBonuses();
        UpdateBattles();
        placeLabel.text = battleData.rating.ToString();

        UpdateNewLogsCount();


    }

    private void UpdateBonuses()
    {
        // Both bonus checks compare against the same server-time snapshot.
        var milliseconds = Query.LocalTimeToServer(Query.GetTimeNow());

        // The comparison is strict, so at the exact expiry moment the bonus still shows as active
        // with zero time left. The remaining time passed to FormatTime is therefore never
        // negative.
        if (milliseconds > battleData.defenseBonusExpirationTime)
        {
            activeArmorBonusContainer.gameObject.SetActive(false);
            inactiveArmorBonusContainer.gameObject.SetActive(true);
        }
        else
        {
            activeArmorBonusContainer.gameObject.SetActive(true);
            inactiveArmorBonusContainer.gameObject.SetActive(false);
            armorBonusTimeLabel.text = FormatTime(battleData.defenseBonusExpirationTime - milliseconds);
        }

        if (milliseconds > battleData.attackBonusExpirationTime)
        {
            activeDamageBonusContainer.gameObject.SetActive(false);
            inactiveDamageBonusContainer.gameObject.SetActive(true);
        }
        else
        {
            activeDamageBonusContainer.gameObject.SetActive(true);
            inactiveDamageBonusContainer.gameObject.SetActive(false);
            damageBonusTimeLabel.text = FormatTime(battleData.attackBonusExpirationTime - milliseconds);
        }
    }

    /// <summary>
    /// Runs only when the user has a pending best reward. If battleData.bestLvlReward is zero, it
    /// shows the sector rank's daily chest rewards; otherwise it shows that value as gold. Either
    /// dialog calls ClaimReward when it is done.
    /// </summary>
    private void CheckForRewards()
    {
        if (Query.instance.CurrentUser.battleBestReward > 0)
        {
            var rankInfo = Query.instance.GetRankInfoBySector(battleData.sector);
            if (battleData.bestLvlReward == 0)
            {
                var grantedRanking = Query.instance.GetRankInfoBySector(battleData.sector);
                if (battleData == null)
                    return;

                ShopPurchaseComplete.ShowChestRewards(grantedRanking.dailyRewards,
                    Localization.Get("ratingRewardPopup.arenaReward"), ClaimReward);
            }
            else
            {
                ShopPurchaseComplete.ShowResource(BonusType.Gold, (int) battleData.bestLvlReward,
                    Localization.Get("ratingRewardPopup.bestPlaceReward"), ClaimReward);
            }
        }
    }

    /// <summary>
    /// Chooses the claim request with the same bestLvlReward test as CheckForRewards: a positive
    /// value claims the best-level reward, and anything else claims the daily reward for the
    /// sector's rank. Success callbacks are null, and failures go to OnError.
    /// </summary>
    public void ClaimReward()
    {
        if (battleData.bestLvlReward > 0)
        {
            ArenaService.Instance.ClaimBattleBestLevelReward(null, null, OnError);
        }
        else
        {
            ArenaService.Instance.ClaimBattleReward(Query.instance.GetRankInfoBySector(battleData.sector), null, null, OnError);
        }

    }

    void OnError(RequestResult result)
    {
        DialogScreen.ShowInfo(Localization.Get(result.ErrorKey), null, null, null, null);
    }

    #region Update Labels

    /// <summary>
    /// Accumulates frame time and subtracts the interval instead of zeroing it, so leftover time
    /// carries over. For example, three frames of 0.4 s give 1.2, which triggers one refresh and
    /// leaves 0.2.
    /// </summary>
    public void Update()
    {
        timeRefresh += Time.deltaTime;
        if (timeRefresh > refreshInterval)
        {
            timeRefresh -= refreshInterval;
            UpdateBattles(); // Приходится каждую секунду обновлять бои, т.к. нужно ловить таймер
        }
    }

    private void UpdateBattles()
    {
        // The button switches to the restore label once the used battles reach maxBattles. The
        // value label shows remaining over maximum; for example, 5 maximum with 2 used shows
        // "3/5".
        buttonActionLabel.text = Localization.Get(maxBattles <= Query.instance.CurrentUser.battlesCount ? "ratingMenu.restore" : "ratingMenu.battle");
        buttonValueLabel.text = (maxBattles - Query.instance.CurrentUser.battlesCount) + "/" + maxBattles;

        // Сбрасываем бои
        TimeSpan ts = TimeSpan.FromMilliseconds(Query.LocalTimeToServer(Query.GetTimeNow()));
        // The battle count is cleared only when the whole-day part of server time changes between
        // two calls, so the counter resets at a server-day boundary.
        if (lastBattlesDay >= 0 && ts.Days != lastBattlesDay)
        {
            Query.instance.CurrentUser.battlesCount = 0;
        }
        lastBattlesDay = ts.Days;
    }

    /// <summary>
    /// Picks one of three localized formats by the largest non-zero unit. For example, 90,061,000
    /// ms (1 day 1 h 1 min 1 s) uses the days format with (1, 1), 3,725,000 ms uses the hours
    /// format with (1, 2), and 65,000 ms uses the minutes format with (1, 5).
    /// </summary>
    public static string FormatTime(double milliseconds)
    {
        TimeSpan ts = TimeSpan.FromMilliseconds(milliseconds);
        if (ts.Days > 0)
        {
            return string.Format(Localization.Get("buildingTimeDays"), ts.Days, ts.Hours);
        }

        return ts.Hours > 0
            ? string.Format(Localization.Get("buildingTimeHours"), ts.Hours, ts.Minutes)
            : string.Format(Localization.Get("buildingTimeMinutes"), ts.Minutes, ts.Seconds);
    }
    #endregion

    #region Event Handler Methods

    /// <summary>
    /// Opens unit selection seeded with the current attack squad. A successful pick goes to
    /// OnSetAssaultSquadSuccess, and the other callback returns to the campaign map and rating
    /// menu. This popup closes at once in both cases.
    /// </summary>
    public void AdjustTanks()
    {
        ArenaContext selectionContext = new ArenaContext();
        selectionContext.selectedTanks = Heap.selectedUnits;
        MainScreen.instance.ShowSelectionUnits(selectionContext, OnSetAssaultSquadSuccess, () =>
        {
            MainScreen.instance.ShowCampaignMap(-1);
            MainScreen.instance.ShowRatingMenu();
        });
        Close();
    }

    public void OnInfoClick()
    {
        ArenaInfoPopup.Show(battleData);
    }

    public  void OnSuppliesClick()
    {
        SelectPowerUpMenu.Show(UpdateSupplies);
    }

    public void OnBattleClick()
    {
        // Once all battles are used, the click opens the restore popup, which calls UpdateBattles
        // after a successful purchase.
        if (maxBattles <= Query.instance.CurrentUser.battlesCount)
        {
            ArenaRestoreBattlesPopup.Show(UpdateBattles);
        }
        else
        {
            int[] selectedUnits = Heap.selectedUnits;
            // A battle needs at least four non-zero unit IDs in the selection. A null selection
            // counts as too few.
            if (selectedUnits == null || selectedUnits.Count(id => id != 0) < 4)
            {
                DialogScreen.ShowInfo(Localization.Get("ERRBATTLEDEFENSENOTSET"), null, null, null, null);
                return;
            }
            ArenaSearchOpponentPopup.Show(selectedUnits);
            Close();
        }
    }

    public  void OnDefenceBonusClick()
    {
        ArenaDefenceBonusPopup.Show(ArenaService.DefenceBonus.ARMOR, battleData, UpdateBonuses);
    }

    public  void OnAttackBonusClick()
    {
        ArenaDefenceBonusPopup.Show(ArenaService.DefenceBonus.DAMAGE, battleData, UpdateBonuses);
    }

    public void OnLogClick()
    {

        // Clears the new-log count both in this popup's data and in the service's cached
        // BattleRequestResult, so the badge stays hidden when the popup is reopened from cache.
        var webView = ArenaService.Instance.GetCache<BattleRequestResult>();
        battleData.newLogs = webView.newLogs = 0;
        UpdateNewLogsCount();

        if (userBattleLogsCache != null)
        {
            LogMenu.Show(userBattleLogsCache);
            return;
        }


        ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
        // While the wait screen is shown, the logs are fetched. Success caches a copy of the list
        // and opens LogMenu, and failure hides the wait screen and shows the error. The cache is
        // filled only on success, so a failed fetch is retried on the next click.
        ArenaService.Instance.ListBattleLogs(null, data =>
        {
            userBattleLogsCache = new List<UserBattleLog>(data);
            ActionScreen.Hide();
            LogMenu.Show(userBattleLogsCache);
        }, a =>
        {
            ActionScreen.Hide();
            OnError(a);
        }, null);
    }

    private void UpdateNewLogsCount()
    {
        logCountContainer.gameObject.SetActive(battleData.newLogs > 0);
        // Hides the badge at zero and caps the label text, so a count of 12 shows "9+".
        logCountLabel.text = battleData.newLogs <= 9 ? (string.Empty + battleData.newLogs) : "9+";
    }


    #endregion

    #region PowerUps


    /// <summary>
    /// Removes null or used-up power-ups in two passes, because removing from a List during its own
    /// foreach throws InvalidOperationException.
    /// </summary>
    private void FilterIncorrectPowerUps()
    {
        List<UserItem> removablePowerUps = new List<UserItem>();
        foreach (UserItem item in Heap.selectedPowerUps)
        {
            if (item == null || item.amount <= 0)
            {
                removablePowerUps.Add(item);
            }
        }
        foreach (UserItem item in removablePowerUps)
        {
            Heap.selectedPowerUps.Remove(item);
        }
    }

    public void UpdateSupplies()
    {
        FilterIncorrectPowerUps();
        // Free slots are filled only after invalid entries are removed, so the slots they occupied
        // can be reused.
        Query.instance.FillFreePowerUpSlots();

        UIUtility.ClearUIGridOrTable(supplyGrid.transform);
        // Always builds three slots. Selected power-ups come first, then empty slots up to the
        // user's power slot count (capped at 3), and the rest are locked. For example, with
        // powerSlots 2 and one selected item the slots show filled, empty, locked.
        int totalPowerUpsAvailable = Math.Min(3, Query.instance.CurrentUser.powerSlots);
        for (int id = 0; id < 3; id++)
        {
            var slot = NGUITools.AddChild(supplyGrid.gameObject, supplyPrefab);
            supplyGrid.gameObject.BringForwardInParent(slot);
            var powerUp = slot.GetComponent<SelectedPowerUpSlot>();

            if (id < Heap.selectedPowerUps.Count)
            {
                powerUp.SetData(Heap.selectedPowerUps[id]);
                continue;
            }
            if (id < totalPowerUpsAvailable)
            {
                powerUp.ShowEmptySlot();
                continue;
            }
            powerUp.ShowLockedSlot();
        }
        supplyGrid.Reposition();
    }
    #endregion

    #region Squad

    public  GameObject supplyPrefab;
    public UIGrid supplyGrid;

    public UIGrid tankGrid;
    public UILabel powerLabel;

    public GameObject tankPrefab;

    public  void UpdateSquad()
    {
        int power = 0;

        // With no stored selection the squad becomes five zero IDs. Zero is treated as an empty
        // position.
        List<int> squad = Heap.selectedUnits != null
            ? Heap.selectedUnits.ToList()
            : new int[5].ToList();
        FilterIncorrectTanks(squad);

        UIUtility.ClearUIGridOrTable(tankGrid.transform);
        // Always renders five tank cells. A position whose ID has no hangar unit renders empty and
        // adds nothing to power.
        for (int i = 0; i < 5; ++i)
        {
            GameObject tank = NGUITools.AddChild(tankGrid.gameObject, tankPrefab);
            if (squad.Count > i)
            {
                HangarUnit hangarUnit = Query.instance.GetHangarUnitByID(squad[i]);
                if (hangarUnit != null)
                {
                    
                    tank.GetComponent<TournamentTankRenderer>().SetData(hangarUnit.unit, false);
                    power += hangarUnit.power;
                }
                else
                    tank.GetComponent<TournamentTankRenderer>().SetData(null, false);
            }
            else
                tank.GetComponent<TournamentTankRenderer>().SetData(null, false);
            tankGrid.transform.parent.gameObject.BringForwardInParent(tank);
        }
        tankGrid.Reposition();

        // Only the squad's power is written, followed by "/".
        powerLabel.text = power + "/";

        // Writes the filtered squad and its power back to Heap. OnBattleClick and the opponent
        // search popup read these values later.
        Heap.selectedUnits = squad.ToArray();
        Heap.selectedSquadTotalPower = power;
    }

    /// <summary>
    /// Удаляет невалидные ID в отряде
    /// </summary>
    private void FilterIncorrectTanks(List<int> squad)
    {
        // Uses an ArenaContext only for its tank limit and availability check.
        SelectionContext selectionContext = new ArenaContext();

        for (int i = 0; i < squad.Count; ++i)
        {
            if (i >= selectionContext.maxTanksAllowed)
            {
                squad[i] = 0;
                continue;
            }

            HangarUnit tank = Query.instance.GetHangarUnitByID(squad[i]);
            // Any ID past maxTanksAllowed, unknown in the hangar, unavailable in the arena, or
            // repeated in the list is set to 0 in place. Duplicates are counted against the list
            // as it is being edited, so with [7, 7, 3] the first 7 is cleared (count 2), the list
            // becomes [0, 7, 3], and the second 7 then counts once and is kept.
            if (tank == null || !selectionContext.IsTankAvailable(tank) ||
                squad.Count(value => tank.id == value) > 1)
            {
                squad[i] = 0;
            }
        }
    }

    /// <summary>
    /// Stores the new attack squad in Heap and on the device for the current battle type.
    /// </summary>
    private void OnSetAssaultSquadSuccess(int[] squad)
    {
        Heap.selectedUnits = squad;
        Heap.SaveTankSelectionToDevice(squad, Heap.currentBattleType);
        // When the server holds no defence squad (null or all zeros), the attack squad is also
        // sent as the defence squad. The total power sent is Heap.selectedSquadTotalPower, as last
        // computed by UpdateSquad.
        if (battleData.squad == null || battleData.squad.Count(id => id != 0) == 0)
        {
            // Если без отряда защиты оставлять нельзя - ставим просто отряд для атаки

            ArenaService.Instance.AddBattleDefence(squad, Heap.selectedSquadTotalPower, null, null, null);
        }

        MainScreen.instance.ShowCampaignMap(-1);
        MainScreen.instance.ShowRatingMenu();
    }
    #endregion

    #region New Logic

    /// <summary>
    /// Works like AdjustTanks, but the selection is seeded from the server's defence squad and the
    /// result goes to SetDefenders.
    /// </summary>
    public void AdjustDefenseSquad()
    {
        ArenaDefendersContext selectionContext = new ArenaDefendersContext();
        selectionContext.selectedTanks = battleData.squad;
        MainScreen.instance.ShowSelectionUnits(selectionContext, SetDefenders, () =>
        {
            MainScreen.instance.ShowCampaignMap(-1);
            MainScreen.instance.ShowRatingMenu();
        });
        Close();
    }

    private void SetDefenders(int[] defenders)
    {
        MainScreen.instance.ShowCampaignMap(-1);
        // The success lambda captures the chosen defenders, so OnSetDefendersSuccess receives the
        // array that was sent and not data from the response.
        ArenaService.Instance.AddBattleDefence(defenders, Heap.selectedSquadTotalPower, null, result => OnSetDefendersSuccess(defenders),
            OnSetDefendersError);
    }

    private void OnSetDefendersSuccess(int[] defenders)
    {
        // Updates the defence squad both in the user profile and, if present, in the service's
        // cached BattleRequestResult, so a popup reopened from cache shows the new squad.
        BattleRequestResult battleRequestResult = ArenaService.Instance.GetCache<BattleRequestResult>();
        User profile = Query.instance.CurrentUser;
        profile.battleSquad = new List<int>(defenders);
        if (battleRequestResult != null)
        {
            battleRequestResult.squad = defenders;
        }
        MainScreen.instance.ShowRatingMenu();
    }

    /// <summary>
    /// On failure the dialog is shown and the rating menu reopens anyway, because this popup closed
    /// before the selection screen.
    /// </summary>
    private void OnSetDefendersError(RequestResult result)
    {
        DialogScreen.ShowInfo(Localization.Get(result.ErrorKey), null, null, null, null);
        MainScreen.instance.ShowRatingMenu();
    }

    #endregion
}
