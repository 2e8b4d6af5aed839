/*
 * Synchronizes a multiplayer tank battle over Photon: it broadcasts the local player's power-up
 * and damage results, relays control-point changes from the master client with confirmations and
 * in-order execution, hands a disconnected player's units to master-side bots, and restores
 * results for players who reconnect. Custom events reach OnReceiveEvent, which Awake subscribes,
 * while methods marked PunRPC handle team points, end of game, battle time, sides and room
 * changes. Start launches two coroutines that loop until RTMModel.gameEndStatus leaves None.
 * Results travel as compact JSON strings built by UserResultsToString and parsed by
 * ReceiveUsersResultOnReconnect. Static flags and lists hold reconnect and end-game state that
 * outlives any one instance.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Globalization;
using Tanks;

public class NetworkInterface : Photon.PunBehaviour
{
	/// <summary>
	/// Raised by OnChangedPointsCount after team points arrive through either points RPC.
	/// </summary>
	public event Action onChangedControlPointsCount;
	public event Action<ControlPoint> onControlPointCaptured;
	/// <summary>
	/// Raised only when the point's side equals the local Heap.side and is not neutral; see
	/// OnStartCaptureControlPoint.
	/// </summary>
	public event Action<ControlPoint> onStartCaptureControlPoint;
	public event Action<ControlPoint> onBreakCaptureControlPoint;

	/// <summary>
	/// Assigned in Awake; the Instance getter constructs one only if nothing has assigned it yet.
	/// </summary>
	private static NetworkInterface instance;
	
	/// <summary>
	/// Set by a GameEnded event; together with receiveSelfResultAfterEndGame it lets only the first
	/// DisconnectedUserResult string be kept.
	/// </summary>
	public static bool iConnectAfterEndGame;
	/// <summary>
	/// While true, sendSelfResult skips broadcasting; DisableSelfUnits sets it and a
	/// ReconnectAndReady event clears it.
	/// </summary>
	public static bool pauseOnPlayerConnect = false;
	public static bool receiveSelfResultAfterEndGame;
	public static string receivedSelfSingleResultStr;
	/// <summary>
	/// Game user ids that confirmed the final team points: the local id from
	/// SendFinalTeamPointsWithConfirm, others from _SendConfirmPointsToMasterClient.
	/// </summary>
	public static List<int> usersSendedConfirmControlPoints = new List<int>();
	public static List<int> playersConnectedAfterEndGame = new List<int>();
	/// <summary>
	/// Holds at most one entry per user id, the first one saved; GiveMeMyStats requests are
	/// answered from it.
	/// </summary>
	public static List<UserBattleResult> singleUsersResult = new List<UserBattleResult>();
	public static bool switchToLoginAfterClickClaimReward = false;

	/// <summary>
	/// Last payload sent by sendSelfResult; an identical payload is not sent again.
	/// </summary>
	private string previousSelfResultStr = string.Empty;
	/// <summary>
	/// Ordered log of control-point changes: on the master, packs waiting to be sent and confirmed;
	/// on other clients, packs received by RPC and waiting to be executed in packNum order.
	/// </summary>
	private List<ControlPointPack> controlPointsBuffer = new List<ControlPointPack>();

	private int lastSendSummPoints = 0;
	private int lastSendedExploreNum = 0;
	private int lastReceivedExploreNum = 0;
	private double nextTimeSendTeamPoints = 0;
	/// <summary>
	/// Updated each time a control-point RPC arrives.
	/// </summary>
	public float lastResultReceivedTime = 0;
	public float lastResultSendedTime = 0;
	

	public static NetworkInterface Instance
	{
		get { return instance ?? (instance = new NetworkInterface()); }
	}

	private void Awake()
	{
		instance = this;

		// A fixed view id means every client addresses the same PhotonView for the RPCs below,
		// since Photon routes RPCs by view id.
		photonView.viewID = 500;
		// Undone in OnDestroy; without that, a destroyed instance would keep receiving room
		// events.
		PhotonNetwork.OnEventCall += this.OnReceiveEvent;
	}

	private void OnDestroy()
	{
		if (PhotonNetwork.OnEventCall != null)
			PhotonNetwork.OnEventCall -= this.OnReceiveEvent;
	}
	
	// Use this for initialization
	private void Start ()
	{
		// Both coroutines run only in a multiplayer battle; control-point sync runs only for
		// DeathMatch or Tournament.
		if (Heap.menu == _Menu.Battle && Heap.GameMode == _GameMode.Multi)
		{
			StartCoroutine(sendSelfResult());

			if (Heap.currentBattleType == BattleType.DeathMatch || Heap.currentBattleType == BattleType.Tournament)
				StartCoroutine(SendControlPointState());
		}
	}
	
	// Update is called once per frame
	private void Update ()
	{
	}

	public void ClearControlPoints()
	{
		// New packs take the buffer count as their number, so clearing also restarts numbering at
		// 0.
		controlPointsBuffer.Clear();
	}

	/// <summary>
	/// Uses the string saved from a DisconnectedUserResult event: it zeroes the current user's
	/// reward, sets Lose, overwrites unit results, applies them through Query, then shows the end
	/// screen and disconnects. Without a saved string it goes straight to
	/// ShowEndGameAndSwitchToLogin.
	/// </summary>
	public void ApplySingleResultToCurrentUserAndShowEndGame()
	{
		Debug.Log("ApplySingleResultToCurrentUserAndShowEndGame");
		if (!string.IsNullOrEmpty(receivedSelfSingleResultStr))
		{
			// Removing backslashes turns escaped quotes in the received string into plain JSON
			// quotes before parsing.
			receivedSelfSingleResultStr = receivedSelfSingleResultStr.Replace("\\", string.Empty);
			Debug.Log(receivedSelfSingleResultStr);
			JSONObject json = new JSONObject(receivedSelfSingleResultStr);
			if (json != null && json.list.Count > 0)
			{
				// Only the first top-level element is read; its "t" field holds one entry per
				// unit.
				JSONObject users = json.list[0];
				JSONObject unitsDatas = users.GetField("t");
				UserBattleResult userRes = Heap.currentResultUser;
				userRes.reward.Exp = 0;
				userRes.reward.Money = 0;
				userRes.reward.Rating = 0;
				userRes.gameStatus.VictoryStatus = GameEndStatus.Lose;
				for (int i = 0; i < unitsDatas.list.Count; i++)
				{
					// Each unit entry is a colon-separated string of seven integers: hangar id, HP
					// difference, shells, extra shells, exp, damage inflicted, units destroyed.
					// For example "12:-30:5:1:40:200:2" gives hangar 12 an HP of its maxHP minus
					// 30.
					string unitResult = unitsDatas.list[i].ToString().Replace("\"", string.Empty);
					string[] values = unitResult.Split(':');
					// A non-numeric field makes Convert.ToInt32 throw FormatException, and fewer
					// than seven fields throws IndexOutOfRangeException; nothing here catches
					// either.
					int hangarID = Convert.ToInt32(values[0]);
					int hpDiff = Convert.ToInt32(values[1]);
					int shell_num = Convert.ToInt32(values[2]);
					int extra_shell_num = Convert.ToInt32(values[3]);
					int exp = Convert.ToInt32(values[4]);
					int inflicted = Convert.ToInt32(values[5]);
					int destroyed = Convert.ToInt32(values[6]);

					// Units are matched by hangarId; an unmatched id gets a new record, whose HP
					// is computed from that record's own maxHP and which is appended after its
					// fields are set.
					UnitBattleResult unit = userRes.units.Find(delegate(UnitBattleResult u) { return u.hangarId == hangarID; } );
					bool found = true;
					if (unit == null)
					{
						unit = new UnitBattleResult();
						found = false;
					}
						
					unit.hangarId = hangarID;
					unit.HP = unit.maxHP + hpDiff;
					unit.shell_num = shell_num;
					unit.extra_shell_num = extra_shell_num;
					unit.exp = exp;
					unit.inflictedDamage = inflicted;
					unit.destroyedUnits = destroyed;
					if (!found)
						userRes.units.Add(unit);
				}
				string battleResult = Query.instance.CompleteBattleResult(userRes);
				Query.instance.ApplyCompleteBattleResult(battleResult);
				Debug.Log("ApplyCompleteBattleResult");
			}

			// Same end-game sequence as ShowEndGameAndSwitchToLogin, except that
			// switchToLoginAfterClickClaimReward is left unchanged.
			Heap.showBattleResult = false;
			NetworkMenu.instance.waitForExchangeResults = true;
			NetworkMenu.instance.trySendResult = true;
			RTMModel.gameEndStatus = GameEndStatus.Lose;
			RTMModel.switchGameStatus(true);
			PhotonNetwork.Disconnect();
		}
		else
		{
			ShowEndGameAndSwitchToLogin();
		}
	}

	public void ShowEndGameAndSwitchToLogin()
	{
		// Makes claiming the reward lead to the login screen.
		switchToLoginAfterClickClaimReward = true;
		Heap.showBattleResult = false;
		NetworkMenu.instance.waitForExchangeResults = true;
		NetworkMenu.instance.trySendResult = true;
		RTMModel.gameEndStatus = GameEndStatus.Lose;
		RTMModel.switchGameStatus(true);
		PhotonNetwork.Disconnect();
	}

	public void SaveSingleUserResult(int userID, string str)
	{
		// The first result saved for a user id wins; later calls with the same id are ignored.
		foreach (var res in singleUsersResult)
			if (res.user.ID == userID)
				return;

		UserBattleResult userResult = new UserBattleResult(string.Empty, false);
		userResult.user.ID = userID;
		userResult.singleResultStr = str;
		singleUsersResult.Add(userResult);
	}

	public void EnableBotOnDisconnectedPlayer(PhotonPlayer player)
	{
		// Only the master client takes over units. The player's game id comes from the "#PID"
		// custom property, which must hold an int.
		if (PhotonNetwork.isMasterClient)
		{
			int playerID = (int)player.customProperties["#PID"];
			EnableBotOnDiconnectedUserUnits(playerID, RTMModel.enemyTanks);
			EnableBotOnDiconnectedUserUnits(playerID, RTMModel.allyTanks);

			VehicleNetwork[] vehicles = FindObjectsOfType<VehicleNetwork>();
			// Airplane and artillery towers found among VehicleNetwork objects only get the
			// ownership flags; they are not restarted and get no copied stats.
			foreach (var vehicle in vehicles)
			{
				UnitTower tower = vehicle.GetComponent<UnitTower>();
				if (tower != null)
					if (tower.userID == playerID)
						if (tower.type == _TowerType.AirPlane || tower.type == _TowerType.ArtilleryGun)
						{
							tower.isMine = true;
							tower.tv.disconnectedUserUnit = true;
						}
			}
		}
	}

	/// <summary>
	/// Takes local ownership of each tank whose tower belongs to userID, restarts its coroutines,
	/// and copies the tallies from currentResultUnit onto the tower so the bot continues from the
	/// disconnected player's totals.
	/// </summary>
	private void EnableBotOnDiconnectedUserUnits(int userID, List<Tank> tanks)
	{
		int markCount = 0;
		foreach (var tank in tanks)
		{
			UnitTower tower = tank.tower;
			if (tower != null)
				if (tower.userID == userID)
				{
					tower.isMine = true;
					tower.tv.disconnectedUserUnit = true;
					tower.Run();
					tower.RestartCoroutinesAfterInactive();

					UnitBattleResult currentResultUnit = tower.currentResultUnit;
					tower.exp = currentResultUnit.exp;
					tower.inflictedDamage = currentResultUnit.inflictedDamage;
					tower.destroyedUnits = currentResultUnit.destroyedUnits;
					tower.hitCount = currentResultUnit.hitCount;
					tower.missCount = currentResultUnit.missCount;
					tower.noPiercingTaken = currentResultUnit.noPiercingTaken;
					tower.totalDistance = currentResultUnit.totalDistance;
					tower.rearHitsGiven = currentResultUnit.rearHitsGiven;
					tower.maxHitDistance = currentResultUnit.maxHitDistance;
					tower.hitsWhileMoving = currentResultUnit.hitsWhileMoving;
					currentResultUnit.damagedTanksIDs = currentResultUnit.DamagedTanksFromString(null);
				}
		}
	}

	/// <summary>
	/// Reverses EnableBotOnDiconnectedUserUnits when the user returns: ownership goes back, and the
	/// scan and turret running flags are cleared.
	/// </summary>
	public void DisableBotOnAgainConnectedUserUnits(int userID, List<Tank> tanks)
	{
		foreach (var tank in tanks)
		{
			UnitTower tower = tank.tower;
			if (tower != null)
				if (tank.tower.userID == userID)
				{
					tower.isMine = false;
					tower.tv.disconnectedUserUnit = false;
					tower.scanForTargetRunning = false;
					tower.turretRoutineRunning = false;
					tower.scanForTargetAllRunning = false;
				}
		}
	}

	/// <summary>
	/// Sends every battle result with a positive user id, including force-exit, disconnected and
	/// level info, to the given actor alone as a reliable AllUsersResult event shaped
	/// {"users":[{...},{...}]}.
	/// </summary>
	private void SendUsersResultToConnectedUser(PhotonPlayer player)
	{
		string strData = "{\"users\":[";
		int counter = 0;
		foreach (var user in NetworkMenu.BattleResults)
		{
			if (user.user.ID <= 0)
				continue;

			// The comma goes only between entries, so the first entry has no leading separator.
			strData += counter == 0 ? string.Empty : ",";
			counter++;
			strData += UserResultsToString(user, true, true);
		}
		strData += "]";
		strData += "}";

		RaiseEventOptions options = new RaiseEventOptions();
		options = RaiseEventOptions.Default;
		options.TargetActors = new int[] {player.ID};
		if (strData != "[]")
			PhotonNetwork.RaiseEvent((byte) _RoomEvent.AllUsersResult, strData, true, options);
	}

	/// <summary>
	/// Parses {"users":[...]}. For each entry whose user id Query knows, it replaces power-ups,
	/// expire times and damage taken with the received lists. Unknown ids are skipped. FinalResult
	/// also marks the user as having exchanged results.
	/// </summary>
	private void ReceiveUsersResultOnReconnect(string str, _RoomEvent code)
	{
		bool updateConnectedUsersInfo = code == _RoomEvent.FinalResult;
		JSONObject json = new JSONObject(str);
		JSONObject users = json.GetField("users");
		for (int i = 0; i < users.list.Count; i++)
		{
			JSONObject data = users.list[i];
			int userID = Convert.ToInt32(data.GetField("i").n);
			UserBattleResult userRes = Query.instance.GetUserResultByID(userID);
			if (userRes == null)
				continue;

			userRes.totalPowerUps.Clear();
			userRes.usedPowerUps.Clear();
			userRes.enemyDamageTaken.Clear();
			userRes.powerUpsExpireTime.Clear();

			if (updateConnectedUsersInfo)
				userRes.exchangedResults = true;

			JSONObject powerUps = data.GetField("p");
			for (int idx = 0; idx < powerUps.list.Count; idx++)
			{
				JSONObject powerUp = powerUps.list[idx];
				// Each power-up entry is [itemId,total,used]; a used count of 0 adds no
				// usedPowerUps record.
				int itemId = Convert.ToInt32(powerUp[0].n);
				int total = Convert.ToInt32(powerUp[1].n);
				int used = Convert.ToInt32(powerUp[2].n);				
				
				userRes.totalPowerUps.Add(new UserItem(userID, 0, itemId, total));
				if (used > 0)
					userRes.usedPowerUps.Add(new UserItem(userID, 0, itemId, used));
			}

			JSONObject puExpireData = data.GetField("pe");
			for (int idx = 0; idx < puExpireData.list.Count; idx++)
			{
				JSONObject puData = puExpireData.list[idx];
				int itemId = Convert.ToInt32(puData[0].n);
				double time = Convert.ToDouble(puData[1].n);

				userRes.SavePowerUpExpireTime(itemId, time);
			}

			// Each damage entry is [defaultUnitId,count,damage], resolved to a unit definition
			// through Query.
			JSONObject enemyDamagesData = data.GetField("dam");
			for (int idx = 0; idx < enemyDamagesData.list.Count; idx++)
			{
				JSONObject enemyDamageTakenData = enemyDamagesData.list[idx];
				int defUnitID = Convert.ToInt32(enemyDamageTakenData[0].n);
				int count = Convert.ToInt32(enemyDamageTakenData[1].n);
				int damage = Convert.ToInt32(enemyDamageTakenData[2].n);
				userRes.AddEnemyDamageTaken(Query.instance.GetDefaultUnit(defUnitID), count, damage);
			}

			// Only AllUsersResult carries "f", "d" and "l"; missing fields leave the defaults of
			// false and the current level.
			if (code == _RoomEvent.AllUsersResult)
			{
				JSONObject fObj = data.GetField("f");
				JSONObject dObj = data.GetField("d");
				JSONObject lObj = data.GetField("l");
				bool forceExit = false;
				bool disconnected = false;
				if (fObj != null)
					forceExit = Convert.ToInt32(fObj.n) == 1;
				if (dObj != null)
					disconnected = Convert.ToInt32(dObj.n) == 1;
				if (lObj != null)
					userRes.user.Level = Convert.ToInt32(lObj.n);

				// Force-exit and disconnect flags are copied only onto other users, never onto the
				// local user's own result; the level is copied for everyone.
				if(Heap.currentResultUser.user.ID != userRes.user.ID)
				{
					userRes.gameStatus.ForceExit = forceExit;
					userRes.gameStatus.Disconnected = disconnected;
				}
			}
		}

		// After AllUsersResult, the local selection is rebuilt as total minus every used record
		// for the same item, never below zero. For example, total 3 with used records 1 and 4
		// gives max(0,2-4) = 0.
		if (code == _RoomEvent.AllUsersResult)
		{
			Heap.selectedPowerUps.Clear();
			foreach (var totalPU in Heap.currentResultUser.totalPowerUps)
			{
				UserItem item = new UserItem();
				item.id = totalPU.id;
				item.itemId = totalPU.itemId;
				item.userId = totalPU.userId;
				int counter = totalPU.amount;
				foreach (var usedPU in Heap.currentResultUser.usedPowerUps)
					if (totalPU.itemId == usedPU.itemId)
						counter = Mathf.Max(0, counter - usedPU.amount);
				item.amount = counter;
				Heap.selectedPowerUps.Add(item);
			}

			// With no RTMScreen, the UI refresh and expiry timers are skipped.
			if (RTMScreen.instance == null) return;
			RTMScreen.instance.PowerUpListChanged();
			foreach (var rtmPU in RTMModel.powerUps)
			{
				// Each battle power-up takes the saved expiry time of the item it currently holds,
				// if one exists.
				var pu = Heap.currentResultUser.powerUpsExpireTime.Find(delegate(UserBattleResult.PowerUpExpireTime o) {return o.id == rtmPU.GetCurrentPowerUp().itemId;});
				if (pu != null)
					rtmPU.OnReconnectUpdate(pu.time);
			}
		}
	}

	/// <summary>
	/// Builds
	/// {"i":id,"p":[{item,total,used},...],"pe":[{id,time},...],"dam":[{unit,count,damage},...]}
	/// and, with connectInfo, adds "f", "d" and "l". For example, user 7 with item 3, total 2, used
	/// 1 and no expiries or damage gives {"i":7,"p":[{3,2,1}],"pe":[],"dam":[]}.
	/// </summary>
	public static string UserResultsToString(UserBattleResult user, bool connectInfo = false, bool bonusesInfo = false)
	{
		string strData = string.Empty;
		strData += "{\"i\":" + user.user.ID + ",\"p\":[";
		int counter = 0;
		foreach (var totalPU in user.totalPowerUps)
		{
			strData += counter == 0 ? string.Empty : ",";
			counter++;
			int itemId = totalPU.itemId;
			int total = totalPU.amount;
			int used = 0;
			// Only the first used record with a matching item id is reported.
			foreach (var usedPU in user.usedPowerUps)
				if (totalPU.itemId == usedPU.itemId)
				{
					used = usedPU.amount;
					break;
				}
			strData += "{" + itemId + "," + total + "," + used + "}";
		}
		strData += "],\"pe\":[";
		counter = 0;
		foreach (var puPair in user.powerUpsExpireTime)
		{
			strData += counter++ == 0 ? string.Empty : ",";
			// Invariant culture keeps the decimal separator a dot whatever the device locale is,
			// which the JSON number parser on the other side needs.
			strData += "{" + puPair.id + "," + puPair.time.ToString(CultureInfo.InvariantCulture) + "}";
		}
		strData += "]";
		strData += ",\"dam\":[" + TotalDamageResultsToString(user) + "]";
		if (connectInfo)
			strData += ",\"f\":" + (user.gameStatus.ForceExit ? 1 : 0) + ",\"d\":" + (user.gameStatus.Disconnected ? 1 : 0) + ",\"l\":" + user.user.Level;
		strData += "}";
		return strData;
	}

	/// <summary>
	/// Returns the comma-joined {unitId,count,damage} triples without brackets; the caller wraps
	/// them in "dam":[...].
	/// </summary>
	private static string TotalDamageResultsToString(UserBattleResult user)
	{
		string strData = string.Empty;
		int counter = 0;
		foreach (var dam in user.enemyDamageTaken)
		{
			strData += counter++ == 0 ? string.Empty : ",";
			strData += "{" + dam.du.id + "," + dam.count + "," + dam.damage + "}";
		}
		return strData;
	}

	/// <summary>
	/// Every 5 seconds until the game ends, it broadcasts the local result to all other actors as
	/// an unreliable SelfResult event. It sends only if the battle has started, it is not paused,
	/// it is not waiting for a result exchange, and the payload changed since the last send.
	/// </summary>
	IEnumerator sendSelfResult()
	{
		while (RTMModel.gameEndStatus == GameEndStatus.None)
		{
			if(!pauseOnPlayerConnect && !NetworkMenu.instance.waitForExchangeResults)
				if (GameControl.gameState == _GameState.Started)
				{
					string strData = "{\"users\":[" + UserResultsToString(Heap.currentResultUser) + "]}";
					
					if (previousSelfResultStr != strData)
					{
						previousSelfResultStr = strData;
						PhotonNetwork.RaiseEvent((byte)_RoomEvent.SelfResult, strData, false, GetRaiseEventOptions());
					}
				}
			
			yield return new WaitForSeconds(5F);
		}
	}

	/// <summary>
	/// With reconnect disabled it reports success without sending anything. Otherwise it sends a
	/// reliable Surrender event carrying the local user id to other actors and returns what
	/// RaiseEvent reports.
	/// </summary>
	public bool SendOtherSurrender()
	{
		if (!Heap.ENABLE_RECONNECT) return true;

		if (PhotonNetwork.RaiseEvent((byte)_RoomEvent.Surrender, Query.instance.CurrentUser.id, true, GetRaiseEventOptions()))
			return true;
		return false;
	}

	public void DisableSelfUnits()
	{
		// Pausing first stops sendSelfResult from broadcasting the result of units that are being
		// killed.
		pauseOnPlayerConnect = true;
		DisableUnits(RTMModel.myTanks, Query.instance.CurrentUser.id);
	}

	/// <summary>
	/// Used for a Surrender event, and only with reconnect enabled and a known user: it marks a
	/// force exit, kills that user's tanks on both sides and lets NetworkMenu process the leave.
	/// </summary>
	private void UserSurrender(int userID)
	{
		if (Heap.ENABLE_RECONNECT)
		{
			UserBattleResult user = Query.instance.GetUserResultByID(userID);
			if (user != null)
			{
				user.gameStatus.ForceExit = true;
				DisableUnits(RTMModel.enemyTanks, userID);
				DisableUnits(RTMModel.allyTanks, userID);
				NetworkMenu.instance.OthersSendLeaveGame(userID);
			}
		}
	}

	private void DisableUnits(List<Tank> tanks, int userID)
	{
		foreach (var tank in tanks)
		{
			if (tank.tower != null)
				if (tank.tower.userID == userID)
				{
					// The tower stops revealing and affecting fog of war before it is marked dead
					// and deactivated.
					FogOfWar.RemoveRevealer(tank.tower.transform);
					FogOfWar.RemoveAffector(tank.tower);
					tank.dead = true;
					tank.tower.SetDead();
					tank.tower.DeactivateUnit();
				}
		}
	}

	/// <summary>
	/// A minimal view of a unit: its shop definition, resolved by id, plus current and maximum HP.
	/// </summary>
	public class NetworkTank
	{
		public DefaultUnit unit;
		public int HP;
		public int maxHP;

		public NetworkTank(int id, int HP, int maxHP)
		{
			unit = GetDefaultUnit(id);
			this.HP = HP;
			this.maxHP = maxHP;
		}

		/// <summary>
		/// A linear search of Query's shop tanks that returns null when no id matches.
		/// </summary>
		private DefaultUnit GetDefaultUnit(int id)
		{
			for (int i = 0; i < Query.instance.shopTanks.Length; i++)
				if (Query.instance.shopTanks[i].id == id)
					return Query.instance.shopTanks[i];

			return null;
		}
	}

	/// <summary>
	/// summPower is filled only by GetPlayersInPhotonRoom.
	/// </summary>
	public class NetworkPlayer
	{
		public int id;
		public int lvl;
		public _PlayerSide side;
		public string name;
		public int summPower;
		public string clanName;
		public List<NetworkTank> tanks = new List<NetworkTank>();

		public NetworkPlayer(int id, int lvl, _PlayerSide side, string name, string clanName)
		{
			this.id = id;
			this.lvl = lvl;
			this.side = side;
			this.name = name;
			this.clanName = clanName;
		}
	}

	/// <summary>
	/// In single mode or a battle with a bot, players come from the locally stored battle results.
	/// Otherwise they are read from Photon room custom properties.
	/// </summary>
	public List<NetworkPlayer> GetNetworkPlayers()
	{
		List<NetworkPlayer> players = new List<NetworkPlayer>();

		if (Heap.GameMode == _GameMode.Single || Heap.battleWithBot)
		{
			foreach (var user in NetworkMenu.BattleResults)
			{
				NetworkPlayer player = new NetworkPlayer(user.user.ID, user.user.Level, user.user.Side, user.user.Name, user.user.ClanName);
				foreach (var unit in user.units)
					player.tanks.Add(new NetworkTank(unit.defaultUnitID, unit.HP, unit.maxHP));

				players.Add(player);
			}

			return players;
		}

		return GetPlayersInPhotonRoom();
	}

	private List<NetworkPlayer> GetPlayersInPhotonRoom()
	{
		List<NetworkPlayer> players = new List<NetworkPlayer>();
		// Returns an empty list unless the client is connected and in the lobby or joined state.
		if (PhotonNetwork.connected && (PhotonNetwork.networkingPeer.State == PeerState.JoinedLobby || PhotonNetwork.networkingPeer.State == PeerState.Joined))
		{
			foreach (var player in PhotonNetwork.playerList)
			{
				// Players without "#PID" are skipped; for the rest, "#LVL" and "#CLANNAME" are
				// read directly, and the side is A when an "#A" key exists, else B.
				if (!player.customProperties.ContainsKey("#PID"))
					continue;

				int id = (int)player.customProperties["#PID"];
				int lvl = (int)player.customProperties["#LVL"];
				_PlayerSide side = player.customProperties.ContainsKey("#A") ? _PlayerSide.SideA : _PlayerSide.SideB;
				string clanName = (string)player.customProperties["#CLANNAME"];
				NetworkPlayer networkPlayer = new NetworkPlayer(id, lvl, side, player.name, clanName);
				networkPlayer.tanks = GetNetworkPlayerUnits(player);
				foreach (var tank in networkPlayer.tanks)
					networkPlayer.summPower += tank.unit.power;

				players.Add(networkPlayer);
			}
		}
		return players;
	}

	public List<NetworkTank> GetNetworkPlayerUnits(PhotonPlayer player)
	{
		List<NetworkTank> tanks = new List<NetworkTank>();

		// Reads "#T0", "#T1", and so on until the first missing index, so a gap ends the list.
		// Each value is a JSON string with fields "i", "h" and "m".
		for (int i = 0; player.customProperties.ContainsKey("#T" + i.ToString()); i++)
		{
			string tankJson = (string)player.customProperties["#T" + i.ToString()];
			JSONObject data = new JSONObject(tankJson);
			int id = Convert.ToInt32(data.GetField("i").n);
			int HP = Convert.ToInt32(data.GetField("h").n);
			int maxHP = Convert.ToInt32(data.GetField("m").n);

			NetworkTank tank = new NetworkTank(id, HP, maxHP);

			tanks.Add(tank);
		}

		return tanks;
	}

	public class HangarPool
	{
		public List<HangarUnit> hangarUnits = new List<HangarUnit>();
	}
	
	public void SendStartSyncPvPGame()
	{
		// Success is ignored; a failure only logs its error key.
		FightService.Instance.StartSyncPvPGame(Heap.battleWithBot, NetworkMenu.roomID, null, delegate
		                                       { return; }, delegate(RequestResult result)
		                                       {
			Debug.Log(result.ErrorKey);
			return ;
		});
	}

	/// <summary>
	/// Bonus events are dropped before logging. In battle it handles reconnect-ready and surrender;
	/// outside battle, LoadScene starts the match. Result, end-game and stats events are handled in
	/// any menu.
	/// </summary>
	public void OnReceiveEvent(byte evCode, object value, int senderID)
	{
		_RoomEvent code = (_RoomEvent)evCode;

		if (code == _RoomEvent.SpawnBonus || code == _RoomEvent.BonusState)
			return;

		Debug.Log("receive event code=" + evCode + "(" + (_RoomEvent)evCode + ") / senderID:" + senderID);

		if (Heap.menu == _Menu.Battle)
		{
			switch (code)
			{
				case _RoomEvent.ReconnectAndReady:
					pauseOnPlayerConnect = false;
					break;

				case _RoomEvent.Surrender:
					int userID = (int)value;
					UserSurrender(userID);
					break;

				case _RoomEvent.TestFireSync:
					double startTime = (double)value;
					break;
			}
		}
		else if(code == _RoomEvent.LoadScene)
		{
			if (GameControl.gameState != _GameState.Started)
			{
				// Pausing the message queue makes Photon hold incoming events and RPCs while the
				// map scene loads.
				PhotonNetwork.isMessageQueueRunning = false;
				SendStartSyncPvPGame();
				ScenesLoader.instance.Load(Heap.currentMapName);
			}
		}

		switch (code)
		{
			case _RoomEvent.AllUsersResult:
			case _RoomEvent.SelfResult:
			case _RoomEvent.FinalResult:
				string strData = value as string;
				Debug.Log("results params: " + strData);
				// Empty payloads are skipped.
				if (strData != string.Empty)
					ReceiveUsersResultOnReconnect(strData, code);
				break;
			case _RoomEvent.GameEnded:
				iConnectAfterEndGame = true;
				break;
			case _RoomEvent.GiveMeMyStats:
				// Answered only when some player connected after the end of the game, the
				// requester is in the room and a saved single result exists. The reply goes
				// unreliably to that actor alone.
				int requestingUserID = (int)value;

				if (playersConnectedAfterEndGame.Count > 0)
				{
					RaiseEventOptions options = GetRaiseEventOptions(requestingUserID);
					if (options != null)
					{
						UserBattleResult res = singleUsersResult.Find(userBattleResult => userBattleResult.user.ID == requestingUserID);

						if (res != null)
							PhotonNetwork.RaiseEvent((byte)_RoomEvent.DisconnectedUserResult, res.singleResultStr, false, options);
					}
				}
				break;
			case _RoomEvent.DisconnectedUserResult:
				string singleResultStr = value as string;
				// Only the first result that arrives after this client saw GameEnded is kept.
				if (!receiveSelfResultAfterEndGame && iConnectAfterEndGame)
				{
					Debug.Log("singleResultStr:" + singleResultStr);
					receiveSelfResultAfterEndGame = true;
					receivedSelfSingleResultStr = singleResultStr;
				}
				break;
		}
	}

	/// <summary>
	/// Maps a game user id to a Photon actor through "#PID" and targets that actor alone; returns
	/// null when no player in the room has that id.
	/// </summary>
	public static RaiseEventOptions GetRaiseEventOptions(int userID)
	{
		RaiseEventOptions options = new RaiseEventOptions();
		options = RaiseEventOptions.Default;
		List<int> toPlayer = new List<int>();
		foreach (var player in PhotonNetwork.playerList)
		{
			if (!player.customProperties.ContainsKey("#PID"))
				continue;
			int playerID = (int) player.customProperties["#PID"];
			if (userID == playerID)
			{
				toPlayer.Add(player.ID);
				options.TargetActors = toPlayer.ToArray();
				return options;
			}
		}
		return null;
	}

	/// <summary>
	/// Explicit targets are used as given. Otherwise every actor except the local one is targeted;
	/// if there are no others, RaiseEventOptions.Default is returned unchanged.
	/// </summary>
	public static RaiseEventOptions GetRaiseEventOptions(int[] toPlayer = null)
	{
		RaiseEventOptions options = new RaiseEventOptions();
		options = RaiseEventOptions.Default;

		List<int> targetActors = new List<int>();

		if (toPlayer != null)
		{
			options.TargetActors = toPlayer;
			return options;
		}
		else
			foreach (var player in PhotonNetwork.playerList)
			{
				if (player.ID != PhotonNetwork.player.ID)
					targetActors.Add(player.ID);
			}

		if (targetActors.Count > 0)
		{
			options.TargetActors = targetActors.ToArray();
			return options;
		}
		return RaiseEventOptions.Default;
	}

	public string CompleteBattleResult(UserBattleResult userBattleResult)
	{
		// Asynchronous PvP is reported as the EnemyDemoliton mission; every other battle uses the
		// received room's type.
		MissionType missionType = Heap.currentBattleType == BattleType.AsynchronousPvP
			? MissionType.EnemyDemoliton
			: NetworkMenu.receivedRoom.type;
		BattleResultStat battleResultStat = new BattleResultStat(userBattleResult, missionType);
		string strData = JsonHelper.ToJson(battleResultStat);
		return strData;
	}

	/// <summary>
	/// packNum fixes the execution order; receiversID starts with the owner and gains an id from
	/// each confirmation; delivered stops master resends and marks received packs; sendOnceBuffered
	/// records the first buffered send; executed marks a pack applied on a client.
	/// </summary>
	private class ControlPointPack
	{
		public int packNum;
		public ControlPointNetworkCode code;
		public int pointID;
		public double captureTime;
		public _PlayerSide whoCapture;
		public int ownerID;
		public List<int> receiversID = new List<int>();
		public bool delivered;
		public bool sendOnceBuffered;
		public bool executed;

		public ControlPointPack(int ownerID, ControlPointNetworkCode code, int pointID, double captureTime, _PlayerSide whoCapture, int packNum)
		{
			this.sendOnceBuffered = false;
			this.code = code;
			this.pointID = pointID;
			this.captureTime = captureTime;
			this.whoCapture = whoCapture;
			this.packNum = packNum;
			this.ownerID = ownerID;
			this.receiversID.Add(ownerID);
		}
	}

	public bool SendControlPointState(ControlPointNetworkCode code, int pointID, double time, _PlayerSide whoCapture)
	{
		// Only the master in multiplayer queues packs, numbered by the current buffer count, so
		// the numbers run 0, 1, 2 and so on. For example, with three packs queued the next one is
		// 3.
		if (Heap.GameMode == _GameMode.Multi && PhotonNetwork.isMasterClient)
			controlPointsBuffer.Add(new ControlPointPack(Query.instance.CurrentUser.id, code, pointID, time, whoCapture, controlPointsBuffer.Count));

		return false;
	}

	/// <summary>
	/// Pack 0 is always ready; pack n waits until pack n-1 is present and executed, so a missing
	/// pack holds back every later one.
	/// </summary>
	private bool CPPreviousPackExecuted(int packNum)
	{
		int previousPack = packNum - 1;
		if (previousPack < 0)
			return true;

		for (int i=0; i<controlPointsBuffer.Count; i++)
			if (controlPointsBuffer[i].packNum == previousPack)
				if (controlPointsBuffer[i].executed)
					return true;

		return false;
	}

	private bool CPPackExist(int packNum)
	{
		for (int i=0; i<controlPointsBuffer.Count; i++)
			if (controlPointsBuffer[i].packNum == packNum)
				return true;

		return false;
	}

	/// <summary>
	/// Adds the confirming user to the first pack with that number, at most once.
	/// </summary>
	private void CPSaveConfirm(int userID, int packNum)
	{
		for (int i=0; i<controlPointsBuffer.Count; i++)
			if (controlPointsBuffer[i].packNum == packNum)
			{
				if (!controlPointsBuffer[i].receiversID.Contains(userID))
					controlPointsBuffer[i].receiversID.Add(userID);
				break;
			}
	}

	/// <summary>
	/// Runs on non-master clients. A confirmation goes to the master even for duplicate packs, so a
	/// lost confirmation is replaced when the pack is resent. The pack itself is stored once per
	/// number. An invalid point id only logs an error and sends no confirmation.
	/// </summary>
	[PunRPC]
	private void _SendControlPointState(byte code, byte pointID, double time, byte whoCapture, int packNum)
	{
		if (RTMModel.controlPoints != null && pointID < RTMModel.controlPoints.Length)
		{
			photonView.RPC("_SendConfirmControlPointState", PhotonTargets.MasterClient, Query.instance.CurrentUser.id, packNum);
			if (!CPPackExist(packNum))
			{
				ControlPointPack pack = new ControlPointPack(Query.instance.CurrentUser.id, (ControlPointNetworkCode)code, pointID, time, (_PlayerSide)whoCapture, packNum);
				pack.delivered = true;
				controlPointsBuffer.Add(pack);
			}
		}
		else
			Debug.LogError("something wrong, check control point id= " + pointID);
		lastResultReceivedTime = Time.time;
	}

	/// <summary>
	/// Counts room players with "#PID" whose id is in receivers and compares the count with the
	/// room's player count. For example, with 3 players and receivers holding the owner plus one
	/// confirmation, 2 &lt; 3, so the pack is not delivered. With no room or a single player it
	/// returns true.
	/// </summary>
	public bool IsDelivered(int userID, List<int> receivers)
	{
		if (PhotonNetwork.room == null || PhotonNetwork.room.playerCount <= 1)
			return true;

		int allPlayers = PhotonNetwork.room.playerCount;
		int deliveredPlayers = 0;

		foreach (var player in PhotonNetwork.playerList)
		{
			if (!player.customProperties.ContainsKey("#PID"))
				continue;
			int playerID = (int)player.customProperties["#PID"];
			if (receivers.Contains(playerID))
				deliveredPlayers++;
		}

		return deliveredPlayers >= allPlayers;
	}

	public void SendFinalTeamPointsWithConfirm(int sideAPoints, int sideBPoints)
	{
		// Others apply the points and confirm to the master; the local id is recorded as confirmed
		// directly.
		photonView.RPC("_SendFinalTeamPointsWithConfirm", PhotonTargets.Others, sideAPoints, sideBPoints);
		if (!usersSendedConfirmControlPoints.Contains(Query.instance.CurrentUser.id))
			usersSendedConfirmControlPoints.Add(Query.instance.CurrentUser.id);
	}

	[PunRPC]
	private void _SendFinalTeamPointsWithConfirm(int sideAPoints, int sideBPoints)
	{
		Debug.Log("receive points and send confirm final team points");
		RTMModel.sideAPoints = sideAPoints;
		RTMModel.sideBPoints = sideBPoints;
		// The confirmation goes to the master, which collects it in
		// usersSendedConfirmControlPoints.
		photonView.RPC("_SendConfirmPointsToMasterClient", PhotonTargets.MasterClient, Query.instance.CurrentUser.id);
		OnChangedPointsCount();
	}

	[PunRPC]
	private void _SendConfirmPointsToMasterClient(int userID)
	{
		Debug.Log("send confirm receive final team points");
		if (!usersSendedConfirmControlPoints.Contains(userID))
			usersSendedConfirmControlPoints.Add(userID);
	}

	[PunRPC]
	private void _SendConfirmControlPointState(int userIDWhoConfirm, int packNum)
	{
		CPSaveConfirm(userIDWhoConfirm, packNum);
	}

	public void OnChangedPointsCount()
	{
		if (onChangedControlPointsCount != null)
			onChangedControlPointsCount();
	}

	public void OnStartCaptureControlPoint(ControlPoint cp)
	{
		if (cp.side == Heap.side && cp.side != _PlayerSide.Neutral)
			if (onStartCaptureControlPoint != null)
				onStartCaptureControlPoint(cp);
	}

	public void OnControlPointCaptured(ControlPoint cp)
	{
		if (onControlPointCaptured != null)
			onControlPointCaptured(cp);
	}

	public void OnBreakCaptureControlPoint(ControlPoint cp)
	{
		if (onBreakCaptureControlPoint != null)
			onBreakCaptureControlPoint(cp);
	}

	public void SendLeaveGame()
	{
		photonView.RPC("_SendLeaveGame", PhotonTargets.Others, Query.instance.CurrentUser.id);
	}

	public void SendEndGame()
	{
		Debug.Log("send end game:" + Query.instance.CurrentUser.name);
		Heap.currentResultUser.gameStatus.EndGameReceive = true;
		// The local result is marked as ended before the other clients are told.
		photonView.RPC("_SendEndGame", PhotonTargets.Others, Query.instance.CurrentUser.id);
		NetworkMenu.instance.gameEndSent = true;
	}

	public void SendStartBattle()
	{
		string userName = Query.instance.CurrentUser.name;
		Debug.Log("send Start battle:" + userName);
		// The int parameter of _SendStartBattle is passed inside an object array.
		photonView.RPC("_SendStartBattle", PhotonTargets.All, new object[] { 0 });

	}

	public void SendBattleTime(double startBattleTime)
	{
		// Buffered for everyone, so players who join later also receive the start time.
		photonView.RPC("_SendBattleTime", PhotonTargets.AllBuffered, startBattleTime);
	}

	public void GetStartBattleTime()
	{
		photonView.RPC("_GetBattleTime", PhotonTargets.MasterClient);
	}

	public void SendTeamPoints(int sideAPoints, int sideBPoints)
	{
		photonView.RPC("_SendTeamPoints", PhotonTargets.Others, sideAPoints, sideBPoints);
	}

	public void SendRoomId(int roomId)
	{
		photonView.RPC("_SendRoomId", PhotonTargets.OthersBuffered, roomId);
	}

	public void SendCancel()
	{
		photonView.RPC("_SendCancel", PhotonTargets.AllBuffered);
	}
	
	/// <summary>
	/// The master checks every 0.5 s and sends at most one pack per tick: the first undelivered
	/// pack that was never sent or still lacks confirmations. The first send is buffered so late
	/// joiners get it, and resends go to others only. For example, pack 0 goes out buffered on one
	/// tick, is resent each tick until every player confirms, is then marked delivered, and pack 1
	/// follows. Other clients execute received packs in order.
	/// </summary>
	IEnumerator SendControlPointState()
	{
		while (RTMModel.gameEndStatus == GameEndStatus.None)
		{
			if (PhotonNetwork.isMasterClient)
			{
				foreach (var pack in controlPointsBuffer)
					if (!pack.delivered)
					{
						// A pack already sent and confirmed by every player is marked delivered,
						// and the loop moves on to the next pack in the same tick.
						if (!IsDelivered(pack.ownerID, pack.receiversID) || !pack.sendOnceBuffered)
						{
							PhotonTargets targets = !pack.sendOnceBuffered ? PhotonTargets.OthersBuffered : PhotonTargets.Others;
							pack.sendOnceBuffered = true;
							photonView.RPC("_SendControlPointState", targets, (byte)pack.code, (byte)pack.pointID, pack.captureTime, (byte)pack.whoCapture, pack.packNum);
							break;
						}
						else
							pack.delivered = true;
					}

				yield return new WaitForSeconds(0.5f);
			}
			else
			{
				for (int i=0; i<controlPointsBuffer.Count; i++)
				{
					ControlPointPack pack = controlPointsBuffer[i];
					// The loop runs upward, so several consecutive packs can execute in one tick
					// once each predecessor is done.
					if (!pack.executed && CPPreviousPackExecuted(pack.packNum))
					{
						// The point id indexes RTMModel.controlPoints, which
						// _SendControlPointState checked before storing the pack.
						ControlPoint cp = RTMModel.controlPoints[pack.pointID];
						cp.ReceiveNetworkControlPoint(pack.code, pack.captureTime, pack.whoCapture);
						pack.executed = true;
					}
				}
				yield return new WaitForSeconds(0.5f);
			}
		}
	}

	[PunRPC]
	private void _SendEndGame(int userID)
	{
		UserBattleResult user = Query.instance.GetUserResultByID(userID);
		if (user != null)
		{
			user.gameStatus.EndGameReceive = true;
			Debug.Log("receive end game:" + user.user.Name);
		}
	}

	[PunRPC]
	private void _SendTeamPoints(int sideAPoints, int sideBPoints)
	{
		RTMModel.sideAPoints = sideAPoints;
		RTMModel.sideBPoints = sideBPoints;
		OnChangedPointsCount();
	}
	
	[PunRPC]
	private void _SendSide(int side, int id, int platform)
	{
		// Only the actor whose id matches acts on this; the platform is stored every time.
		if (id != PhotonNetwork.player.ID)
			return;
		Heap.currPlatform = platform;
		// The side is applied only if no side property exists yet, so the first assignment stays.
		if (!PhotonNetwork.player.customProperties.ContainsKey("#A") && !PhotonNetwork.player.customProperties.ContainsKey("#B"))
		{
			Heap.side = (_PlayerSide)side;
			if (Heap.side == _PlayerSide.SideA)
			{
				Debug.Log("SET RECEIVED SIDE  A");
				NetworkMenu.instance.SetPlayerCustomProperties("#A", "SIDE A");
			}
			else
			{
				Debug.Log("SET RECEIVED SIDE  B");
				NetworkMenu.instance.SetPlayerCustomProperties("#B", "SIDE B");
			}
		}
	}

	[PunRPC]
	private void _SendLeaveGame(int userID)
	{
		Debug.Log("Others Send if user Leave Game");
		NetworkMenu.instance.OthersSendLeaveGame(userID);
	}

	[PunRPC]
	private void _GetBattleTime()
	{
		// A zero start time means the master does not know it yet, and no reply is sent.
		if (RTMModel.startBattleTimeM != 0)
			SendBattleTime(RTMModel.startBattleTimeM);
	}

	[PunRPC]
	private void _SendStartBattle(int i)
	{
		GameControl.gameState = _GameState.Started;
	}

	[PunRPC]
	void _SendBattleTime(double startBattleTime)
	{
		// A zero time leads to a new request to the master, which replies only once it has a start
		// time.
		if (startBattleTime != 0)
		{
			RTMModel.startBattleTimeM = startBattleTime;
			Debug.Log(startBattleTime);
		}
		else
			GetStartBattleTime();
	}

	[PunRPC]
	void _SendRoomId(int roomId)
	{
		//ignore self messages for host, like come back message from me
		if (NetworkMenu.roomID == roomId)
			return;

		// Leaves the current server room and joins the new one with the current squad's power,
		// units and side.
		FightService.Instance.LeaveRoom(NetworkMenu.roomID, false, string.Empty);
		NetworkMenu.roomID = roomId;
		FightService.Instance.JoinRoom(NetworkMenu.roomID, Heap.selectedSquadTotalPower, Heap.selectedUnits, Heap.side);
	}
}
