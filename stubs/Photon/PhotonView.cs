// Stand-in for Photon PUN: PhotonView, the network identity of a GameObject. Its viewID names it across the
// room (owner number * 1000 + a running number; owner 0 is the scene), and RPCs are called through it on the
// [PunRPC] methods of the components on its GameObject.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class PhotonView : Photon.MonoBehaviour
{
    internal static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();

    internal int viewIdField;
    internal int ownerIdField;
    internal object[] instantiationDataField;
    internal bool instantiatedOverNetwork;
    internal int creatorId;

    public int viewID
    {
        get { return viewIdField; }
        set
        {
            PhotonView registered;
            if (viewIdField != 0 && views.TryGetValue(viewIdField, out registered) && registered == this)
                views.Remove(viewIdField);
            viewIdField = value;
            ownerIdField = value / PhotonNetwork.MAX_VIEW_IDS;
            if (value != 0)
                views[value] = this;
        }
    }

    public int ownerId
    {
        get { return ownerIdField; }
        set { ownerIdField = value; }
    }

    public object[] instantiationData
    {
        get { return instantiationDataField; }
    }

    // Mine when this client owns it, or when it belongs to the scene or to a player not in the room and this
    // client is the master client.
    public bool isMine
    {
        get
        {
            // Every other owner is absent from the room, so the master client (this client, in a room) holds them.
            return ownerIdField == PhotonNetwork.player.ID || PhotonNetwork.isMasterClient;
        }
    }

    public static PhotonView Find(int viewID)
    {
        PhotonView view;
        if (views.TryGetValue(viewID, out view) && view != null)
            return view;
        return null;
    }

    public void TransferOwnership(int newOwnerId)
    {
        ownerIdField = newOwnerId;
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (!CanSend(methodName))
            return;
        switch (target)
        {
            case PhotonTargets.All:
            case PhotonTargets.AllBuffered:
            case PhotonTargets.MasterClient:
                // This client is the master client and the only player.
                ExecuteRpc(methodName, parameters);
                break;
            case PhotonTargets.Others:
            case PhotonTargets.OthersBuffered:
                // No other player is in the room.
                break;
        }
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        if (!CanSend(methodName))
            return;
        if (targetPlayer != null && targetPlayer.ID == PhotonNetwork.player.ID)
            ExecuteRpc(methodName, parameters);
    }

    bool CanSend(string methodName)
    {
        if (PhotonNetwork.room == null)
        {
            Debug.LogWarning("RPC " + methodName + " not sent: the client is not in a room.");
            return false;
        }
        if (viewIdField == 0)
        {
            Debug.LogError("RPC " + methodName + " not sent: PhotonView of " + gameObject.name + " has no viewID.");
            return false;
        }
        return true;
    }

    // Calls the [PunRPC] method of that name, whose parameters take the arguments (and, when it has one more,
    // a PhotonMessageInfo last), on every component of this GameObject that has one.
    void ExecuteRpc(string methodName, object[] parameters)
    {
        if (parameters == null)
            parameters = new object[0];
        bool found = false;
        foreach (UnityEngine.MonoBehaviour behaviour in gameObject.GetComponents<UnityEngine.MonoBehaviour>())
        {
            if (behaviour == null)
                continue;
            MethodInfo method = FindRpc(behaviour.GetType(), methodName, parameters);
            if (method == null)
                continue;
            found = true;
            object[] args = parameters;
            if (method.GetParameters().Length == parameters.Length + 1)
            {
                args = new object[parameters.Length + 1];
                Array.Copy(parameters, args, parameters.Length);
                args[parameters.Length] = new PhotonMessageInfo(PhotonNetwork.player, PhotonNetwork.time, this);
            }
            try
            {
                method.Invoke(behaviour, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }
        if (!found)
            Debug.LogError("PhotonView with ID " + viewIdField + ": no [PunRPC] method " + methodName + " that takes " + parameters.Length + " argument(s).");
    }

    static MethodInfo FindRpc(Type type, string methodName, object[] parameters)
    {
        for (Type t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
        {
            foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (method.Name != methodName || !method.IsDefined(typeof(PunRPC), true))
                    continue;
                ParameterInfo[] ps = method.GetParameters();
                bool withInfo = ps.Length == parameters.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
                if (ps.Length != parameters.Length && !withInfo)
                    continue;
                bool fits = true;
                for (int i = 0; i < parameters.Length && fits; i++)
                {
                    Type pt = ps[i].ParameterType;
                    fits = parameters[i] == null ? !pt.IsValueType : pt.IsInstanceOfType(parameters[i]);
                }
                if (fits)
                    return method;
            }
        }
        return null;
    }

    private void OnDestroy()
    {
        PhotonView registered;
        if (viewIdField != 0 && views.TryGetValue(viewIdField, out registered) && ReferenceEquals(registered, this))
            views.Remove(viewIdField);
    }
}

public class PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly double timestamp;
    public readonly PhotonView photonView;

    internal PhotonMessageInfo(PhotonPlayer sender, double timestamp, PhotonView view)
    {
        this.sender = sender;
        this.timestamp = timestamp;
        photonView = view;
    }
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

// The values a view's OnPhotonSerializeView writes (SendNext); a reading stream made from them (ToArray)
// gives them back in the same order (ReceiveNext).
public class PhotonStream
{
    readonly bool write;
    readonly List<object> data;
    int readIndex;

    public PhotonStream(bool write, object[] incoming)
    {
        this.write = write;
        data = incoming == null ? new List<object>() : new List<object>(incoming);
    }

    public bool isWriting
    {
        get { return write; }
    }

    public void SendNext(object obj)
    {
        if (!write)
        {
            Debug.LogError("SendNext() is not allowed on a reading stream.");
            return;
        }
        data.Add(obj);
    }

    public object ReceiveNext()
    {
        if (write)
        {
            Debug.LogError("ReceiveNext() is not allowed on a writing stream.");
            return null;
        }
        if (readIndex >= data.Count)
            throw new IndexOutOfRangeException("No more items in the PhotonStream.");
        return data[readIndex++];
    }

    public object[] ToArray()
    {
        return data.ToArray();
    }
}
