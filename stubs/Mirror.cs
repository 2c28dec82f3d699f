// A stand-in for Mirror networking, not the real library. This one process is the host: server and
// local client together, and the code of every other connection's client runs here too, so
// commands, RPCs and callbacks are plain calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mirror;

// Attributes that mark commands, RPCs, callbacks and synced fields: here the calls go straight through.
public class CommandAttribute : Attribute { }
public class ClientRpcAttribute : Attribute { }
public class ServerCallbackAttribute : Attribute { }
public class ClientCallbackAttribute : Attribute { }
public class SyncVarAttribute : Attribute { }

public class SyncList<T> : List<T> { }

public class NetworkIdentity : MonoBehaviour
{
    public bool isLocalPlayer { get; internal set; }
    internal bool spawned;
}

[RequireComponent(typeof(NetworkIdentity))]
public class NetworkBehaviour : MonoBehaviour
{
    public bool isLocalPlayer => GetComponent<NetworkIdentity>().isLocalPlayer;
    public bool isClient => NetworkClient.active;
    public virtual void OnStartServer() { }
    public virtual void OnStartClient() { }
    public virtual void OnStartAuthority() { }
    public virtual void OnStartLocalPlayer() { }
}

public class NetworkConnectionToClient
{
    public readonly int connectionId;
    public NetworkIdentity identity { get; internal set; }
    public NetworkConnectionToClient(int connectionId) { this.connectionId = connectionId; }
}

public static class NetworkServer
{
    public static bool active { get; internal set; }
    public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();

    public static void Spawn(GameObject obj)
    {
        obj.GetComponent<NetworkIdentity>().spawned = true;
        Behaviours(obj).ForEach(b => b.OnStartServer());
        Behaviours(obj).ForEach(b => b.OnStartClient());
    }

    /// <summary>Connection 0 is the host's own, so its player is the local player.</summary>
    public static void AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
    {
        connections[conn.connectionId] = conn;
        conn.identity = player.GetComponent<NetworkIdentity>();
        conn.identity.isLocalPlayer = conn.connectionId == 0;
        Spawn(player);
        Behaviours(player).ForEach(b => b.OnStartAuthority());
        if (conn.identity.isLocalPlayer)
        {
            Behaviours(player).ForEach(b => b.OnStartLocalPlayer());
        }
    }

    public static void SpawnObjects()
    {
        foreach (NetworkIdentity identity in UnityEngine.Object.FindObjectsOfType<NetworkIdentity>().Where(i => !i.spawned))
        {
            Spawn(identity.gameObject);
        }
    }

    public static void Shutdown()
    {
        active = false;
        NetworkClient.active = false;
        connections.Clear();
    }

    private static List<NetworkBehaviour> Behaviours(GameObject obj) => obj.components.OfType<NetworkBehaviour>().ToList();
}

public static class NetworkClient
{
    public static bool active { get; internal set; }
}

public class NetworkManager : MonoBehaviour
{
    public static NetworkManager singleton { get; private set; }
    public NetworkManager() { singleton = this; }

    public void StartHost()
    {
        NetworkServer.active = true;
        NetworkClient.active = true;
    }

    public void StopServer() => NetworkServer.active = false;
}
