// Stand-in for Photon PUN classic 1.x: a player (actor) of a room.
// Not Photon's code: written from the callers and Photon's public API documentation.
public class PhotonPlayer
{
    // The actor number in the room; -1 while not in a room.
    public int ID { get; internal set; } = -1;
}
