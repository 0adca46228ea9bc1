// Stand-in for Photon PUN classic 1.x: the receivers of an RPC.
// Not Photon's code: written from the callers and Photon's public API documentation.
public enum PhotonTargets
{
    All,
    Others
}
