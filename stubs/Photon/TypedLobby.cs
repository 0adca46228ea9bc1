// Stand-in for Photon PUN classic 1.x: a lobby (only the default one exists here).
// Not Photon's code: written from the callers and Photon's public API documentation.
public class TypedLobby
{
}
