// Stand-in for Photon PUN: players, rooms and the options used to create rooms and raise events.
using ExitGames.Client.Photon;

public class PhotonPlayer
{
    internal int actorId;
    internal string nickName = string.Empty;
    internal readonly bool isLocalPlayer;
    internal readonly Hashtable properties = new Hashtable();

    internal PhotonPlayer(bool isLocal, int actorId)
    {
        isLocalPlayer = isLocal;
        this.actorId = actorId;
    }

    // The player's number in the room (-1 while not in a room).
    public int ID
    {
        get { return actorId; }
    }

    public string name
    {
        get { return nickName; }
        set { nickName = value ?? string.Empty; }
    }

    public Hashtable customProperties
    {
        get { return properties; }
    }

    public override string ToString()
    {
        return "#" + actorId.ToString("00") + " '" + nickName + "'";
    }
}

public class RoomInfo
{
    protected string roomName;
    protected int maxPlayersField;
    protected bool openField = true;
    protected bool visibleField = true;
    protected readonly Hashtable properties = new Hashtable();
    internal int players;

    internal RoomInfo(string name)
    {
        roomName = name;
    }

    public string name
    {
        get { return roomName; }
    }

    public int playerCount
    {
        get { return players; }
    }

    public int maxPlayers
    {
        get { return maxPlayersField; }
    }

    public bool open
    {
        get { return openField; }
    }

    public bool visible
    {
        get { return visibleField; }
    }

    public Hashtable customProperties
    {
        get { return properties; }
    }
}

public class Room : RoomInfo
{
    internal Room(string name, RoomOptions options) : base(name)
    {
        if (options != null)
        {
            openField = options.isOpen;
            visibleField = options.isVisible;
            maxPlayersField = options.maxPlayers;
            if (options.customRoomProperties != null)
            {
                foreach (var pair in options.customRoomProperties)
                    properties[pair.Key] = pair.Value;
            }
        }
    }

    public new string name
    {
        get { return roomName; }
        set { roomName = value; }
    }

    public new int maxPlayers
    {
        get { return maxPlayersField; }
        set { maxPlayersField = value; }
    }

    public new bool open
    {
        get { return openField; }
        set { openField = value; }
    }

    public new bool visible
    {
        get { return visibleField; }
        set { visibleField = value; }
    }
}

public class RoomOptions
{
    public bool isOpen = true;
    public bool isVisible = true;
    public byte maxPlayers;
    public Hashtable customRoomProperties;
    public string[] customRoomPropertiesForLobby;
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

// TargetActors, when set, lists the player numbers that receive the event; otherwise every other player does.
public class RaiseEventOptions
{
    public int[] TargetActors;

    // A new set of options each time, so a caller's changes do not carry over to the next caller.
    public static RaiseEventOptions Default
    {
        get { return new RaiseEventOptions(); }
    }
}
