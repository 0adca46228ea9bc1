// Stand-in for the Photon Cloud (its master and game servers), held inside this process: rooms by name.
// Only this process's player can be in them.
// Not Photon's code: written from the callers and Photon's public API documentation.
using System.Collections.Generic;

internal static class PhotonCloud
{
    static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();

    internal static void Reset()
    {
        rooms.Clear();
    }

    // The server side of a ping: answers with what it holds.
    internal static int Ping()
    {
        return rooms.Count;
    }

    // Joins the named room, or creates it when it does not exist (only this process's player comes in).
    internal static Room Enter(string name, RoomOptions options, PhotonPlayer player)
    {
        Room room;
        if (!rooms.TryGetValue(name, out room))
        {
            room = rooms[name] = new Room(name, options);
        }
        room.Add(player);
        return room;
    }

    // An empty room is closed down at once.
    internal static void Leave(Room room, PhotonPlayer player)
    {
        room.Remove(player);
        if (room.PlayerCount == 0)
        {
            rooms.Remove(room.Name);
        }
    }
}
