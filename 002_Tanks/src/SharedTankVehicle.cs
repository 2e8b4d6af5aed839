/*
 * A behaviour tree variable that holds the tank (its TankVehicle) a tree drives, shared by the
 * tree's AI tasks.
 */
using System;
using BehaviorDesigner.Runtime;
using Tanks;

[Serializable]
public class SharedTankVehicle : SharedVariable<TankVehicle>
{
    public static implicit operator SharedTankVehicle(TankVehicle value)
    {
        return new SharedTankVehicle { Value = value };
    }
}
