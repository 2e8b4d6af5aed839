// Stand-in for Photon PUN: PhotonNetwork. The "server" is this machine: connecting reaches the master
// server and its lobby, and JoinOrCreateRoom creates a room in which this client is the master client and
// the only player (rooms exist only while this client is in them, so the lobby lists none and JoinRoom of a
// named room fails). Answers arrive a frame later, as from a server, and reach the scripts as the engine's
// messages (OnConnectedToPhoton, OnJoinedLobby, OnCreatedRoom, OnJoinedRoom, OnLeftRoom, ...) sent to every
// GameObject that has a MonoBehaviour; they wait while isMessageQueueRunning is false. Nothing goes over a
// network.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

public class NetworkingPeer
{
    internal PeerState state = PeerState.PeerCreated;
    internal ServerConnection serverConnection = ServerConnection.MasterServer;

    public PeerState State
    {
        get { return state; }
    }

    public ServerConnection server
    {
        get { return serverConnection; }
    }
}

public static class PhotonNetwork
{
    public delegate void EventCallback(byte eventCode, object content, int senderId);

    internal const int MAX_VIEW_IDS = 1000;

    public static EventCallback OnEventCall;

    public static bool automaticallySyncScene;
    public static bool autoJoinLobby = true;
    public static bool autoCleanUpPlayerObjects = true;
    public static bool UsePrefabCache = true;
    public static Dictionary<string, GameObject> PrefabCache = new Dictionary<string, GameObject>();
    public static bool isMessageQueueRunning = true;

    static readonly NetworkingPeer peer = new NetworkingPeer();
    static readonly PhotonPlayer localPlayer = new PhotonPlayer(true, -1);
    static Room currentRoom;
    static int lastActorId;
    static CloudRegionCode overriddenRegion = CloudRegionCode.none;
    static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
    static readonly int clockStart = Environment.TickCount;

    public static NetworkingPeer networkingPeer
    {
        get { return peer; }
    }

    public static PeerState connectionStateDetailed
    {
        get { return peer.state; }
    }

    public static bool connected
    {
        get { return peer.state != PeerState.PeerCreated && peer.state != PeerState.Disconnected; }
    }

    public static bool connectedAndReady
    {
        get
        {
            return peer.state == PeerState.ConnectedToMaster || peer.state == PeerState.JoinedLobby
                || peer.state == PeerState.Joined;
        }
    }

    public static bool insideLobby
    {
        get { return peer.state == PeerState.JoinedLobby; }
    }

    public static Room room
    {
        get { return peer.state == PeerState.Joined ? currentRoom : null; }
    }

    public static PhotonPlayer player
    {
        get { return localPlayer; }
    }

    public static string playerName
    {
        get { return localPlayer.name; }
        set { localPlayer.name = value; }
    }

    /// <summary>
    /// True whenever the client is in a room, because it is always that room's only player. In PUN
    /// it is true only when the local player's ID matches the room's master client.
    /// </summary>
    public static bool isMasterClient
    {
        get { return room != null; }
    }

    public static PhotonPlayer[] playerList
    {
        get { return room != null ? new PhotonPlayer[] { localPlayer } : new PhotonPlayer[0]; }
    }

    /// <summary>
    /// Always empty, because no other player ever exists here. In PUN it lists every other player
    /// in the room.
    /// </summary>
    public static PhotonPlayer[] otherPlayers
    {
        get { return new PhotonPlayer[0]; }
    }

    // The server's clock in milliseconds; this machine is the server.
    public static int ServerTimestamp
    {
        get { return clockStart + (int)clock.ElapsedMilliseconds; }
    }

    public static double time
    {
        get { return (uint)ServerTimestamp / 1000.0; }
    }

    // ---- connecting ----

    public static bool OverrideBestCloudServer(CloudRegionCode region)
    {
        overriddenRegion = region;
        return true;
    }

