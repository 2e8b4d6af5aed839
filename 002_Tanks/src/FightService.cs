/*
 * Wraps the game server's battle requests and Photon matchmaking for a single lazily created
 * shared instance. Each request method packs short keys into a dictionary, serializes it to JSON
 * and sends it through NetworkHelper.SendReceiveData. On a reply it calls onComplete first and
 * onGet only when data came back, and it passes onError straight through. Matchmaking reads the
 * Photon lobby's room custom properties, keeps the room closest in power, and then either joins it
 * (setting Heap.side) or falls back to NetworkMenu.CreateOrJoinRoom. Battle-end calls append a raw
 * "brs" field to the JSON, then ProcessBattleResult credits rewards to Query.instance.CurrentUser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tanks;
using UnityEngine;
using Random = UnityEngine.Random;

public class FightService : AbstractService
{
    public enum DMType
    {
        DMLow,
        DMHigh
    }

    /// <summary>
    /// PlayerPrefs key that EndBattle writes on the first arena win; only whether the key exists
    /// matters, not its stored value.
    /// </summary>
    public const string FirstBattleArenaWin = "FirstBattleArenaWin";

    /// <summary>
    /// Room tiers must differ from the player's tier by less than this, so a tier-3 player accepts
    /// tiers up to 7 and rejects tier 8.
    /// </summary>
    private const int LVL_DIFFERENCE = 5;

    /// <summary>
    /// Set from Time.time by StartBattle(int) and only on the master client.
    /// </summary>
    public float startBattleTime;

    private static FightService instance;

    protected FightService()
    {
    }

    public static FightService Instance
    {
        // The instance is created on first read and reused afterwards; the protected constructor
        // keeps other code from building separate copies.
        get { return instance ?? (instance = new FightService()); }
    }

    /// <summary>
    /// Начало битвы
    /// </summary>
    public void StartBattle(int roomId)
    {
        // Only the master client asks the server to start the synced game; other clients load the
        // scene when the event raised in the success callback reaches them.
        if (PhotonNetwork.isMasterClient)
        {
            startBattleTime = Time.time;
            Instance.StartSyncPvPGame(Heap.battleWithBot, roomId, null,
                result =>
                {
                    // The load-scene event goes out to the other players before this client starts
                    // loading the map itself.
                    NetworkMenu.instance.RaiseEventLoadScene();
                    ScenesLoader.instance.Load(Heap.currentMapName);
                },
                result => { Debug.Log(result.ErrorKey); });
        }
    }

    public void GetDeathMatchState(Action onComplete = null, Action<DeathMatchEvent> onGet = null, Action<RequestResult> onError = null)
    {
        Dictionary<string, object> demoPostData = new Dictionary<string, object>();

        NetworkHelper.SendReceiveData<DeathMatchEvent>("GetDeathMatchState", JsonHelper.ToJson(demoPostData), (receivedData, serverTime) =>
        {
            // onComplete runs even when the reply carried no data; onGet needs a non-null
            // DeathMatchEvent.
            ProcessAction(onComplete);

            if (receivedData != null)
            {
                AddCache(typeof(DeathMatchEvent), receivedData);
                ProcessAction(onGet, receivedData);
            }
        },
        onError);
    }

    public void StartDeathMatchWithBot(int roomId)
    {
        // Loads the map directly through ProxyScene and sends no StartGame request, unlike
        // StartBattle(int).
        NetworkMenu.instance.RaiseEventLoadScene();
        ProxyScene.TransitionLoadMap(Heap.currentMapName);
    }

    public void FindProperRoom(BattleType type, int power, int tier, int userId, int clanId)
    {
        // Returns without creating or joining any room when the client is not connected and in the
        // lobby.
        if (!PhotonNetwork.connectedAndReady || !PhotonNetwork.insideLobby)
        {
            return;
        }

        // The tolerance shrinks to each accepted room's distance, so the closest room wins; for
        // power 1000 the start is 500, a room at 1300 cuts it to 300, a room at 900 cuts it to
        // 100, and a later room at 1150 is rejected.
        double delta = power*0.5;
        List<RoomInfo> filteredRooms;
        RoomInfo selectedRoom = null;
        if (type == BattleType.Tournament)
        {
            filteredRooms = PhotonNetwork.GetRoomList().Where(room => room.open).ToList();
            foreach (var roomInfo in filteredRooms)
            {
                // Accepts only rooms holding exactly one player from a different clan. Every
                // property read here must be present as a boxed int, or the cast throws.
                if ((int) roomInfo.customProperties["clan1"] != clanId && roomInfo.playerCount == 1 &&
                    Math.Abs((int) roomInfo.customProperties["power"] - power) < delta &&
                    Math.Abs((int) roomInfo.customProperties["tier"] - tier) < LVL_DIFFERENCE)
                {
                    delta = Math.Abs((int) roomInfo.customProperties["power"] - power);
                    selectedRoom = roomInfo;
                }
            }
        }

        if (type == BattleType.DeathMatch)
        {
            // Deathmatch uses a narrower 30% window: for power 1000 the room power must lie
            // strictly between 700 and 1300.
            delta = power*0.3;
            filteredRooms = PhotonNetwork.GetRoomList().Where(
                room =>
                    room.open 
                    && Math.Abs((int) room.customProperties["tier"] - tier) < LVL_DIFFERENCE 
                    && (int) room.customProperties["power"] > power - delta 
                    && (int) room.customProperties["power"] < power + delta).ToList();

            foreach (var roomInfo in filteredRooms)
            {
                // Because the test is <=, a later room at the same distance replaces an earlier
                // one. The room must not be full, and its timestamp must be less than 120000 ms
                // (two minutes) behind the Photon server timestamp.
                if (Math.Abs((int) roomInfo.customProperties["power"] - power) <= delta
                    && roomInfo.playerCount < roomInfo.maxPlayers
                    && (int) roomInfo.customProperties["timestamp"] + 60000*2 > PhotonNetwork.ServerTimestamp)
                {
                    delta = Math.Abs((int) roomInfo.customProperties["power"] - power);
                    selectedRoom = roomInfo;
                }
            }
        }

        if (selectedRoom == null)
        {
            // When no room qualifies, room creation or joining is handed to NetworkMenu using its
            // receivedRoom.
            NetworkMenu.instance.CreateOrJoinRoom(NetworkMenu.receivedRoom);
        }
        else if (type == BattleType.DeathMatch)
        {
            // A deathmatch joiner takes SideA and goes through JoinPrivateRoom, which waits for
            // the server's room state before joining in Photon.
            Heap.side = _PlayerSide.SideA;
            NetworkMenu.instance.SetPlayerProperties();
            NetworkMenu.roomID = (int) selectedRoom.customProperties["id"];
            JoinPrivateRoom(NetworkMenu.roomID, power);
        }
        else
        {
            // A tournament joiner takes SideB as the second player, joins the Photon room by name
            // immediately and then reports the join to the server.
            Heap.side = _PlayerSide.SideB;
            NetworkMenu.instance.SetPlayerProperties();
            NetworkMenu.roomID = (int) selectedRoom.customProperties["id"];
            PhotonNetwork.JoinRoom(selectedRoom.name);
            JoinRoom(NetworkMenu.roomID, power, Heap.selectedUnits, Heap.side);
        }
    }

    public void AcceptDuelInvite(int roomId, int power, Action callBack = null)
    {
        // Heap.side must be set before FillCurrentUserResult and JoinPrivateRoom run, because both
        // read it.
        Heap.side = _PlayerSide.SideB;
        Heap.currentBattleType = BattleType.Duel;
        Heap.GameMode = _GameMode.Multi;
        NetworkMenu.roomID = roomId;
        Heap.CreateResultUsers(Heap.playerCount);
        Heap.FillCurrentUserResult(Heap.side, false);
        JoinPrivateRoom(roomId, power, callBack);
    }

    void JoinPrivateRoom(int roomId, int power, Action callBack = null) {
        // JoinRoom and GetRoomState go out back to back without waiting for each other. The state
        // request uses integer power / 4 as its delta, so 1000 gives 250 and 7 gives 1.
        JoinRoom(roomId, power, Heap.selectedUnits, Heap.side);
        GetRoomState(roomId, power / 4, null,
            res =>
            {
                // After a successful state reply the state is handed to NetworkMenu, the Photon
                // room is joined, and only then does the caller's callback run.
                NetworkMenu.instance.OnGameReceive(res);
                NetworkMenu.instance.JoinPrivateRoom(roomId);
                if (callBack != null) {
                    callBack();
                }
            },
            err => { 
                // When the server reports the room is gone, the current Photon room is closed and
                // hidden so no one else joins it, and the search restarts. Any other error is only
                // logged.
                if(err.ErrorKey == "ERRBATTLENOROOM")
                {
                    if(PhotonNetwork.room != null) {
                        PhotonNetwork.room.open = false;
                        PhotonNetwork.room.visible = false;
                    }
                    NetworkMenu.instance.StopCoroutines();
                    NetworkMenu.instance.StartCoroutine(NetworkMenu.instance.RestartSearch());
                }
                Debug.Log(err.ErrorKey); 
            });
    }

    /// <summary>
    /// Returns the id of a random participant whose squad tier falls in the same
    /// TournamentPopup.ranges bucket as the player's own squad, or 0 when tournament is null or no
    /// one matches.
    /// </summary>
    public int ChooseAllyBotUserId(Tournament tournament)
    {
        if (tournament == null)
        {
            return 0;
        }

        // The tier is used as an index into TournamentPopup.ranges, so ranges needs an entry for
        // every tier a squad can reach.
        var currentTier = Instance.CalculateTierByUnits(tournament.participant.squad);
        var realParticipants = tournament.participants.FindAll(
            participant =>
                TournamentPopup.ranges[currentTier] ==
                TournamentPopup.ranges[CalculateTierByUnits(participant.squad)]);

        // Shuffling and then taking the first element picks one matching participant at random.
        realParticipants.Shuffle(new System.Random());

        return realParticipants.Count <= 0 ? 0 : realParticipants[0].id;
    }

    /// <summary>
    /// Returns the highest unit tier, never below 1: tiers 2, 5 and 3 give 5, and an empty list
    /// gives 1.
    /// </summary>
    public int CalculateTierByUnits(List<HangarUnit> hangarUnits)
    {
        var tier = 1;

        foreach (var hangarUnit in hangarUnits)
        {
            var unitTier = hangarUnit.unit.tier;

            if (tier < unitTier)
            {
                tier = unitTier;
            }
        }

        return tier;
    }

    public void JoinRoom(int roomId, int power, int[] units, _PlayerSide playerSide, Action onComplete = null,
        Action<GameRoom> onGet = null, Action<RequestResult> onError = null)
    {
        // The room id and power are sent as strings and the unit ids as an array. The side is sent
        // as its enum value plus one.
        var demoPostData = new Dictionary<string, object>
        {
            {"id", string.Empty + roomId},
            {"r", string.Empty + power},
            {"a", units},
            {"d", (int) playerSide + 1}
        };

        NetworkHelper.SendReceiveData<RequestResult>("JoinRoom", JsonHelper.ToJson(demoPostData), (receivedData, serverTime) =>
        {
            ProcessAction(onComplete);

            if (receivedData != null)
            {
                // The room comes back as a JSON string inside RequestResult.Data and is parsed
                // into a GameRoom here.
                var room = JsonHelper.JsonTo<GameRoom>(receivedData.Data);

                ProcessAction(onGet, room);
            }
        },
        onError);
    }

    /// <summary>
    /// Начало боя с синхронным PvP
    /// </summary>
    public void StartBattle(int[] attackerUnits, int opponentId, int fuel, Action onComplete = null,
        Action<RequestResult> onGet = null, Action<RequestResult> onError = null)
    {
        var demoPostData = new Dictionary<string, object>
        {
            {"a", attackerUnits},
            {"id", opponentId},
            {"f", fuel}
        };

        NetworkHelper.SendReceiveData<RequestResult>("StartBattle", JsonHelper.ToJson(demoPostData), (receivedData, serverTime) =>
        {
            ProcessAction(onComplete);

            if (receivedData != null)
            {
                var user = Query.instance.CurrentUser;
                // The local battle count goes up only for asynchronous PvP. Fuel is always spent
                // locally, stamped with the server time.
                if (Heap.currentBattleType == BattleType.AsynchronousPvP)
                {
                    user.battlesCount++;
                }
                RadarService.Instance.SpendFuel(BuildingType.HeadQuarters, fuel, serverTime);
                // Drops ArenaService's cached BattleRequestResult once a battle has started.
                ArenaService.Instance.RemoveCache(typeof (BattleRequestResult));
                TodoService.Instance.ProcessTodoStep(TodoService.TodoStepType.PlayBattleArena);
                ProcessAction(onGet, receivedData);
            }
        },
        onError);
    }

    public void EndBattle(int missionId, int opponentId, int statusWin, int userPower, Action onComplete = null,
        Action<RequestResult> onGet = null, Action<RequestResult> onError = null)
    {
        // Every value is sent as a string.
        var demoPostData = new Dictionary<string, string>
        {
            {"id", string.Empty + opponentId},
            {"d", string.Empty + missionId},
            {"t", string.Empty + statusWin},
            {"q", string.Empty + userPower}
        };

        // Both result strings are built from Heap.currentResultUser before sending. The
        // NetworkInterface string goes out as "brs", and the Query string is applied locally after
        // the reply.
        var battleResultString = Query.instance.CompleteBattleResult(Heap.currentResultUser);
        var battleResultUsersString = NetworkInterface.Instance.CompleteBattleResult(Heap.currentResultUser);
        var postDataString = JsonHelper.ToJson(demoPostData);
        // The serialized JSON's closing brace is cut off and "brs" is appended unquoted, so it
        // arrives as a JSON value rather than a string; this requires ToJson to end with '}'.
        postDataString = postDataString.Substring(0, postDataString.Length - 1) + ",\"brs\":" + battleResultUsersString + "}";

        NetworkHelper.SendReceiveData<RequestResult>("EndBattle", postDataString, (receivedData, serverTime) =>
        {
            ProcessAction(onComplete);

            // Reward handling runs only when onGet is supplied. With a null onGet, no local
            // rewards, analytics or balance updates happen.
            if (receivedData != null && onGet != null)
            {
                ProcessAction(onGet, receivedData);

                if (statusWin == 1 && !PlayerPrefs.HasKey(FirstBattleArenaWin))
                {
                    PlayerPrefs.SetInt(FirstBattleArenaWin, 0);
                }

                // ProcessBattleResult credits money, parts, experience and rating to the user
                // before ApplyCompleteBattleResult runs.
                var battleResult = ProcessBattleResult(receivedData.Data);
                if (statusWin == 1)
                {
                    AnaliticsManager.ArenaBattleWin(Query.instance.CurrentUser.level, userPower); 
                    TodoService.Instance.ProcessTodoStep(TodoService.TodoStepType.WinBattleArena);      
                } 
                else
                {
                    AnaliticsManager.ArenaBattleDefeat(Query.instance.CurrentUser.level, userPower);      
                }

                Query.instance.ApplyCompleteBattleResult(battleResultString, battleResult,
                    true, Convert.ToDouble(serverTime));
                Query.instance.MoneyChanged();
            }
        },
        onError);
    }

    public void StartSyncPvPGame(bool bot, int roomId, Action onComplete = null,
        Action<RequestResult> onGet = null, Action<RequestResult> onError = null)
    {
        var demoPostData = new Dictionary<string, object>
        {
            {"id", string.Empty + roomId},
            {"b", string.Empty + bot}
        };

        NetworkHelper.SendReceiveData<RequestResult>("StartGame", JsonHelper.ToJson(demoPostData), (receivedData, serverTime) =>
        {
            ProcessAction(onComplete);

            if (receivedData != null)
            {
                ProcessAction(onGet, receivedData);
            }
        },
        onError);
    }

    public void TeamPrepare(int type, int power, int allyId, int[] units, Action onComplete = null,
        Action<RequestResult> onGet = null, Action<RequestResult> onError = null)
    {
        var demoPostData = new Dictionary<string, object>
        {
            {"t", string.Empty + type},
            {"r", string.Empty + power},
            {"f", string.Empty + allyId},
            {"a", units}
        };

        NetworkHelper.SendReceiveData<RequestResult>("TeamPrepare", JsonHelper.ToJson(demoPostData), (receivedData, serverTime) =>
        {
            ProcessAction(onComplete);

            if (receivedData != null)
            {
                ProcessAction(onGet, receivedData);
            }
        },
        onError);
    }

    public void GetRoom(int type, int power, int delta, int[] units, Action onComplete = null,
        Action<GameRoom> onGet = null, Action<RequestResult> onError = null)
    {
        var demoPostData = new Dictionary<string, object>
        {
            {"t", string.Empty + type},
            {"r", string.Empty + power},
            {"d", string.Empty + delta},
            {"a", units}
        };

        NetworkHelper.SendReceiveData<GameRoom>("GetRoom", JsonHelper.ToJson(demoPostData), (receivedData, serverTime) =>
        {
            ProcessAction(onComplete);

            if (receivedData != null)
            {
                // A missionId of -1 shows a no-missions dialog, but the room is still passed to
                // onGet.
                if (receivedData.missionId == -1)
                {
                    DialogScreen.Show(Localization.Get("ERRNOMISSIONS"));
                }

                ProcessAction(onGet, receivedData);
            }
        },
        onError);
    }

    public void GetRoomState(int roomId, int delta, Action onComplete = null,
        Action<RequestResult> onGet = null, Action<RequestResult> onError = null)
    {
        var demoPostData = new Dictionary<string, object>
        {
            {"id", string.Empty + roomId},
            {"d", string.Empty + delta}
        };

        NetworkHelper.SendReceiveData<RequestResult>("GetRoomState", JsonHelper.ToJson(demoPostData), (receivedData, serverTime) =>
        {
            ProcessAction(onComplete);

            if (receivedData != null)
            {
                ProcessAction(onGet, receivedData);
            }
        },
        onError);
    }

    public void LeaveRoom(int roomId, bool gameStarted, string state, Action onComplete = null,
        Action<RequestResult> onGet = null, Action<RequestResult> onError = null)
    {
        var demoPostData = new Dictionary<string, object>
        {
            {"id", roomId},
            {"s", state}
        };

        NetworkHelper.SendReceiveData<RequestResult>("LeaveRoom", JsonHelper.ToJson(demoPostData), (receivedData, serverTime) =>
        {
            ProcessAction(onComplete);

            if (receivedData != null)
            {
                ProcessAction(onGet, receivedData);
            }
        },
        onError);
    }

    public void KillRoom(int roomId, Action onComplete = null,
        Action<RequestResult> onGet = null, Action<RequestResult> onError = null)
    {
        var demoPostData = new Dictionary<string, object>
        {
            {"id", roomId}
        };

        NetworkHelper.SendReceiveData<RequestResult>("KillRoom",JsonHelper.ToJson(demoPostData), (receivedData, serverTime) =>
        {
            ProcessAction(onComplete);

            if (receivedData != null)
            {
                ProcessAction(onGet, receivedData);
            }
        },
        onError);
    }

    /// <summary>
    /// Конец боя с синхронным PvP
    /// </summary>
    public void EndGame(int roomId, int win, int points, Action onComplete = null,
        Action<RequestResult> onGet = null, Action<RequestResult> onError = null)
    {
        var demoPostData = new Dictionary<string, object>
        {
            {"id", string.Empty + roomId},
            {"t", string.Empty + win},
            {"n", string.Empty + points}
        };

        // Uses the same result building and "brs" splice as EndBattle.
        var battleResultUsersString = NetworkInterface.Instance.CompleteBattleResult(Heap.currentResultUser);
        var battleResultString = Query.instance.CompleteBattleResult(Heap.currentResultUser);
        var postDataString = JsonHelper.ToJson(demoPostData);
        postDataString = postDataString.Substring(0, postDataString.Length - 1) + ",\"brs\":" + battleResultUsersString + "}";

        NetworkHelper.SendReceiveData<RequestResult>("EndGame", postDataString, (receivedData, serverTime) =>
        {
            ProcessAction(onComplete);

            if (receivedData != null)
            {
                ProcessAction(onGet, receivedData);

                var battleResult = ProcessBattleResult(receivedData.Data);

                Query.instance.ApplyCompleteBattleResult(battleResultString, battleResult, true, Convert.ToDouble(serverTime));

                Query.instance.MoneyChanged();
                // The death match's state changed with the battle: the cached one is dropped, so the next
                // GetDeathMatchState (MainScreen.ShowDeathMatchMenu) fetches it anew.
                RemoveCache(typeof(DeathMatchEvent));
                // After the results are applied, the Photon room is left through NetworkMenu's
                // delayed leave, if this client is still in one.
                if (PhotonNetwork.room != null) {
                    NetworkMenu.instance.DelayedLeaveRoom();
                }
            }
        },
        onError);
    }

    /// <summary>
    /// Returns an empty JSONObject and changes nothing when the data does not parse. Otherwise it
    /// fills the displayed reward, credits the user and returns the raw data wrapped under the key
    /// "o".
    /// </summary>
    public JSONObject ProcessBattleResult(string data)
    {
        var battleResult = JsonHelper.JsonTo<UserBattleReward>(data);

        if (battleResult == null)
        {
            return new JSONObject();
        }

        // When the current user has no entry in NetworkMenu.BattleResults, a new one is created
        // but never added to that list.
        var ubr = NetworkMenu.BattleResults.Find(p => p.user.ID == Heap.currentResultUser.user.ID);
        if (ubr == null)
        {
            ubr = new UserBattleResult(string.Empty, false);

            ubr.reward = new UserBattleResult.Reward();
        }

        // The reward and power-ups are cleaned first, so the += lines below add onto the cleaned
        // reward instead of earlier totals.
        ubr.reward.Clean();
        ubr.powerUps.Clear();

        ubr.reward.Money += battleResult.money;
        ubr.reward.Parts += battleResult.parts;
        ubr.reward.Exp += battleResult.exp;

        // VIP amounts are stored separately for display, but both the base and VIP amounts are
        // credited to the user below.
        ubr.reward.VIPmoney = battleResult.vipMoney;
        ubr.reward.VIPparts = battleResult.vipParts;
        ubr.reward.VIPexp = battleResult.vipExp;
        ubr.reward.VIPitem = battleResult.vipItem;

        ubr.reward.ItemConfigId = battleResult.itemConfigId;
        ubr.reward.Amount = battleResult.count;
        ubr.reward.ItemId = battleResult.itemId;

        ubr.reward.Repair = battleResult.repair;

        ubr.reward.Rating = battleResult.rating;

        // An item is added only when the reward count is positive.
        if (battleResult.count > 0)
        {
            ItemService.Instance.AddItem(Query.instance.CurrentUser.id, battleResult.itemId, battleResult.itemConfigId,
                battleResult.count);
        }

        // Money 100 with vipMoney 20 and repair 30 credits 120 and then spends 30, a net gain of
        // 90.
        Query.instance.CurrentUser.AddMoney(battleResult.money + battleResult.vipMoney);
        Query.instance.CurrentUser.AddDetails(battleResult.parts + battleResult.vipParts);
        Query.instance.CurrentUser.SpendMoney(battleResult.repair);
        Query.instance.CurrentUser.experience += battleResult.exp + battleResult.vipExp;

        // A null reward list is treated as empty.
        var rewardsList = battleResult.rewards ?? new List<Bonus>();

        foreach (var bonus in rewardsList)
        {
            Query.instance.CurrentUser.AddNowBonus(bonus);
        }

        // For asynchronous PvP the cached arena result also receives the new rating.
        if (Heap.currentBattleType == BattleType.AsynchronousPvP)
        {
            var battleResultRequestResult = ArenaService.Instance.GetCache<BattleRequestResult>();
            if (battleResultRequestResult != null)
            {
                battleResultRequestResult.rating = battleResult.rating;
            }
        }
        Query.instance.CurrentUser.rating = battleResult.rating;

        // Single quotes in the data are replaced with '#' before the data is embedded as the
        // string value of "o".
        var fixedData = "{\"o\":\"" + data.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("'", "#") + "\"}";

        var battleResultJson = new JSONObject(fixedData);

        return battleResultJson;
    }

    public void PreBattleStart(int[] unitsIds, Action onComplete = null,
        Action<PreBattleRequestResult> onGet = null, Action<RequestResult> onError = null)
    {
        // Sends the local money and gold so the server can return its own balance for correction.
        var demoPostData = new Dictionary<string, object>
        {
            {"a", unitsIds},
            {"money", Query.instance.CurrentUser.GetMoney()},
            {"gold", Query.instance.CurrentUser.gold}
        };

        NetworkHelper.SendReceiveData<PreBattleRequestResult>("PreBattleStart", JsonHelper.ToJson(demoPostData), (receivedData, serverTime) =>
        {
            ProcessAction(onComplete);

            if (receivedData != null)
            {
                var isChanged = false;

                // Because bool |= does not short-circuit, the unit repair on the next line runs
                // even when the balance was corrected.
                isChanged |= UserService.Instance.TryToCorrectBalance(receivedData.money, receivedData.gold);

                isChanged |= TryToRepairUserUnits(unitsIds);

                if (isChanged)
                {
                    Query.instance.MoneyChanged();
                }

                ProcessAction(onGet, receivedData);
            }
        },
        onError);
    }

    /// <summary>
    /// First looks for an open lobby room within ±50% of the given power and answers at once with
    /// that room's power, without calling onComplete. Only when no room fits does it ask the
    /// server.
    /// </summary>
    public void GetRecommendedPower(MissionType type, int power, Action onComplete = null,
        Action<int> onGet = null, Action<RequestResult> onError = null)
    {
        double delta = power*0.5;
        RoomInfo selectedRoom = null;
        var filteredRooms = PhotonNetwork.GetRoomList().Where(
            room =>
                room.open
                && (int) room.customProperties["power"] > power - delta
                && (int) room.customProperties["power"] < power + delta).ToList();

        foreach (var roomInfo in filteredRooms)
        {
            // Because the test is strict <, the earlier room keeps a tie, unlike deathmatch
            // matching.
            if (Math.Abs((int) roomInfo.customProperties["power"] - power) < delta)
            {
                delta = Math.Abs((int) roomInfo.customProperties["power"] - power);
                selectedRoom = roomInfo;
            }
        }

        if (selectedRoom != null)
        {
            if (onGet != null)
            {
                onGet((int) selectedRoom.customProperties["power"]);
            }
            return;
        }

        var demoPostData = new Dictionary<string, string>
        {
            {"t", string.Empty + (int) type},
            {"r", string.Empty + power}
        };

        NetworkHelper.SendReceiveData<int>("GetRecommendedPower",
            JsonHelper.ToJson(demoPostData),
            (receivedData, serverTime) =>
            {
                ProcessAction(onComplete);

                ProcessAction(onGet, receivedData);
            },
            onError);
    }

    public void ResetDM()
    {
        // Sends empty parameters and only logs the reply; no error callback is passed.
        NetworkHelper.SendReceiveData<int>("ResetBattleCooldown", JsonHelper.EmptyParameters,
            (receivedData, serverTime) =>
            {
                Debug.Log(receivedData);
            });
    }

    /// <summary>
    /// Returns true when at least one unit was repaired. An HP of 0 means there is nothing to
    /// repair, and a repair sets HP back to 0.
    /// </summary>
    private bool TryToRepairUserUnits(int[] unitsIds)
    {
        var user = Query.instance.CurrentUser;

        var isChanged = false;

        foreach (var unitId in unitsIds)
        {
            var hangarUnit = Query.instance.GetHangarUnitByID(unitId);

            if (hangarUnit == null || hangarUnit.HP == 0)
            {
                continue;
            }

            // Units are repaired in list order while money lasts: with 100 money and prices 60
            // then 50, only the first unit is repaired, since 40 is less than 50.
            if (user.GetMoney() >= hangarUnit.GetRepairPrice())
            {
                // The price is compared uncast but spent as an int.
                user.SpendMoney((int)hangarUnit.GetRepairPrice());
                hangarUnit.HP = 0;
                isChanged = true;
            }
        }

        return isChanged;
    }

    public UserCrew GetOrGenerateOpponentRandomCrew(int userCrewId = 0, UserBattle userBattle = null)
    {
       
        // A crew matching userCrewId in the given battle's squad is returned as is; otherwise a
        // random crew is built.
        var searchedUserCrew = userBattle == null || userBattle.squadCrews == null ? null : userBattle.squadCrews.Find(uc => uc.id == userCrewId);
        if (searchedUserCrew != null) return searchedUserCrew;

        // A random crew template supplies the identity and skills, so Query.instance.crews must
        // not be empty.
        var userCrew = Query.instance.crews[Random.Range(0, Query.instance.crews.Count)];
        var userCrews = Query.instance.userCrews.OrderBy(a => a.level).ToList();
        // Level and skill levels come from a random crew in the lower half by level, since
        // Random.Range excludes its upper bound: with 4 crews the index is 0 or 1. With one crew
        // the index is 0, and with none the indexing throws.
        var randomUserCrew = userCrews[Random.Range(0, userCrews.Count/2)];
        var skillLevel1 = randomUserCrew.skilllvl1;
        var skillLevel2 = randomUserCrew.skilllvl2;
        var skillLevel3 = randomUserCrew.skilllvl3;
        var skillLevel4 = randomUserCrew.skilllvl4;
        var skillLevel5 = randomUserCrew.skilllvl5;
        var xp = 0;

        return new UserCrew(
        userCrew.id, -1, userCrew.id,
        randomUserCrew.level, 0, 1,
        userCrew.name, (int)userCrew.side, userCrew.eliteSkillId,
        userCrew.skillId1, userCrew.skillId2, userCrew.skillId3, userCrew.skillId4, userCrew.skillId5,
        skillLevel1, skillLevel2, skillLevel3, skillLevel4, skillLevel5, xp);
    }
}
