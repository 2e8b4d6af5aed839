// Stand-in for Photon PUN: the MonoBehaviour bases the game's network scripts extend, and the two debug
// overlays the admin window adds (plain components here: there is no network to show or slow down).
namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView
        {
            get { return GetComponent<PhotonView>(); }
        }
    }

    // The connection and room callbacks reach it, like any MonoBehaviour, as messages by name.
    public class PunBehaviour : MonoBehaviour
    {
    }
}

public class PhotonStatsGui : UnityEngine.MonoBehaviour
{
}

public class PhotonLagSimulationGui : UnityEngine.MonoBehaviour
{
}
