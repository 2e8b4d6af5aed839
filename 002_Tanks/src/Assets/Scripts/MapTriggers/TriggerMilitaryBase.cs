/*
 * Map trigger describing a military base: the prefab to spawn, its side, its maximum HP and its
 * hpKoef and pointsByKoef values, plus a serializable view used for saving and loading.
 * GetNetworkData packs isMilitaryBase, maxHP, hpKoef, pointsByKoef and the side (as an int), in
 * that order, and GetOrder returns 0. Once a spawned unit is stored in baseObject, ApplyBaseParams
 * makes it a military base of this side at full HP and colours its flag.
 */
using Pathfinding.Serialization.JsonFx;
using Tanks;
using UnityEngine;

namespace Assets.Scripts.MapTriggers
{
    [ExecuteInEditMode]
    public sealed class TriggerMilitaryBase : NetworkSpawnTrigger
    {
        /// <summary>
        /// Returned by GetOrder; TriggerBaseDestroyer returns 1.
        /// </summary>
        const int order = 0;

        [JsonIgnore]
        [HideInInspector]
        public UnitTower baseObject;

		public _PlayerSide side;
        public string prefabName = "Base01";

        public bool isMilitaryBase = true;
        public float maxHP = 100.0f;
        public int pointsByKoef = 1;
        public float hpKoef = 40.0f;

        public TriggerMilitaryBase(UnitTower baseObject, float maxHP, float HpKoef, int pointsByKoef, _PlayerSide side)
        {
            this.baseObject = baseObject;
            this.maxHP = maxHP;
            this.hpKoef = HpKoef;
            this.pointsByKoef = pointsByKoef;
            this.side = side;
        }

        /// <summary>
        /// Copies every view field. baseObject is not part of the view and keeps its current value.
        /// </summary>
        public void SetData(TriggerMilitaryBaseView to)
        {
            prefabName = to.prefabName;
            isMilitaryBase = to.isMilitaryBase;
            maxHP = to.maxHP;
            hpKoef = to.hpKoef;
            pointsByKoef = to.pointsByKoef;
            side = to.side;
        }

        public override TriggerView GetView()
        {
            return new TriggerMilitaryBaseView(this);
        }

        public override string GetScriptViewName()
        {
            return typeof (TriggerMilitaryBaseView).Name;
        }

        public override object[] GetNetworkData()
        {
            return new object[]
            {
                isMilitaryBase, 
                maxHP, 
                hpKoef, 
                pointsByKoef, 
                (int) side
            };
        }

        public override int GetOrder()
        {
            return TriggerMilitaryBase.order;
        }

        public override string GetPrefabName()
        {
            return prefabName;
        }

        public void ApplyBaseParams()
        {
            // baseObject must be set first; otherwise the method only logs an error.
            if (this.baseObject != null)
            {
                Transform flagPoint = this.baseObject.transform.FindChild("FlagPoint/Plane029");
                if (flagPoint != null)
                {
					// The flag turns green when the local Heap.side matches this base's side and
					// red otherwise. If the FlagPoint/Plane029 child is missing, only the
					// colouring is skipped.
					flagPoint.renderer.material.SetColor("_Color", Heap.side != this.side ? Color.red : Color.green);
                }
                this.baseObject.buildingType = _BuildingType.MilitaryBase;
				this.baseObject.side = this.side;
                // maxHP is truncated to an int, so 150.9 becomes 150.
                this.baseObject.SetFullHP((int) this.maxHP);
            }
            else
            {
                Debug.LogError("base not selected");
            }
        }
    }

    [System.Serializable]
    public class TriggerMilitaryBaseView : TriggerView
    {
        public _PlayerSide side;
        public string prefabName = "Base01";
        public bool isMilitaryBase = true;
        public float maxHP = 100.0f;
        public int pointsByKoef = 1;
        public float hpKoef = 40.0f;

        public TriggerMilitaryBaseView() {}

        public TriggerMilitaryBaseView(TriggerMilitaryBase to)
        {
            prefabName = to.prefabName;
            isMilitaryBase = to.isMilitaryBase;
            maxHP = to.maxHP;
            hpKoef = to.hpKoef;
            pointsByKoef = to.pointsByKoef;
            side = to.side;
        }
    }
}
