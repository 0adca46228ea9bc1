// Stand-in for Photon PUN classic 1.x: a room and its players.
// Not Photon's code: written from the callers and Photon's public API documentation.
using System.Collections.Generic;

public class Room
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal int masterClientId;
    internal int lastActorNumber;

    internal Room(string name, RoomOptions options)
    {
        Name = name;
    }

    public string Name { get; private set; }
    public bool IsOpen { get; set; } = true;

    public int PlayerCount
    {
        get { return players.Count; }
    }

    // The player gets the next actor number; the first one in becomes the master client.
    internal void Add(PhotonPlayer player)
    {
        lastActorNumber++;
        player.ID = lastActorNumber;
        players.Add(player);
        if (masterClientId == 0)
        {
            masterClientId = player.ID;
        }
    }

    internal void Remove(PhotonPlayer player)
    {
        players.Remove(player);
        player.ID = -1;
    }
}
