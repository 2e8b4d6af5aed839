/*
 * Fills the localized repair description with the localized activation-target text and the maximum
 * HP.
 */
using Tanks;
using UnityEngine;



public class RepairPowerUpPresentation : DefaultPowerUpPresentation
{
    public override string GetDescription(PowerUp powerUp)
    {
        var desc = Localization.Get("item.descr." + powerUp.type);
        return string.Format(desc, Localization.Get("powerUp.params.targets." + powerUp.activation), powerUp.maxHP);
    }
}
