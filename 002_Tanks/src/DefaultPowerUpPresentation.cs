/*
 * Base power-up presentation: the description is the localized text keyed by power-up type, and
 * the cooldown reads as "instant" at zero or below, else seconds with a unit label. Subclasses
 * override only the description.
 */
using Tanks;
using UnityEngine;



public class DefaultPowerUpPresentation : IPowerUpPresentation
{
    public virtual string GetDescription(PowerUp powerUp)
    {
        return Localization.Get("item.descr." + powerUp.type);
    }

    public string GetCooldown(PowerUp powerUp)
    {
        // A cooldown of 5 gives "5 " followed by the localized seconds label.
        return powerUp.cooldown <= 0 ? Localization.Get("powerUpInstant_PARAM") : powerUp.cooldown + " " + Localization.Get("TIME_SS");
    }


}
