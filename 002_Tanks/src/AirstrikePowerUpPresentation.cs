/*
 * Fills the localized airstrike description template with the bomb count and the bomb shell's
 * average damage.
 */
using Tanks;
using UnityEngine;



public class AirstrikePowerUpPresentation : DefaultPowerUpPresentation
{
    public override string GetDescription(PowerUp powerUp)
    {
        var desc = Localization.Get("item.descr." + powerUp.type);
        // The second value is the mean of min and max damage: mindamage 40 and maxdamage 61 give
        // 50.5.
        return string.Format(desc, powerUp.bombNum, (powerUp.bombIdShell.mindamage + powerUp.bombIdShell.maxdamage) / 2f);
    }
}
