/*
 * The map triggers: a unit to spawn (ITriggerObject), a turret tower to place (its settings, read
 * by BuildManager.SpawnTurretTower), a counter kept on a unit (ITriggerUnit) and a zone that fires
 * when a unit drives into it (ITriggerZone).
 */
using UnityEngine;

public interface ITriggerObject
{
}

public interface ITriggerObjectTurretTower
{
    Transform ThisT { get; }
    string PrefabName { get; }
    Tanks._PlayerSide Side { get; }
    int ShellShopID { get; }
    int ShellCount { get; }
    int ExtraShellCount { get; }
    int Hp { get; }
    float VisibilityR { get; }
    float BaseRange { get; }
    float Cooldown { get; }
    float ReloadDuration { get; }
    int ClipSize { get; }
    float FrontArmor { get; }
    float BackArmor { get; }
    float SideArmor { get; }
    float MaxRotationAngle { get; }
}

public interface ITriggerUnit
{
}

public interface ITriggerZone
{
    void Execute(UnitTower ut);
}
