/*
 * Describes a fixed turret tower: ammo, hit points, visibility, fire cooldown, reload, clip and
 * armour values, set in the inspector or restored from a TriggerObjectTurretTowerView. Awake
 * caches the transform. Start in play mode fires the onStartScene condition. Execute hands the
 * whole component, plus any TriggerUnit on the same GameObject, to
 * EventExecutor.SpawnEventTurretTower. GetView and SetData convert between the component and its
 * serializable view, which has the same field names.
 */
using UnityEngine;

namespace Assets.Scripts.MapTriggers
{
    public class TriggerObjectTurretTower : Trigger, ITriggerObjectTurretTower
    {
        /// <summary>
        /// Filled from transform in Awake, so it is null until Awake has run.
        /// </summary>
        [HideInInspector]
        public Transform thisT;

        public string prefabName;
        /// <summary>
        /// Condition Execute compares against before spawning.
        /// </summary>
        public TriggerClass.EventCondition execute;
        public Tanks._PlayerSide side;
        public int shellShopID;
        public int shellCount = 50;
        public int extraShellCount = 50;
        public int hp = 1000;
        public float visibilityR = 15f;
        public float baseRange;
        public float cooldown = 2f;
        public float reloadDuration = 10f;
        public int clipSize = 5;
        public float frontArmor = 20f;
        public float backArmor = 20f;
        public float sideArmor = 15f;
        public float maxRotationAngle = 20f;

        public Transform ThisT
	    {
	        get { return thisT; }
	        set { thisT = value; }
	    }

        public string PrefabName
        {
            get { return prefabName; }
            set { prefabName = value; }
        }

        public TriggerClass.EventCondition ToExecute
	    {
	        get { return execute; }
	        set { execute = value; }
	    }

        public Tanks._PlayerSide Side
	    {
            get { return side; }
            set { side = value; }
	    }

        public int ShellShopID
	    {
	        get { return shellShopID; }
	        set { shellShopID = value; }
	    }

        /// <summary>
        /// Reads and writes the same shellShopID field as ShellShopID.
        /// </summary>
        public int ShellShopId
        {
            get { return shellShopID; }
            set { shellShopID = value; }
        }

        public int ShellCount
	    {
	        get { return shellCount; }
	        set { shellCount = value; }
	    }

        public int ExtraShellCount
	    {
	        get { return extraShellCount; }
	        set { extraShellCount = value; }
	    }

        public int Hp
	    {
	        get { return hp; }
	        set { hp = value; }
	    }

        public float VisibilityR
	    {
	        get { return visibilityR; }
	        set { visibilityR = value; }
	    }

        public float BaseRange
        {
            get { return baseRange; }
            set { baseRange = value; }
        }

        public float Cooldown
	    {
	        get { return cooldown; }
	        set { cooldown = value; }
	    }

        public float ReloadDuration
	    {
	        get { return reloadDuration; }
	        set { reloadDuration = value; }
	    }

        public int ClipSize
	    {
	        get { return clipSize; }
	        set { clipSize = value; }
	    }

        public float FrontArmor
	    {
	        get { return frontArmor; }
	        set { frontArmor = value; }
	    }
        
        public float BackArmor
	    {
	        get { return backArmor; }
	        set { backArmor = value; }
	    }

        public float SideArmor
	    {
	        get { return sideArmor; }
	        set { sideArmor = value; }
	    }

        public float MaxRotationAngle
	    {
	        get { return maxRotationAngle; }
	        set { maxRotationAngle = value; }
	    }

        /// <summary>
        /// Unity calls Awake before Start, so thisT is already set when Start may spawn the tower.
        /// </summary>
        void Awake()
        {
            this.thisT = this.transform;
        }

        /// <summary>
        /// The isPlaying guard keeps any spawn from happening outside play mode.
        /// </summary>
        public void Start()
        {
            if (Application.isPlaying)
            {
                Execute(TriggerClass.EventCondition.onStartScene);
            }
        }

        /// <summary>
        /// Only a call whose condition equals execute spawns. The TriggerUnit argument is null when
        /// none is attached.
        /// </summary>
        public void Execute(TriggerClass.EventCondition type)
        {
            if (execute == type)
            {
                EventExecutor.SpawnEventTurretTower(this, GetComponent<TriggerUnit>());
            }
        }

        /// <summary>
        /// Copies the current values into a new view object; changes made to the tower afterwards
        /// do not reach it.
        /// </summary>
        public override TriggerView GetView()
        {
            return new TriggerObjectTurretTowerView(this);
        }

        /// <summary>
        /// Returns the view class name as a plain string, "TriggerObjectTurretTowerView".
        /// </summary>
        public override string GetScriptViewName()
        {
            return typeof(TriggerObjectTurretTowerView).Name;
        }

        /// <summary>
        /// Replaces the inspector settings with the view values. thisT is not touched.
        /// </summary>
        public void SetData(TriggerObjectTurretTowerView to)
        {
            prefabName = to.prefabName;
            execute = to.execute;
            side = to.side;
            shellShopID = to.shellShopID;
            shellCount = to.shellCount;
            extraShellCount = to.extraShellCount;
            hp = to.hp;
            visibilityR = to.visibilityR;
            baseRange = to.baseRange;
            cooldown = to.cooldown;
            reloadDuration = to.reloadDuration;
            clipSize = to.clipSize;
            frontArmor = to.frontArmor;
            backArmor = to.backArmor;
            sideArmor = to.sideArmor;
        }
    }
}
