/*
 * Drives the clan tournament screen. Show creates the popup and passes SetData to Init, and
 * SetData stores the tournament, switches the global battle type and game mode, and builds the
 * supplies, top list and squad panels and the countdown, which Update refreshes about once a
 * second. The squad is edited through the unit selection screen and replaced locally only after
 * TournamentService saves it. OnBattleClick copies the squad ids into Heap.selectedUnits before
 * opening the opponent search. The supply slots read and prune the shared Heap.selectedPowerUps
 * list.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Tanks;
using UnityEngine;

public class TournamentPopup : UIMenu
{
    public UILabel pointsLabel, placeLabel;
    public UISprite clanIcon;
	public UILabel timeLeftLabel;

    private const float refreshInterval = 1f;

    private Tournament tournament;

    public static Dictionary<int, int> ranges = new Dictionary<int, int>()
    {
        {1, 1},
        {2, 1},
        {3, 1},
        {4, 2},
        {5, 2},
        {6, 2},
        {7, 3},
        {8, 3},
        {9, 4},
        {10, 4},
    };

    public UIGrid supplyGrid;
    public GameObject supplyPrefab;

    public UIGrid grid;
    public GameObject topPrefab;

    public UIGrid tankGrid;
    public UILabel powerLabel;
    public GameObject tankPrefab;

    private float timeRefresh;

    public static TournamentPopup Show(Tournament tournament)
    {
        GameObject popupObject = UIMenu.Create<UIRoot, TournamentPopup>("GUI/popups/tournament/TournamentPopup", Vector4.zero, false);
        TournamentPopup popup = popupObject.GetComponent<TournamentPopup>();

        popup.Init(() => popup.SetData(tournament));

        return popup;
    }

    private void SetData(Tournament battleData)
    {
        tournament = battleData;

        clanIcon.spriteName = Clan.GetClanIconByLogoKey(Query.instance.clan.logo);
		placeLabel.text = tournament.place.ToString ();

        // Opening the popup sets the global Heap state to tournament multiplayer as a side effect.
        Heap.currentBattleType = BattleType.Tournament;
        Heap.GameMode = _GameMode.Multi;

        UpdateSupplies();
        UpdateTop();
        UpdateSquad();
		RefreshTime ();
    }

    public void Update()
    {
		// The interval is subtracted instead of resetting to zero, so the leftover fraction
		// carries over. For example, 0.6 + 0.5 = 1.1 triggers a refresh and keeps 0.1.
		timeRefresh += Time.deltaTime;
		if (timeRefresh > refreshInterval)
		{
			timeRefresh -= refreshInterval;
			RefreshTime();
		}
    }

	private void RefreshTime()
	{
		timeLeftLabel.text = Utility.TimeUtility.FormatTimeShort(TournamentService.Instance.GetTimeUntilTournamentEnd());
	}

    public void AdjustTanks()
    {
		// The current squad's unit ids become the preselection on the selection screen. The second
		// callback returns to the campaign map and tournament menu. This popup then closes, and
		// both paths reopen the menu rather than this instance.
		List<int> ids = new List<int> ();
		tournament.participant.squad.ForEach ((HangarUnit unit) => {
			ids.Add(unit.id);
		});
		TournamentContext context = new TournamentContext ();
		context.selectedTanks = ids.ToArray ();
		MainScreen.instance.ShowSelectionUnits(context, OnSetUnitsSuccess, () =>
		{
			MainScreen.instance.ShowCampaignMapFromUI();
			MainScreen.instance.ShowTournamentMenu();
		});
        
        Close();
    }

    private void OnSetUnitsSuccess(int[] defenders)
    {
        var newTanks = new List<HangarUnit>();
        foreach (var id in defenders)
        {
            // A zero id marks an empty slot and is skipped, so the new squad keeps only the filled
            // slots, in order.
            if (id != 0)
                newTanks.Add(Query.instance.GetHangarUnitByID(id));
        }

        // The squad and Heap.selectedUnits change only after the server accepts the ids. On error
        // the old squad stays and a localized error is shown. Both paths go back to the tournament
        // menu.
        TournamentService.Instance.SaveUnitsState(newTanks.ToArray(unit => unit.id), null, (RequestResult result) =>
        {
            tournament.participant.squad = newTanks;
            Heap.selectedUnits = newTanks.ToArray(unit => unit.id);
            MainScreen.instance.ShowCampaignMapFromUI();
            MainScreen.instance.ShowTournamentMenu();
        }, (RequestResult error) =>
        {
            DialogScreen.ShowInfo(Localization.Get(error.ErrorKey));
            MainScreen.instance.ShowCampaignMapFromUI();
            MainScreen.instance.ShowTournamentMenu();
        }, null);
    }

    public void OnTopClick()
    {
        MainScreen.instance.ShowTopList(3);
    }

	public void OnInfoClick()
	{
		HintMenu.Show (this.gameObject, null, Localization.Get ("tournamentDesc"), null, null, 540, 1f);
	}

    public void OnSuppliesClick()
    {
        SelectPowerUpMenu.Show(UpdateSupplies);
    }

    public void OnRewardsClick()
    {
        TournamentRewardsPopup.ShowTournament(tournament.participant.position);
    }

    public void OnBattleClick()
    {
        // At least one non-null unit is required. If the squad is null or all null, the
        // squad-not-set error is shown and nothing else happens.
        if (tournament.participant.squad == null || tournament.participant.squad.Count(tank => tank != null) == 0)
        {
            DialogScreen.ShowInfo(string.Format(Localization.Get("ERRSQUADNOTSET"), 1));
            return;
        }

        Heap.selectedUnits = tournament.participant.squad.ToArray(unit => unit.id);

        SearchOpponentPopup.Show(tournament);
        Close();
    }

    /// <summary>
    /// Фильтрация неправильных PowerUp-ов.
    /// </summary>
    private void FilterIncorrectPowerUps()
    {
        // Bad entries are collected first and removed in a second loop, because removing from a
        // List during foreach throws InvalidOperationException. Null entries and entries with an
        // amount of zero or less count as bad.
        var incorrectPowerUps = new List<UserItem>();
        foreach (var powerUp in Heap.selectedPowerUps)
        {
            if (powerUp == null || powerUp.amount <= 0)
                incorrectPowerUps.Add(powerUp);
        }

        foreach (var incorrectPowerUp in incorrectPowerUps)
        {
            Heap.selectedPowerUps.Remove(incorrectPowerUp);
        }
    }

    public void UpdateSupplies()
    {
        FilterIncorrectPowerUps();
        UIUtility.ClearUIGridOrTable(supplyGrid.transform);
        // There are always three slots. Selected power-ups fill them from the front, then empty
        // slots follow up to the unlocked count capped at three, and the rest are locked. With
        // powerSlots 2 and one item selected, the slots read filled, empty, locked.
        var slotsCount = Mathf.Min(3, Query.instance.CurrentUser.powerSlots);
        for (int i = 0; i < 3; i++)
        {
            GameObject go = NGUITools.AddChild(supplyGrid.gameObject, supplyPrefab);
            NGUIToolsExt.BringForwardInParent(supplyGrid.gameObject, go);

            SelectedPowerUpSlot select = go.GetComponent<SelectedPowerUpSlot>();

            if (i < Heap.selectedPowerUps.Count)
            {
                select.SetData(Heap.selectedPowerUps[i]);
                continue;
            }

            if (i < slotsCount)
                select.ShowEmptySlot();
            else
                select.ShowLockedSlot();
        }
        supplyGrid.Reposition();
    }

    public void UpdateTop()
    {
        UIUtility.ClearUIGridOrTable(grid.transform);
        for (int i = 0; i < tournament.top.Count; i++)
        {
            // The last top-list entry is not drawn as a row; its points go to pointsLabel. With
            // four entries, three rows are built. An empty list builds nothing and leaves the
            // label unchanged.
            if (i == tournament.top.Count - 1)
            {
                pointsLabel.text = tournament.top[i].points.ToString();
                break;
            }

            GameObject go = NGUITools.AddChild(grid.gameObject, topPrefab);
            go.GetComponent<TournamentTopElementRenderer>().SetData(tournament.top[i]);
            NGUIToolsExt.BringForwardInParent(grid.gameObject, go);
        }
        grid.Reposition();
    }

    public void UpdateSquad()
    {
        int totalCount = SelectionUnits.MAX_SLOTS_COUNT;
        int totalPower = 0;

        GameObject go;
        var squad = tournament.participant.squad;
		// Units above tier 3 are removed in place from the tournament's own squad list, so later
		// reads of participant.squad lack them too.
		squad.RemoveAll ((HangarUnit hangarUnit) => {
			return hangarUnit.unit.tier > 3; }
		);

        UIUtility.ClearUIGridOrTable(tankGrid.transform);
        // Builds MAX_SLOTS_COUNT slots, filled from the squad in order. Only filled slots add to
        // the total power, which is also stored in Heap.selectedSquadTotalPower.
        for (int i = 0; i < totalCount; i++)
        {
            go = NGUITools.AddChild(tankGrid.gameObject, tankPrefab);
            if (squad.Count > i)
            {
				var hangarUnit = squad[i];
                go.GetComponent<TournamentTankRenderer>().SetData(squad[i].unit);
                totalPower += hangarUnit.power;
            }
            else
                go.GetComponent<TournamentTankRenderer>().SetData(null);
            NGUIToolsExt.BringForwardInParent(tankGrid.transform.parent.gameObject, go);
        }
        tankGrid.Reposition();
            
		Heap.selectedSquadTotalPower = totalPower;
		powerLabel.text = totalPower.ToString() + "/";
    }
}