    public static bool ConnectToBestCloudServer(string gameVersion)
    {
        // The gameVersion argument is ignored, and no region is pinged. The answer comes a frame
        // later from this machine, while PUN pings the cloud regions and connects to the fastest
        // one.
        if (peer.state != PeerState.PeerCreated && peer.state != PeerState.Disconnected)
        {
            Debug.LogWarning("ConnectToBestCloudServer() is only possible while not connected (state: " + peer.state + ").");
            return false;
        }
        peer.state = PeerState.ConnectingToMasterserver;
        peer.serverConnection = ServerConnection.MasterServer;
        PhotonHandler.Enqueue(() =>
        {
            Send("OnConnectedToPhoton");
            ArriveOnMaster();
        });
        return true;
    }

    // On the master server: joins the lobby when autoJoinLobby is set (OnJoinedLobby and the room list),
    // otherwise stays there (OnConnectedToMaster).
    static void ArriveOnMaster()
    {
        peer.serverConnection = ServerConnection.MasterServer;
        if (autoJoinLobby)
        {
            peer.state = PeerState.JoinedLobby;
            Send("OnJoinedLobby");
            Send("OnReceivedRoomListUpdate");
        }
        else
        {
            peer.state = PeerState.ConnectedToMaster;
            Send("OnConnectedToMaster");
        }
    }

    public static void Disconnect()
    {
        if (peer.state == PeerState.PeerCreated || peer.state == PeerState.Disconnected)
            return;
        bool wasInRoom = currentRoom != null;
        peer.state = PeerState.Disconnected;
        PhotonHandler.Enqueue(() =>
        {
            if (wasInRoom)
                LeftRoomCleanup();
            Send("OnDisconnectedFromPhoton");
        });
    }

    // ---- rooms ----

    public static RoomInfo[] GetRoomList()
    {
        // Rooms live only while this client, their only player, is in them: the lobby lists none.
        return new RoomInfo[0];
    }

