// Stand-in for the Photon Cloud (its master and game servers), held inside this process: rooms by name.
// Only this process's player can be in them.
// Not Photon's code: written from the callers and Photon's public API documentation.
using System.Collections.Generic;

internal static class PhotonCloud
{
    // Photon's error codes for a refused join or create.
    internal const short GameIdAlreadyExists = 32766;
    internal const short GameFull = 32765;
    internal const short GameClosed = 32764;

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

    // Joins the named room, or creates it when it does not exist. With mayJoin false only a new room is
    // accepted (CreateRoom). Returns null and the error code when the room refuses the player.
    internal static Room Enter(string name, RoomOptions options, bool mayJoin, PhotonPlayer player, out short error)
    {
        Room room;
        if (!rooms.TryGetValue(name, out room))
        {
            room = rooms[name] = new Room(name, options);
        }
        error = room.PlayerCount == 0 ? (short)0 : !mayJoin ? GameIdAlreadyExists : !room.IsOpen ? GameClosed
            : room.MaxPlayers > 0 && room.PlayerCount >= room.MaxPlayers ? GameFull : (short)0;
        if (error != 0)
        {
            return null;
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
