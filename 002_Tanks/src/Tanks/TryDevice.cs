/*
 * Forwards each click on this object to Query.instance.TryDevice.
 */
using UnityEngine;

namespace Tanks
{
    public class TryDevice : MonoBehaviour
    {
        public void OnClick()
        {
            Query.instance.TryDevice();
        }
    }
}