    static bool OnMaster(string operation)
    {
        if (peer.state == PeerState.JoinedLobby || peer.state == PeerState.ConnectedToMaster)
            return true;
        Debug.LogError(operation + " is only possible on the master server (state: " + peer.state + ").");
        return false;
    }

    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        // The typedLobby argument is ignored, and a new room is always created, so OnCreatedRoom
        // comes before OnJoinedRoom every time. In PUN, a room that already has this name is
        // joined instead, and OnCreatedRoom is not sent.
        if (!OnMaster("JoinOrCreateRoom"))
            return false;
        peer.state = PeerState.Joining;
        PhotonHandler.Enqueue(() =>
        {
            if (peer.state != PeerState.Joining)
                return;
            currentRoom = new Room(roomName, roomOptions);
            currentRoom.players = 1;
            localPlayer.actorId = ++lastActorId;
            peer.serverConnection = ServerConnection.GameServer;
            peer.state = PeerState.Joined;
            Send("OnCreatedRoom");
            Send("OnJoinedRoom");
        });
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (!OnMaster("JoinRoom"))
            return false;
        peer.state = PeerState.Joining;
        PhotonHandler.Enqueue(() =>
        {
            if (peer.state != PeerState.Joining)
                return;
            // No room of that name exists on this machine: the client stays on the master server.
            peer.state = autoJoinLobby ? PeerState.JoinedLobby : PeerState.ConnectedToMaster;
            Send("OnPhotonJoinRoomFailed", new object[] { (short)32758, "Game does not exist" });
        });
        return true;
    }

    public static bool LeaveRoom()
    {
        if (peer.state != PeerState.Joined)
        {
            Debug.LogWarning("LeaveRoom() is only possible in a room (state: " + peer.state + ").");
            return false;
        }
        peer.state = PeerState.Leaving;
        PhotonHandler.Enqueue(() =>
        {
            if (peer.state != PeerState.Leaving)
                return;
            LeftRoomCleanup();
            Send("OnLeftRoom");
            peer.state = PeerState.ConnectingToMasterserver;
            PhotonHandler.Enqueue(() =>
            {
                if (peer.state == PeerState.ConnectingToMasterserver)
                    ArriveOnMaster();
            });
        });
        return true;
    }

    // The room ends with its only player: the objects instantiated in it are destroyed when
    // autoCleanUpPlayerObjects is set, and the player number returns to -1.
    static void LeftRoomCleanup()
    {
        if (autoCleanUpPlayerObjects)
        {
            foreach (PhotonView view in new List<PhotonView>(PhotonView.views.Values))
            {
                if (view != null && view.instantiatedOverNetwork)
                    DestroyInstantiated(view);
            }
        }
        currentRoom = null;
        localPlayer.actorId = -1;
    }

    public static void SetPlayerCustomProperties(Hashtable customProperties)
    {
        if (customProperties == null)
        {
            localPlayer.properties.Clear();
            return;
        }
        foreach (var pair in customProperties)
        {
            if (pair.Value == null)
                localPlayer.properties.Remove(pair.Key);
            else
                localPlayer.properties[pair.Key] = pair.Value;
        }
    }

    public static void LoadLevel(string levelName)
    {
        isMessageQueueRunning = false;
        Application.LoadLevel(levelName);
    }

    // ---- events ----

    // Delivered (a frame later, to OnEventCall) only to the players it targets: this client when
    // TargetActors names it; without TargetActors an event goes to the other players, of whom there are none.
    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
    {
        // The sendReliable argument is ignored here, because nothing is transmitted. In PUN it
        // chooses between reliable and unreliable delivery.
        if (room == null)
        {
            Debug.LogWarning("RaiseEvent(" + eventCode + ") not sent: the client is not in a room.");
            return false;
        }
        if (options != null && options.TargetActors != null && Array.IndexOf(options.TargetActors, localPlayer.ID) >= 0)
        {
            int sender = localPlayer.ID;
            PhotonHandler.Enqueue(() =>
            {
                if (room != null && OnEventCall != null)
                    OnEventCall(eventCode, eventContent, sender);
            });
        }
        return true;
    }

    // ---- instantiation ----

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
    {
        // The group argument is ignored here. In PUN it sets the interest group of the new
        // object's views.
        if (room == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". The client must be in a room.");
            return null;
        }
        return DoInstantiate(prefabName, position, rotation, data, localPlayer.ID);
    }

    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
    {
        if (!isMasterClient)
        {
            Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Only the master client can.");
            return null;
        }
        // The group argument is ignored here as well. The object gets owner 0, so its view IDs
        // start at 1.
        return DoInstantiate(prefabName, position, rotation, data, 0);
    }

    static GameObject DoInstantiate(string prefabName, Vector3 position, Quaternion rotation, object[] data, int owner)
    {
        GameObject prefab;
        if (!UsePrefabCache || !PrefabCache.TryGetValue(prefabName, out prefab) || prefab == null)
        {
            prefab = Resources.Load(prefabName, typeof(GameObject)) as GameObject;
            if (UsePrefabCache && prefab != null)
                PrefabCache[prefabName] = prefab;
        }
        if (prefab == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". It is not in a Resources folder.");
            return null;
        }
        PhotonView[] prefabViews = prefab.GetComponentsInChildren<PhotonView>(true);
        if (prefabViews.Length == 0)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". It has no PhotonView.");
            return null;
        }

        // The prefab's views carry the new IDs and data while it is copied, so the copies' Awake sees them.
        int[] ids = new int[prefabViews.Length];
        object[][] saved = new object[prefabViews.Length][];
        for (int i = 0; i < prefabViews.Length; i++)
        {
            PhotonView v = prefabViews[i];
            ids[i] = AllocateViewID(owner, ids, i);
            saved[i] = new object[] { v.viewIdField, v.ownerIdField, v.instantiationDataField };
            SetViewFields(v, ids[i], owner, data);
        }
        GameObject go;
        try
        {
            go = (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation);
        }
        finally
        {
            for (int i = 0; i < prefabViews.Length; i++)
            {
                prefabViews[i].viewIdField = (int)saved[i][0];
                prefabViews[i].ownerIdField = (int)saved[i][1];
                prefabViews[i].instantiationDataField = (object[])saved[i][2];
                prefabViews[i].instantiatedOverNetwork = false;
            }
        }

        PhotonView[] views = go.GetComponentsInChildren<PhotonView>(true);
        for (int i = 0; i < views.Length && i < ids.Length; i++)
        {
            SetViewFields(views[i], ids[i], owner, data);
            PhotonView.views[ids[i]] = views[i];
        }
        go.SendMessage("OnPhotonInstantiate", new PhotonMessageInfo(localPlayer, time, views[0]), SendMessageOptions.DontRequireReceiver);
        return go;
    }

    static void SetViewFields(PhotonView view, int id, int owner, object[] data)
    {
        view.viewIdField = id;
        view.ownerIdField = owner;
        view.instantiationDataField = data;
        view.instantiatedOverNetwork = true;
        view.creatorId = owner;
    }

    static int AllocateViewID(int owner, int[] taken, int count)
    {
        for (int n = 1; n < MAX_VIEW_IDS; n++)
        {
            int id = owner * MAX_VIEW_IDS + n;
            if (PhotonView.Find(id) != null || Array.IndexOf(taken, id, 0, count) >= 0)
                continue;
            return id;
        }
        throw new InvalidOperationException("No free viewID left for owner " + owner + ".");
    }

    // ---- destroying ----

    public static void Destroy(GameObject targetGo)
    {
        if (targetGo == null)
            return;
        PhotonView view = targetGo.GetComponent<PhotonView>();
        if (view == null || !view.instantiatedOverNetwork)
        {
            Debug.LogError("Failed to network-destroy " + targetGo.name + ": it was not instantiated over the network.");
            return;
        }
        if (room != null && !view.isMine)
        {
            Debug.LogError("Failed to network-destroy " + targetGo.name + ": only its owner or the master client can.");
            return;
        }
        DestroyInstantiated(view);
    }

    public static void DestroyPlayerObjects(PhotonPlayer targetPlayer)
    {
        if (targetPlayer == null)
            return;
        foreach (PhotonView view in new List<PhotonView>(PhotonView.views.Values))
        {
            if (view != null && view.instantiatedOverNetwork && view.creatorId == targetPlayer.ID)
                DestroyInstantiated(view);
        }
    }

    static void DestroyInstantiated(PhotonView view)
    {
        GameObject root = view.transform.root.gameObject;
        foreach (PhotonView v in root.GetComponentsInChildren<PhotonView>(true))
        {
            PhotonView registered;
            if (PhotonView.views.TryGetValue(v.viewIdField, out registered) && ReferenceEquals(registered, v))
                PhotonView.views.Remove(v.viewIdField);
        }
        UnityEngine.Object.Destroy(root);
    }

    // ---- callbacks ----

    // Sends a callback message to every GameObject that has a MonoBehaviour, as the engine's SendMessage.
    internal static void Send(string methodName, object parameter = null)
    {
        HashSet<GameObject> targets = new HashSet<GameObject>();
        // As in PUN's message sending, an object only receives the callback if it has a
        // MonoBehaviour with a method of that name. Parameters are passed as a single argument.
        foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.MonoBehaviour)))
        {
            UnityEngine.MonoBehaviour behaviour = o as UnityEngine.MonoBehaviour;
            if (behaviour != null && behaviour.gameObject != null)
                targets.Add(behaviour.gameObject);
        }
        foreach (GameObject go in targets)
        {
            if (go == null)
                continue;
            if (parameter != null)
                go.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
            else
                go.SendMessage(methodName, SendMessageOptions.DontRequireReceiver);
        }
    }
}

// Delivers the answers of the "server" once per frame, in the order they were queued; an answer queued
// while delivering waits for the next frame. Kept across scene loads.
internal sealed class PhotonHandler : UnityEngine.MonoBehaviour
{
    static PhotonHandler instance;
    static readonly List<Action> pending = new List<Action>();

    internal static void Enqueue(Action action)
    {
        pending.Add(action);
        if (instance == null)
        {
            GameObject go = new GameObject("PhotonMono");
            UnityEngine.Object.DontDestroyOnLoad(go);
            instance = go.AddComponent<PhotonHandler>();
        }
    }

    private void Update()
    {
        if (!PhotonNetwork.isMessageQueueRunning || pending.Count == 0)
            return;
        Action[] now = pending.ToArray();
        pending.Clear();
        for (int i = 0; i < now.Length; i++)
        {
            if (!PhotonNetwork.isMessageQueueRunning)
            {
                pending.InsertRange(0, new List<Action>(now).GetRange(i, now.Length - i));
                return;
            }
            try
            {
                now[i]();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
