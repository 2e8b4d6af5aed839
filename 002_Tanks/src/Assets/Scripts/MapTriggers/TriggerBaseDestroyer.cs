/*
 * Map trigger that marks where the base destroyer prefab is spawned over the network for one side,
 * with a serializable view used for saving and loading. GetNetworkData sends only the side, as an
 * int, GetOrder returns 1 and GetPrefabName returns the configured prefab name. SetData and the
 * view constructor copy prefabName and side between the two classes.
 */
using Pathfinding.Serialization.JsonFx;
using Tanks;
using UnityEngine;

namespace Assets.Scripts.MapTriggers
{
    [ExecuteInEditMode]
    public sealed class TriggerBaseDestroyer : NetworkSpawnTrigger
    {
        /// <summary>
        /// Returned by GetOrder; TriggerMilitaryBase returns 0.
        /// </summary>
        const int order = 1;

        public _PlayerSide side;
        public string prefabName = "BaseDestroyer";

        public void SetData(TriggerBaseDestroyerView to)
        {
            prefabName = to.prefabName;
            side = to.side;
        }

        public override TriggerView GetView()
        {
            return new TriggerBaseDestroyerView(this);
        }

        public override string GetScriptViewName()
        {
            return typeof (TriggerBaseDestroyerView).Name;
        }

        public override object[] GetNetworkData()
        {
            return new object[] {(int) side};
        }

        public override int GetOrder()
        {
            return TriggerBaseDestroyer.order;
        }

        public override string GetPrefabName()
        {
            return prefabName;
        }
    }

    [System.Serializable]
    public class TriggerBaseDestroyerView : TriggerView
    {
        public Tanks._PlayerSide side;
        public string prefabName = "BaseDestroyer";

        public TriggerBaseDestroyerView()
        {
        }

        public TriggerBaseDestroyerView(TriggerBaseDestroyer to)
        {
            prefabName = to.prefabName;
            side = to.side;
        }
    }
}
