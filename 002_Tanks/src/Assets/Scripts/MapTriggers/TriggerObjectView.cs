/*
 * Serializable snapshot of a spawn point's unit settings. It can be built from the namespaced
 * TriggerObject or from the global-namespace type with the same name, and TriggerObject.SetData
 * reads it back.
 */
using Assets.Scripts.Global;
using System;
using Pathfinding.Serialization.JsonFx;
using Tanks;
using UnityEngine;

namespace Assets.Scripts.MapTriggers
{
    [Serializable]
    public class TriggerObjectView : TriggerView
	{
		public TriggerClass.EventCondition execute;
		public string tankToSpawn;
		public string unitName;

		public TriggerClass.Side side;
		public int shellCount = 600;
		public int extraShellCount = 10;
		public int hp = 15000;
		public int speed = 100;
		public string alliance = "A_01";
		public TriggerClass.AIBehavior initialState;
		public string way;
		public bool changeRange;
		public float range;
		public _TowerBehavior tankBehavior;
		public bool AIEnabled;
		public int abilityID;
		public int abilityLVL;
		public TankType type = TankType.Car;
		public UnitSide faction = UnitSide.Germany;
		public int tier = 1;

		public TriggerObjectView() { }

		/// <summary>
		/// Copies the settings one to one. The unit reference is left out because it points at a
		/// scene object.
		/// </summary>
		public TriggerObjectView(TriggerObject to)
		{
			execute = to.execute;
			tankToSpawn = to.tankToSpawn;
			unitName = to.unitName;
			side = to.side;
			shellCount = to.shellCount;
			extraShellCount = to.extraShellCount;
			hp = to.hp;
			speed = to.speed;
			alliance = to.alliance;
			initialState = to.initialState;
			way = to.way;
			changeRange = to.changeRange;
			range = to.range;
			tankBehavior = to.tankBehavior;
			AIEnabled = to.AIEnabled;
			abilityID = to.abilityID;
			abilityLVL = to.abilityLVL;
			type = to.type;
			tier = to.tier;
			faction = to.faction;
		}

		/// <summary>
		/// Built from the global-namespace TriggerObject. tankToSpawn is set to empty, and speed is
		/// not read, so it keeps the initialiser value of 100.
		/// </summary>
		public TriggerObjectView(global::TriggerObject to)
		{
			execute = to.execute;
			tankToSpawn = string.Empty;
			unitName = to.unitName;
			side = to.side;
			shellCount = to.shellCount;
			extraShellCount = to.extraShellCount;
			hp = to.hp;
			alliance = to.alliance;
			initialState = to.initialState;
			way = to.way;
			changeRange = to.changeRange;
			range = to.range;
			tankBehavior = to.tankBehavior;
			AIEnabled = to.AIEnabled;
			abilityID = to.abilityID;
			abilityLVL = to.abilityLVL;
			tier = to.tier;
			type = to.type;
			faction = to.faction;
		}
	}
}
