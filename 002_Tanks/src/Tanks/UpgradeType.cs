/*
 * Vehicle upgrades. A value indexes HangarUnit.upgradesSet (sized by the number of names), and the
 * upgrade config reads it as a server number; none marks an empty slot.
 */
namespace Tanks
{
    public enum UpgradeType
    {
        Undefined = -1,
        none = 0,
        frontArmor = 1,
        backArmor = 2,
        sideArmor = 3,
        maxHP = 4,
        speed = 5,
        turnSpeed = 6,
        minAccuracy = 7,
        maxAccuracy = 8,
        visibilityRadius = 9,
        range = 10,
        aimingTime = 11,
        reloadDuration = 12,
        piercing = 13,
        damage = 14
    }
}
