/*
 * Map trigger that carries a numeric ID, with a view class used for saving and loading it.
 * GenerateID takes IDs from a static counter shared by every TriggerIDClass and pre-increments it,
 * so the first ID after ResetIDCounter is 1. This counter is separate from the one in
 * SpawnUnitBox.
 */
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

namespace Assets.Scripts.MapTriggers
{
    public class TriggerIDClass : Trigger
    {
        #region Fields
        public int ID;
        private static int currentID = 0;
        #endregion

        public void GenerateID()
        {
            ID = ++currentID;
        }

        public static void ResetIDCounter()
        {
            currentID = 0;
        }

        public override TriggerView GetView()
        {
            return new TriggerIDView(this);
        }

        public override string GetScriptViewName()
        {
            return typeof (TriggerIDView).Name;
        }

        public void SetData(TriggerIDView to)
        {
            ID = to.ID;
        }
    }

    public class TriggerIDView : TriggerView
    {
        public int ID;

        public TriggerIDView(TriggerIDClass to)
        {
            this.ID = to.ID;
        }

        public TriggerIDView() {}
    }
}
