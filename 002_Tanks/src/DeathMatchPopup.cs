/*
 * Holds the death-match lobby popup, two matchmaking waiting popups and the data flow between
 * them. DeathMatchPopup shows time left, points, a top list, the squad saved on the device and the
 * selected supplies. Its battle button cleans that squad, checks it against a high or low context
 * chosen from the static type, then opens DeathMatchSearchOpponentPopup. Each search popup
 * subscribes to NetworkMenu's room-changed and timeout events in SetData and resets shared Heap
 * and NetworkMenu flags for a fresh search. It then draws the player's side and a countdown every
 * frame, and fills the opponent side when a room update arrives; OnDestroy unsubscribes. The duel
 * variant differs in how it handles a timeout, picks the opponent and leaves on cancel.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Tanks;

public class DeathMatchPopup : UIMenu {
	/// <summary>
	/// Seconds between countdown label updates, so the time is not reformatted every frame.
	/// </summary>
	private const float refreshInterval = 1f; 
	public UILabel pointsLabel;
	public UILabel timeLeftLabel;
	
	private DeathMatchEvent deathmatch;
	/// <summary>
	/// Static, so AdjustTanks and OnBattleClick read whatever mode the latest SetData stored; the
	/// value is shared by every instance and outlives a closed popup.
	/// </summary>
	public static FightService.DMType type;
	/// <summary>
	/// The event end converted to the local clock. RefreshTime scales (end minus now) by 0.001
	/// before formatting, so a gap of 125000 becomes 125.
	/// </summary>
	private double localEndTime;
	/// <summary>
	/// Frame time collected since the last label refresh.
	/// </summary>
	private float timeRefresh;

	public UIGrid supplyGrid;
	public GameObject supplyPrefab;

	// TOP
	public UIGrid grid;
	public GameObject topPrefab;

	// SQUAD
	public UIGrid tankGrid;
	public UILabel powerLabel;
	public GameObject tankPrefab;

	public static DeathMatchPopup Show(DeathMatchEvent deathmatch, FightService.DMType type) {
		GameObject win = Create<UIRoot, DeathMatchPopup>("GUI/popups/deathmatch/DeathMatchPopup", Vector4.zero);
		
		DeathMatchPopup instance = win.GetComponent<DeathMatchPopup>();
		instance.Init(() => instance.SetData(deathmatch, type));
		return instance;
	}

	/// <summary>
	/// Writes the end time into Query before converting it, and switches Heap to multiplayer death
	/// match so later squad loading and saving use that mode. RefreshTime runs last so the label is
	/// filled before the first Update tick.
	/// </summary>
	private void SetData(DeathMatchEvent battleData, FightService.DMType type) {
		this.deathmatch = battleData;
		DeathMatchPopup.type = type;

		Query.instance.deathMatchEndTime = deathmatch.endTime;
		localEndTime = Query.ServerTimeToLocal(Query.instance.deathMatchEndTime);

		Heap.currentBattleType = BattleType.DeathMatch;
		Heap.GameMode = _GameMode.Multi;

		pointsLabel.text = deathmatch.battles.ToString();

		UpdateSupplies();

		UpdateTop();
		UpdateSquad();

		RefreshTime();
	}

	public void Update() { 
		timeRefresh += Time.deltaTime;
		// Subtracting the interval instead of zeroing keeps the leftover. A 1.3 s frame leaves
		// 0.3, so the next refresh comes 0.7 s later.
		if (timeRefresh > refreshInterval) {
			timeRefresh -= refreshInterval;
			RefreshTime();
		}
	}

	private void RefreshTime() {
		timeLeftLabel.text = Utility.TimeUtility.FormatTimeShort ((localEndTime - Query.GetTimeNow())*0.001);
	}

	// BUTTONS
	public void AdjustTanks() {
		// Picks the high or low context from the static type and opens unit selection with the
		// saved squad. On success the squad is saved and the map plus death-match menu return; the
		// other callback returns there without saving. This popup closes at once.
		DeathMatchContext context;
	    if (type == FightService.DMType.DMHigh) {
            context = new DeathMatchHighContext();
        }
        else {
            context = new DeathMatchLowContext();
        };
        context.selectedTanks = Heap.GetTankSelectionFromDevice(BattleType.DeathMatch);

        MainScreen.instance.ShowSelectionUnits(
           context,
           OnSetUnitsSuccess,
           delegate
           {
               MainScreen.instance.ShowCampaignMapFromUI();
               MainScreen.instance.ShowDeathMatchMenu(false);
           });
		Close();
    }

	/// <summary>
	/// Saves the chosen squad for death match, then goes back to the map and reopens the
	/// death-match menu.
	/// </summary>
	private void OnSetUnitsSuccess(int[] squad) {
		Heap.SaveTankSelectionToDevice(squad, BattleType.DeathMatch);
		
		MainScreen.instance.ShowCampaignMapFromUI();
		MainScreen.instance.ShowDeathMatchMenu(false);
	}

	public void OnTopClick() {
		MainScreen.instance.ShowTopList (4);
	}

	public void OnSuppliesClick() {
		SelectPowerUpMenu.Show(UpdateSupplies);
	}

	public void OnRewardsClick() {
		TournamentRewardsPopup.ShowDeathMatch(deathmatch.place);
	}

	/// <summary>
	/// Loads the saved squad and replaces every id no longer found in the hangar with 0. For
	/// example, [12, 40, 7] with 40 missing becomes [12, 0, 7]. The cleaned squad is saved before
	/// validation, so it persists even if the fight cannot start.
	/// </summary>
	public void OnBattleClick() {

		Heap.selectedUnits = Heap.GetTankSelectionFromDevice(BattleType.DeathMatch);

		for (int i = 0; i < Heap.selectedUnits.Count(); ++i) {

			HangarUnit hangarUnit = Query.instance.GetHangarUnitByID(Heap.selectedUnits[i]);
  
			if (hangarUnit == null)
				Heap.selectedUnits[i] = 0;
			
		}


		// currentBattleType was set to DeathMatch in SetData, so this writes to the same slot the
		// squad was read from.
		Heap.SaveTankSelectionToDevice(Heap.selectedUnits, Heap.currentBattleType);

		DeathMatchContext context;
		if (type == FightService.DMType.DMHigh)
		{
			context = new DeathMatchHighContext();
		}
		else
		{
			context = new DeathMatchLowContext();
		}
		
		// On failure the method returns and the popup stays open.
		if (!context.CanStartFight(Heap.selectedUnits))
		{
			return;
		}


		// Every non-zero id passed here exists in the hangar, which the search popup's SetData
		// relies on when it looks units up.
		DeathMatchSearchOpponentPopup.Show(Heap.selectedUnits);

		if (MainScreen.instance.chatPanel.isChatWindowCollapsed) {
			MainScreen.instance.chatPanel.Expand();
		}
		Close ();
	}

	/// <summary>
	/// Collects entries with no power-up or a non-positive amount first and removes them
	/// afterwards, because removing from a List inside its own foreach throws.
	/// </summary>
	private void FilterIncorrectPowerUps() 
	{
	    List<UserItem> lostPowerUps = new List<UserItem>();
	    foreach (var powerUp in Heap.selectedPowerUps)
	    {
            if(powerUp == null || powerUp.amount <= 0)
	            lostPowerUps.Add(powerUp);
	    }
        foreach (var powerUp in lostPowerUps)
        {
            Heap.selectedPowerUps.Remove(powerUp);
        }
	}


	// SUPPLIES
	public void UpdateSupplies() {
		// Filters out spent power-ups, lets Query fill free slots, then rebuilds three slots.
		// Selected power-ups come first, then empty slots up to supplySize, then locked slots.
		// With powerSlots 2 and one selected item, the slots are filled, empty, locked.
		FilterIncorrectPowerUps();
	    Query.instance.FillFreePowerUpSlots();
		UIUtility.ClearUIGridOrTable(supplyGrid.transform);

        // Unlocked slot count, capped at the three slots drawn below.
        int supplySize = Mathf.Min(3,Query.instance.CurrentUser.powerSlots);

        for (int i = 0; i < 3; ++i)
        {
            GameObject supply = NGUITools.AddChild(supplyGrid.gameObject, supplyPrefab);
            NGUIToolsExt.BringForwardInParent(supplyGrid.gameObject, supply);
            SelectedPowerUpSlot slot = supply.GetComponent<SelectedPowerUpSlot>();

		    // A selected power-up always fills its slot, even past supplySize.
		    if (i < Heap.selectedPowerUps.Count) {
			    slot.SetData(Heap.selectedPowerUps[i]);
                
		    }
		    else if (i < supplySize)
		    {
                slot.ShowEmptySlot();
		    }
		    else
		    {
		        slot.ShowLockedSlot();	
		    }

		}

		supplyGrid.Reposition();
	}


	// TOP
	public void UpdateTop() {
		// The grid is cleared before the null check, so a missing top list leaves it empty instead
		// of stale.
		UIUtility.ClearUIGridOrTable(grid.transform);

		if (deathmatch == null || deathmatch.top == null)
			return;


		for (int i = 0; i < deathmatch.top.Count; i++) {
			GameObject top = NGUITools.AddChild(grid.gameObject, topPrefab);
			top.GetComponent<DeathMatchTopElementRenderer>().SetData(deathmatch.top[i]);
			NGUIToolsExt.BringForwardInParent(grid.gameObject, top);
		}
		grid.Reposition();
	}


	// SQUAD
	public void UpdateSquad() {
		// Always draws five tank slots. An id beyond the saved array, or one not found in the
		// hangar, gets an empty renderer. Power sums only the found units and is stored in
		// Heap.selectedSquadTotalPower, which the search popup later shows.
		int sqSize = 5;
		int power  = 0;

		GameObject tank;
		int[] squad = Heap.GetTankSelectionFromDevice(BattleType.DeathMatch);
	
		
		UIUtility.ClearUIGridOrTable (tankGrid.transform);

		for (int i = 0; i < sqSize; i++) {
			
		    tank = NGUITools.AddChild (tankGrid.gameObject, tankPrefab);
		    if (squad.Length > i)
		    {
		        HangarUnit unitHI = Query.instance.GetHangarUnitByID(squad[i]);
		        if (unitHI != null)
		        {
		            tank.GetComponent<TournamentTankRenderer>().SetData(unitHI.unit, false);
		            power += unitHI.power;
		        }
		        else
		        {
		            tank.GetComponent<TournamentTankRenderer>().SetData(null, false);
		        }
		    }
		    else
		    {
		        tank.GetComponent<TournamentTankRenderer>().SetData(null, false);
		    }
            // Unlike the other grids here, the depth adjustment uses the grid's parent object.
            NGUIToolsExt.BringForwardInParent(tankGrid.transform.parent.gameObject, tank);
		}
		
		tankGrid.Reposition();

        Heap.selectedSquadTotalPower = power;
        // The label ends with a slash after the power sum.
        powerLabel.text = power + "/";
	}
}

/// <summary>
/// The waiting screen for a death-match opponent. It shows the player's squad at once and the
/// opponent's when NetworkMenu reports a room with another player on the same side.
/// </summary>
public class DeathMatchSearchOpponentPopup : UIMenu
{
    public UILabel ownLevelLabel;
    public UILabel ownNameLabel;
    public UIWidget ownClanContainer;
    public UILabel ownClanNameLabel;
    public UILabel ownPointsLabel;
    public UILabel ownPowerLabel;
    public UISprite ownClanIcon;
    public UIGrid ownTanksGrid;
    public UILabel enemyLevelLabel;
    public UILabel enemyNameLabel;
    public UILabel enemyClanNameLabel;
    public UILabel enemyPointsLabel;
    public UILabel enemyPowerLabel;
    public UIWidget enemyClanContainer;
    public UISprite enemyClanIcon;
    public UIGrid enemyTanksGrid;
    public UIProgressBar progress;
    public UILabel timeLabel;
    public UIWidget normalOpponentContainer;
    public UIWidget emptyOpponentContainer;

    public GameObject tankPrefab;

    private int[] selectedSquad;
    private UserBattle userBattle;
    /// <summary>
    /// The timeout dialog, kept so SetOpponent can close it when an opponent shows up.
    /// </summary>
    private DialogScreen popup;

    public static DeathMatchSearchOpponentPopup Show(int[] selectedUnits)
    {
        DeathMatchSearchOpponentPopup instance =
            Create<UIRoot, DeathMatchSearchOpponentPopup>
            ("GUI/popups/deathmatch/DeathMatchSearchOpponentPopup", Vector4.zero).GetComponent<DeathMatchSearchOpponentPopup>();
        instance.Init(() =>
        {
            instance.SetData(selectedUnits);
        });
        return instance;
    }

    /// <summary>
    /// Asks NetworkMenu to set up the Photon room, passing OnTimeout as its callback.
    /// </summary>
    void Connect() 
    {
        NetworkMenu.instance.InitPhotonRoom(OnTimeout);
    }

    /// <summary>
    /// Opens a dialog whose first callback starts a bot battle (CancelWait(false)) and whose second
    /// ends the search (CancelWait(true)).
    /// </summary>
    private void OnTimeout()
    {
        popup = DialogScreen.ShowInfo(Localization.Get("networkAwaiting.upperTextAllyAwaitingConfirm"), Localization.Get("networkAwaiting.titleAllyAwaitingConfirm"),
            Localization.Get("networkAwaiting.battle"),
            () => CancelWait(false),
            () => CancelWait(true)
        );
    }

    /// <summary>
    /// Ending the search stops NetworkMenu's coroutines and leaves and kills the room unless it is
    /// already full. Otherwise a death match against a bot starts. Both paths close this popup and
    /// reopen the death-match menu.
    /// </summary>
    private void CancelWait(bool endSearch)
    {
        if (endSearch)
        {
            NetworkMenu.instance.StopCoroutines();
            // Off from room ...
            if (PhotonNetwork.room == null || PhotonNetwork.room != null && PhotonNetwork.room.playerCount < Heap.playerCount)
            {
                PhotonNetwork.LeaveRoom();
                FightService.Instance.KillRoom(NetworkMenu.roomID, null, null, null);
            }

        }
        else
        {
            NetworkMenu.instance.StartDeathmatchWithBot();
        }
        if (!MainScreen.instance.chatPanel.isChatWindowCollapsed) 
        {
            MainScreen.instance.chatPanel.Expand();
        }

        Close();
        MainScreen.instance.ShowDeathMatchMenu(false);
    }

    /// <summary>
    /// Subscribes to NetworkMenu before Connect so no room update or timeout is missed; OnDestroy
    /// must remove both handlers. The reset flags mark a fresh live search, and the empty opponent
    /// container stays visible until SetOpponent.
    /// </summary>
    void SetData(int[] selectedUnits)
    {
        this.selectedSquad = selectedUnits;

        NetworkMenu.instance.onRoomChanged += OnRoomChanged;
        NetworkMenu.instance.onTimeout += OnTimeout;

        NetworkMenu.instance.preStartBattle = false;
        NetworkMenu.pauseOnPlayerConnect = false;
        Heap.reconnectedPlay = false;
        Heap.awaitingPlayers = true;
        Heap.battleWithBot = false;

        normalOpponentContainer.gameObject.SetActive(false);
        emptyOpponentContainer.gameObject.SetActive(true);

        var user = Query.instance.CurrentUser;

        ownLevelLabel.text = user.level.ToString();
        ownNameLabel.text = user.name;
        ownClanContainer.gameObject.SetActive(Query.instance.clan != null);
        ownClanNameLabel.text = Query.instance.clan == null ? string.Empty : Query.instance.clan.name;
        ownClanIcon.spriteName = Query.instance.clan == null ? string.Empty : Clan.GetClanIconByLogoKey(Query.instance.clan.logo);
        ownPointsLabel.text = Query.instance.CurrentUser.rating.ToString();

        var squad = new List<DefaultUnit>();

        foreach (var unitID in selectedUnits)
        {
            // An id of 0 becomes an empty slot. Any other id is looked up without a null check,
            // which relies on OnBattleClick having zeroed missing units.
            squad.Add(unitID != 0 ? Query.instance.GetHangarUnitByID(unitID).unit : null);
        }

        FillOwnTanks(squad);

        Heap.menu = _Menu.NetworkAwait;

        // Result users are created for 1 here, where the duel variant uses Heap.playerCount.
        Heap.CreateResultUsers(1);
        Heap.FillCurrentUserResult(Heap.side, false);

        // The power value was last written by DeathMatchPopup.UpdateSquad.
        ownPowerLabel.text = Heap.selectedSquadTotalPower.ToString();

        Connect();
        // Drawn once here so the progress bar and label are correct before the first Update.
        UpdateConnectingState();
    }

    /// <summary>
    /// Always five slots. Positions past the list get null with the second flag true, while zero
    /// ids inside the list get null with false. For a list of three, slots 3 and 4 are flagged.
    /// </summary>
    private void FillOwnTanks(List<DefaultUnit> tanks)
    {
        UIUtility.ClearUIGridOrTable(ownTanksGrid.transform);
        for (int i = 0; i < 5; i++)
        {
            GameObject tank = NGUITools.AddChild(ownTanksGrid.gameObject, tankPrefab);
            TournamentTankRenderer renderer = tank.GetComponent<TournamentTankRenderer>();

            NGUIToolsExt.BringForwardInParent(ownTanksGrid.gameObject, tank);
            renderer.SetData(i >= tanks.Count ? null : tanks[i], i >= tanks.Count);
        }

        ownTanksGrid.Reposition();
    }

    private void FillOpponentTanks(List<UserUnit> tanks)
    {
        UIUtility.ClearUIGridOrTable(enemyTanksGrid.transform);
        for (int i = 0; i < 5; i++)
        {
            GameObject tank = NGUITools.AddChild(enemyTanksGrid.gameObject, tankPrefab);
            TournamentTankRenderer renderer = tank.GetComponent<TournamentTankRenderer>();

            NGUIToolsExt.BringForwardInParent(enemyTanksGrid.gameObject, tank);
            renderer.SetData(i >= tanks.Count ? null : Query.instance.GetDefaultUnit(tanks[i].unit), i >= tanks.Count);
        }

        enemyTanksGrid.Reposition();
    }

    /// <summary>
    /// Redraws the countdown every frame and closes the popup once NetworkMenu sets cancelSearch.
    /// </summary>
    void Update()
    {
        UpdateConnectingState();

        if (NetworkMenu.cancelSearch)
        {
            Close();
        }
    }

    /// <summary>
    /// Remaining time is the maximum minus time since tmStart, clamped to 0..max. With a maximum of
    /// 30 and 12 elapsed, the label shows 18 and progress is 1 - 18/30 = 0.4. realtimeSinceStartup
    /// ignores time scale.
    /// </summary>
    private void UpdateConnectingState()
    {
        float sec = Mathf.Clamp(NetworkMenu.GetMaxAwaitingTime() - (Time.realtimeSinceStartup - NetworkMenu.tmStart), 0, NetworkMenu.GetMaxAwaitingTime());
        int val = Mathf.FloorToInt(sec);
        progress.value = (1.0f - sec / NetworkMenu.GetMaxAwaitingTime());

        // {00} is placeholder index 0 with no format, so 5 prints as 5, not 05.
        timeLabel.text = String.Format("{00} " + Localization.Get("TIME_SS") + ".", val);
    }

    /// <summary>
    /// First finds the player's own side, staying Neutral if the player is absent from the room.
    /// Then it takes the first other player on that same side as the opponent and stops.
    /// </summary>
    public void OnRoomChanged()
    {
        Tanks._PlayerSide currentPlayerSide = Tanks._PlayerSide.Neutral;

        foreach (Tanks.UserBattleInfo userBattleInfo in NetworkMenu.receivedRoom.players)
        {
            if (userBattleInfo.userProfile.id == Query.instance.CurrentUser.id)
            {
                currentPlayerSide = userBattleInfo.side;
                break;
            }
        }

        foreach (Tanks.UserBattleInfo playerInfo in NetworkMenu.receivedRoom.players)
        {
            if (playerInfo.userProfile.id != Query.instance.CurrentUser.id && playerInfo.side == currentPlayerSide)
            {
                SetOpponent(playerInfo);
                break;
            }
        }
    }

    /// <summary>
    /// Closes the timeout dialog if open and swaps in the opponent container. Clan widgets hide
    /// when there is no clan; the icon is set only when a clan exists.
    /// </summary>
    private void SetOpponent(Tanks.UserBattleInfo playerData)
    {
        if (popup != null)
            popup.Close();

        normalOpponentContainer.gameObject.SetActive(true);
        emptyOpponentContainer.gameObject.SetActive(false);

        enemyLevelLabel.text = playerData.userProfile.level.ToString();
        enemyNameLabel.text = playerData.userProfile.name;
        enemyClanContainer.gameObject.SetActive(playerData.userProfile.clan != null);
        enemyClanNameLabel.gameObject.SetActive(playerData.userProfile.clan != null);
        if (playerData.userProfile.clan != null)
        {
            enemyClanNameLabel.text = playerData.userProfile.clan.name;
            enemyClanIcon.spriteName = Clan.GetClanIconByLogoKey(playerData.userProfile.clan.logo);
        }

        enemyPointsLabel.text = playerData.userProfile.rating.ToString();
        enemyPowerLabel.text = playerData.squadPower.ToString();

        FillOpponentTanks(playerData.squadUnits);
    }

    /// <summary>
    /// Removes both handlers so NetworkMenu stops calling into a destroyed popup.
    /// </summary>
    void OnDestroy()
    {
        popup = null;
        NetworkMenu.instance.onRoomChanged -= OnRoomChanged;
        NetworkMenu.instance.onTimeout -= OnTimeout;
    }
}

/// <summary>
/// The duel version of the waiting screen with the same layout. A timeout ends the search with no
/// dialog, cancelling returns to the campaign map, and any other player in the room counts as the
/// opponent.
/// </summary>
public class DuelMatchSearchOpponentPopup : UIMenu
{
    public UILabel ownLevelLabel;
    public UILabel ownNameLabel;
    public UIWidget ownClanContainer;
    public UILabel ownClanNameLabel;
    public UILabel ownPointsLabel;
    public UILabel ownPowerLabel;
    public UISprite ownClanIcon;
    public UIGrid ownTanksGrid;
    public UILabel enemyLevelLabel;
    public UILabel enemyNameLabel;
    public UILabel enemyClanNameLabel;
    public UILabel enemyPointsLabel;
    public UILabel enemyPowerLabel;
    public UIWidget enemyClanContainer;
    public UISprite enemyClanIcon;
    public UIGrid enemyTanksGrid;
    public UIProgressBar progress;
    public UILabel timeLabel;
    public UIWidget normalOpponentContainer;
    public UIWidget emptyOpponentContainer;

    public GameObject tankPrefab;

    private int[] selectedSquad;
    private UserBattle userBattle;
    private DialogScreen popup;

    public static DuelMatchSearchOpponentPopup Show(int[] selectedUnits)
    {
        DuelMatchSearchOpponentPopup instance =
            Create<UIRoot, DuelMatchSearchOpponentPopup>
            ("GUI/popups/deathmatch/DuelMatchSearchOpponentPopup", Vector4.zero).GetComponent<DuelMatchSearchOpponentPopup>();
        instance.Init(() =>
        {
            instance.SetData(selectedUnits);
        });
        return instance;
    }

    void Connect() 
    {
    }

    /// <summary>
    /// Ends the search directly, so the popup field is never set in this class.
    /// </summary>
    private void OnTimeout()
    {
        CancelWait(true);
    }

    /// <summary>
    /// No bot path here: it only ends the search when asked, and always closes and opens the
    /// campaign map with -1.
    /// </summary>
    private void CancelWait(bool endSearch)
    {
        if (endSearch)
        {
            NetworkMenu.instance.StopCoroutines();
            // Off from room ...
            if (PhotonNetwork.room == null || PhotonNetwork.room != null && PhotonNetwork.room.playerCount < Heap.playerCount)
            {
                PhotonNetwork.LeaveRoom();
                FightService.Instance.KillRoom(NetworkMenu.roomID, null, null, null);
            }

        }

        if (!MainScreen.instance.chatPanel.isChatWindowCollapsed)
        {
            MainScreen.instance.chatPanel.Expand();
        }

        Close();
        MainScreen.instance.ShowCampaignMap(-1);
    }

    void SetData(int[] selectedUnits)
    {
        this.selectedSquad = selectedUnits;

        NetworkMenu.instance.onRoomChanged += OnRoomChanged;
        NetworkMenu.instance.onTimeout += OnTimeout;

        NetworkMenu.instance.preStartBattle = false;
        NetworkMenu.pauseOnPlayerConnect = false;
        Heap.reconnectedPlay = false;
        Heap.awaitingPlayers = true;
        Heap.battleWithBot = false;

        normalOpponentContainer.gameObject.SetActive(false);
        emptyOpponentContainer.gameObject.SetActive(true);

        var user = Query.instance.CurrentUser;

        ownLevelLabel.text = user.level.ToString();
        ownNameLabel.text = user.name;
        ownClanContainer.gameObject.SetActive(Query.instance.clan != null);
        ownClanNameLabel.text = Query.instance.clan == null ? string.Empty : Query.instance.clan.name;
        ownClanIcon.spriteName = Query.instance.clan == null ? string.Empty : Clan.GetClanIconByLogoKey(Query.instance.clan.logo);
        ownPointsLabel.text = Query.instance.CurrentUser.rating.ToString();

        var squad = new List<DefaultUnit>();

        foreach (var unitID in selectedUnits)
        {
            squad.Add(unitID != 0 ? Query.instance.GetHangarUnitByID(unitID).unit : null);
        }

        FillOwnTanks(squad);

        Heap.menu = _Menu.NetworkAwait;
        // Unlike the death-match variant, this popup writes Heap.selectedUnits itself.
        Heap.selectedUnits = selectedUnits;

        // One result entry per expected player.
        Heap.CreateResultUsers(Heap.playerCount);
        Heap.FillCurrentUserResult(Heap.side, false);

        ownPowerLabel.text = Heap.selectedSquadTotalPower.ToString();

        Connect();
        UpdateConnectingState();
    }

    private void FillOwnTanks(List<DefaultUnit> tanks)
    {
        UIUtility.ClearUIGridOrTable(ownTanksGrid.transform);
        for (int i = 0; i < 5; i++)
        {
            GameObject tank = NGUITools.AddChild(ownTanksGrid.gameObject, tankPrefab);
            TournamentTankRenderer renderer = tank.GetComponent<TournamentTankRenderer>();

            NGUIToolsExt.BringForwardInParent(ownTanksGrid.gameObject, tank);
            renderer.SetData(i >= tanks.Count ? null : tanks[i], i >= tanks.Count);
        }

        ownTanksGrid.Reposition();
    }

    private void FillOpponentTanks(List<UserUnit> tanks)
    {
        UIUtility.ClearUIGridOrTable(enemyTanksGrid.transform);
        for (int i = 0; i < 5; i++)
        {
            GameObject tank = NGUITools.AddChild(enemyTanksGrid.gameObject, tankPrefab);
            TournamentTankRenderer renderer = tank.GetComponent<TournamentTankRenderer>();

            NGUIToolsExt.BringForwardInParent(enemyTanksGrid.gameObject, tank);
            renderer.SetData(i >= tanks.Count ? null : Query.instance.GetDefaultUnit(tanks[i].unit), i >= tanks.Count);
        }

        enemyTanksGrid.Reposition();
    }

    void Update()
    {
        UpdateConnectingState();

        if (NetworkMenu.cancelSearch)
        {
            Close();
        }
    }

    /// <summary>
    /// Same countdown as the death-match popup: remaining seconds clamped to 0..max drive both the
    /// label and the progress fill.
    /// </summary>
    private void UpdateConnectingState()
    {
        float sec = Mathf.Clamp(NetworkMenu.GetMaxAwaitingTime() - (Time.realtimeSinceStartup - NetworkMenu.tmStart), 0, NetworkMenu.GetMaxAwaitingTime());
        int val = Mathf.FloorToInt(sec);
        progress.value = (1.0f - sec / NetworkMenu.GetMaxAwaitingTime());

        timeLabel.text = String.Format("{00} " + Localization.Get("TIME_SS") + ".", val);
    }

    /// <summary>
    /// Every player other than the current user is passed to SetOpponent regardless of side, so
    /// with several the last one in the list stays shown.
    /// </summary>
    public void OnRoomChanged()
    {
        foreach (Tanks.UserBattleInfo playerInfo in NetworkMenu.receivedRoom.players)
        {
            if (playerInfo.userProfile.id != Query.instance.CurrentUser.id)
                SetOpponent(playerInfo);
        }
    }

    /// <summary>
    /// Closes any dialog, shows the opponent container and fills level, name, clan, rating, power
    /// and five tank slots.
    /// </summary>
    private void SetOpponent(Tanks.UserBattleInfo playerData)
    {
        if (popup != null)
            popup.Close();

        normalOpponentContainer.gameObject.SetActive(true);
        emptyOpponentContainer.gameObject.SetActive(false);

        enemyLevelLabel.text = playerData.userProfile.level.ToString();
        enemyNameLabel.text = playerData.userProfile.name;
        enemyClanContainer.gameObject.SetActive(playerData.userProfile.clan != null);
        enemyClanNameLabel.gameObject.SetActive(playerData.userProfile.clan != null);
        if (playerData.userProfile.clan != null)
        {
            enemyClanNameLabel.text = playerData.userProfile.clan.name;
            enemyClanIcon.spriteName = Clan.GetClanIconByLogoKey(playerData.userProfile.clan.logo);
        }

        enemyPointsLabel.text = playerData.userProfile.rating.ToString();
        enemyPowerLabel.text = playerData.squadPower.ToString();

        FillOpponentTanks(playerData.squadUnits);
    }

    /// <summary>
    /// Removes both NetworkMenu handlers added in SetData.
    /// </summary>
    void OnDestroy()
    {
        popup = null;
        NetworkMenu.instance.onRoomChanged -= OnRoomChanged;
        NetworkMenu.instance.onTimeout -= OnTimeout;
    }
}
