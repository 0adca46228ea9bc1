// Stand-in for Photon PUN classic 1.x: PhotonNetwork, the client's connection to the Photon Cloud (here the
// in-process PhotonCloud), offline mode, rooms, network instantiation and callbacks.
// Not Photon's code: written from the callers and Photon's public API documentation.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public static class PhotonNetwork
{
    enum State { Disconnected, Connecting, ConnectedToMaster, Joining, Joined }

    static State state;
    static bool offline;
    static Room currentRoom;
    static CloudRegionCode preferredRegion;
    static CloudRegionCode connectedRegion;
    static List<Action> pending;
    static PhotonHandler handler;
    static HashSet<int> usedViewIds;
    static int nextViewId;

    static PhotonNetwork()
    {
        Init();
        UnityEngine.Player.resetting += Init;
    }

    // Back to the state of a freshly started client, with an empty cloud.
    static void Init()
    {
        state = State.Disconnected;
        offline = false;
        currentRoom = null;
        preferredRegion = CloudRegionCode.none;
        connectedRegion = CloudRegionCode.none;
        pending = new List<Action>();
        handler = null;
        usedViewIds = new HashSet<int>();
        nextViewId = 1;
        player = new PhotonPlayer();
        lobby = new TypedLobby();
        isMessageQueueRunning = true;
        sendRate = 20;
        sendRateOnSerialize = 10;
        QuickResends = 0;
        MaxResendsBeforeDisconnect = 5;
        PhotonCloud.Reset();
    }

    public static int sendRate { get; set; }
    public static int sendRateOnSerialize { get; set; }
    public static int QuickResends { get; set; }
    public static int MaxResendsBeforeDisconnect { get; set; }
    // While false, callbacks wait (so would RPCs from other players; none come in a one-player room).
    public static bool isMessageQueueRunning { get; set; }
    public static PhotonPlayer player { get; private set; }
    public static TypedLobby lobby { get; private set; }

    // Offline mode counts as connected (OnConnectedToMaster follows); leaving it drops the offline room.
    public static bool offlineMode
    {
        get { return offline; }
        set
        {
            if (value == offline)
            {
                return;
            }
            if (value && connected)
            {
                Warn("Can't start OFFLINE mode while connected!");
                return;
            }
            state = State.Disconnected;
            offline = value;
            currentRoom = null;
            player.ID = -1;
            if (value)
            {
                Schedule(delegate
                {
                    if (offline)
                    {
                        UnityEngine.Player.Broadcast("OnConnectedToMaster");
                    }
                });
            }
        }
    }

    public static bool connected
    {
        get { return offline || state >= State.ConnectedToMaster; }
    }

    public static bool inRoom
    {
        get { return currentRoom != null; }
    }

    public static Room room
    {
        get { return currentRoom; }
    }

    public static PhotonPlayer[] playerList
    {
        get { return currentRoom != null ? currentRoom.players.ToArray() : new PhotonPlayer[] { player }; }
    }

    public static PhotonPlayer masterClient
    {
        get
        {
            if (offline)
            {
                return player;
            }
            return currentRoom != null ? FindPlayer(currentRoom.masterClientId) : null;
        }
    }

    public static bool isMasterClient
    {
        get { return offline || (currentRoom != null && masterClient == player); }
    }

    // The region of the cloud connection; none when not connected to the cloud.
    public static CloudRegionCode CloudRegion
    {
        get { return !offline && connected ? connectedRegion : CloudRegionCode.none; }
    }

    // Connects to the cloud in the preferred region (eu when none was chosen); OnConnectedToMaster a frame later.
    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (offline)
        {
            offlineMode = false;
        }
        if (state != State.Disconnected)
        {
            Warn("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'.");
            return false;
        }
        state = State.Connecting;
        CloudRegionCode region = preferredRegion == CloudRegionCode.none ? CloudRegionCode.eu : preferredRegion;
        Schedule(delegate
        {
            if (state == State.Connecting)
            {
                state = State.ConnectedToMaster;
                connectedRegion = region;
                UnityEngine.Player.Broadcast("OnConnectedToMaster");
            }
        });
        return true;
    }

    // The region the next ConnectUsingSettings connects to, in place of the best-ping pick.
    public static void OverrideBestCloudServer(CloudRegionCode region)
    {
        preferredRegion = region;
    }

    // A round trip to the cloud, in milliseconds.
    public static int GetPing()
    {
        Stopwatch watch = Stopwatch.StartNew();
        PhotonCloud.Ping();
        return (int)Math.Round(watch.Elapsed.TotalMilliseconds);
    }

    public static bool CreateRoom(string roomName)
    {
        return EnterRoom(roomName, null);
    }

    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        return EnterRoom(roomName, roomOptions);
    }

    // Offline: a local room at once, this player its master, OnJoinedRoom a frame later. Online: the cloud
    // answers a frame later with OnJoinedRoom; not connected, OnPhotonJoinRoomFailed.
    static bool EnterRoom(string roomName, RoomOptions options)
    {
        if (offline)
        {
            if (currentRoom != null)
            {
                Warn("In offline mode you still have to leave a room to enter another.");
                return false;
            }
            Room local = new Room(roomName, options);
            local.Add(player);
            currentRoom = local;
            Schedule(delegate
            {
                if (currentRoom == local)
                {
                    UnityEngine.Player.Broadcast("OnJoinedRoom");
                }
            });
            return true;
        }
        if (state != State.ConnectedToMaster)
        {
            Schedule(delegate
            {
                UnityEngine.Player.Broadcast("OnPhotonJoinRoomFailed", new object[] { new object[] { (short)-3, "Client is not on the Master Server." } });
            });
            return false;
        }
        state = State.Joining;
        Schedule(delegate
        {
            if (state != State.Joining)
            {
                return;
            }
            state = State.Joined;
            currentRoom = PhotonCloud.Enter(roomName, options, player);
            UnityEngine.Player.Broadcast("OnJoinedRoom");
        });
        return true;
    }

    // Leaves the room and the cloud (or offline mode); OnDisconnectedFromPhoton a frame later.
    public static void Disconnect()
    {
        if (!offline && state == State.Disconnected)
        {
            Warn("Can't execute Disconnect() while not connected.");
            return;
        }
        if (!offline && currentRoom != null)
        {
            PhotonCloud.Leave(currentRoom, player);
        }
        offline = false;
        state = State.Disconnected;
        currentRoom = null;
        player.ID = -1;
        Schedule(delegate
        {
            UnityEngine.Player.Broadcast("OnDisconnectedFromPhoton");
        });
    }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
    {
        return Instantiate(prefabName, position, rotation, group, null);
    }

    // Loads the prefab from Resources and instantiates it with a PhotonView owned by this player under a
    // new view ID (given to the clone before its Awake, as PUN does, when the prefab has a PhotonView).
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        if (!connected || currentRoom == null)
        {
            Warn("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room.");
            return null;
        }
        GameObject prefab = Resources.Load(prefabName, typeof(GameObject)) as GameObject;
        if (prefab == null)
        {
            Warn("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder.");
            return null;
        }
        PhotonView view = prefab.GetComponent<PhotonView>();
        GameObject go;
        if (view != null)
        {
            int keptId = view.viewID;
            int keptOwner = view.ownerId;
            view.viewID = AllocateViewID(0);
            view.ownerId = player.ID;
            try
            {
                go = (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation);
            }
            finally
            {
                view.viewID = keptId;
                view.ownerId = keptOwner;
            }
            view = go.GetComponent<PhotonView>();
        }
        else
        {
            go = (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation);
            view = go.AddComponent<PhotonView>();
            view.viewID = AllocateViewID(view.viewID);
            view.ownerId = player.ID;
        }
        return go;
    }

    internal static PhotonPlayer FindPlayer(int id)
    {
        foreach (PhotonPlayer p in playerList)
        {
            if (p.ID == id)
            {
                return p;
            }
        }
        return null;
    }

    // Keeps a view's own ID, or gives the next free one for 0.
    internal static int AllocateViewID(int id)
    {
        if (id == 0)
        {
            while (usedViewIds.Contains(nextViewId))
            {
                nextViewId++;
            }
            id = nextViewId;
        }
        usedViewIds.Add(id);
        return id;
    }

    internal static void Warn(string message)
    {
        Console.Error.WriteLine("[Photon] " + message);
    }

    // Queues a callback for the PhotonMono object's next Update.
    static void Schedule(Action callback)
    {
        pending.Add(callback);
        if (handler == null)
        {
            GameObject go = new GameObject("PhotonMono");
            UnityEngine.Object.DontDestroyOnLoad(go);
            handler = go.AddComponent<PhotonHandler>();
        }
    }

    // Delivers the queued callbacks while the message queue runs; those queued meanwhile wait a frame.
    internal static void Dispatch()
    {
        List<Action> due = pending;
        pending = new List<Action>();
        int i = 0;
        while (i < due.Count && isMessageQueueRunning)
        {
            due[i]();
            i++;
        }
        pending.InsertRange(0, due.GetRange(i, due.Count - i));
    }
}
