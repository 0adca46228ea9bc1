// Stand-in for Photon PUN classic 1.x: the hidden "PhotonMono" object whose Update delivers the network
// callbacks, once per frame.
// Not Photon's code: written from the callers and Photon's public API documentation.
internal class PhotonHandler : UnityEngine.MonoBehaviour
{
    void Update()
    {
        PhotonNetwork.Dispatch();
    }
}
