// Stand-in for Photon PUN classic 1.x: the options of a room to create.
// Not Photon's code: written from the callers and Photon's public API documentation.
public class RoomOptions
{
    public bool IsVisible { get; set; } = true;
    public byte MaxPlayers { get; set; }
}
