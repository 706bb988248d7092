// A plain stand-in for the networking library, which cannot be had here: the server and the local client share
// this one process and nothing crosses a network. Only the members that src/ and the example call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Mirror;

public class SyncVarAttribute : Attribute
{
    public string hook;
}

public class NetworkConnection
{
    public NetworkIdentity identity;
}

public class NetworkIdentity : Component
{
    public NetworkConnection connectionToClient;
    public bool isServer { get; internal set; }
    // The local client sees every spawned object once it is connected.
    public bool isClient => isServer && NetworkClient.isConnected;
    public bool hasAuthority => connectionToClient != null && connectionToClient == NetworkClient.connection;
    public bool isLocalPlayer => hasAuthority && connectionToClient.identity == this;
}

public class NetworkBehaviour : MonoBehaviour
{
    public NetworkIdentity netIdentity => GetComponent<NetworkIdentity>();
    public bool isServer => netIdentity?.isServer == true;
    public bool isClient => netIdentity?.isClient == true;
    public bool isLocalPlayer => netIdentity?.isLocalPlayer == true;
    public bool hasAuthority => netIdentity?.hasAuthority == true;

    public virtual void OnStartServer() { }
    public virtual void OnStartLocalPlayer() { }
}

public static class NetworkServer
{
    public static bool active { get; internal set; }
    internal static readonly List<NetworkIdentity> spawned = new List<NetworkIdentity>();

    public static void Shutdown()
    {
        active = false;
        spawned.Clear();
    }

    public static void Spawn(GameObject obj, NetworkConnection ownerConnection = null)
    {
        var identity = obj.GetComponent<NetworkIdentity>();
        identity.isServer = true;
        identity.connectionToClient = ownerConnection;
        spawned.Add(identity);
        var behaviours = obj.components.OfType<NetworkBehaviour>().ToList();
        behaviours.ForEach(behaviour => behaviour.OnStartServer());
        if (identity.isLocalPlayer) behaviours.ForEach(behaviour => behaviour.OnStartLocalPlayer());
    }

    public static void AddPlayerForConnection(NetworkConnection conn, GameObject player)
    {
        conn.identity = player.GetComponent<NetworkIdentity>();
        Spawn(player, conn);
    }
}

public static class NetworkClient
{
    public static bool isConnected { get; internal set; }
    public static NetworkConnection connection { get; internal set; }
    static readonly Dictionary<(NetworkBehaviour, FieldInfo), object> seen = new Dictionary<(NetworkBehaviour, FieldInfo), object>();

    public static void Shutdown()
    {
        isConnected = false;
        connection = null;
        seen.Clear();
    }

    // After each frame the local client takes every SyncVar that changed since it last saw it, and calls its
    // hook with (old, new).
    internal static void NetworkLateUpdate()
    {
        if (!isConnected) return;
        foreach (var behaviour in NetworkServer.spawned.ToList().SelectMany(i => i.gameObject.components.OfType<NetworkBehaviour>()))
        {
            foreach (var field in behaviour.GetType().GetFields().Where(f => f.IsDefined(typeof(SyncVarAttribute))))
            {
                object value = field.GetValue(behaviour);
                if (!seen.TryGetValue((behaviour, field), out object old))
                    old = field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null;
                if (Equals(old, value)) continue;
                seen[(behaviour, field)] = value;
                string hook = field.GetCustomAttribute<SyncVarAttribute>().hook;
                if (hook != null) Engine.Call(behaviour, hook, old, value);
            }
        }
    }
}

public class NetworkManager : MonoBehaviour
{
    public List<GameObject> spawnPrefabs = new List<GameObject>();
    public GameObject playerPrefab;
    public bool isNetworkActive { get; private set; }

    public virtual void Awake() { }

    // What a server build does at launch.
    public void StartServer()
    {
        NetworkServer.active = isNetworkActive = true;
    }

    // With no server in this process there is nobody to answer, and the client stays unconnected.
    public void StartClient()
    {
        isNetworkActive = true;
        if (!NetworkServer.active) return;
        NetworkClient.isConnected = true;
        NetworkClient.connection = new NetworkConnection();
        OnServerAddPlayer(NetworkClient.connection);
    }

    public virtual void OnServerAddPlayer(NetworkConnection conn)
    {
        NetworkServer.AddPlayerForConnection(conn, Instantiate(playerPrefab));
    }
}
