/*
 * Runs the multiplayer flow, from matchmaking through the battle to sending the results. It
 * connects to Photon and asks FightService for a server room. It then joins or creates the Photon
 * room named after that room's id, polls the server until the room is full or the wait runs out,
 * and starts the battle. During the battle it handles players leaving and rejoining, reconnects
 * this client, exchanges final unit and user results, and reports them. Static fields such as
 * receivedRoom, roomID, BattleResults and the flags, plus the tracked coroutine handles, hold the
 * shared state. tmStart measured against GetMaxAwaitingTime times every waiting stage, and
 * PlayerPrefs keep what a later reconnect needs.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Pathfinding.Serialization.JsonFx;
using Tanks;
using Coroutine = UnityEngine.Coroutine;

public class NetworkMenu : Photon.MonoBehaviour
{
  /// <summary>
  /// PlayerPrefs key prefixes. Each use appends the current user's id, so two accounts on one
  /// device keep separate values. ReconnectToBattleIfNeeded reads the mode, type and
  /// disconnect-time keys back.
  /// </summary>
  public const string PREFS_DISCONNECT_TIME = "multi_battle_disconnect_time";
  public const string PREFS_LAST_ROOM = "multi_last_room_name";
  public const string PREFS_LAST_ROOM_ID = "multi_last_room_id";
  public const string PREFS_GAME_MODE = "multi_game_mode";
  public const string PREFS_GAME_MULTIPLAYER_TYPE = "multi_game_type";
  public const string PREFS_PLAYER_COUNT = "multi_player_count";
  public const string PREFS_PLAYER_SIDE = "multi_player_side";
  public const string PREFS_PLAYER_PHOTON_ID = "multi_player_photon_id";
  public const string PREFS_SPAWNED_SELF_UNITS = "multi_player_spawned_units";
  public const string PREFS_SELECTED_UNITS = "multi_player_selected_units";
  public const string PREFS_SCENE_NAME = "multi_scene_name";

  /// <summary>
  /// Checked by the result-exchange loop before it calls SendEndGame. PrepareNetworkGame resets it
  /// for each new search.
  /// </summary>
  public bool gameEndSent = false;
  public static NetworkMenu instance;
  public string roomName = "myRoom";
  /// <summary>
  /// Realtime start of the current waiting window. MatchMaking, GetRoomState, PreparePhotonRoom and
  /// the entry methods reset it, and the loops compare the time elapsed since then with
  /// GetMaxAwaitingTime.
  /// </summary>
  public static float tmStart = 0;
  /// <summary>
  /// Rebuilt on every SetPlayerCustomProperties call, so it only ever holds the one key being sent,
  /// or null.
  /// </summary>
  private ExitGames.Client.Photon.Hashtable prop = new ExitGames.Client.Photon.Hashtable();
  /// <summary>
  /// Set only on the master client once the room is full. Five seconds later PreparePhotonRoom
  /// clears it and sends StartBattle(roomID).
  /// </summary>
  public bool preStartBattle = false;
  /// <summary>
  /// Server-side room id. Server replies set it, and so does the "id" custom property of the Photon
  /// room.
  /// </summary>
  public static int roomID = 0;
  /// <summary>
  /// Power tolerance, 15% of squad power, used by the state polls. CreateOrFindGame declares a
  /// local of the same name, so it does not set this field.
  /// </summary>
  public static int deltaPower = 0;
  /// <summary>
  /// Set true at the end of OnDisconnectedFromPhoton. The lobby-wait loops stop early when it is
  /// true, and each entry point sets it back to false.
  /// </summary>
  public static bool disconnectedFromPhoton = false;
  public static bool startExchangeResults = false;
  public static bool iConnectAfterEndGame = false;
  public static bool receiveSelfResultAfterEndGame = false;
  /// <summary>
  /// Latest room reply from the server. CreateOrFindGame nulls it, and MatchMaking, GetRoomState
  /// and CreateRoomForDuel wait until it is filled again.
  /// </summary>
  public static GameRoom receivedRoom;
  /// <summary>
  /// Retries counted by TryRNDGameAgain. The fifth retry (count 5 &gt; 4) stops the retries.
  /// </summary>
  private int tryRNDGameCount;
  /// <summary>
  /// Join or create failures counted by TryCreateOrJoinRoomAgain. After more than five, it asks the
  /// server for the room state instead and resets the count.
  /// </summary>
  private int tryCreateOrJoinRoomCount;
  /// <summary>
  /// Callback from InitPhotonRoom. RNDGameError runs it after a non-ERRNET error, and
  /// TryRNDGameAgain chooses its final branch by whether it is set.
  /// </summary>
  public Action callbackExt;

  /// <summary>
  /// Longest wait in seconds for each battle type. Types not listed, such as AsynchronousPvP, fall
  /// back to the None entry of 25 seconds.
  /// </summary>
  public static readonly Dictionary<BattleType, float> maxAwaitingTime = new Dictionary<BattleType, float>
  {
    { BattleType.Duel, 120f },
    { BattleType.Tournament, 60f },
    { BattleType.DeathMatch, 45f },
    { BattleType.None, 25f }
  };

  public static bool NEW_BOT_MODE = true;
  public static int oldRoomId = 0;
  public static bool tryReconnectInBattle = false;
  public static bool onLoginReconnect = false;
  /// <summary>
  /// Pauses play while a rejoining player catches up. WaitForRemotePlayerReceiveBattleInfo clears
  /// it after at most 4 seconds of Photon time.
  /// </summary>
  public static bool pauseOnPlayerConnect = false;
  /// <summary>
  /// Read only in the duel branch of MatchMaking, where it ends the wait for a friend. It is reset
  /// after that loop.
  /// </summary>
  public static bool cancelSearch = false;
  /// <summary>
  /// Photon #PID user ids of players who joined after the battle ended. Ids are added only once.
  /// </summary>
  public static List<int> playersConnectedAfterEndGame = new List<int>();
  public static bool UseTankSpawner = false;
  /// <summary>
  /// One entry per participant: humans, bots and the current user. It is cleared when a Photon room
  /// is joined or created, filled by ReloadUsersResult, and read by every result-exchange and send
  /// step.
  /// </summary>
  public static List<UserBattleResult> BattleResults = new List<UserBattleResult>();
  /// <summary>
  /// Ends the loop in WaitForExchangeResultsAndReceiveEndGame once it is true.
  /// </summary>
  public static bool allResultsSended = false;
  /// <summary>
  /// Time.time at which the master saw the room full. ReconnectToBattleIfNeeded also stores the
  /// saved disconnect time here and uses it as a "battle in progress" test (&gt; 0).
  /// </summary>
  public float startBattleTime;
  private int trySendResultsAgainCount;

  public event Action onRoomChanged;
  public event Action onTimeout;


  /// <summary>
  /// Set once every unit result has been exchanged, so that the results are sent only once.
  /// </summary>
  public bool trySendResult;
  /// <summary>
  /// True while the exchange coroutine runs. StartExchangeResults refuses to start a second one,
  /// and disconnect handling switches to result-exchange rules while it is set.
  /// </summary>
  public bool waitForExchangeResults;
  private string strAddResult;
  private string currentUserResultStr;
  /// <summary>
  /// Handles kept so that StopCoroutines can stop these loops. They are not nulled after stopping.
  /// </summary>
  private Coroutine getRoomState;
  private Coroutine enterRoom;
  private Coroutine matchMaking;
  private Coroutine photonPrepare;
  private Coroutine waitForlobby;

  /// <summary>
  /// The last instance to awake becomes the static instance. A fixed view id gives this object the
  /// same PhotonView id on every client that runs this code.
  /// </summary>
  private void Awake()
  {
    instance = this;
    photonView.viewID = 500;
  }

  /// <summary>
  /// Stops every tracked search coroutine and leaves the Photon room. The ERRBATTLENOROOM handler
  /// calls it before RestartSearch starts a fresh MatchMaking.
  /// </summary>
  public void StopCoroutines()
  {
    UnityEngine.Debug.Log("StopCoroutines");
    if (waitForlobby != null) StopCoroutine(waitForlobby);
    if (getRoomState != null) StopCoroutine(getRoomState);
    if (matchMaking != null) StopCoroutine(matchMaking);
    if (photonPrepare != null) StopCoroutine(photonPrepare);
    if (enterRoom != null) StopCoroutine(enterRoom);
    if (PhotonNetwork.room != null)
    {
      PhotonNetwork.LeaveRoom();
    }
  }

  /// <summary>
  /// Does nothing while inside a Photon room. A new connection is made only when the peer is
  /// freshly created and the mode is Multi, but the player name is set on every other call.
  /// </summary>
  public void ConnectToPhoton()
  {
    if (PhotonNetwork.room != null) return;
    UnityEngine.Debug.Log("Connect To Photon!");
    PhotonNetwork.automaticallySyncScene = false;
    PhotonNetwork.UsePrefabCache = false;
    PhotonNetwork.PrefabCache.Clear();
    PhotonNetwork.autoJoinLobby = true;
    UseTankSpawner = true;
    if (PhotonNetwork.connectionStateDetailed == PeerState.PeerCreated && Heap.GameMode == _GameMode.Multi)
    {
      // The stored value is the UTC day of the month. For example, stored 5 and today 6 clears the
      // preferred region once and stores 6. The same day number in a later month counts as the
      // same day.
      int PINGDay = UnityEngine.PlayerPrefs.GetInt("ping_on_change_day", 0);
      int today = System.DateTime.UtcNow.Day;

      if (PINGDay != today)
      {
        PhotonNetwork.OverrideBestCloudServer(CloudRegionCode.none);
        UnityEngine.PlayerPrefs.SetInt("ping_on_change_day", today);
      }
      PhotonNetwork.ConnectToBestCloudServer(Heap.version);
      disconnectedFromPhoton = false;
      UnityEngine.Debug.Log("CONNECT TO PHOTON");
      this.OnConnectedToPhoton();
    }
    // Sets the Photon nickname that other clients show, for example in the "has left the game"
    // popup.
    PhotonNetwork.playerName = Query.instance.CurrentUser.name;
  }

  /// <summary>
  /// Entry point for random matchmaking. It records the start time, connects, starts the lobby
  /// wait, then resets per-battle state and asks the server for a room. Any current Photon room is
  /// dropped first.
  /// </summary>
  public void InitPhotonRoom(Action callback = null)
  {
    if (PhotonNetwork.room != null) PhotonNetwork.Disconnect();
    tmStart = UnityEngine.Time.realtimeSinceStartup;
    if (Heap.ENABLE_RECONNECT)
    {
      // With reconnect enabled, a player's networked objects are kept in the room when that player
      // drops, so they survive a rejoin.
      PhotonNetwork.autoCleanUpPlayerObjects = false;
    }
    callbackExt = callback;
    ConnectToPhoton();
    CheckPhoton();
    PrepareNetworkGame();
  }

  /// <summary>
  /// Returns at once when already in a room or in the lobby. Otherwise it reconnects if fully
  /// disconnected and starts WaitForLobby, overwriting any earlier handle.
  /// </summary>
  public void CheckPhoton()
  {
    UnityEngine.Debug.Log("Check Photon!");
    if (PhotonNetwork.networkingPeer.State == PeerState.Joined ||
      PhotonNetwork.networkingPeer.State == PeerState.JoinedLobby)
    {
      return;
    }
    disconnectedFromPhoton = false;
    if (PhotonNetwork.networkingPeer.State == PeerState.Disconnected &&
        !PhotonNetwork.connected)
    {
      ConnectToPhoton();
    }
    if (PhotonNetwork.networkingPeer.State != PeerState.JoinedLobby)
    {
      waitForlobby = StartCoroutine(WaitForLobby());
    }
  }

  /// <summary>
  /// Photon callback. Stopping WaitForLobby here means its timeout branch, which would report a
  /// disconnect, never runs.
  /// </summary>
  public void OnJoinedLobby()
  {
    UnityEngine.Debug.Log("Joined Lobby");
    if (waitForlobby != null) StopCoroutine(waitForlobby);
  }

  /// <summary>
  /// Polls once a second for up to 40 tries, about 40 seconds. A disconnect flag ends it sooner.
  /// The result is reported as connected only if the lobby was reached.
  /// </summary>
  IEnumerator WaitForLobby()
  {
    int tryLobbyCount = 0;
    if (PhotonNetwork.networkingPeer.State == PeerState.PeerCreated)
      ConnectToPhoton();
    while (!disconnectedFromPhoton && tryLobbyCount < 40 && PhotonNetwork.networkingPeer.State != PeerState.JoinedLobby)
    {
      tryLobbyCount++;
      yield return new UnityEngine.WaitForSeconds(1);
    }
    if (PhotonNetwork.networkingPeer.State == PeerState.JoinedLobby)
    {
      OnConnectedToPhoton();
    }
    else
    {
      OnDisconnectedFromPhoton();
    }
  }

  /// <summary>
  /// Builds a comma list of the hangar ids of the selected units, skipping empty slots, and resets
  /// every per-battle flag and list. It saves the list for reconnect and then requests a room. For
  /// selections [12, 0, 7] whose hangar units have ids 12 and 7, the saved string is "12,7".
  /// </summary>
  private void PrepareNetworkGame()
  {
    var selectedUnitsString = string.Empty;
    int i = 0;
    foreach (int selectedUnitId in Heap.selectedUnits)
    {
      if (selectedUnitId != 0)
      {
        var selectedUnit = Query.instance.GetHangarUnitByID(selectedUnitId);
        // i counts appended entries only, so the first kept unit gets no leading comma even when
        // slot 0 is empty.
        selectedUnitsString += i++ == 0 ? string.Empty : ",";
        selectedUnitsString += selectedUnit.id;
      }
    }
    AnaliticsManager.EnterPVP(
     Query.instance.CurrentUser.level,
     false,
     Heap.currentBattleType
    );

    Heap.bots.Clear();
    Heap.enemyUnits.Clear();
    pauseOnPlayerConnect = false;
    tryReconnectInBattle = false;
    onLoginReconnect = false;
    allResultsSended = false;
    waitForExchangeResults = false;
    playersConnectedAfterEndGame.Clear();
    iConnectAfterEndGame = false;
    receiveSelfResultAfterEndGame = false;
    startExchangeResults = false;
    Heap.battleWithBot = false;
    gameEndSent = false;
    tryRNDGameCount = 0;

    UnityEngine.PlayerPrefs.SetString(PREFS_SELECTED_UNITS + Query.instance.CurrentUser.id, selectedUnitsString);
    UnityEngine.PlayerPrefs.SetInt(PREFS_SPAWNED_SELF_UNITS + Query.instance.CurrentUser.id, 0);
    CreateOrFindGame();
  }

  /// <summary>
  /// Maps the battle type to a server mission type and a power tolerance: DeathMatch 30%,
  /// AsynchronousPvP 15%, Duel 25%. For example, a Duel with squad power 1000 asks with a tolerance
  /// of 250. Other types send MissionType.None with tolerance 0.
  /// </summary>
  public void CreateOrFindGame()
  {
    tryCreateOrJoinRoomCount = 0;
    receivedRoom = null;
    var deltaPower = 0;
    MissionType gameType = MissionType.None;

    switch (Heap.currentBattleType)
    {
      case BattleType.DeathMatch:
        gameType = MissionType.PvPDeathmatch2x2;
        deltaPower = (int)(Heap.selectedSquadTotalPower * (0.3f));
        break;
      case BattleType.AsynchronousPvP:
        gameType = MissionType.AsynchronousPvP;
        deltaPower = (int)(Heap.selectedSquadTotalPower * (0.15f));
        break;
      case BattleType.Duel:
        gameType = MissionType.PvPDeathmatch;
        deltaPower = (int)(Heap.selectedSquadTotalPower * (0.25f));
        break;
      case BattleType.Tournament:
        gameType = MissionType.PvPBaseVsBase;
        deltaPower = (int)(Heap.selectedSquadTotalPower * (0.4f));
        // Tournament leaves the method here, so no room is requested and no matchmaking starts.
        return;
    }

    // The reply arrives at OnRNDGameReceive, or at RNDGameError on failure. MatchMaking starts
    // straight away and waits for receivedRoom to be filled by that reply.
    FightService.Instance.GetRoom(
     (int)gameType,
     Heap.selectedSquadTotalPower,
     deltaPower,
     Heap.selectedUnits,
     null,
     (Action<GameRoom>)this.OnRNDGameReceive,
     (Action<RequestResult>)this.RNDGameError
    );
    matchMaking = StartCoroutine(MatchMaking());
    tmStart = UnityEngine.Time.realtimeSinceStartup;
  }

  /// <summary>
  /// Coroutine for hosting a duel. It prepares result slots, starts the normal search, waits once a
  /// second with no time limit for the server room, reports its id through the callback and then
  /// polls the room state.
  /// </summary>
  public IEnumerator CreateRoomForDuel(Action<int> roomId)
  {
    Heap.currentBattleType = BattleType.Duel;
    Heap.GameMode = _GameMode.Multi;
    Heap.CreateResultUsers(Heap.playerCount);
    Heap.FillCurrentUserResult(Heap.side, false);

    InitPhotonRoom(null);

    while (receivedRoom == null)
    {
      UnityEngine.Debug.Log("Waiting room");
      yield return new UnityEngine.WaitForSeconds(1f);
    }
    roomId(receivedRoom.id);
    getRoomState = StartCoroutine(GetRoomState());
  }

  /// <summary>
  /// Starts matchmaking after the server already holds a team, as ReadyToBattle's success path
  /// does.
  /// </summary>
  public void FindOpponents()
  {
    ConnectToPhoton();
    CheckPhoton();
    matchMaking = StartCoroutine(MatchMaking());
  }

  /// <summary>
  /// Registers the squad and an optional ally with the server. On success the reply is handled as a
  /// room reply and the opponent search starts. Errors are only logged.
  /// </summary>
  public void ReadyToBattle(int power, MissionType type, int allyId = 0)
  {
    UnityEngine.Debug.Log("power = " + power);
    FightService.Instance.TeamPrepare(
     (int)type,
     power,
     allyId,
     Heap.selectedUnits,
     null,
     (RequestResult result) =>
       {
         this.OnGameReceive(result);
         this.FindOpponents();
       },
     (err) =>
       {
         UnityEngine.Debug.Log(err.ErrorKey);
       }
    );
  }

  /// <summary>
  /// Stores the server room. If the current user is not among its players, only receivedRoom and
  /// roomID change. Otherwise it saves side, player count, room name and map for a later reconnect,
  /// publishes player properties, and notifies listeners.
  /// </summary>
  public void OnRNDGameReceive(GameRoom roomParam)
  {
    receivedRoom = roomParam;
    roomID = roomParam.id;
    UnityEngine.Debug.Log("RECEIVED: map : " + roomParam.mapName + " / type : " + roomParam.type + " (" + roomParam.players.Count +
      "/" + roomParam.maxPlayers + ") / Room#" + roomParam.id + " / " + roomParam.power);
    var me = roomParam.players.FirstOrDefault(a => a.userProfile.id == Query.instance.CurrentUser.id);
    if (me == null) return;

    UnityEngine.Debug.Log(me.side);
    Heap.currentResultUser.user.Side = me.side;
    Heap.side = me.side;
    Heap.playerCount = roomParam.maxPlayers;
    roomName = "Battle#" + roomParam.id;
    UnityEngine.PlayerPrefs.SetString(PREFS_LAST_ROOM + Query.instance.CurrentUser.id, roomName);
    UnityEngine.PlayerPrefs.SetInt(PREFS_LAST_ROOM_ID + Query.instance.CurrentUser.id, roomParam.id);
    UnityEngine.PlayerPrefs.SetInt(PREFS_PLAYER_SIDE + Query.instance.CurrentUser.id, (int)Heap.side);
    UnityEngine.PlayerPrefs.SetInt(PREFS_PLAYER_COUNT + Query.instance.CurrentUser.id, Heap.playerCount);
    UnityEngine.PlayerPrefs.SetString(PREFS_SCENE_NAME + Query.instance.CurrentUser.id, roomParam.mapName);

    // Platform index is the user's position among players of their own side. For example,
    // same-side players [u5, me] give 1.
    Heap.currPlatform = roomParam.players.FindAll(us => us.side == Heap.side).FindIndex(
      pl => pl.userProfile.id == Query.instance.CurrentUser.id);
    Heap.currentMapName = roomParam.mapName;

    // While waiting for players, the result list is rebuilt with only this user's own entry.
    if (Heap.awaitingPlayers)
    {
      Heap.CreateResultUsers(1);
      Heap.FillCurrentUserResult(Heap.side, false);
    }

    SetPlayerProperties();

    // A four-player DeathMatch reply builds the bot data. CreateBotNew does nothing if enemy units
    // already exist.
    if (Heap.currentBattleType == BattleType.DeathMatch && roomParam.players.Count == 4)
    {
      instance.CreateBotNew();
    }

    OnRoomChanged();

    // Already sitting in the matching Photon room, so nothing more is needed.
    if (RoomExist(roomName) &&
       PhotonNetwork.room != null &&
       PhotonNetwork.room.name == roomName &&
       ExistPlayerInRoom()) return;

    if (PhotonNetwork.room != null)
      return;

    // Remembered so that CreateOrJoinRoom can leave and kill this room if a reply with a different
    // id arrives later.
    oldRoomId = roomParam.id;
  }

  bool ExistPlayerInRoom()
  {
    return PhotonNetwork.playerList.Contains(PhotonNetwork.player);
  }

  /// <summary>
  /// Shows the localized server error. ERRNET drops back to the login menu. Any other error runs
  /// the callback given to InitPhotonRoom, if there is one.
  /// </summary>
  public void RNDGameError(RequestResult error)
  {
    UnityEngine.Debug.Log("error receive game : " + error.ErrorKey);
    DialogScreen.ShowInfo(
     Localization.Get(error.ErrorKey),
     string.Empty,
     "OK",
       () =>
       {
         if (error.ErrorKey == "ERRNET")
         {
           Heap.GameMode = _GameMode.none;
           Heap.LoadLoginMenu();
         }
         else if (callbackExt != null) callbackExt();
       },
       null
    );
  }

  /// <summary>
  /// Waits up to 40 × 0.5 s = 20 s for the lobby. Then, if still on the waiting menu, it requests a
  /// new room, up to four retries. When the retries are used up it reports a disconnect if a
  /// callback exists, otherwise it calls OnConnectedToPhoton.
  /// </summary>
  IEnumerator TryRNDGameAgain()
  {
    UnityEngine.Debug.Log("Try RND Game Again");
    int tryLobbyCount = 0;
    while (!disconnectedFromPhoton && tryLobbyCount < 40 && PhotonNetwork.networkingPeer.State != PeerState.JoinedLobby)
    {
      tryLobbyCount++;
      UnityEngine.Debug.Log("Try join lobby=" + tryLobbyCount);
      yield return new UnityEngine.WaitForSeconds(0.5f);
    }
    if (PhotonNetwork.networkingPeer.State == PeerState.JoinedLobby && Heap.menu == _Menu.NetworkAwait)
    {
      tryRNDGameCount++;
      if (tryRNDGameCount > 4)
      {
        if (callbackExt != null)
        {
          OnDisconnectedFromPhoton();
        }
        else
        {
          OnConnectedToPhoton();
        }
      }
      else
        CreateOrFindGame();
    }
    else
    {
      OnDisconnectedFromPhoton();
    }
  }

  /// <summary>
  /// After a 3-second pause and the arrival of a room, it asks the server for the room state every
  /// 5 seconds while the room is open and the window lasts. Replies go through OnGameReceive, which
  /// refreshes receivedRoom, so a room the server has closed ends the loop.
  /// </summary>
  private IEnumerator GetRoomState()
  {
    UnityEngine.Debug.Log("Check server!");
    tmStart = UnityEngine.Time.realtimeSinceStartup;

    yield return new UnityEngine.WaitForSeconds(3f);

    deltaPower = (int)(Heap.selectedSquadTotalPower * (0.15f));
    while (receivedRoom == null)
    {
      UnityEngine.Debug.Log("Waiting room");
      yield return new UnityEngine.WaitForSeconds(1f);
    }
    while (receivedRoom.open && UnityEngine.Time.realtimeSinceStartup - tmStart <= GetMaxAwaitingTime())
    {
      FightService.Instance.GetRoomState(
        roomID,
        deltaPower,
        null,
        instance.OnGameReceive,
        (err) =>
        {
          // The server no longer knows the room. The Photon room is hidden and closed, every
          // search coroutine (this one too) is stopped, and the search restarts from the lobby.
          if (err.ErrorKey == "ERRBATTLENOROOM")
          {
            if (PhotonNetwork.room != null)
            {
              PhotonNetwork.room.open = false;
              PhotonNetwork.room.visible = false;
            }
            StopCoroutines();
            StartCoroutine(RestartSearch());
          }
          UnityEngine.Debug.Log(err.ErrorKey);
        }
      );
      yield return new UnityEngine.WaitForSeconds(5f);
    }

    // Reaching the limit raises onTimeout. Leaving the loop earlier means the server closed the
    // room, so the Photon side is prepared for the start.
    if (UnityEngine.Time.realtimeSinceStartup - tmStart >= GetMaxAwaitingTime())
      OnTimeout();
    else
    {
      PhotonPrepare();
    }
  }

  public void PhotonPrepare()
  {
    photonPrepare = StartCoroutine(PreparePhotonRoom());
  }

  /// <summary>
  /// Waits, with no time limit, until the client is back in the lobby. receivedRoom is not reset,
  /// so MatchMaking skips its first wait if a room is still stored.
  /// </summary>
  public IEnumerator RestartSearch()
  {
    while (PhotonNetwork.networkingPeer.State != PeerState.JoinedLobby)
    {
      yield return new UnityEngine.WaitForSeconds(1f);
    }
    matchMaking = StartCoroutine(MatchMaking());
  }

  /// <summary>
  /// Waits with no time limit for a server room. A Duel host joins its own room at once. Every 3
  /// seconds a client outside any Photon room asks the server for a suitable room (a Duel client
  /// just waits, unless cancelled), and a full Photon room ends the search.
  /// </summary>
  IEnumerator MatchMaking()
  {
    tmStart = UnityEngine.Time.realtimeSinceStartup;
    bool notExit = true;

    while (receivedRoom == null)
    {
      UnityEngine.Debug.Log("waiting for room...");
      yield return new UnityEngine.WaitForSeconds(1f);
    }

    if (Heap.currentBattleType == BattleType.Duel)
    {
      CreateOrJoinRoom(receivedRoom);
      UnityEngine.Debug.Log("room created");
    }

    while (notExit && UnityEngine.Time.realtimeSinceStartup - tmStart <= GetMaxAwaitingTime())
    {
      if (PhotonNetwork.room == null)
      {
        if (Heap.currentBattleType == BattleType.Duel)
        {
          if (Heap.isDev) UnityEngine.Debug.Log("Waiting friend");
          if (cancelSearch)
          {
            break;
          }
        }
        else
        {
          UnityEngine.Debug.Log("Find others");
          FightService.Instance.FindProperRoom(
            Heap.currentBattleType, Heap.selectedSquadTotalPower, Query.instance.CurrentUser.Tier, Query.instance.CurrentUser.id, Query.instance.CurrentUser.clan_id);
        }
      }
      else if (PhotonNetwork.room.playerCount == PhotonNetwork.room.maxPlayers)
      {
        notExit = false;
      }

      yield return new UnityEngine.WaitForSeconds(3f);
    }
    cancelSearch = false;
    // Success needs both a Photon room and the full-room exit. A cancelled duel, a timeout, or a
    // room that is still not full all raise onTimeout.
    if (PhotonNetwork.room != null && !notExit)
    {
      // The server id travels with the Photon room as the "id" property set in CreateOrJoinRoom,
      // so every member reads the same id.
      roomID = (int)PhotonNetwork.room.customProperties["id"];
      getRoomState = StartCoroutine(GetRoomState());
    }
    else
    {
      OnTimeout();
    }
  }

  void OnReceivedRoomListUpdate()
  {
    if (Heap.isDev) UnityEngine.Debug.Log("Get Room's list!");
  }

  /// <summary>
  /// Stops the state polling and restarts the window if the server room is already full. It then
  /// polls every 3 seconds. The master starts the pre-start countdown when the Photon room holds
  /// playerCount players, or, in DeathMatch, two fewer, since two seats go to bots (2 humans in a
  /// 4-seat match). The loop only ends when the window runs out, and then raises onTimeout.
  /// </summary>
  private IEnumerator PreparePhotonRoom()
  {
    if (getRoomState != null)
      StopCoroutine(getRoomState);
    if (receivedRoom.players.Count == receivedRoom.maxPlayers)
    {
      tmStart = UnityEngine.Time.realtimeSinceStartup;
    }
    UnityEngine.Debug.Log("Connecting people!");

    ReloadUsersResult();

    while (UnityEngine.Time.realtimeSinceStartup - tmStart <= GetMaxAwaitingTime())
    {
      if (PhotonNetwork.connected && PhotonNetwork.networkingPeer.State == PeerState.Joined)
      {
        if (PhotonNetwork.isMasterClient && !preStartBattle &&
          (PhotonNetwork.room.playerCount == Heap.playerCount ||
            (Heap.currentBattleType == BattleType.DeathMatch && PhotonNetwork.room.playerCount + 2 == Heap.playerCount)))
        {
          UnityEngine.Debug.Log("full room");
          startBattleTime = UnityEngine.Time.time;
          preStartBattle = true;

          // Asynchronous PvP also registers the battle start with the opponent's id, which is the
          // first listed player who is not this user.
          if (Heap.currentBattleType == BattleType.AsynchronousPvP)
          {
            FightService.Instance.StartBattle(Heap.selectedUnits,
              receivedRoom.players.Find(p => p.userProfile.id != Query.instance.CurrentUser.id).userProfile.id, 0, null,
              (requestResult) =>
              {
                if (Heap.isDev) UnityEngine.Debug.Log(Localization.Get(requestResult.ErrorKey));
              },
              (err) =>
              {
                if (Heap.isDev) UnityEngine.Debug.Log(Localization.Get(err.ErrorKey));
              }
            );
            AnaliticsManager.ArenaBattleStart(Query.instance.CurrentUser.level,
              Heap.selectedSquadTotalPower);
          }
        }
        // Runs on every pass while joined, on every client, not only the master.
        TodoService.Instance.ProcessTodoStepAndSend(TodoService.TodoStepType.PlayPvP);
      }
      // Uses scaled game time. Only the master ever sets preStartBattle, so only the master sends
      // the start for roomID.
      if (preStartBattle && UnityEngine.Time.time >= (startBattleTime + 5))
      {
        preStartBattle = false;

        FightService.Instance.StartBattle(roomID);
      }
      yield return new UnityEngine.WaitForSeconds(3f);
    }
    OnTimeout();
  }

  /// <summary>
  /// Asks the server to turn the current room into a game against bots. On success it rebuilds the
  /// results, creates the bots, puts the user on side A, starts the bot deathmatch, and hides the
  /// Photon room from listings. On error the Photon room is left.
  /// </summary>
  public void StartDeathmatchWithBot()
  {
    AnaliticsManager.StartPVPWithBot();
    FightService.Instance.StartSyncPvPGame(
      true,
      roomID,
      null,
      (result) =>
      {
        UnityEngine.Debug.Log(result.Data);
        // The bot room's reply is taken as OnRNDGameReceive takes a waiting room's: the user's own result anew (joining
        // the Photon room emptied BattleResults) and the bots made of the listed players with a side.
        Heap.CreateResultUsers(1);
        Heap.FillCurrentUserResult(Heap.side, false);
        ReloadUsersResult();
        // ReloadUsersResult above still read the previous receivedRoom. CreateBotNew below reads
        // this parsed one.
        receivedRoom = JsonHelper.JsonTo<GameRoom>(result.Data);
        CreateBotNew();
        var me = receivedRoom.players.FirstOrDefault(a => a.userProfile.id == Query.instance.CurrentUser.id);
        UnityEngine.Debug.Log("Real player has left, change to bot");
        me.side = _PlayerSide.SideA;
        Heap.battleWithBot = true;
        FightService.Instance.StartDeathMatchWithBot(receivedRoom.id);
        PhotonNetwork.room.visible = false;
      },
      (err) =>
      {
        UnityEngine.Debug.Log(err.ErrorKey);
        PhotonNetwork.LeaveRoom();
      }
    );
  }

  /// <summary>
  /// Only replies with the "OK" key are handled. The master renames the Photon room and tags it
  /// with the server id so that later joiners and MatchMaking read it. A reply with players then
  /// goes through the same path as a random-room reply.
  /// </summary>
  public void OnGameReceive(RequestResult requestResult)
  {
    if (requestResult.ErrorKey == "OK")
    {
      UnityEngine.Debug.Log(requestResult.Data);
      GameRoom room = JsonHelper.JsonTo<GameRoom>(requestResult.Data);
      receivedRoom = room;
      roomID = room.id;
      if (PhotonNetwork.room != null && PhotonNetwork.isMasterClient)
      {
        NetworkInterface.Instance.SendRoomId(roomID);
        PhotonNetwork.room.customProperties["id"] = roomID;
        PhotonNetwork.room.name = "Battle#" + roomID;
      }
      if (room.players.Count > 0)
      {
        OnRNDGameReceive(room);
      }
    }
  }

  /// <summary>
  /// Falls back to the None entry when the current battle type has no entry. For example,
  /// AsynchronousPvP waits 25 seconds.
  /// </summary>
  public static float GetMaxAwaitingTime()
  {
    float time;
    return maxAwaitingTime.TryGetValue(Heap.currentBattleType, out time) ? time : maxAwaitingTime[BattleType.None];
  }

  /// <summary>
  /// Photon callback. Only on the waiting menu during a bot battle does it tell the server that the
  /// user left without a result, and then retry the random search.
  /// </summary>
  public void OnLeftRoom()
  {
    if (Heap.menu == _Menu.NetworkAwait && Heap.battleWithBot)
    {
      UnityEngine.Debug.Log("try create new game");
      FightService.Instance.LeaveRoom(
        roomID,
        false,
        string.Empty,
        () =>
        {
          StartCoroutine(TryRNDGameAgain());
        },
        null,
        null
      );
    }
  }

  /// <summary>
  /// Reports a room without players as an "ERR" error. A room whose id differs from the remembered
  /// one makes the client leave and ask the server to kill the old room. It returns if the client
  /// is already in the room named roomName or is not among the players. Otherwise it starts
  /// EnterRoom.
  /// </summary>
  public void CreateOrJoinRoom(GameRoom roomParam)
  {
    if (roomParam.players.Count == 0)
    {
      var error = new RequestResult();
      error.Data = string.Empty;
      error.ErrorKey = "ERR";
      RNDGameError(error);
      return;
    };

    if (oldRoomId != 0 && roomParam.id != oldRoomId)
    {
      PhotonNetwork.LeaveRoom();
      FightService.Instance.KillRoom(oldRoomId, null, null, null);
    }

    if (PhotonNetwork.room != null && PhotonNetwork.room.name == roomName)
    {
      UnityEngine.Debug.Log(PhotonNetwork.room.name + " players=" + PhotonNetwork.room.playerCount);
      return;
    };

    var me = roomParam.players.FirstOrDefault(a => a.userProfile.id == Query.instance.CurrentUser.id);

    if (me == null) return;

    enterRoom = StartCoroutine(EnterRoom());
  }

  /// <summary>
  /// Joins a room whose id is already known. It sets the name, starts the state polling, connects,
  /// and starts EnterRoom, which waits for the lobby before joining.
  /// </summary>
  public void JoinPrivateRoom(int roomId)
  {
    roomName = "Battle#" + roomId;
    roomID = roomId;
    Heap.enemyUnits.Clear();
    tmStart = UnityEngine.Time.realtimeSinceStartup;
    getRoomState = StartCoroutine(GetRoomState());
    ConnectToPhoton();
    CheckPhoton();
    enterRoom = StartCoroutine(EnterRoom());
  }

  /// <summary>
  /// Waits in 2-second steps until connected to the master server and inside the lobby, where
  /// joining by name is possible. It then waits until roomName has a "Battle#" name, which the
  /// default "myRoom" never has.
  /// </summary>
  IEnumerator EnterRoom()
  {
    while (!PhotonNetwork.connectedAndReady || PhotonNetwork.networkingPeer.server != ServerConnection.MasterServer || PhotonNetwork.networkingPeer.State != PeerState.JoinedLobby)
    {
      yield return new UnityEngine.WaitForSeconds(2f);
    }
    while (!roomName.StartsWith("Battle#"))
    {
      yield return new UnityEngine.WaitForSeconds(1f);
    }
    UnityEngine.Debug.Log("JoinRoomName=" + roomName);
    // Retries each second while JoinOrCreateRoom returns false, that is, while the request could
    // not be sent. Only Duel rooms are hidden from the lobby list.
    while (!CreateOrJoinRoom(roomName, true, receivedRoom.maxPlayers, Heap.currentBattleType != BattleType.Duel))
    {
      yield return new UnityEngine.WaitForSeconds(1f);
    }
  }

  /// <summary>
  /// Joins the named room or creates it with the server room's data as custom properties. The
  /// listed keys are also published in lobby listings. maxp must fit a byte (0–255), or
  /// Convert.ToByte throws.
  /// </summary>
  bool CreateOrJoinRoom(string name, bool isOpen, int maxp, bool visible = true)
  {
    var roomOptions = new RoomOptions();
    roomOptions.isOpen = isOpen;
    roomOptions.isVisible = visible;
    roomOptions.maxPlayers = System.Convert.ToByte(maxp);

    roomOptions.customRoomPropertiesForLobby =
    new string[] { "id", "power", "tier", "clan1", "rating", "type", "timestamp" };

    int myTier = Query.instance.CurrentUser.Tier;
    // Clan of the first player in the server list, or 0 when that player has none.
    int clanRoom = receivedRoom.players[0].userProfile.clan != null ? receivedRoom.players[0].userProfile.clan.id : 0;

    roomOptions.customRoomProperties = new ExitGames.Client.Photon.Hashtable()
    {
      { "id", receivedRoom.id },
      { "power", receivedRoom.power },
      { "tier", myTier },
      { "clan1", clanRoom},
      { "rating", Query.instance.CurrentUser.rating },
      { "type", (int)receivedRoom.type },
      { "timestamp", PhotonNetwork.ServerTimestamp }
    };

    RoomInfo foundedRoom = PhotonNetwork.GetRoomList().FirstOrDefault(room => room.name == name);

    // A full room of the same name is only logged. The join or create still goes ahead.
    if (foundedRoom != null)
      if (foundedRoom.playerCount == maxp)
        UnityEngine.Debug.Log("Old room found, need to recreate");

    return PhotonNetwork.JoinOrCreateRoom(name, roomOptions, TypedLobby.Default);
  }

  /// <summary>
  /// Publishes this player's data as Photon properties, one key per call, so other clients can
  /// build result entries (see ReloadUsersResult). Side is the bare key "#A" or "#B". Units go
  /// under consecutive "#T0", "#T1"... and power-ups under "#PU0", "#PU1"...
  /// </summary>
  public void SetPlayerProperties()
  {
    // Empty key and value make SetPlayerCustomProperties send a null table instead of a key.
    SetPlayerCustomProperties(string.Empty, string.Empty);
    var mySide = "#A";
    if (Heap.side == _PlayerSide.SideB)
    {
      mySide = "#B";
    }
    var myUser = Query.instance.CurrentUser;
    SetPlayerCustomProperties("#PID", myUser.id);
    SetPlayerCustomProperties(mySide, "SIDE " + mySide);
    SetPlayerCustomProperties("#LVL", myUser.level);
    SetPlayerCustomProperties("#PLATFORM", Heap.currPlatform);
    SetPlayerCustomProperties("#POWER", Heap.selectedSquadTotalPower);

    SetPlayerCustomProperties("#CLANNAME", Query.instance.clan == null ? string.Empty : Query.instance.clan.name);
    SetPlayerCustomProperties("#CLANLVL", Query.instance.clan == null ? 0 : Query.instance.clan.level);
    SetPlayerCustomProperties("#BATTLES", myUser.synPVP);

    // With no unit selection, neither units nor power-ups are published.
    if (Heap.selectedUnits == null) return;

    {
      int i = 0;
      foreach (int unitId in Heap.selectedUnits)
      {
        // Empty slots are skipped without advancing i. For example, [3, 0, 9] gives #T0 for unit 3
        // and #T1 for unit 9.
        if (unitId == 0)
          continue;
        var unit = Query.instance.GetHangarUnitByID(unitId);
        string unitParams = "{\"i\":" + unit.unit.id + ",\"h\":" + unit.GetHp() + ",\"m\":" + unit.GetBaseMaxHp() + "}";
        SetPlayerCustomProperties("#T" + i, unitParams);
        i++;
      }
    }

    {
      int i = 0;
      Heap.currentResultUser.totalPowerUps.Clear();
      foreach (var item in Heap.selectedPowerUps)
      {
        // Each power-up stack is capped at 4. For example, item 15 with 7 in stock is published as
        // "15,4" and recorded with amount 4 in the user's own result.
        int amount = UnityEngine.Mathf.Min(item.amount, 4);
        Heap.currentResultUser.totalPowerUps.Add(new UserItem(item.userId, item.id, item.itemId, amount));
        string powerUpsParam = item.itemId + "," + amount;
        SetPlayerCustomProperties("#PU" + i, powerUpsParam);
        i++;
      }
    }
  }

  /// <summary>
  /// Photon callback. It retries the join or create after a 3-second pause.
  /// </summary>
  public void OnPhotonCreateRoomFailed()
  {
    UnityEngine.Debug.Log("error Create Photon Room");
    StartCoroutine(TryCreateOrJoinRoomAgain());
  }

  /// <summary>
  /// The creator sets the seat count from playerCount and starts with an empty result list.
  /// </summary>
  public void OnCreatedRoom()
  {
    UnityEngine.Debug.Log("OnCreatedRoom=" + roomName);
    PhotonNetwork.room.maxPlayers = Heap.playerCount;
    BattleResults.Clear();
  }

  /// <summary>
  /// Behaviour depends on where the join failed. In battle it is treated as a lost connection.
  /// While waiting it is retried. On a login reconnect the battle is reported as ended and the
  /// saved disconnect time is cleared.
  /// </summary>
  public void OnPhotonJoinRoomFailed()
  {
    if (Heap.menu == _Menu.Battle)
    {
      UnityEngine.Debug.Log("BATTLE RECONNECT: error join room");
      PhotonNetwork.Disconnect();
      OnDisconnectedFromPhoton();
    }
    else if (Heap.menu == _Menu.NetworkAwait)
    {
      UnityEngine.Debug.Log("NETWORK AWAITING: error join room");
      StartCoroutine(TryCreateOrJoinRoomAgain());
    }
    else if (Heap.reconnectedPlay)
    {
      UnityEngine.Debug.Log("ONLOGIN BATTLE RECONNECT: error join room, not exist");
      string msg = Localization.Get("reconnect.BATTLE_STATUS_ENDED");
      DialogScreen.Show(msg, null, () =>
      {
        SetPrefsBattleEnded();
        MainScreen.instance.ShowMain();
      });
    }
  }

  /// <summary>
  /// A zero disconnect time makes ReconnectToBattleIfNeeded skip any reconnect at the next login.
  /// </summary>
  private static void SetPrefsBattleEnded()
  {
    UnityEngine.PlayerPrefs.SetFloat(PREFS_DISCONNECT_TIME + Query.instance.CurrentUser.id, 0);
  }

  /// <summary>
  /// After 3 seconds it checks the connection. Then, still on the waiting menu, it retries
  /// CreateOrJoinRoom, or, after more than five retries, asks the server for the room state. An
  /// error from that request is treated as a disconnect.
  /// </summary>
  private IEnumerator TryCreateOrJoinRoomAgain()
  {
    UnityEngine.Debug.Log("NETWORK AWAITING: Try to Create Or Join Room Again");
    yield return new UnityEngine.WaitForSeconds(3f);
    CheckPhoton();
    if (Heap.menu == _Menu.NetworkAwait)
    {
      tryCreateOrJoinRoomCount++;
      if (tryCreateOrJoinRoomCount > 5)
      {
        deltaPower = (int)(Heap.selectedSquadTotalPower * (0.15f));
        FightService.Instance.GetRoomState(
                    roomID,
                    deltaPower,
                    null,
                    instance.OnGameReceive,
                    (err) =>
                    {
                      UnityEngine.Debug.Log(err.ErrorKey);
                      instance.OnDisconnectedFromPhoton();
                    }
                );
        tryCreateOrJoinRoomCount = 0;
      }
      else CreateOrJoinRoom(receivedRoom);
    }
  }

  /// <summary>
  /// Photon callback. It clears the results, reads the server id from the room, closes the room to
  /// newcomers once full, and saves the Photon player id while waiting. On a login reconnect into a
  /// battle it loads the battle map.
  /// </summary>
  public void OnJoinedRoom()
  {
    UnityEngine.Debug.Log("On Joined Room");
    BattleResults.Clear();
    roomID = (int)(PhotonNetwork.room.customProperties["id"]);
    UnityEngine.Debug.Log("roomId = " + roomID);

    if (PhotonNetwork.room.playerCount == PhotonNetwork.room.maxPlayers)
      PhotonNetwork.room.open = false;

    if (Heap.menu == _Menu.NetworkAwait)
    {
      UnityEngine.PlayerPrefs.SetInt(PREFS_PLAYER_PHOTON_ID + Query.instance.CurrentUser.id, PhotonNetwork.player.ID);
    }

    if (Heap.menu == _Menu.Battle && Heap.ENABLE_RECONNECT && tryReconnectInBattle)
    {
      UnityEngine.Debug.Log("BATTLE RECONNET: joined room time: " + PhotonNetwork.time);
      tryReconnectInBattle = false;
      if (onLoginReconnect)
      {
        ScenesLoader.instance.Load(Heap.currentMapName);
      }
    }
  }

  /// <summary>
  /// The empty-empty pair is the clear marker. Because of &amp;&amp;, param is cast to string only
  /// when key is empty, so other keys can carry ints.
  /// </summary>
  public void SetPlayerCustomProperties(string key, object param)
  {
    if (key == string.Empty && (string)param == string.Empty)
    {
      prop = null;
    }
    else
    {
      prop = new ExitGames.Client.Photon.Hashtable() { { key, param } };
    }
    PhotonNetwork.SetPlayerCustomProperties(prop);
  }

  public void OnConnectedToPhoton()
  {
  }


  /// <summary>
  /// Photon callback. The battle branch runs only on the first disconnect. During result exchange
  /// before sending, the battle counts as lost if unit results are missing. Otherwise, with
  /// reconnect enabled, the scene is cleaned and a reconnect is offered. Without reconnect, the
  /// battle is lost and the client returns to the main screen.
  /// </summary>
  public void OnDisconnectedFromPhoton()
  {
    tryReconnectInBattle = false;

    if (Heap.menu == _Menu.NetworkAwait)
    {
    }
    else if (Heap.menu == _Menu.Battle && Heap.GameMode == _GameMode.Multi)
    {
      if (!disconnectedFromPhoton)
        if (waitForExchangeResults)
        {
          if (!trySendResult)
          {
            if (AllUnitsExchangedResults())
            {
            }
            else
            {
              RTMModel.gameEndStatus = GameEndStatus.Lose;
              GameControl.gameState = _GameState.Ended;
              allResultsSended = true;
              Query.instance.Disconnected("ERRNET");
            }
          }
        }
        else if (Heap.ENABLE_RECONNECT)
        {
          CleanInstantiatedObjects();
          GameControl.gameState = _GameState.Idle;
          pauseOnPlayerConnect = true;
          DialogScreen.Show("Error connect, Try reconnect?", Localization.Get("ACTION"), reconnect, () =>
          {
            Query.instance.DisconnectedPhoton();
            Heap.LoadLoginMenu();
          });
        }
        else
        {
          RTMModel.gameEndStatus = GameEndStatus.Lose;
          GameControl.gameState = _GameState.Ended;
          DialogScreen.ShowInfo(Localization.Get("ERRNET_PHOTON"), string.Empty, "OK", () =>
          {
            Heap.ReturnToMainScreen();
          });
        }
    }

    // While still waiting for players, the server is told that this user left the room.
    if (Heap.awaitingPlayers)
    {
      FightService.Instance.LeaveRoom(
        roomID,
        Heap.GameStarted,
        string.Empty,
        null,
        null,
        null
      );
    }

    // Set last, so lobby-wait loops stop and a second call skips the battle branch above.
    disconnectedFromPhoton = true;
    UnityEngine.Debug.Log("Disconnected from Photon.");
  }

  /// <summary>
  /// Reconnects only in Multi mode. The dialog in OnDisconnectedFromPhoton and
  /// ReconnectToBattleIfNeeded call it.
  /// </summary>
  public void reconnect()
  {
    if (Heap.GameMode == _GameMode.Multi)
      StartCoroutine(Reconnect());
  }

  /// <summary>
  /// Sends forced-exit results for disconnected users one at a time. The trySend flag allows only
  /// one request in flight. Each user is removed on success or on error, so the list always drains,
  /// and then the normal results are sent. For two users it makes two LeaveRoom calls in turn, then
  /// calls SendResults. It empties the caller's list.
  /// </summary>
  IEnumerator SendResultsOnDisconnectedUsers(List<UserBattleResult> disconnectedUsers)
  {
    bool trySend = false;
    while (disconnectedUsers.Count > 0)
    {
      if (!trySend && disconnectedUsers.Count > 0)
      {
        trySend = true;
        var user = disconnectedUsers[0];
        string state = PrepareAndSaveSingleResult(user.user.ID);
        FightService.Instance.LeaveRoom(
          roomID,
          true,
          state,
          null,
          (result) =>
          {
            UnityEngine.Debug.Log("SUCCESS SEND LEAVE GAME DISCONNECTED USER " + user.user.ID);
            trySend = false;

            disconnectedUsers.Remove(user);
          },
          (requestResult) =>
          {
            UnityEngine.Debug.Log("ERROR SEND LEAVE GAME DISCONNECTED USER " + user.user.ID + "(" + requestResult.ErrorKey + ")");
            trySend = false;

            disconnectedUsers.Remove(user);
          }
        );
      }
      yield return null;
    }

    SendResults();
  }

  /// <summary>
  /// Builds a JSON array of the results of real users who are still present: ID above 0, not a bot,
  /// not force-exited, not disconnected. For example, users 4, -1 (a bot) and 9 (disconnected) give
  /// an array with 4 only. It then applies the current user's own completed result.
  /// </summary>
  public void SendResults()
  {
    string forSendStrOfAllUsers = "[";
    int j = 0;
    foreach (var user in BattleResults)
    {
      if (user.user.ID > 0 && !user.gameStatus.ForceExit && !user.user.IsBot && !user.gameStatus.Disconnected)
      {
        forSendStrOfAllUsers += j == 0 ? string.Empty : ",";
        forSendStrOfAllUsers += "{" + Query.instance.AddUserToResult(user) + Query.instance.AddUnitsToResult(user) + "}";
        j++;
      }
    }

    forSendStrOfAllUsers += "]";
    strAddResult = forSendStrOfAllUsers;
    currentUserResultStr = Query.instance.CompleteBattleResult(Heap.currentResultUser);
    trySendResultsAgainCount = 3;

    if (Heap.isDev) UnityEngine.Debug.Log("b0=" + forSendStrOfAllUsers);
    ApplyResultsAndShowGameEndScreen(forSendStrOfAllUsers);
  }

  /// <summary>
  /// Sends the current user's own forced-defeat result to the server while leaving a bot battle,
  /// and reports through the callback whether the server accepted it.
  /// </summary>
  public void SendResultsOnForceExitWithBot(Action<bool> callbackForceExit)
  {
    string singleResult = PrepareAndSaveSingleResult(Query.instance.CurrentUser.id);
    FightService.Instance.LeaveRoom(
      roomID,
      true,
      singleResult,
      null,
      (result) =>
      {
        UnityEngine.Debug.Log("WITH BOT: single result ok");
        callbackForceExit.Invoke(true);
      },
      (err) =>
      {
        callbackForceExit.Invoke(false);
      }
    );
  }

  /// <summary>
  /// Applies the current user's result locally as the outcome of a forced exit.
  /// </summary>
  public void ApplyResultsByTechnicalDefeat()
  {
    string result = Query.instance.CompleteBattleResult(Heap.currentResultUser);
    UnityEngine.Debug.Log("ApplyResultsByTechnicalDefeat()");
    UnityEngine.Debug.Log(result);
    Query.instance.ApplyCompleteBattleResult(result, null, true, 0, 0, 0);
  }

  /// <summary>
  /// Applies the current user's result string prepared in SendResults, leaves the Photon room 2
  /// seconds later, and switches the game status.
  /// </summary>
  public void ApplyResultsAndShowGameEndScreen(string json)
  {
    string sendJson = "{\"o\":\"" + json.Replace("'", "#") + "\"}";
    Query.instance.ApplyCompleteBattleResult(currentUserResultStr, null, true, 0, 0, 0);

    if (PhotonNetwork.room != null)
      instance.DelayedLeaveRoom();
    RTMModel.switchGameStatus(true);
  }

  /// <summary>
  /// Used when reconnect is disabled. It records a forced-exit loss for the player who left.
  /// </summary>
  public void OthersSendLeaveGame(int userId)
  {
    UnityEngine.Debug.Log("send single result complete");
    PrepareAndSaveSingleResult(userId);
  }

  /// <summary>
  /// Either outcome of a single-user send re-checks the end of the game, but only while the game is
  /// running.
  /// </summary>
  void OnSendSingleUserComplete()
  {
    UnityEngine.Debug.Log("send single result complete");
    if (GameControl.gameState == _GameState.Started)
      RTMModel.CheckEndGame(false);
  }

  void OnSendSingleUserError(RequestResult requestResult)
  {
    UnityEngine.Debug.Log("error send single result, check force exit :" + requestResult.ErrorKey);
    if (GameControl.gameState == _GameState.Started)
      RTMModel.CheckEndGame(false);
  }

  /// <summary>
  /// Starts the exchange coroutine at most once. waitForExchangeResults stays set until
  /// PrepareNetworkGame resets it.
  /// </summary>
  public void StartExchangeResults()
  {
    if (!trySendResult && !waitForExchangeResults)
    {
      waitForExchangeResults = true;
      StartCoroutine(WaitForExchangeResultsAndReceiveEndGame());
      return;
    }
  }
  /// <summary>
  /// Reports the outcome as 0 for Lose, 1 for Win or 2 for Tie, with any other status sent as 0.
  /// The game status is switched whether the server call succeeds or fails.
  /// </summary>
  public void SwitchToGameEnd()
  {
    int i = 0;
    switch (RTMModel.gameEndStatus)
    {
      case GameEndStatus.Lose: i = 0; break;
      case GameEndStatus.Win: i = 1; break;
      case GameEndStatus.Tie: i = 2; break;
      default: i = 0; break;
    }
    FightService.Instance.EndGame(roomID, i, RTMModel.GetPointsCount(true),
      null,
      (rq) =>
      {
        UnityEngine.Debug.Log("roomId = " + roomID);
        UnityEngine.Debug.Log(rq.ErrorKey);
        RTMModel.switchGameStatus(true);
      },
      (rq) =>
      {
        UnityEngine.Debug.Log(rq.ErrorKey);
        RTMModel.switchGameStatus(true);
      }
    );
  }

  /// <summary>
  /// Polls every 0.5 s until every result is sent. The master first makes sure every present human
  /// confirmed the final control points. Then, once the send and receive times have passed, it
  /// counts users who are finished, exchanges user results, sends final unit results once, and
  /// finishes through forced results for disconnected users or SwitchToGameEnd.
  /// </summary>
  IEnumerator WaitForExchangeResultsAndReceiveEndGame()
  {
    // Start of the 10-second grace period for end-game notices.
    float timeStamp = UnityEngine.Time.timeSinceLevelLoad;

    //Show temp results
    RTMModel.LoseResultUserClear();
    RTMModel.CalculateResultExpMoney();

    while (!allResultsSended)
    {

      // EXCHANGE  ALLIES UNITS RESULTS GAME MASTER SENDS RESULTS OF BOT UNITS
      bool proceed = true;
      if (PhotonNetwork.isMasterClient)
      {
        foreach (var userBattleResult in BattleResults)
        {
          // A present human without a control-point confirmation holds back the rest of the step,
          // and the points are sent again.
          if (!userBattleResult.gameStatus.ForceExit && !userBattleResult.gameStatus.Disconnected &&
            !userBattleResult.user.IsBot && userBattleResult.user.ID > 0 && PhotonNetwork.room != null &&
            !NetworkInterface.usersSendedConfirmControlPoints.Contains(userBattleResult.user.ID))
            proceed = false;
        }
        if (!proceed)
          NetworkInterface.Instance.SendFinalTeamPointsWithConfirm(RTMModel.sideAPoints, RTMModel.sideBPoints);
      }

      if (proceed && UnityEngine.Time.time > NetworkInterface.Instance.lastResultSendedTime
          && UnityEngine.Time.time > NetworkInterface.Instance.lastResultReceivedTime)
      {
        UnityEngine.Debug.Log("time of last transfer result > 5 sec");

        if (!instance.gameEndSent)
        {
          NetworkInterface.Instance.SendEndGame();
        }
        int usersEndGameCount = 0;
        foreach (var user in BattleResults)
        {
          // For example, if the coroutine started at 30 s, then from 40 s on every user without an
          // end-game notice is marked disconnected and counted as finished.
          if (!user.gameStatus.EndGameReceive && timeStamp + 10 < UnityEngine.Time.timeSinceLevelLoad)
          {
            user.gameStatus.Disconnected = true;
          }
          if (PhotonNetwork.room == null || user.gameStatus.ForceExit || user.gameStatus.Disconnected || user.gameStatus.EndGameReceive)
          {
            usersEndGameCount++;
          }
        }

        if (!Heap.currentResultUser.gameStatus.ForceExit && !allResultsSended && !trySendResult)
        {
          // Any of these lets it proceed: everyone counted finished, the room gone, or at least as
          // many finished as the Photon room still holds.
          if (usersEndGameCount == Heap.playerCount || PhotonNetwork.room == null
              || usersEndGameCount >= PhotonNetwork.room.playerCount)
          {
            if (AllUsersExchangedResults())
            {
              if (!startExchangeResults)
              {
                // Sent once, guarded by startExchangeResults. The master also sends results for
                // bot units, which are towers with a negative userID.
                foreach (Tank tank in RTMModel.myTanks)
                {
                  if (tank.tower != null)
                  {
                    tank.tower.vn.SendResultUnitFinal();
                  }
                }
                if (PhotonNetwork.isMasterClient)
                {
                  foreach (Tank tank in RTMModel.allyTanks)
                  {
                    if (tank.tower != null && tank.tower.userID < 0)
                    {
                      tank.tower.vn.SendResultUnitFinal();
                    }
                  }
                  foreach (Tank tank in RTMModel.enemyTanks)
                  {
                    if (tank.tower != null && tank.tower.userID < 0)
                    {
                      tank.tower.vn.SendResultUnitFinal();
                    }
                  }
                }
                startExchangeResults = true;
              }
              if (AllUnitsExchangedResults())
              {
                // EXCHANGE PACKETS
                UnityEngine.Debug.Log("all units Exchanged Results");
                trySendResult = true;

                // SEND DISCONNECTED
                List<UserBattleResult> disconnectedUsers = new List<UserBattleResult>();
                foreach (var userBattleResult in BattleResults)
                {
                  if (userBattleResult.gameStatus.Disconnected && userBattleResult.user.ID > 0)
                  {
                    disconnectedUsers.Add(userBattleResult);
                  }
                }
                if (disconnectedUsers.Count > 0)
                {
                  // ALL- EXCHANGED - DO CALC
                  RTMModel.CalculateResultExpMoney();
                  StartCoroutine(SendResultsOnDisconnectedUsers(disconnectedUsers));
                }
                else
                {
                  SwitchToGameEnd();
                }
              }
            }
          }
        }
      }

      yield return new UnityEngine.WaitForSeconds(0.5f);
    }
  }

  /// <summary>
  /// One-shot variant without waiting. It sends final unit results, sends forced results for
  /// disconnected users if every unit has already exchanged, recalculates rewards, and reports the
  /// outcome. Only on success does it also broadcast the end of the game.
  /// </summary>
  public void ExchangeResultsAndReceiveEndGame()
  {

    // EXCHANGE ALLY UNITS RESULTS
    foreach (Tank tank in RTMModel.myTanks)
    {
      if (tank.tower != null)
      {
        tank.tower.vn.SendResultUnitFinal();
      }
    }
    // EXCHANGE ALLIES UNITS RESULTS GAME MASTER SENDS RESULTS OF BOT UNITS
    if (PhotonNetwork.isMasterClient)
    {
      foreach (Tank tank in RTMModel.allyTanks)
      {
        if (tank.tower != null && tank.tower.userID < 0)
        {
          tank.tower.vn.SendResultUnitFinal();
        }
      }
      foreach (Tank tank in RTMModel.enemyTanks)
      {
        if (tank.tower != null && tank.tower.userID < 0)
        {
          tank.tower.vn.SendResultUnitFinal();
        }
      }
    }
    // EXCHANGE PACKETS

    if (AllUnitsExchangedResults())
    {
      // SEND DISCONNECTED
      List<UserBattleResult> disconnectedUsers = new List<UserBattleResult>();
      foreach (var userBattleResult in BattleResults)
      {
        if (userBattleResult.gameStatus.Disconnected && userBattleResult.user.ID > 0)
        {
          disconnectedUsers.Add(userBattleResult);
        }
      }
      if (disconnectedUsers.Count > 0)
      {
        // ALL- EXCHANGED - DO CALC
        RTMModel.CalculateResultExpMoney();
        StartCoroutine(SendResultsOnDisconnectedUsers(disconnectedUsers));
      }
    }
    //Show temp results
    RTMModel.LoseResultUserClear();
    RTMModel.CalculateResultExpMoney();


    int i = 0;
    switch (RTMModel.gameEndStatus)
    {
      case GameEndStatus.Lose: i = 0; break;
      case GameEndStatus.Win: i = 1; break;
      case GameEndStatus.Tie: i = 2; break;
      default: i = 0; break;
    }
    FightService.Instance.EndGame(roomID, i, RTMModel.GetPointsCount(true),
      null,
      (rq) =>
      {
        NetworkInterface.Instance.SendEndGame();
        RTMModel.switchGameStatus(true);
      },
      (rq) =>
      {
        UnityEngine.Debug.Log(rq.ErrorKey);
        RTMModel.switchGameStatus(true);
      });
  }
  /// <summary>
  /// Serializes the first result with this user id as a one-element array and saves it. A real user
  /// (ID &gt; 0) is first marked force-exited with a loss and zero rewards. Bot entries are
  /// serialized unchanged. An unknown id saves "[]" under id 0.
  /// </summary>
  public string PrepareAndSaveSingleResult(int userId)
  {
    string forSendStr = "[";

    int id = 0;

    foreach (var user in BattleResults)
    {
      if (user.user.ID == userId)
      {
        id = user.user.ID;
        if (user.user.ID > 0)
        {
          user.gameStatus.ForceExit = true;
          user.gameStatus.VictoryStatus = GameEndStatus.Lose;
          user.reward.Exp = 0;
          user.reward.Money = 0;
          user.reward.Rating = 0;
        }
        forSendStr += "{" + Query.instance.AddUserToResult(user) + Query.instance.AddUnitsToResult(user) + "}";
        break;
      }
    }
    forSendStr += "]";
    NetworkInterface.Instance.SaveSingleUserResult(id, forSendStr);

    return forSendStr;
  }

  /// <summary>
  /// Without a room there is nobody to wait for, so it returns true. Otherwise every unit of every
  /// user still present, bots included, must have exchanged its result.
  /// </summary>
  public bool AllUnitsExchangedResults()
  {
    bool exchanged = true;

    if (PhotonNetwork.room == null) return true;

    foreach (var userBattleResult in BattleResults)
    {
      if (userBattleResult.gameStatus.ForceExit || userBattleResult.gameStatus.Disconnected)
        continue;
      foreach (var unitBattleResult in userBattleResult.units)
      {
        if (!unitBattleResult.exchangedResult)
          exchanged = false;
      }
    }

    return exchanged;
  }

  /// <summary>
  /// Checks only real, present, non-bot users. If any is missing, it (re)sends this user's final
  /// results and marks them exchanged when the event was raised, but still returns false for this
  /// pass.
  /// </summary>
  public bool AllUsersExchangedResults()
  {
    bool allExchanged = true;
    foreach (var userBattleResult in BattleResults)
    {
      if (userBattleResult.gameStatus.ForceExit || userBattleResult.gameStatus.Disconnected || userBattleResult.user.IsBot || userBattleResult.user.ID <= 0)
        continue;
      if (!userBattleResult.exchangedResults)
      {
        allExchanged = false;
      }
    }
    if (!allExchanged)
    {
      if (SendOthersResult(true))
      {
        Heap.currentResultUser.exchangedResults = true;
      }
      return false;
    }

    return allExchanged;
  }

  /// <summary>
  /// Restores the last room id and name from PlayerPrefs and connects. It waits up to 40 × 0.5 s =
  /// 20 s for the lobby, then joins the room by name if the lobby lists it. OnJoinedRoom or
  /// OnPhotonJoinRoomFailed continue from there. A missing room or a timeout ends the reconnect.
  /// </summary>
  private IEnumerator Reconnect()
  {
    Heap.menu = _Menu.Battle;
    UnityEngine.Debug.Log("BATTLE RECONNECT: connect to photon");
    ActionScreen.Show(Localization.Get("reconnect.TRY_RECONNECT_TO_BATTLE"), string.Empty, string.Empty);

    roomID = UnityEngine.PlayerPrefs.GetInt(PREFS_LAST_ROOM_ID + Query.instance.CurrentUser.id, 0);
    // Without a saved name, the name is built from the saved id, such as "Battle#" followed by
    // that id.
    roomName = UnityEngine.PlayerPrefs.GetString(PREFS_LAST_ROOM + Query.instance.CurrentUser.id, "Battle#" + roomID);

    ConnectToPhoton();
    tryReconnectInBattle = true;
    int tryLobbyCount = 0;
    // Cleared after connecting so that the lobby loop below is not cut short by an earlier
    // disconnect.
    disconnectedFromPhoton = false;
    while (!disconnectedFromPhoton && tryLobbyCount < 40 && PhotonNetwork.networkingPeer.State != PeerState.JoinedLobby)
    {
      tryLobbyCount++;
      UnityEngine.Debug.Log("BATTLE RECONNECT: wait join lobby " + tryLobbyCount);
      yield return new UnityEngine.WaitForSeconds(0.5f);
    }
    ActionScreen.Hide();
    if (PhotonNetwork.networkingPeer.State == PeerState.JoinedLobby)
    {
      if (!RoomExist(roomName))
      {
        UnityEngine.Debug.Log("BATTLE RECONNECT: room not exist " + roomName);
        DialogScreen.Show(Localization.Get("reconnect.BATTLE_STATUS_ENDED"), null, () =>
        {
          if (onLoginReconnect)
          {
            SetPrefsBattleEnded();
            MainScreen.instance.ShowMain();
          }
          else
          {
            SetPrefsBattleEnded();
            Query.instance.DisconnectedPhoton();
            Heap.LoadLoginMenu();
          }
        });
      }
      else
      {
        UnityEngine.Debug.Log("BATTLE RECONNECT: try join room " + roomName);
        Heap.reconnectedPlay = true;
        SetPlayerProperties();
        PhotonNetwork.JoinRoom(roomName);
      }
    }
    else
    {
      UnityEngine.Debug.Log("BATTLE RECONNECT: connect to photon failed on timeout");
      if (onLoginReconnect)
      {
        SetPrefsBattleEnded();
        MainScreen.instance.ShowMain();
      }
      else
      {
        PhotonNetwork.Disconnect();
        OnDisconnectedFromPhoton();
      }
    }
    yield return null;
  }

  /// <summary>
  /// Clears the battle before a reconnect: model lists, per-user unit results and selections.
  /// Active projectiles go back to the pool. Network units that were created at runtime are removed
  /// from fog of war and destroyed through Photon, and the control points are cleared.
  /// </summary>
  private void CleanInstantiatedObjects()
  {
    RTMModel.militaryBases.Clear();
    CleanRTM(RTMModel.myTanks);
    CleanRTM(RTMModel.enemyTanks);
    CleanRTM(RTMModel.allyTanks);
    CleanRTM(RTMModel.neutralTanks);
    foreach (var r in BattleResults)
    {
      r.units.Clear();
    }
    RTMModel.CleanSelected();
    RTMModel.SelectedTanks.Clear();
    var shootObjs = FindObjectsOfType<ShootObject>();
    foreach (var shootObj in shootObjs)
    {
      if (shootObj.gameObject.activeSelf)
      {
        shootObj.DisableObj();
        ObjectPoolManager.Unspawn(shootObj.transform);
      }
    }
    {
      var units = FindObjectsOfType<VehicleNetwork>();
      foreach (var u in units)
      {
        UnitTower tower = u.GetComponent<UnitTower>();
        if (tower != null && tower.runtimeInstatiated)
        {
          UnityEngine.Debug.Log("destroying " + tower.name);
          FogOfWar.RemoveRevealer(tower.transform);
          FogOfWar.RemoveAffector(tower);
          PhotonNetwork.Destroy(tower.gameObject);
        }
      }
      NetworkInterface.Instance.ClearControlPoints();
    }
  }

  /// <summary>
  /// Removes each tank's tower from fog of war before the list is emptied.
  /// </summary>
  private void CleanRTM(List<Tank> tanks)
  {
    foreach (var tank in tanks)
    {
      if (tank.tower != null)
      {
        FogOfWar.RemoveRevealer(tank.tower.transform);
        FogOfWar.RemoveAffector(tank.tower);
      }
    }
    tanks.Clear();
  }

  /// <summary>
  /// Called at login. A reconnect starts only when the saved data shows an unfinished Multi battle:
  /// a disconnect time above 0, a room name, a player count above 0, and a side other than Neutral.
  /// It then restores mode, type, side, count and map, rebuilds the result slots, and starts the
  /// reconnect, returning true.
  /// </summary>
  public bool ReconnectToBattleIfNeeded()
  {
    _GameMode mode = (_GameMode)UnityEngine.PlayerPrefs.GetInt(PREFS_GAME_MODE + Query.instance.CurrentUser.id, 0);
    startBattleTime = UnityEngine.PlayerPrefs.GetFloat(PREFS_DISCONNECT_TIME + Query.instance.CurrentUser.id, 0);
    string roomName = UnityEngine.PlayerPrefs.GetString(PREFS_LAST_ROOM + Query.instance.CurrentUser.id, string.Empty);
    int playerCount = UnityEngine.PlayerPrefs.GetInt(PREFS_PLAYER_COUNT + Query.instance.CurrentUser.id, 0);
    _PlayerSide side = (_PlayerSide)UnityEngine.PlayerPrefs.GetInt(PREFS_PLAYER_SIDE + Query.instance.CurrentUser.id, 2);
    string sceneName = UnityEngine.PlayerPrefs.GetString(PREFS_SCENE_NAME + Query.instance.CurrentUser.id, string.Empty);
    if (startBattleTime > 0 && mode == _GameMode.Multi && roomName != string.Empty && playerCount > 0 && side != _PlayerSide.Neutral)
    {
      Heap.GameMode = _GameMode.Multi;
      Heap.currentBattleType = (BattleType)UnityEngine.PlayerPrefs.GetInt(PREFS_GAME_MULTIPLAYER_TYPE + Query.instance.CurrentUser.id, 0);
      Heap.playerCount = playerCount;
      Heap.side = side;
      Heap.currentMapName = sceneName;
      onLoginReconnect = true;
      Heap.CreateResultUsers(Heap.playerCount);
      Heap.FillCurrentUserResult(Heap.side, true);
      reconnect();
      return true;
    };
    return false;
  }

  public void OnFailedToConnectToPhoton(object parameters)
  {
    UnityEngine.Debug.Log("OnFailedToConnectToPhoton. StatusCode: " + parameters);
  }
  /// <summary>
  /// Photon callback on the client that became master. In a bot battle, this client takes over the
  /// bots: their towers become local, and the AI and bot logic start again.
  /// </summary>
  public void OnMasterClientSwitched(PhotonPlayer player)
  {
    UnityEngine.Debug.Log("You Are Now Master !");
    if (Heap.battleWithBot)
    {
      SwitchBot(RTMModel.enemyTanks);
      SwitchBot(RTMModel.allyTanks);
      AI.instance.RunAI();
      AI.instance.RunBot();
      AI.CanMoveAllyAndEnemy(true);
    }
  }

  /// <summary>
  /// Only tanks with a tower that are marked as multiplayer bots are taken over. Their memory is
  /// reset, they are set to Seek, their coroutines restart, and the tower is marked as this
  /// client's own.
  /// </summary>
  void SwitchBot(List<Tank> tanks)
  {
    foreach (var tank in tanks)
    {
      if (tank.tower == null)
        continue;
      if (tank.vehicle.multiplayerBot)
      {
        tank.tower.Run();
        BuildManager.AddBotAIMemoryItems(tank.tower, 0);
        tank.vehicle.mem.mode = AI.AIBehavior.Seek;
        tank.tower.RestartCoroutinesAfterInactive();
        tank.tower.isMine = true;
      }
    }
  }

  /// <summary>
  /// Works only while waiting for players. With a server room, it adds an entry for each listed
  /// player not yet in BattleResults. Without one, it fills the existing slots from index 1 upward
  /// with the Photon properties of remote players.
  /// </summary>
  void ReloadUsersResult()
  {
    int i = 1;

    if (!Heap.awaitingPlayers)
      return;

    if (receivedRoom != null)
    {
      UnityEngine.Debug.Log("ReloadUserResult");
      foreach (var player in receivedRoom.players)
      {
        if (BattleResults.FirstOrDefault(element => element.user.ID == player.userProfile.id) != null)
        {
          continue;
        }
        int j = 0;
        var re = new UserBattleResult(string.Empty, false);
        re.user.ID = player.userProfile.id;
        re.user.Side = player.side;
        re.user.Level = player.userProfile.level;
        re.user.Name = player.userProfile.name;
        // a player whose id is below zero is a bot, as FillResultUser and VehicleNetwork tell them
        re.user.IsBot = Heap.currentBattleType == BattleType.DeathMatch && i > 1 || player.userProfile.id < 0;
        re.totalPowerUps.Clear();
        re.user.ClanName = player.userProfile.clan != null ? player.userProfile.clan.name : string.Empty;
        re.user.ClanLvl = player.userProfile.clan != null ? player.userProfile.clan.level : 0;
        foreach (UserUnit unit in player.squadUnits)
        {
          UnityEngine.Debug.Log(player.userProfile.name);

          // Units are paired with crews by position. Once crews run out, the remaining units are
          // skipped, and at most five unit results are kept.
          var crew = player.squadCrews.Count > j ? player.squadCrews[j++] : null;
          if (crew != null && re.units.Count < 5)
          {
            re.units.Add(new UnitBattleResult(unit, crew));
          }
        }
        i++;
        BattleResults.Add(re);
      }
    }
    else
    {
      foreach (var player in PhotonNetwork.playerList)
      {
        if (!player.customProperties.ContainsKey("#PID")) continue;
        if (!(player.customProperties["#PID"] is int)) continue;

        int id = (int)player.customProperties["#PID"];
        if (id != Query.instance.CurrentUser.id)
        {
          // Stops when no slot is left. For example, with two slots only one remote player is
          // filled.
          if (i >= BattleResults.Count) break;
          var re = BattleResults[i];
          re.user.ID = id;
          re.user.Side = _PlayerSide.SideA;
          if (player.customProperties.ContainsKey("#B"))
          {
            re.user.Side = _PlayerSide.SideB;
          }
          re.user.Level = GetIntProperty(player, "#LVL");
          re.user.Name = player.name;
          re.user.IsBot = false;
          re.totalPowerUps.Clear();
          // Reads #PU0, #PU1... up to the first missing index. Malformed entries are skipped, and
          // amounts are capped at 4, so "15,7" becomes item 15 with 4.
          for (int j = 0; player.customProperties.ContainsKey("#PU" + j); j++)
          {
            var powerUpEntry = player.customProperties["#PU" + j] as string;
            if (powerUpEntry == null) continue;
            var items = powerUpEntry.Split(',');
            int itemId;
            int amount;
            if (items.Length != 2 || !int.TryParse(items[0], out itemId) || !int.TryParse(items[1], out amount)) continue;
            re.totalPowerUps.Add(new UserItem(id, 0, itemId, UnityEngine.Mathf.Min(amount, 4)));
          }
          re.user.ClanName = player.customProperties["#CLANNAME"] as string;
          re.user.ClanLvl = GetIntProperty(player, "#CLANLVL");
          re.user.SyncPVPBattles = GetIntProperty(player, "#BATTLES");
          i++;
        }
      }
    }
  }

  /// <summary>
  /// A value that is not an int yields 0.
  /// </summary>
  private static int GetIntProperty(PhotonPlayer player, string key)
  {
    object value = player.customProperties[key];
    return value is int ? (int)value : 0;
  }

  /// <summary>
  /// Photon callback. While waiting, it refreshes the results. In battle with reconnect enabled, a
  /// rejoin during play pauses the game, clears the player's disconnected flag and counts the
  /// rejoin. A join after the end is recorded, and event 7 is raised to that player alone.
  /// </summary>
  public void OnPhotonPlayerConnected(PhotonPlayer player)
  {
    if (Heap.menu == _Menu.NetworkAwait)
    {
      ReloadUsersResult();
      return;
    }
    if (Heap.menu != _Menu.Battle)
    {
      return;
    }

    int ID = GetIntProperty(player, "#PID");

    if (PhotonNetwork.isMasterClient)
    {
      UnityEngine.Debug.Log("Player joined");
    }

    if (Heap.ENABLE_RECONNECT)
    {
      if (RTMModel.gameEndStatus == GameEndStatus.NoEnd)
      {
        pauseOnPlayerConnect = true;
        UnityEngine.Debug.Log("BATTLE RECONNET: player connected " + ID + " time: " + PhotonNetwork.time);
        var user = Query.instance.GetUserResultByID(ID);
        if (user != null)
        {
          user.gameStatus.Disconnected = false;
          user.statistics.ConnectAgainCount += 1;
        }
        else
        {
          UnityEngine.Debug.LogError("user ID: " + ID + " not exist in result !!!");
        }
        StartCoroutine(WaitForRemotePlayerReceiveBattleInfo(player));
      }
      else
      {
        UnityEngine.Debug.Log("BATTLE RECONNET: player connected after end battle : " + ID);
        if (!playersConnectedAfterEndGame.Contains(ID))
          playersConnectedAfterEndGame.Add(ID);
        PhotonNetwork.RaiseEvent(7, null, true, NetworkInterface.GetRaiseEventOptions(new int[] { player.ID }));
      }
    }
  }

  /// <summary>
  /// Photon callback. In battle during play, it re-checks the end of the game. With reconnect, a
  /// player who did not force-exit is marked disconnected and their units go to bot control;
  /// without reconnect, a forced-exit loss is recorded. During result exchange, the player is only
  /// marked disconnected. While waiting, the server is told and onTimeout is raised.
  /// </summary>
  public void OnPhotonPlayerDisconnected(PhotonPlayer player)
  {
    int ID = GetIntProperty(player, "#PID");

    UnityEngine.Debug.Log("player disconnect:" + player.name + " / " + Heap.menu + " / gamestarted=" + Heap.GameStarted);

    FastPopup.Show(player.name + " has left the game");


    if (Heap.menu == _Menu.Battle)
    {
      if (Heap.GameStarted && !waitForExchangeResults)
      {
        RTMModel.CheckEndGame(false);

        if (Heap.ENABLE_RECONNECT)
        {
          var user = Query.instance.GetUserResultByID(ID);
          if (user != null)
          {
            UnityEngine.Debug.Log("user force exit = " + user.gameStatus.ForceExit);
            if (!user.gameStatus.ForceExit)
            {
              user.gameStatus.Disconnected = true;
              NetworkInterface.Instance.EnableBotOnDisconnectedPlayer(player);
            }
          }
        }
        else
        {
          OthersSendLeaveGame(ID);
        }
      }
      else if (waitForExchangeResults && !trySendResult)
      {
        var user = Query.instance.GetUserResultByID(ID);
        if (user != null)
        {
          user.gameStatus.Disconnected = true;
        }
      }
      return;
    }
    if (Heap.menu == _Menu.NetworkAwait)
    {
      ReloadUsersResult();
      UnityEngine.Debug.Log("player disconnect:" + player.name);
      FightService.Instance.LeaveRoom(roomID, false,
                string.Empty, null, null, null);
      OnTimeout();

      return;
    }
  }

  /// <summary>
  /// Blocks UI input, and on every unit clears the attack and damage buffers of the rejoining user.
  /// The master also hands that user's units back from the bots and makes planes and artillery wait
  /// for stats. The pause ends when it is cleared elsewhere or after 4 seconds of Photon time.
  /// </summary>
  IEnumerator WaitForRemotePlayerReceiveBattleInfo(PhotonPlayer player)
  {
    RTMScreen.instance.BlockUITap(true);
    int userID = GetIntProperty(player, "#PID");
    UnityEngine.Debug.Log("WaitForRemotePlayerReceiveBattleInfo :" + player.name + "/" + userID);
    var netwObj = FindObjectsOfType<VehicleNetwork>();

    RTMScreen.instance.AddMessage("player connecting...");

    foreach (var unit in netwObj)
    {
      unit.ClearAttackAndDamageBuffersOfAgainConnectedUser(userID);
    }
    if (PhotonNetwork.isMasterClient)
    {
      NetworkInterface.Instance.DisableBotOnAgainConnectedUserUnits(userID, RTMModel.enemyTanks);
      NetworkInterface.Instance.DisableBotOnAgainConnectedUserUnits(userID, RTMModel.allyTanks);
      foreach (var unit in netwObj)
      {
        var ut = unit.GetComponent<UnitTower>();
        if (ut != null)
          if (ut.type == _TowerType.AirPlane || ut.type == _TowerType.ArtilleryGun)
          {
            ut.vn.waitForReceiveStatsOnConnect = true;
          }
      }
    }

    double timeToContinueGame = PhotonNetwork.time + 4;
    while (pauseOnPlayerConnect && PhotonNetwork.time < timeToContinueGame)
    {
      yield return null;
    }

    pauseOnPlayerConnect = false;
    RTMScreen.instance.BlockUITap(false);
  }

  /// <summary>
  /// Turns every player in the server room with a side other than None into a bot entry. Their
  /// squad units are converted to hangar units with shells, a crew and the room's attack and
  /// defence bonuses, and added to enemyUnits and to the bot's unit results.
  /// </summary>
  public void CreateBotUnit()
  {
    UnityEngine.Debug.Log("Create bot!");
    Heap.bots.Clear();
    Heap.enemyUnits.Clear();

    foreach (var room in receivedRoom.players)
    {
      //CREATE ENEMY UNITS
      if (room.side == _PlayerSide.None)
        continue;

      UserBattleResult ubr = new UserBattleResult(string.Empty, false);
      UserProfile userInfo = room.userProfile;
      ubr.user.Name = userInfo.name;
      ubr.user.IsBot = true;
      ubr.user.ID = userInfo.id;
      ubr.user.Side = room.side;
      ubr.platformNum = 0;
      ubr.user.Level = userInfo.level;
      ubr.user.ClanName = room.userProfile.clan != null ? room.userProfile.clan.name : string.Empty;

      UnityEngine.Debug.Log("create " + room.userProfile.name);
      foreach (UserUnit unit in room.squadUnits)
      {
        HangarUnit botUnit = Query.instance.UnitConvert(unit);
        botUnit.shell_type = Query.instance.GetCorrectShellForDefaultUnit(
          botUnit.unit, false);
        botUnit.extra_shell_type = Query.instance.GetCorrectShellForDefaultUnit(
          botUnit.unit, true);
        botUnit.crew = FightService.Instance.GetOrGenerateOpponentRandomCrew(unit.crew, Heap.opponentUserBattle);

        double time = Query.LocalTimeToServer(Query.GetTimeNow());
        botUnit.hasDamageBoost = room.hasAttackBonus;
        botUnit.hasShield = room.hasDefenceBonus;
        Heap.enemyUnits.Add(botUnit);

        ubr.units.Add(new UnitBattleResult(botUnit.unit.name, unit.id,
           botUnit.unit.maxHP, botUnit.unit.maxHP, botUnit.shell_num, unit.extra_shell_num, 0, 0, 0, 0, 0, 0, 0, 0,
           botUnit.unit.type, botUnit.unit.id, botUnit.GetJSONStats(), unit.power));
      }
      Heap.bots.Add(ubr);
    }
  }

  /// <summary>
  /// Builds bots only while enemyUnits is empty, so repeated calls do not duplicate them. Results
  /// are reloaded only when more than one player is expected.
  /// </summary>
  public void CreateBotNew()
  {
    if (Heap.enemyUnits.Count != 0) return;
    CreateBotUnit();
    if (Heap.playerCount > 1)
      ReloadUsersResult();
  }


  public enum _DestroyPhotonObjects
  {
    Normal = 0,
    ForceExit = 1
  }
  public void DestroyPhotonObjectsBeforeLoadScene(_DestroyPhotonObjects method, bool normalSend = true)
  {
    StartCoroutine(DestroyPhotonObjects(method, normalSend));
  }

  /// <summary>
  /// Destroys this player's network objects, waits 0.5 s, leaves the room, and waits 0.5 s again. A
  /// forced exit applies the defeat result when normalSend is true. Exceptions are swallowed so
  /// that the start menu always loads.
  /// </summary>
  IEnumerator DestroyPhotonObjects(_DestroyPhotonObjects method, bool normalSend)
  {
    try
    {
      if (PhotonNetwork.connected && PhotonNetwork.player.ID != -1)
        PhotonNetwork.DestroyPlayerObjects(PhotonNetwork.player);
    }
    catch (Exception) { }

    yield return new UnityEngine.WaitForSeconds(0.5f);

    if (PhotonNetwork.connected && PhotonNetwork.room != null)
    {
      PhotonNetwork.LeaveRoom();
    }

    yield return new UnityEngine.WaitForSeconds(0.5f);

    try
    {
      switch (method)
      {
        case _DestroyPhotonObjects.Normal:
          {
            break;
          }

        case _DestroyPhotonObjects.ForceExit:
          {
            if (normalSend)
              ApplyResultsByTechnicalDefeat();
            break;
          }
      }
    }
    catch (Exception) { }
    Heap.LoadStartMenu();
  }

  /// <summary>
  /// Returns true at once when no send is needed. A final send uses AddResults2 and is sent
  /// reliably. The return value is whether Photon raised the event.
  /// </summary>
  static public bool SendOthersResult(bool final = false)
  {
    if (!Heap.isMultiAndNeedSend())
      return true;

    _RoomEvent roomEvent;
    if (!final)
      roomEvent = _RoomEvent.AddResults;
    else
      roomEvent = _RoomEvent.AddResults2;

    string resultsJson = "{\"users\":[" + NetworkInterface.UserResultsToString(Heap.currentResultUser, false, final) + "]}";
    if (PhotonNetwork.RaiseEvent((byte)roomEvent, resultsJson, final, NetworkInterface.GetRaiseEventOptions()))
    {
      return true;
    }
    else
    {
      UnityEngine.Debug.LogError("cannot raise event");
    }

    return false;
  }

  /// <summary>
  /// Serializes bots in a compact form. For example, bot -3 on side 1, platform 0, level 5, named
  /// X, with units 11 and 12, gives {"i":-3,"s":1,"p":0,"l":5,"n":"X","t":[11,12]}. With no bots it
  /// returns an empty string.
  /// </summary>
  static public string BotParamsToString()
  {
    if (Heap.bots.Count == 0)
    {
      return string.Empty;
    }
    string botsJson = "[";
    int i = 0;
    foreach (var bot in Heap.bots)
    {
      botsJson += i == 0 ? string.Empty : ",";
      i++;
      botsJson += "{" +
         "\"i\":" + bot.user.ID +
         ",\"s\":" + (int)bot.user.Side +
         ",\"p\":" + bot.platformNum +
         ",\"l\":" + bot.user.Level +
         ",\"n\":" + "\"" + bot.user.Name + "\"" +
         ",\"t\":[";
      int j = 0;
      for (int u = 0; u < bot.units.Count; u++)
      {
        botsJson += bot.units[u].defaultUnitID;
        // j tracks u, so the comma is left off only after the last unit.
        botsJson += j == bot.units.Count - 1 ? string.Empty : ",";
        j++;
      }
      botsJson += "]}";
    }
    botsJson += "]";

    return botsJson;
  }

  /// <summary>
  /// Reverse of BotParamsToString. Each unit's HP, name and class come from the default unit data
  /// when it is found, and otherwise stay at their defaults.
  /// </summary>
  public List<UserBattleResult> GetBotParams(string str)
  {
    List<UserBattleResult> botResults = new List<UserBattleResult>();
    var jsonRes = new JSONObject(str);
    for (int i = 0; i < jsonRes.list.Count; i++)
    {
      var botResult = new UserBattleResult(string.Empty, false);
      var botJson = jsonRes.list[i];
      botResult.user.ID = Convert.ToInt32(botJson.GetField("i").n);
      botResult.user.Name = botJson.GetField("n").str;
      botResult.user.Side = (_PlayerSide)Convert.ToInt32(botJson.GetField("s").n);
      botResult.platformNum = Convert.ToInt32(botJson.GetField("p").n);
      botResult.user.Level = Convert.ToInt32(botJson.GetField("l").n);
      botResult.user.IsBot = true;

      JSONObject units = botJson.GetField("t");
      for (int j = 0; j < units.list.Count; j++)
      {
        var unit = new UnitBattleResult();
        unit.defaultUnitID = Convert.ToInt32(units.list[j].n);
        var defUnit = Query.instance.GetDefaultUnit(unit.defaultUnitID);
        if (defUnit != null)
        {
          unit.HP = defUnit.maxHP;
          unit.maxHP = defUnit.maxHP;
          unit.name = defUnit.name;
          unit.vehicleClass = (int)defUnit.type;
        }
        botResult.units.Add(unit);
      }
      botResults.Add(botResult);
    }
    return botResults;
  }

  /// <summary>
  /// Raises the event reliably, and only when there are bots to send.
  /// </summary>
  static public void SendBotParams()
  {
    string botParams = BotParamsToString();
    UnityEngine.Debug.Log("botCount=" + Heap.bots.Count + "  bot params : " + botParams);
    if (botParams != string.Empty)
    {
      PhotonNetwork.RaiseEvent((byte)_RoomEvent.SetBotParams, botParams, true, NetworkInterface.GetRaiseEventOptions());
    }
  }

  /// <summary>
  /// Sees only lobby listings, so it returns false whenever the client is outside the lobby.
  /// </summary>
  public bool RoomExist(string rName)
  {
    return PhotonNetwork.insideLobby && PhotonNetwork.GetRoomList().Any(room => room.name == rName);
  }

  /// <summary>
  /// Leaves the room after 2 seconds.
  /// </summary>
  public void DelayedLeaveRoom()
  {
    StartCoroutine(delayedLeaveRoom(2));
  }

  private IEnumerator delayedLeaveRoom(float sec)
  {
    yield return new UnityEngine.WaitForSeconds(sec);
    PhotonNetwork.LeaveRoom();
  }

  /// <summary>
  /// Tells the other room members, reliably, to load the scene.
  /// </summary>
  public void RaiseEventLoadScene()
  {
    PhotonNetwork.RaiseEvent((byte)_RoomEvent.LoadScene, 0, true, NetworkInterface.GetRaiseEventOptions());
  }

  public void OnGUI()
  {
    if (!Heap.isDev)
    {
      return;
    }
  }

  /// <summary>
  /// Raises onRoomChanged only when there are subscribers.
  /// </summary>
  void OnRoomChanged() {
    if (onRoomChanged != null) {
      onRoomChanged();
    }
  }

  /// <summary>
  /// Raises onTimeout only when there are subscribers. Every waiting stage ends here when its
  /// window runs out.
  /// </summary>
  void OnTimeout() {
    if (onTimeout != null) {
      onTimeout();
    }
  }


}
