/*
 * Describes a stat power-up by filling its per-type localized template with the localized
 * activation target and a list of stat changes. GetString checks each modifier field in a fixed
 * order and adds one formatted entry per nonzero field, each followed by a space. AddStat formats
 * each entry from a localized stat name and a signed value.
 */
using Tanks;
using static Tanks.Skills;
using UnityEngine;

public class StatsPowerUpPresentation : DefaultPowerUpPresentation {
    public override string GetDescription(PowerUp powerUp) {
        string format = Localization.Get("item.descr." + powerUp.type);
        return string.Format(format, Localization.Get("powerUp.params.targets." + powerUp.activation), GetString(powerUp));
    }

    private string GetString(PowerUp powerUp) {
        string result = string.Empty;

        // Modifiers are fractions shown scaled by 100, so 0.15 becomes 15; side armor is read from
        // rightArmor alone.
        if (powerUp.frontArmor != 0.0f) {
            result += AddStat(ParamType.frontArmorPr, powerUp.frontArmor * 100.0f) + " ";
        }
        if (powerUp.backArmor != 0.0f) {
            result += AddStat(ParamType.backArmorPr, powerUp.backArmor * 100.0f) + " ";
        }
        if (powerUp.rightArmor != 0.0f) {
            result += AddStat(ParamType.sideArmorPr, powerUp.rightArmor * 100.0f) + " ";
        }
        if (powerUp.maxHP != 0.0f) {
            result += AddStat(ParamType.maxHPPr, powerUp.maxHP * 100.0f) + " ";
        }
        if (powerUp.speed != 0.0f) {

            result += AddStat(ParamType.speedPr, powerUp.speed * 100.0f ) + " ";
        }
        if (powerUp.reloadDuration != 0.0f) {
            result += AddStat(ParamType.reloadDurationPr, powerUp.reloadDuration * 100.0f) + " ";
        }
        if (powerUp.piercing != 0.0f) {
            result += AddStat(ParamType.piercingPr, powerUp.piercing * 100.0f) + " ";
        }
        if (powerUp.minAccuracy != 0.0f) {
            result += AddStat(ParamType.minAccuracyPr, powerUp.minAccuracy * 100.0f) + " ";
        }
        if (powerUp.maxAccuracy != 0.0f) {
            result += AddStat(ParamType.maxAccuracyPr, powerUp.maxAccuracy * 100.0f) + " ";
        }
        if (powerUp.visibilityRadius != 0.0f) {
            result += AddStat(ParamType.visibilityRadiusPr, powerUp.visibilityRadius * 100.0f) + " ";
        }
        if (powerUp.range != 0.0f) {
            result += AddStat(ParamType.rangePr, powerUp.range * 100.0f) + " ";
        }

        // Damage is one entry using the average of both bounds, e.g. 0.1 and 0.3 give 20.
        if (powerUp.minDamageShell != 0.0f || powerUp.maxDamageShell != 0) {
            result += AddStat(ParamType.damagePr, (powerUp.minDamageShell + powerUp.maxDamageShell) / 2 * 100.0f) + " ";
        }


        return result;
    }

    private string AddStat(ParamType stat, float value) {
        // Reload duration is prefixed with a minus and every other stat with a plus; the value is
        // appended with its default float formatting.
        return string.Format(Localization.Get("powerUp.params.stat"), Localization.Get("powerUp.stats." + stat), (stat == ParamType.reloadDurationPr ? "-" : "+") + value);
    }
}
