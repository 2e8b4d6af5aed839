/*
 * Holds the settings of one unit to spawn. When its condition fires, it packs them into a
 * string-keyed dictionary and passes that to EventExecutor.SpawnEvent. In play mode, Start fires
 * the onStartScene condition by itself; any other condition has to arrive from outside through
 * Execute. The public fields hold the state. The properties only wrap them for ITriggerObject.
 * SetData copies every field of a TriggerObjectView back into those same fields.
 */
using System;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using Tanks;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Scripts.MapTriggers
{
	[ExecuteInEditMode]
	[JsonIgnore]
	public sealed class TriggerObject : Trigger, ITriggerObject
	{
		/// <summary>
		/// Condition that Execute compares against; only a call with this exact value spawns
		/// anything.
		/// </summary>
		public TriggerClass.EventCondition execute;
		public string tankToSpawn;
		[JsonIgnore]
		[HideInInspector]
		public UnitTower unit;
		public string unitName;

		/// <summary>
		/// The stat defaults (shells, hp, speed, alliance, type, faction, tier) equal
		/// TriggerObjectView's initialisers, so a fresh view and a fresh object start with the same
		/// stats.
		/// </summary>
		public TriggerClass.Side side = TriggerClass.Side.Enemy;
		public int shellCount = 600;
		public int extraShellCount = 10;
		public int hp = 15000;
		public int speed = 100;
		public string alliance = "A_01";
		public TriggerClass.AIBehavior initialState = TriggerClass.AIBehavior.Guard;
		public string way;
		public bool changeRange;
		public float range;
		public _TowerBehavior tankBehavior;
		/// <summary>
		/// Copied to and from views, but Execute does not put it into the spawn dictionary.
		/// </summary>
		public bool AIEnabled;
		public int abilityID;
		public int abilityLVL;
		public TankType type = TankType.Car;
		public UnitSide faction = UnitSide.Germany;
		public int tier = 1;

		[JsonIgnore]
		public TriggerClass.EventCondition ToExecute
		{
			get
			{
				return execute;
			}
			set
			{
				execute = value;
			}
		}

		[JsonIgnore]
		public string TankToSpawn
		{
			get
			{
				return tankToSpawn;
			}
			set
			{
				tankToSpawn = value;
			}
		}

		[JsonIgnore]
		public UnitTower Unit
		{
			get
			{
				return unit;
			}
			set
			{
				unit = value;
			}
		}

		[JsonIgnore]
		public string UnitName
		{
			get
			{
				return unitName;
			}
			set
			{
				unitName = value;
			}
		}

		[JsonIgnore]
		public TriggerClass.Side Side
		{
			get
			{
				return side;
			}
			set
			{
				side = value;
			}
		}

		[JsonIgnore]
		public int ShellCount
		{
			get
			{
				return shellCount;
			}
			set
			{
				shellCount = value;
			}
		}

		[JsonIgnore]
		public int ExtraShellCount
		{
			get
			{
				return extraShellCount;
			}
			set
			{
				extraShellCount = value;
			}
		}

		[JsonIgnore]
		public int Hp
		{
			get
			{
				return hp;
			}
			set
			{
				hp = value;
			}
		}

		[JsonIgnore]
		public int Speed
		{
			get
			{
				return speed;
			}
			set
			{
				speed = value;
			}
		}

		[JsonIgnore]
		public string Alliance
		{
			get
			{
				return alliance;
			}
			set
			{
				alliance = value;
			}
		}

		[JsonIgnore]
		public TriggerClass.AIBehavior InitialState
		{
			get
			{
				return initialState;
			}
			set
			{
				initialState = value;
			}
		}

		[JsonIgnore]
		public string Way
		{
			get
			{
				return way;
			}
			set
			{
				way = value;
			}
		}

		[JsonIgnore]
		public bool ChangeRange
		{
			get
			{
				return changeRange;
			}
			set
			{
				changeRange = value;
			}
		}

		[JsonIgnore]
		public float Range
		{
			get
			{
				return range;
			}
			set
			{
				range = value;
			}
		}

		[JsonIgnore]
		public _TowerBehavior TankBehavior
		{
			get
			{
				return tankBehavior;
			}
			set
			{
				tankBehavior = value;
			}
		}

		[JsonIgnore]
		public bool AiEnabled
		{
			get
			{
				return AIEnabled;
			}
			set
			{
				AIEnabled = value;
			}
		}

		[JsonIgnore]
		public int AbilityID
		{
			get
			{
				return abilityID;
			}
			set
			{
				abilityID = value;
			}
		}

		[JsonIgnore]
		public int AbilityLVL
		{
			get
			{
				return abilityLVL;
			}
			set
			{
				abilityLVL = value;
			}
		}

		[JsonIgnore]
		public TankType Type
		{
			get
			{
				return type;
			}
			set
			{
				type = value;
			}
		}

		/// <summary>
		/// Faction and Tier carry no JsonIgnore, unlike the other wrappers, so JsonFx may also
		/// write them next to their fields.
		/// </summary>
		public UnitSide Faction
		{
			get
			{
				return faction;
			}
			set
			{
				faction = value;
			}
		}

		public int Tier
		{
			get
			{
				return tier;
			}
			set
			{
				tier = value;
			}
		}

		/// <summary>
		/// ExecuteInEditMode makes Start run in the editor too. The isPlaying check stops spawns in
		/// edit mode, so onStartScene only fires at a play-mode start.
		/// </summary>
		public void Start()
		{
			if (Application.isPlaying)
			{
				Execute(TriggerClass.EventCondition.onStartScene);
			}
		}

		/// <summary>
		/// Spawns only when the requested condition equals execute. For example, with execute =
		/// onStartScene, a call with onRemoteCall does nothing.
		/// </summary>
		public void Execute(TriggerClass.EventCondition type)
		{
			if (execute == type)
			{
				// Null when no TriggerUnit sits on the same GameObject; it is passed on unchanged
				// under the triggerUnit key.
				TriggerUnit tu = GetComponent<TriggerUnit>();

				// The key strings are the contract with SpawnEvent, so a renamed key must also
				// change where SpawnEvent reads it. tankToSpawn is sent as the literal "random",
				// and unitName and AIEnabled are not sent at all.
				var dict = new Dictionary<string, object>
					{
								{ "tankToSpawn", "random" },
								{ "transform", transform },
								{ "side", side },
								{ "range", range },
								{ "changeRange", changeRange },
								{ "shellCount", shellCount },
								{ "extraShellCount", extraShellCount },
								{ "hp", hp },
								{ "speed", speed },
								{ "triggerUnit", tu },
								{ "way", way },
								{ "alliance", alliance },
								{ "tankBehavior", tankBehavior },
								{ "initialState", initialState },
								{ "abilityID", abilityID }, 
								{ "abilityLVL", abilityLVL },
								{ "type", this.type },
								{ "tier", tier},
								{ "faction", faction}
					};
				EventExecutor.SpawnEvent(dict);
			}
		}

		/// <summary>
		/// Overwrites the inspector values with all twenty view fields. unit is not part of the
		/// view, so it keeps its current reference.
		/// </summary>
		public void SetData(TriggerObjectView to)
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
			faction = to.faction;
			tier = to.tier;
		}
	}
}
