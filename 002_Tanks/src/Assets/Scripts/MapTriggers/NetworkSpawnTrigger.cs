using UnityEngine;

namespace Assets.Scripts.MapTriggers
{
    public abstract class NetworkSpawnTrigger : Trigger
    {
        // What BuildManager spawns over the network for this trigger: the data, the order and the prefab.
        public abstract object[] GetNetworkData();

        public abstract int GetOrder();

        public abstract string GetPrefabName();
    }
}
