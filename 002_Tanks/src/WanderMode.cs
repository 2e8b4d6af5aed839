/*
 * AI task for a tank with no target in view. It switches to Seek when shared targets exist, or,
 * after being hit, moves toward a negative potential and explores where the hit came from. It then
 * steers toward the living enemy with the most HP, or toward its current target, and always
 * returns Success.
 */
using BehaviorDesigner.Runtime.Tasks;
using Tanks;
using static AI;
using BehaviorDesigner.Runtime;
using UnityEngine;

[TaskCategory("AI")]
public class WanderMode : Action
{
    public SharedTankVehicle currentTank;
    public SharedTransformList targets;

    TankVehicle tank;

    /// <summary>
    /// The tank is cached once here, so currentTank must be set before the task starts.
    /// </summary>
    public override void OnStart()
    {
        tank = currentTank.Value;
    }

    public override TaskStatus OnUpdate()
    {
        if (!tank.ut.targetInLOS)
        {
            if (targets.Value.Count > 0)
            {
                tank.mem.mode = AIBehavior.Seek;
            }
            else
            {
                // A whoHit of Vector3.zero means no hit has been recorded.
                if (!tank.ut.whoHit.Equals(Vector3.zero))
                {
                    Vector3 posPotential = potentialField.GetNearestNegativPotential(tank.thisT.position, (int)tank.ut.GetVisibilityR());
                    tank.movePosition = posPotential;
                    RTMModel.currentPowerUp = new PowerUp(PowerUpType.Exploring);
                    RTMModel.SendAndExploreRegion(tank.ut.whoHit, true);
                }
            }
        }

        if (tank.ut.target == null)
        {
            float maxArmor = 0f;
            Tank enemy = null;
            foreach (Tank t in RTMModel.enemyTanks)
            {
                if (t.dead)
                {
                    continue;
                }
                if (t.tower.HPAttribute.HP > maxArmor)
                {
                    maxArmor = t.tower.HPAttribute.HP;
                    enemy = t;
                }
            }
            if (enemy == null)
            {
                return TaskStatus.Success;
            }
            // When the enemy is closer than 3 units, no new move position is set.
            if (Vector3.Distance(enemy.tower.thisT.position, tank.ut.thisT.position) < 3f)
            {
                return TaskStatus.Success;
            }

            if (tank.ut.tankType == TankType.Heavy || tank.ut.tankType == TankType.Medium)
            {
                // Only heavy and medium tanks advance, to a point 3 units toward the enemy, so
                // from (0,0,0) toward (10,0,0) the point is (3,0,0).
                tank.movePosition = tank.ut.thisT.position + (enemy.tower.thisT.position - tank.ut.thisT.position).normalized * 3;
            }
        }
        else
        {
            // With a target, the step is 2 units toward it.
            tank.movePosition = tank.ut.thisT.position + (tank.ut.target.thisT.position - tank.ut.thisT.position).normalized * 2;
        }
        if (tank == null || tank.ut == null || tank.ut.target == null)
        {
            return TaskStatus.Success;
        }
        return TaskStatus.Success;
    }
}
