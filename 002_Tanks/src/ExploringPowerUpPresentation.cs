/*
 * Fills the localized exploring description with the scaled range and the working time in seconds.
 */
using Tanks;
using UnityEngine;



public class ExploringPowerUpPresentation : DefaultPowerUpPresentation
{
    public override string GetDescription(PowerUp powerUp)
    {
        var desc = Localization.Get("item.descr." + powerUp.type);
        
        // Range is multiplied by 30 before display: range 2 shows as 60.
        return string.Format(desc, powerUp.range * 30f, powerUp.workingTime + " " + Localization.Get("TIME_SS"));
    }
}
