/*
 * Serializable copy of a turret tower's settings. Its defaults equal the tower component's, so a
 * view built with the parameterless constructor restores the same stats. The other constructor
 * snapshots a live TriggerObjectTurretTower field by field.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.MapTriggers
{
    [Serializable]
    public class TriggerObjectTurretTowerView : TriggerView
    {
        public string prefabName;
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

        public TriggerObjectTurretTowerView() { }

        /// <summary>
        /// Reads the tower's public fields directly; the cached Transform is not part of the view.
        /// </summary>
        public TriggerObjectTurretTowerView(TriggerObjectTurretTower to)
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
