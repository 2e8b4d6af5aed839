/*
 * Behavior Designer actions for campaign trees. AttackMode watches one tank's target and drops it
 * back to Wander, MoveCamera aims the camera, and Pause waits a set number of seconds. Prepare
 * indexes the scene's trigger objects by ID in a static map that SpawnWaveAttack reads to fire
 * triggers remotely, so Prepare has to run first.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using System.Collections.Generic;
using Tanks;
using Assets.Scripts.MapTriggers;

//Default Tasks, that use in Campaign mode


[TaskCategory ( "AI")]
public class AttackMode : Action {
    
/// <summary>
/// Read once in OnStart; later changes to the shared value are not seen.
/// </summary>
public SharedTankVehicle currentTank;

private TankVehicle tank;

public override void OnStart() {

        tank = currentTank.Value;


    }

/// <summary>
/// Fails with no target and succeeds once the enemy is no longer close, switching to Wander in both
/// cases. Otherwise it keeps running, but sets Wander whenever any CPU tank shares this tank's
/// alliance tag.
/// </summary>
public override TaskStatus OnUpdate() {

        if (tank.ut.target == null) {

            tank.mem.mode = AI.AIBehavior.Wander;
            return TaskStatus.Failure;
            
        }

        if (!tank.ut.closeEnemy) {

            tank.mem.mode = AI.AIBehavior.Wander;
            return TaskStatus.Success;
            
        }

        string alliance = tank.mem.alliance;
        
        foreach (Tank u in RTMModel.enemyTanks) {

            if (u.vehicle.mem.alliance == alliance) {
                
                tank.mem.mode = AI.AIBehavior.Wander;
            }
        }
        
    return TaskStatus.Running;
}
}


[TaskCategory ( "Campaign")]
public class MoveCamera : Action {

public SharedVector3 position;
    public SharedTransform transf;
    
    /// <summary>
    /// A set transform wins over position, and a zero position counts as unset, leaving the camera
    /// target unchanged.
    /// </summary>
    public override void OnStart() {

        if (transf.Value != null)
        {
            GameControl.gameControl.camTarget = transf.Value.position;
        }
        else if (!position.Value.Equals(Vector3.zero))
        {
            GameControl.gameControl.camTarget = position.Value;
        }
}

public override TaskStatus OnUpdate() {

    return TaskStatus.Success;
}
}


[TaskCategory ( "Campaign")]
public class Pause : Action {


private float nextF;
    
public int time = 1;

public override void OnStart() {

        // E.g. starting at 12.5 s with time 1, the first update after 13.5 s succeeds.
        nextF = Time.time + time;

}

public override TaskStatus OnUpdate() {

        if (Time.time > nextF) return TaskStatus.Success;
        return TaskStatus.Running;
}

}


[TaskCategory ( "Campaign")]
 public class SpawnWaveAttack : Action {

    public Assets.Scripts.MapTriggers.TriggerIDClass[] objects;

    /// <summary>
    /// IDs of the triggers this task fires; IDs missing from Prepare's map are skipped.
    /// </summary>
    [SerializeField]
    List<int> triggersId = new List<int>();

    
public override void OnStart() {
        foreach (int ID in triggersId) {
            Assets.Scripts.MapTriggers.TriggerObject ts;
            if (Prepare.spawnObjects.TryGetValue(ID, out ts))
                ts.Execute(TriggerClass.EventCondition.onRemoteCall);
        }     
}
public override TaskStatus OnUpdate() {
        return TaskStatus.Success;
}
} 


[TaskCategory("Campaign")]
public class Prepare: Action
{
    [System.NonSerialized]
    public static Dictionary<int, Assets.Scripts.MapTriggers.TriggerObject> spawnObjects = 
                                            new Dictionary<int, Assets.Scripts.MapTriggers.TriggerObject>();

    public override void OnStart()
    {
        // Rebuilt on each start; objects without a TriggerObject are skipped, and a repeated ID
        // keeps the first one found.
        spawnObjects.Clear();
        Assets.Scripts.MapTriggers.TriggerIDClass[] triggersIdOnTheScene = FindObjectsOfType<Assets.Scripts.MapTriggers.TriggerIDClass>();
        foreach (Assets.Scripts.MapTriggers.TriggerIDClass triggers  in triggersIdOnTheScene)
        {
            Assets.Scripts.MapTriggers.TriggerObject to = triggers.gameObject.GetComponent<Assets.Scripts.MapTriggers.TriggerObject>();
            if (to != null)
            {
                if (spawnObjects.ContainsKey(triggers.ID)) continue;
                spawnObjects.Add(triggers.ID, to);
            }
        }
    }

    public override TaskStatus OnUpdate()
    {
        return TaskStatus.Success;
    }
}
