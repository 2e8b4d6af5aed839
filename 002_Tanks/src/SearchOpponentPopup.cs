/*
 * Matchmaking wait popup for a tournament battle. It shows the player's own side, an empty
 * opponent slot, and a countdown until an opponent joins or the wait times out. Show creates the
 * popup, and SetData subscribes to NetworkMenu's room-changed and timeout events, resets shared
 * battle flags in Heap, fills in the player's info and tanks, then calls ReadyToBattle. Update
 * redraws the remaining time every frame. On a room change, players other than the current user
 * fill the opponent side. On timeout the room may be left and a dialog offers to go back or retry,
 * and OnDestroy removes both handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tanks;
using UnityEngine;

public class SearchOpponentPopup : UIMenu
{
	public UILabel    ownLevelLabel;
	public UILabel    ownNameLabel;
	public UILabel    ownClanNameLabel;
	public UILabel    ownPointsLabel;
	public UIWidget   ownPointsContainer;
	public UILabel    ownPowerLabel;
	public UISprite   ownClanIcon;
	public UIGrid     ownTanksGrid;

	public UILabel    enemyLevelLabel;
	public UILabel    enemyNameLabel;
	public UILabel    enemyClanNameLabel;
	public UILabel    enemyPointsLabel;
	public UILabel    enemyPowerLabel;
	public UISprite   enemyClanIcon;
	public UIGrid     enemyTanksGrid;

	public UIProgressBar progress;
	public UILabel    timeLabel;

	public UIWidget normalOpponentContainer;
	public UIWidget emptyOpponentContainer;
	public GameObject tankPrefab;

	float timeBeforeMatch = 2.0f;

	private static SearchOpponentPopup CreateWindow()
	{
		var instance = UIMenu.Create<UIRoot, SearchOpponentPopup>("GUI/popups/findOpponent/SearchOpponentPopup").GetComponent<SearchOpponentPopup>();

		return instance;
	}

	public static SearchOpponentPopup Show(Tournament tournament)
	{
		var instance = CreateWindow();
		instance.Init(() =>{ instance.SetData(tournament); });

		return instance;
	}

	private void SetData(Tournament tournament)
	{

		// These handlers are removed in OnDestroy; otherwise NetworkMenu would keep calling into a
		// destroyed popup.
		NetworkMenu.instance.onRoomChanged += OnRoomChanged;
		NetworkMenu.instance.onTimeout     += OnTimeout;

		NetworkMenu.instance.preStartBattle = false;

		// Sets shared static battle state: not a reconnect, waiting for players, and not a bot
		// battle.
		NetworkMenu.pauseOnPlayerConnect = false;
		Heap.reconnectedPlay = false;
		Heap.awaitingPlayers = true;
		Heap.battleWithBot = false;

		// The opponent side stays empty until OnRoomChanged reports another player.
		normalOpponentContainer.gameObject.SetActive(false);
		emptyOpponentContainer.gameObject.SetActive(true);

		User user = Query.instance.CurrentUser;

		ownLevelLabel.text = user.level.ToString();
		ownNameLabel.text  = user.name;
		ownClanNameLabel.text = Query.instance.clan.name;
		ownPointsLabel.text  = tournament.points.ToString();
		// Set from the tournament participant here, then overwritten below with the selected
		// squad's total power.
		ownPowerLabel.text = tournament.participant.power.ToString();
		ownClanIcon.spriteName = Clan.GetClanIconByLogoKey(Query.instance.clan.logo);
		ownPointsContainer.gameObject.SetActive(true);

		var selectedSquad = new List<DefaultUnit>();

		foreach (var id in Heap.selectedUnits)
		{
			// A slot id of 0 becomes a null entry, which keeps the units that follow in their own
			// slot positions.
			selectedSquad.Add(id != 0 ? Query.instance.GetHangarUnitByID(id).unit : null);
		}

		FillOwnTanks(selectedSquad);

		Heap.menu = _Menu.NetworkAwait;
		gameObject.SetActive(true);

		// Creates result entries for Heap.playerCount players and fills the current user's entry
		// for its side.
		Heap.CreateResultUsers(Heap.playerCount);
		Heap.FillCurrentUserResult(Heap.side, false);

		ownPowerLabel.text = Heap.selectedSquadTotalPower.ToString();

		// Uses the same power and mission type that the timeout dialog's retry action sends again.
		NetworkMenu.instance.ReadyToBattle(Heap.selectedSquadTotalPower, MissionType.PvPBaseVsBase);

		UpdateConnectingState();
	}

	private void OnTimeout()
	{
		NetworkMenu.instance.StopCoroutines();
		// The room is left and killed when there is no room or it has fewer players than expected.
		// A room that is full is kept.
		if (PhotonNetwork.room == null || (PhotonNetwork.room != null && (PhotonNetwork.room.playerCount < Heap.playerCount)))
		{
			PhotonNetwork.LeaveRoom();
			FightService.Instance.KillRoom(NetworkMenu.roomID);
		}

		// The dialog receives CancelWait, which returns to the tournament menu, and a retry action
		// that calls ReadyToBattle again with the same power and mode.
		DialogScreen.ShowInfo(Localization.Get("networkAwaiting.upperTextAwaitingConfirm"), Localization.Get("networkAwaiting.titleAwaitingConfirm"), Localization.Get("networkAwaiting.backToTournamentLobby"), CancelWait, () => NetworkMenu.instance.ReadyToBattle(Heap.selectedSquadTotalPower, MissionType.PvPBaseVsBase));
	}

	private void CancelWait()
	{
		Close();
		MainScreen.instance.ShowTournamentMenu();
	}

	private void FillOwnTanks(List<DefaultUnit> tanks)
	{
		UIUtility.ClearUIGridOrTable(ownTanksGrid.transform);

		// Always draws five slots. Slots past the end of the list get a null unit with the flag
		// set to true, while a null inside the list gets false. A list of 3 flags slots 3 and 4.
		for (int i = 0; i < 5; i++)
		{
			var item = NGUITools.AddChild(ownTanksGrid.gameObject, tankPrefab);
			var renderer = item.GetComponent<TournamentTankRenderer>();
			ownTanksGrid.gameObject.BringForwardInParent(item);
			renderer.SetData(i < tanks.Count ? tanks[i] : null, i >= tanks.Count);
		}

		ownTanksGrid.Reposition();
	}

	private void FillOpponentTanks(List<UserUnit> tanks)
	{
		UIUtility.ClearUIGridOrTable(enemyTanksGrid.transform);

		for(int i = 0; i < 5; i++)
		{
			var item = NGUITools.AddChild(enemyTanksGrid.gameObject, tankPrefab);
			var renderer = item.GetComponent<TournamentTankRenderer>();
			enemyTanksGrid.gameObject.BringForwardInParent(item);
			// Opponent units are looked up as default unit definitions; the same five-slot rule as
			// FillOwnTanks applies.
			renderer.SetData(i < tanks.Count ? Query.instance.GetDefaultUnit(tanks[i].unit) : null, i >= tanks.Count);
		}

		enemyTanksGrid.Reposition();
	}


	private void Update()
	{
		UpdateConnectingState();
	}

	private void UpdateConnectingState()
	{
		// Remaining time is the max wait minus the real time elapsed since NetworkMenu.tmStart,
		// clamped to 0..max. For example, a 30 s max with 12.4 s elapsed gives 17.6, shown as 17
		// seconds, with progress 1 - 17.6/30 ≈ 0.41.
		float time = Mathf.Clamp(NetworkMenu.GetMaxAwaitingTime() - (Time.realtimeSinceStartup - NetworkMenu.tmStart), 0, NetworkMenu.GetMaxAwaitingTime());
		int seconds = Mathf.FloorToInt(time);
		progress.value = 1f - (time/NetworkMenu.GetMaxAwaitingTime());
		timeLabel.text = string.Format("{00} "+ Localization.Get("TIME_SS")+".", seconds);
	}

	public void OnRoomChanged()
	{
		// Every player other than the current user goes to SetOpponent, so with several such
		// players the last one stays shown.
		foreach (var player in NetworkMenu.receivedRoom.players)
		{
			if (player.userProfile.id == Query.instance.CurrentUser.id)
			{
				continue;
			}

			SetOpponent(player);
		}
	}

	private void SetOpponent(UserBattleInfo playerData)
	{
		normalOpponentContainer.gameObject.SetActive(true);
		emptyOpponentContainer.gameObject.SetActive(false);

		enemyLevelLabel.text  = playerData.userProfile.level.ToString();
		enemyNameLabel.text   = playerData.userProfile.name;
		enemyClanNameLabel.text  = playerData.userProfile.clan.name;
		enemyPointsLabel.text = playerData.userProfile.rating.ToString();
		enemyPowerLabel.text = playerData.squadPower.ToString();
		enemyClanIcon.spriteName = Clan.GetClanIconByLogoKey(playerData.userProfile.clan.logo);

		FillOpponentTanks(playerData.squadUnits);
	}

	private void OnDestroy()
	{
		// Unsubscribes the handlers added in SetData.
		NetworkMenu.instance.onRoomChanged -= OnRoomChanged;
		NetworkMenu.instance.onTimeout -= OnTimeout;
	}
}
