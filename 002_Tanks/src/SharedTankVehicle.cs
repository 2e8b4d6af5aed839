/*
 * A behaviour tree variable that holds the tank (its TankVehicle) a tree drives, shared by the
 * tree's AI tasks through Value.
 */
using System;
using BehaviorDesigner.Runtime;
using Tanks;

[Serializable]
public class SharedTankVehicle : SharedVariable<TankVehicle>
{
}
