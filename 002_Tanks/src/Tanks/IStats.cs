/*
 * The combat figures of a vehicle that the stats panel shows and compares: a default unit's base
 * figures, or a user's vehicle with its upgrades.
 */
namespace Tanks
{
    public interface IStats
    {
        int GetUnitId();
        float GetMaxHP();
        float GetSpeed();
        float GetTurnSpeed();
        float GetFrontArmor();
        float GetSideArmor();
        float GetBackArmor();
        float GetAmmoCount();
        float GetRange();
        float GetAimingTime();
        float GetVisibilityRadius();
        float GetMinAccuracy();
        float GetMaxAccuracy();
        float GetMinDamage();
        float GetMaxDamage();
        float GetMinArmorPen();
        float GetMaxArmorPen();
        float GetCaliber();
        float GetRate(float bonus = 0f);
    }
}
