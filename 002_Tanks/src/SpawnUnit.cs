/*
 * Behavior Designer action that fires the assigned map trigger with the onRemoteCall condition
 * when it starts. It logs a warning if no trigger is set and succeeds on its first update.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Assets.Scripts.MapTriggers;
using Tanks;

public class SpawnUnit : BehaviorDesigner.Runtime.Tasks.Action
{
    public Assets.Scripts.MapTriggers.TriggerObject spawnUnit;

    public override void OnStart()
    {
        if (spawnUnit != null)
        {
            spawnUnit.Execute(TriggerClass.EventCondition.onRemoteCall);
        }
        else
        {
            Debug.LogWarning("No unit for spawn");
        }
    }

    public override TaskStatus OnUpdate()
    {
        return TaskStatus.Success;
    }
}
