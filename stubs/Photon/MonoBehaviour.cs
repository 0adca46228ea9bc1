// Stand-in for Photon PUN classic 1.x: Photon.MonoBehaviour, the base of networked scripts.
// Not Photon's code: written from the callers and Photon's public API documentation.
namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        // The PhotonView on the same GameObject. The PUN callbacks are not declared here: the
        // scripts declare them as they like, and they are called by name.
        public PhotonView photonView
        {
            get { return GetComponent<PhotonView>(); }
        }
    }
}
