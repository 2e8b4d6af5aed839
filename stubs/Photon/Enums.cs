// Stand-in for Photon PUN: the enums the game names (RPC targets, peer state, server, cloud region).

// Who runs an RPC. Buffered targets are also kept for players who join later.
public enum PhotonTargets
{
    All,
    Others,
    MasterClient,
    AllBuffered,
    OthersBuffered
}

// Where the client is in connecting, joining and leaving (PhotonNetwork.connectionStateDetailed).
public enum PeerState
{
    PeerCreated,
    ConnectingToMasterserver,
    ConnectedToMaster,
    JoinedLobby,
    Joining,
    Joined,
    Leaving,
    Disconnected
}

// The server the client is on: the master server (lobby, matchmaking) or a game server (in a room).
public enum ServerConnection
{
    MasterServer,
    GameServer
}

public enum CloudRegionCode
{
    none
}
