/*
 * Places a unit spawn point on a map and, when its event condition fires, picks a concrete tank
 * and asks EventExecutor to spawn it. In play mode Start calls Execute at scene start. Execute
 * works out a tier from the battle type and the player's hangar, lets GetTankByTier choose a shop
 * tank of that tier and class (falling back to GetTankByPower), and passes the box's settings on
 * in a dictionary keyed by name. SpawnUnitBoxView holds the serializable copy of the settings, and
 * SetData and the view's constructor copy them in each direction. A static counter shared by every
 * box hands out uid values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pathfinding.Serialization.JsonFx;
using Tanks;
using UnityEngine;

namespace Assets.Scripts.MapTriggers
{
    [ExecuteInEditMode]
    [JsonIgnore]
    public sealed class SpawnUnitBox : Trigger, ITriggerObject
    {

        #region Fields
        //  Для всех юнитов
        //используется событие старта сцены EventCondition.onStartScene
        public TriggerClass.EventCondition execute;
        public string unitName;
        public int calculatedBasePower;
        public TriggerClass.Side side;
        public bool allyByBonus;
        public TriggerClass.AIBehavior initialState;

        //Только для юнитов захвата
        public string way;
        public bool changeRange;
        public float range;

        //Только для башни
        public _TowerBehavior tankBehavior;
        public bool AIEnabled;

        //Для всех юнитов
        public int abilityID;
        public int abilityLVL;
        public int uid;

        //  new fields for spawn
        public TankType tankType = TankType.Car;
        /// <summary>
        /// InitSumPower adds this up over every SpawnUnitBox in the scene and stores the total in
        /// Heap.SumBasePower.
        /// </summary>
        public int basePower = 50;
        public int hp = 100;
        public int speed = 100;
        public int shellCount = 50;
        public int extraShellCount = 10;
        public string alliance = "A_01";
        public TankType type = TankType.Car;
        public UnitSide faction = UnitSide.Germany;
        /// <summary>
        /// Chooses the spawn tier only in DeathMatch battles, but it is always sent to SpawnEvent
        /// as the tier entry.
        /// </summary>
        public int tier = 1;
        [HideInInspector]
        public string tankToSpawn;
        [JsonIgnore]
        [HideInInspector]
        public UnitTower unit;


        /// <summary>
        /// Shared by all SpawnUnitBox instances. GenerateID pre-increments it, so the first uid
        /// after ResetIDCounter is 1, the next 2, and so on.
        /// </summary>
        [HideInInspector]
        private static int currentID = 0;
        #endregion

        #region Accessors
        /// <summary>
        /// Each accessor below only reads or writes its backing field. All are marked JsonIgnore,
        /// so JsonFx skips them and serializes the public fields instead.
        /// </summary>
        [JsonIgnore]
        public TriggerClass.EventCondition ToExecute
        {
            get { return execute; }
            set { execute = value; }
        }

        [JsonIgnore]
        public string TankToSpawn
        {
            get { return tankToSpawn; }
            set { tankToSpawn = value; }
        }

        [JsonIgnore]
        public UnitTower Unit
        {
            get { return unit; }
            set { unit = value; }
        }

        [JsonIgnore]
        public string UnitName
        {
            get { return unitName; }
            set { unitName = value; }
        }
        [JsonIgnore]
        public TriggerClass.Side Side
        {
            get { return side; }
            set { side = value; }
        }
        [JsonIgnore]
        public int ShellCount
        {
            get { return shellCount; }
            set { shellCount = value; }
        }
        [JsonIgnore]
        public int ExtraShellCount
        {
            get { return extraShellCount; }
            set { extraShellCount = value; }
        }
        [JsonIgnore]
        public int Hp
        {
            get { return hp; }
            set { hp = value; }
        }
        [JsonIgnore]
        public int Speed
        {
            get { return speed; }
            set { speed = value; }
        }
        [JsonIgnore]
        public string Alliance
        {
            get { return alliance; }
            set { alliance = value; }
        }
        [JsonIgnore]
        public bool AllyByBonus
        {
            get { return allyByBonus; }
            set { allyByBonus = value; }
        }
        [JsonIgnore]
        public TriggerClass.AIBehavior InitialState
        {
            get { return initialState; }
            set { initialState = value; }
        }

        [JsonIgnore]
        public string Way
        {
            get { return way; }
            set { way = value; }
        }
        [JsonIgnore]
        public bool ChangeRange
        {
            get { return changeRange; }
            set { changeRange = value; }
        }
        [JsonIgnore]
        public float Range
        {
            get { return range; }
            set { range = value; }
        }
        [JsonIgnore]
        public _TowerBehavior TankBehavior
        {
            get { return tankBehavior; }
            set { tankBehavior = value; }
        }
        [JsonIgnore]
        public bool AiEnabled
        {
            get { return AIEnabled; }
            set { AIEnabled = value; }
        }
        [JsonIgnore]
        public int AbilityID
        {
            get { return abilityID; }
            set { abilityID = value; }
        }
        [JsonIgnore]
        public int AbilityLVL
        {
            get { return abilityLVL; }
            set { abilityLVL = value; }
        }
        [JsonIgnore]
        public int UID
        {
            get { return uid; }
            set { uid = value; }
        }
        [JsonIgnore]
        public TankType Type
        {
            get { return type; }
            set { type = value; }
        }
        [JsonIgnore]
        public UnitSide Faction
        {
            get { return faction; }
            set { faction = value; }
        }
        [JsonIgnore]
        public int Tier
        {
            get { return tier; }
            set { tier = value; }
        }
        #endregion


        public void GenerateID()
        {
            UID = ++currentID;
        }

        /// <summary>
        /// Nothing else in this class resets the counter, so uids keep rising across maps until
        /// this is called.
        /// </summary>
        public static void ResetIDCounter()
        {
            currentID = 0;
        }

        /// <summary>
        /// ExecuteInEditMode makes Start run in the editor too, and the isPlaying check keeps
        /// editor loads from spawning units.
        /// </summary>
        public void Start()
        {
            if (Application.isPlaying)
            {
                //  юнит создаётся на старте приложения
                Execute(TriggerClass.EventCondition.onStartScene);
            }
        }

        //  Выбор юнита по силе
        static string GetTankByPower(TankType type, int power, out int defaultUnitId, float mult = 1.0f)
        {
            // Finds the tank of the given type whose power is closest to power times mult, and
            // returns its name with its id through defaultUnitId. The gap starts large so that the
            // first matching tank is always accepted.
            int minPowerGap = 99999;
            defaultUnitId = 0;
            // Math.Round sends halves to the even neighbour: 50 with a mult of 1.25 gives 62.5,
            // which becomes 62.
            power = (int) Math.Round(power*mult);

            string name = string.Empty;
            // Because the list is in ascending power, a tie in gap goes to the weaker tank, since
            // only a strictly smaller gap replaces the choice.
            List<DefaultUnit> tanks = Query.instance.shopTanks.ToList().OrderBy(a => a.power).ToList();

            // The query is lazy and reads minPowerGap as the loop changes it, so each accepted
            // tank narrows the filter. For a target of 50 and powers 30, 45, 55 and 70: 30 (gap
            // 20) is taken, then 45 (gap 5) replaces it, while 55 (gap 5) and 70 (gap 20) are
            // passed over, giving 45.
            foreach (
                var tank in
                    from tank in tanks
                    where tank.type == type
                    where Math.Abs(tank.power - power) < minPowerGap
                    select tank)
            {
                minPowerGap = Math.Abs(tank.power - power);
                name = tank.name;
                defaultUnitId = tank.id;
            }

            // Reached only when no tank of this type exists. A target of 60 or more takes the tank
            // with premium value 1 at the current user's tier; a lower target takes a tier 1 tank
            // with premium 0 or 4. In this branch defaultUnitId stays 0.
            if (string.IsNullOrEmpty(name))
            {
                name =
                    (power >= 60
                        ? tanks.Find(
                            a => a.type == type && a.tier == Query.instance.CurrentUser.Tier && a.premium == 1)
                            : tanks.Find(a => a.type == type && a.tier == 1 && (a.premium == 0 || a.premium == 4)))
                        .name;
            }
            return name;
        }

        //  Выбор юнита по уровню
        static string GetTankByTier(TankType type, int tier, out int defaultUnitId, UnitSide faction = UnitSide.None)
        {
            // Tier 0 means one below the user's tier and never below 1: a user tier of 5 gives 4,
            // and a user tier of 1 gives 1.
            if (tier == 0)
            {
                tier = Mathf.Max(1, Query.instance.CurrentUser.Tier - 1);
            }

            DefaultUnit result = null;
            defaultUnitId = 1;

            // Higher tiers move the light classes up. Above 6, Car becomes Medium and Light
            // becomes Heavy. From 4 to 6, Car becomes Light and Light becomes Medium. Other types,
            // and tiers up to 3, are kept.
            if (tier > 6)
            {
                switch (type)
                {
                    case TankType.Car:
                        type = TankType.Medium;
                        break;
                    case TankType.Light:
                        type = TankType.Heavy;
                        break;
                }
            }
            else if (tier > 3)
            {
                switch (type)
                {
                    case TankType.Car:
                        type = TankType.Light;
                        break;
                    case TankType.Light:
                        type = TankType.Medium;
                        break;
                }
            }

            List<DefaultUnit> generalTanks = Query.instance.shopTanks.ToList().OrderBy(a => a.tier).ToList();
            // Only units with an id above 199 are candidates, both for the tier match and for the
            // fallback average.
            generalTanks = generalTanks.FindAll(a => a.id > 199);

            List<DefaultUnit> tanks = generalTanks.Where(du => du.type == type && du.tier == tier).ToList();
            // Execute passes no faction, so for its calls this filter is skipped.
            if (faction != UnitSide.None)
            {
                tanks = tanks.FindAll(du => du.unit_side == faction);
            }

            // The int overload of Random.Range excludes the upper bound, so each matching tank has
            // the same chance. With no matches the index is not used.
            var index = UnityEngine.Random.Range(0, tanks.Count);
            result = tanks.Count > 0 ? tanks[index] : null;
            
            // When no tank matches this type, tier and faction, the code falls back to the tank
            // closest to the average power of all candidates. Powers 40, 60 and 80 average to 60,
            // and integer division drops any remainder.
            if (result == null) //если ничего не нашли
            {
                Debug.Log("GetTankByTier: not found tank " + type + " " + tier);
                int middlePower = generalTanks.Sum(a => a.power) / generalTanks.Count;
                Debug.Log("avg power = " + middlePower);
                string tankName = GetTankByPower(type, middlePower, out defaultUnitId);
                return tankName;
            }
            defaultUnitId = result.id;
            return result.name;
        }

        private void InitSumPower()
        {
            // Every box recomputes the scene total in its own Execute, so the sum includes boxes
            // that never spawn.
            var all = FindObjectsOfType<SpawnUnitBox>();
            var sum = all.Sum(spU => spU.basePower);
            Heap.SumBasePower = sum;
        }

        private int GetUserTierByTanks()
        {
            var hangar = Query.instance.GetHangar().ToList();
            // Sorts the hangar strongest first, keeps the top three and divides the sum of their
            // tiers by 3 in integer division: tiers 5, 4 and 4 give 4.
            hangar.Sort((t1, t2) => t1.power > t2.power ? -1 : t1.power == t2.power ? 0 : 1);
            hangar = hangar.Take(3).ToList();
            return hangar.Sum(u => u.unit.tier) / 3;
        }



        public void Execute(TriggerClass.EventCondition type)
        {
            int defaultUnitId = 0;
            // Execute runs only for the condition stored in execute, and a mismatch returns before
            // anything changes.
            if (execute != type)
            {
                return;
            }

            InitSumPower();

            // Event missions take the tier from Heap.eventBotTier and other battles from the
            // player's hangar. DeathMatch then overrides either one with this box's tier field.
            bool eventMode = Heap.currentBattleType == BattleType.EventMission;
            int tier = eventMode ?
                Heap.eventBotTier :
                GetUserTierByTanks();
            if (Heap.currentBattleType == BattleType.DeathMatch)
            {
                tier = this.tier;
            }

			// In event missions an ally box flagged allyByBonus spawns only while the
			// EventMapAllyPowerBonus preference is nonzero. It then uses the player's mission tier
			// and deletes the key, so any later ally bonus box in the same scene returns without
			// spawning.
			if (eventMode
                && side == TriggerClass.Side.Ally
			    && allyByBonus)
			{
			    if (PlayerPrefs.GetInt("EventMapAllyPowerBonus", 0) == 0)
			    {return;} 
                tier = Heap.userMissionEvent.userTier;
                PlayerPrefs.DeleteKey("EventMapAllyPowerBonus");
            }


            tankToSpawn = GetTankByTier(tankType, tier, out defaultUnitId);
            // An empty name stops the spawn with an error, but Heap.SumBasePower and the
            // preference key have already been updated by then.
            if (string.IsNullOrEmpty(tankToSpawn))
            {
                Debug.LogError("SpawnUnitBox not found tank name");
                return;
            }

            // Expects a TriggerUnit on the same GameObject. For Respawn triggers the TriggerUnit
            // gets this box's uid as taskId, and execute switches to onRemoteCall, so later calls
            // must pass that condition to spawn again.
            TriggerUnit trigger = GetComponent<TriggerUnit>();
            if (trigger.eventType == TriggerClass.EventType.Respawn)
            {
                trigger.taskId = uid;
                execute = TriggerClass.EventCondition.onRemoteCall;
            }


            // The tier entry is the box's own tier field, while the tier computed above only
            // steers which tank name is chosen. basePower, speed and hp follow the same rule: only
            // speed and hp are sent.
            var parameters = new Dictionary<string, object>
            {
                {"tankToSpawn", tankToSpawn},
                { "transform", transform },
                { "side", side },
                { "range", range },
                { "changeRange", changeRange },
                { "shellCount", shellCount },
                { "extraShellCount", extraShellCount },
                { "hp", hp },
                { "speed", speed },
                { "triggerUnit", trigger },
                { "way", way },
                { "alliance", alliance },
                { "tankBehavior", tankBehavior },
                { "initialState", initialState },
                { "abilityID", abilityID },
                { "abilityLVL", abilityLVL },
                { "uid", uid },
                { "tier",  this.tier},
            };
            EventExecutor.SpawnEvent(parameters);
        }


        /// <summary>
        /// Speed, type, faction and tier are not in the view, so they keep their current values
        /// here.
        /// </summary>
        public void SetData(SpawnUnitBoxView to)
        {
            execute = to.execute;
            basePower = to.basePower;
            tankType = to.tankType;
            unitName = to.unitName;
            side = to.side;
            shellCount = to.shellCount;
            extraShellCount = to.extraShellCount;
            hp = to.hp;
            alliance = to.alliance;
            allyByBonus = to.allyByBonus;
            initialState = to.initialState;
            way = to.way;
            changeRange = to.changeRange;
            range = to.range;
            tankBehavior = to.tankBehavior;
            AIEnabled = to.AIEnabled;
            abilityID = to.abilityID;
            abilityLVL = to.abilityLVL;
            uid = to.uid;
        }
    }

    [Serializable]
    public class SpawnUnitBoxView : TriggerView
    {
        public TriggerClass.EventCondition execute;
        public string unitName;
        public int basePower;
        public int shellCount = 50;
        public int extraShellCount = 10;
        public int hp = 600;
        public string alliance = "A_01";
        public TriggerClass.Side side;
        public bool allyByBonus;
        public TriggerClass.AIBehavior initialState;
        public string way;
        public bool changeRange;
        public float range;
        public _TowerBehavior tankBehavior;
        public bool AIEnabled;
        public int abilityID;
        public int abilityLVL;
        public int uid;
        public TankType tankType;

        public SpawnUnitBoxView(){}
        /// <summary>
        /// Copies the same fields that SetData reads, so applying a view made from a box back to it
        /// restores that set of fields.
        /// </summary>
        public SpawnUnitBoxView(SpawnUnitBox to)
        {
            execute = to.execute;
            basePower = to.basePower;
            tankType = to.tankType;
            unitName = to.unitName;
            side = to.side;
            shellCount = to.shellCount;
            extraShellCount = to.extraShellCount;
            hp = to.hp;
            alliance = to.alliance;
            allyByBonus = to.allyByBonus;
            initialState = to.initialState;
            way = to.way;
            changeRange = to.changeRange;
            range = to.range;
            tankBehavior = to.tankBehavior;
            AIEnabled = to.AIEnabled;
            abilityID = to.abilityID;
            abilityLVL = to.abilityLVL;
            uid = to.uid;
        }
    }
}
