/*
 * Behavior Designer action that fires the tank's active ability. If the shared tank is empty it
 * first fills it from this object's TankVehicle, and it fails only when no TankVehicle exists.
 */
using BehaviorDesigner.Runtime.Tasks;
using Tanks;

[TaskCategory("AI")]
public class UseActiveAbility : Action
{
    public SharedTankVehicle currentTank;

    public override void OnStart()
    {

    }

    public override TaskStatus OnUpdate()
    {
        if (currentTank.Value == null)
        {
            currentTank.Value = gameObject.GetComponent<TankVehicle>();
        }
        if (currentTank.Value == null)
        {
            return TaskStatus.Failure;
        }
        currentTank.Value.ut.UseActiveAbilityNew();
        return TaskStatus.Success;
    }
}
