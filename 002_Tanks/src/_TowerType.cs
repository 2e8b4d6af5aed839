/*
 * What a unit on the battlefield is (_TowerType) and how a computer-driven unit behaves
 * (_TowerBehavior): Attack units go after the targets they find, Guarding units hold their place.
 * The behaviour tree tasks name the same values as _BehaviorType.
 */
public enum _TowerType
{
    AttackUnit,
    Building,
    BaseDestroyer,
    AirPlane,
    ArtilleryGun,
    TurretTower
}

public enum _TowerBehavior
{
    Attack,
    Guarding
}

public static class _BehaviorType
{
    public const _TowerBehavior Attack = _TowerBehavior.Attack;
    public const _TowerBehavior Guarding = _TowerBehavior.Guarding;
}

// Which kind of building a unit is; None for every unit that is not a military base.
public enum _BuildingType
{
    None,
    MilitaryBase
}

// How a computer-driven unit picks among its targets: by default the nearest, Intelli weighs the
// chance to destroy each (AI).
public enum _TargetPriority
{
    None,
    Intelli
}
