/*
 * Carries out what the map triggers ask for: spawning units and turret towers, showing a speech
 * dialog or a countdown, and ending a mission won or lost. A spawned unit runs the AI tree of its
 * trigger's initial state. The unit counters count down the units that still have to be destroyed
 * before a unit trigger of that kind fires.
 */
using System.Collections.Generic;
using Assets.Scripts.MapTriggers;
using BehaviorDesigner.Runtime;
using MapTriggers = Assets.Scripts.MapTriggers;
using Tanks;
using UnityEngine;

public static class EventExecutor
{
    public static int unitCounterSpawn;
    public static int unitCounterWin;
    public static int unitCounterLose;
    public static int unitCounterText;
    public static int unitCounterResume;

    // The countdown last asked for: when it ends (game time) and whether it is shown.
    public static float timerEndTime;
    public static bool timerVisible;

    public static void ShowTimer(int time, bool show)
    {
        timerEndTime = Time.time + time;
        timerVisible = show;
    }

    public static void ShowDialog(string[] speechId, ArrowPointer arrow, int type)
    {
        if (speechId == null || speechId.Length == 0 || TutorScreen.instance == null)
        {
            return;
        }
        string[] messages = new string[speechId.Length];
        for (int i = 0; i < speechId.Length; i++)
        {
            messages[i] = Localization.Get(speechId[i]);
        }
        TutorScreen.instance.Show(messages, true, arrow, type);
    }

    public static void WinLoseScenario(bool win)
    {
        if (RTMModel.gameEndStatus == GameEndStatus.Win || RTMModel.gameEndStatus == GameEndStatus.Lose)
        {
            return;
        }
        RTMModel.gameEndStatus = win ? GameEndStatus.Win : GameEndStatus.Lose;
        RTMModel.CheckEndGame(false);
    }

    public static void SpawnEvent(Dictionary<string, object> parameters)
    {
        Transform place = Get<Transform>(parameters, "transform");
        if (place == null)
        {
            return;
        }
        string unitName = Get<string>(parameters, "tankToSpawn");
        if (string.IsNullOrEmpty(unitName) || unitName == "random")
        {
            unitName = PickUnitName(parameters);
        }
        if (string.IsNullOrEmpty(unitName))
        {
            Debug.LogError("No unit to spawn for trigger " + place.name);
            return;
        }
        TriggerClass.Side side = Get<TriggerClass.Side>(parameters, "side");
        Transform spawned = BuildManager.SpawnCPUUnitByName(unitName, place.position, place.eulerAngles.y, side, true);
        if (spawned == null)
        {
            return;
        }
        UnitTower tower = spawned.GetComponent<UnitTower>();
        // The battle's model holds the spawned unit on its side (the units' targets, the end of the battle).
        RTMModel.AddTank(new Tank(tower, tower.tv, side == TriggerClass.Side.Enemy ? Side.Enemy : side == TriggerClass.Side.Ally ? Side.Ally : Side.Self));
        if (parameters.ContainsKey("hp") && Get<int>(parameters, "hp") > 0)
        {
            tower.SetFullHP(Get<int>(parameters, "hp"));
        }
        if (parameters.ContainsKey("shellCount"))
        {
            tower.upgradeStat[0].ShellsCount = Get<int>(parameters, "shellCount");
        }
        if (parameters.ContainsKey("extraShellCount") && tower.upgradeStat.Length > 1)
        {
            tower.upgradeStat[1].ShellsCount = Get<int>(parameters, "extraShellCount");
        }
        if (Get<bool>(parameters, "changeRange"))
        {
            tower.baseStat.range = Get<float>(parameters, "range");
        }
        if (parameters.ContainsKey("tankBehavior"))
        {
            tower.towerBehavior = Get<_TowerBehavior>(parameters, "tankBehavior");
        }
        if (tower.tv != null && tower.tv.mem != null)
        {
            string alliance = Get<string>(parameters, "alliance");
            if (!string.IsNullOrEmpty(alliance))
            {
                tower.tv.mem.alliance = alliance;
            }
            string way = Get<string>(parameters, "way");
            if (!string.IsNullOrEmpty(way))
            {
                tower.tv.mem.wp = way;
            }
        }
        AttachTrigger(spawned.gameObject, Get<MapTriggers.TriggerUnit>(parameters, "triggerUnit"));
        RunAITree(spawned.gameObject, Get<TriggerClass.AIBehavior>(parameters, "initialState"));
    }

    // The spawned unit's AI: the tree of the trigger's initial state, "<state>_bt" in the downloaded bundles
    // (its tasks drive the unit through its TankVehicle).
    private static void RunAITree(GameObject unit, TriggerClass.AIBehavior initialState)
    {
        ExternalBehavior tree = DLCManager.GetData<ExternalBehavior>(initialState + ScenesManager.POSTFIX_FOR_BEHAVIOR_TREE);
        if (tree == null)
        {
            return;
        }
        BehaviorTree behavior = unit.AddComponent<BehaviorTree>();
        behavior.ExternalBehavior = tree;
        behavior.EnableBehavior();
    }

    public static void SpawnEventTurretTower(ITriggerObjectTurretTower turretTower, MapTriggers.TriggerUnit triggerUnit)
    {
        Transform spawned = BuildManager.SpawnTurretTower(turretTower);
        if (spawned != null)
        {
            AttachTrigger(spawned.gameObject, triggerUnit);
        }
    }

    // The spawned unit carries the spawning object's unit trigger, so that its destruction
    // counts for the trigger.
    private static void AttachTrigger(GameObject unit, MapTriggers.TriggerUnit triggerUnit)
    {
        if (triggerUnit == null || !triggerUnit.Enabled || unit.GetComponent<MapTriggers.TriggerUnit>() != null)
        {
            return;
        }
        MapTriggers.TriggerUnit copy = unit.AddComponent<MapTriggers.TriggerUnit>();
        copy.SetData(new TriggerUnitView(triggerUnit));
        copy.TaskId = triggerUnit.TaskId;
        copy.SpeechId = triggerUnit.SpeechId;
    }

    // A "random" unit: one of the default units of the asked class, tier and nation.
    private static string PickUnitName(Dictionary<string, object> parameters)
    {
        if (BuildManager.defaultHangarUnits == null)
        {
            BuildManager.defaultHangarUnits = Query.instance.GetAllDefaultUnitsToHangar(false);
        }
        List<string> names = new List<string>();
        foreach (HangarUnit hangarUnit in BuildManager.defaultHangarUnits)
        {
            if (parameters.ContainsKey("type") && hangarUnit.unit.type != Get<TankType>(parameters, "type"))
            {
                continue;
            }
            if (parameters.ContainsKey("tier") && hangarUnit.unit.tier != Get<int>(parameters, "tier"))
            {
                continue;
            }
            if (parameters.ContainsKey("faction") && hangarUnit.unit.unit_side != Get<UnitSide>(parameters, "faction"))
            {
                continue;
            }
            names.Add(hangarUnit.unit.name);
        }
        return names.Count == 0 ? null : names[Random.Range(0, names.Count)];
    }

    private static T Get<T>(Dictionary<string, object> parameters, string key)
    {
        object value;
        if (parameters.TryGetValue(key, out value) && value is T)
        {
            return (T)value;
        }
        return default(T);
    }
}
