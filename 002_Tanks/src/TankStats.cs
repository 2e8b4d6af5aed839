/*
 * Fills a stats panel for a tank and colours each stat against a second tank. SetTank compares two
 * tanks and hides the bonus row. SetUpgrade compares a tank with itself, so every base stat shows
 * the equal colour, and shows one extra row for an upgrade. ShowBonusStats moves that row under
 * the affected stat, fills its text and state, and highlights the stat's row. The grid is
 * repositioned whenever the extra row is shown or hidden.
 */
using UnityEngine;
using System.Collections.Generic;
using Tanks;

public class TankStats : MonoBehaviour
{
    /// <summary>
    /// Divisor in GetAccuracy; an average spread at or above its square root hits the cap of 100.
    /// </summary>
    private const float ACCURACY_SPRAY_AREA_RADIUS = 452.16f;

    public UILabel health;
    public UILabel turnSpeed;
    public UILabel armor;
    public UILabel damage;
    public UILabel rate;
    public UILabel armorPen;
    public UILabel accuracy;
    public UILabel range;
    public UILabel view;
    public UILabel ammo;
    public UILabel speed;
    public UILabel aimingTime;

    public UILabel healthValue;
    public UILabel turnSpeedValue;
    public UILabel armorValue;
    public UILabel damageValue;
    public UILabel rateValue;
    public UILabel armorPenValue;
    public UILabel accuracyValue;
    public UILabel rangeValue;
    public UILabel viewValue;
    public UILabel ammoValue;
    public UILabel speedValue;
    public UILabel aimingTimeValue;

    public UILabel extraLabel;
    public UISprite extraIcon;
    public UILabel extraValueLabel;
    public UIWidget extraContainer;

    public UIGrid grid;

    /// <summary>
    /// Tank whose values are displayed.
    /// </summary>
    private IStats selectedTank;
    /// <summary>
    /// Baseline for the stat colours; ShowStats and ShowAmmoStats use both fields, so SetTank or
    /// SetUpgrade must run first.
    /// </summary>
    private IStats tankToCompare;

    private int upgradeId;
    /// <summary>
    /// Already converted by GetUpgradeValue or, for reload duration, turned into a rate difference.
    /// </summary>
    private float upgradeValue;
    private UpgradeType upgradeType;
    private bool isSet;
    /// <summary>
    /// Maps an upgrade type to the grid row index of the stat it changes; the three armor types
    /// share row 1 and both accuracies share row 7. Types not listed make ShowBonusStats return
    /// early, leaving the extra row as it was.
    /// </summary>
    private Dictionary<UpgradeType, int> sorter = new Dictionary<UpgradeType, int>
    {
        {UpgradeType.maxHP, 0},
        {UpgradeType.backArmor, 1},
        {UpgradeType.frontArmor, 1},
        {UpgradeType.sideArmor, 1},
        {UpgradeType.visibilityRadius, 2},
        {UpgradeType.aimingTime, 12},
        {UpgradeType.reloadDuration, 6},
        {UpgradeType.speed, 3},
        {UpgradeType.turnSpeed, 5},
        {UpgradeType.maxAccuracy, 7},
        {UpgradeType.minAccuracy, 7},
        {UpgradeType.damage, 8},
        {UpgradeType.piercing, 9},
        {UpgradeType.range, 10},
    };


    public void SetTank(IStats currentTank, IStats tankToCompare)
    {
        selectedTank = currentTank;
        this.tankToCompare = tankToCompare;
        ShowStats();
        ShowAmmoStats();
        HideBonusStats();
    }

    /// <summary>
    /// Scales raw upgrade amounts for display: range, speed and visibility by 30, both accuracies
    /// by 4.8, and anything else unchanged. For example, a range upgrade of 2 shows as 60.
    /// </summary>
    private float GetUpgradeValue(UpgradeType type, float value)
    {
        switch (type)
        {
            case UpgradeType.range: return value * 30;
            case UpgradeType.speed: return value * 30;
            case UpgradeType.visibilityRadius: return value * 30;
            case UpgradeType.minAccuracy:
            case UpgradeType.maxAccuracy: return value * 4.8f;
            default: return value;
        }
    }

    public void SetUpgrade(IStats currentTank, int upgradeId, UpgradeType type, float upgradeValue, bool isSet)
    {
        selectedTank = currentTank;
        // Comparing the tank against itself makes every base stat equal.
        this.tankToCompare = currentTank;
        this.upgradeId = upgradeId;
        this.upgradeType = type;
        // Reload upgrades are shown as the rate change they cause, GetRate(upgradeValue) minus
        // GetRate(0), rather than as the raw value.
        this.upgradeValue = type != UpgradeType.reloadDuration ? GetUpgradeValue(type, upgradeValue) : currentTank.GetRate(upgradeValue) - currentTank.GetRate(0f);
        this.isSet = isSet;
        ShowStats();
        ShowAmmoStats();
        ShowBonusStats();
    }

    public void ShowStats()
    {
        healthValue.text = selectedTank.GetMaxHP().ToString();
        turnSpeedValue.text = selectedTank.GetTurnSpeed() + "";
        rateValue.text = string.Format("{0:N2}", selectedTank.GetRate(0));
        accuracyValue.text = GetAccuracy(selectedTank.GetMinAccuracy(), selectedTank.GetMaxAccuracy()).ToString();
        viewValue.text = selectedTank.GetVisibilityRadius() + "";
        speedValue.text = System.Math.Round(selectedTank.GetSpeed()) + ""; 
        // Armor is shown as front / side / back but coloured by the sum of all three.
        armorValue.text = selectedTank.GetFrontArmor() + " / " + selectedTank.GetSideArmor() + " / " + selectedTank.GetBackArmor();
        ammoValue.text = selectedTank.GetAmmoCount() + "";
        rangeValue.text = selectedTank.GetRange() + "";
        aimingTimeValue.text = selectedTank.GetAimingTime() + "";

        health.color = healthValue.color = GetStatColor(selectedTank.GetMaxHP(), tankToCompare.GetMaxHP());
        turnSpeed.color = turnSpeedValue.color = GetStatColor(selectedTank.GetTurnSpeed(), tankToCompare.GetTurnSpeed());
        rate.color = rateValue.color = GetStatColor(selectedTank.GetRate(0), tankToCompare.GetRate(0));
        accuracy.color = accuracyValue.color = GetStatColor(GetAccuracy(selectedTank.GetMinAccuracy(), selectedTank.GetMaxAccuracy()), GetAccuracy(tankToCompare.GetMinAccuracy(), tankToCompare.GetMaxAccuracy()));
        view.color = viewValue.color = GetStatColor(selectedTank.GetVisibilityRadius(), tankToCompare.GetVisibilityRadius());
        speed.color = speedValue.color = GetStatColor(selectedTank.GetSpeed(), tankToCompare.GetSpeed());
        armor.color = armorValue.color = GetStatColor(selectedTank.GetFrontArmor() + selectedTank.GetSideArmor() + selectedTank.GetBackArmor(), tankToCompare.GetFrontArmor() + tankToCompare.GetSideArmor() + tankToCompare.GetBackArmor());
        ammo.color = ammoValue.color = GetStatColor(selectedTank.GetAmmoCount(), tankToCompare.GetAmmoCount());
        range.color = rangeValue.color = GetStatColor(selectedTank.GetRange(), tankToCompare.GetRange());
        // The arguments are swapped so that a lower aiming time counts as better.
        aimingTime.color = aimingTimeValue.color = GetStatColor(tankToCompare.GetAimingTime(), selectedTank.GetAimingTime());
    }


    public void ShowAmmoStats()
    {
        damageValue.text = selectedTank.GetMinDamage() + "-" + selectedTank.GetMaxDamage();
        armorPenValue.text = selectedTank.GetMinArmorPen() + "-" + selectedTank.GetMaxArmorPen();
        rangeValue.text = selectedTank.GetRange() + "";

        // Damage and armor pen show min-max ranges but are coloured by the minimum only.
        damage.color = damageValue.color = GetStatColor(selectedTank.GetMinDamage(), tankToCompare.GetMinDamage());
        armorPen.color = armorPenValue.color = GetStatColor(selectedTank.GetMinArmorPen(), tankToCompare.GetMinArmorPen());
        range.color = rangeValue.color = GetStatColor(selectedTank.GetRange(), tankToCompare.GetRange());
    }

    public void ShowBonusStats()
    {
        if (!sorter.ContainsKey(upgradeType)) { return; }

        int siblingIndex = sorter[upgradeType];
        // Place the extra row directly after the affected stat's row.
        extraContainer.transform.SetSiblingIndex(siblingIndex + 1);

        // Armor upgrades fill only their own slot of the front/side/back triple; for example, 5
        // for side armor gives 0/5/0.
        if (upgradeType == UpgradeType.frontArmor)
        {
            extraValueLabel.text = upgradeValue + "/0/0";
        }
        else if (upgradeType == UpgradeType.sideArmor)
        {
            extraValueLabel.text = "0/" + upgradeValue + "/0";
        }
        else if (upgradeType == UpgradeType.backArmor)
        {
            extraValueLabel.text = "0/0/" + upgradeValue;
        }
        else
        {
            // Aiming time gets a minus sign and all others a plus. Non-integers use two decimals,
            // so 1.5 gives +1.50 and 2 gives +2.
            extraValueLabel.text = (upgradeType == UpgradeType.aimingTime ? "-" : "+") + (upgradeValue != System.Math.Round(upgradeValue) ? string.Format("{0:N2}", upgradeValue) : upgradeValue.ToString());
        }

        // The research for this tank and upgrade id is looked up or created to get its state.
        ResearchState state = ResearchService.Instance.GetState(ResearchService.Instance.GetOrCreateResearch (selectedTank.GetUnitId (), upgradeId));

        // Being equipped takes priority over state for the colour, icon and label. Otherwise the
        // colour sets Researched apart from the other states, while the icon and label separate
        // Available, Researched and the rest.
        extraLabel.color = extraValueLabel.color = extraIcon.color = isSet ? new Color32(214, 169, 62, 255) : 
            (state == ResearchState.Researched ? new Color32(136, 162, 55, 255) : new Color32(127, 139, 136, 255));
        extraIcon.spriteName = isSet ? "chekbox_02" : (state == ResearchState.Available ? "stats_not_researched_01" : (state == ResearchState.Researched ? "stats_available_01" : "stats_locked_01"));

        extraLabel.text = Localization.Get(isSet ? "hangarMenu.equipped" : (state == ResearchState.Available ? "researchMenu.notResearched" : (state == ResearchState.Researched ? "researchMenu.upgradeAvailable" : "researchMenu.upgradeLocked")));
        extraContainer.gameObject.SetActive(true);

        // Highlight the labels of the affected stat's row with the same colour used for better
        // stats.
        UILabel[] components = grid.transform.GetChild(siblingIndex).transform.GetComponentsInChildren<UILabel>();
        foreach (UILabel item in components)
        {
            item.color = new Color32(214, 169, 62, 255);
        }
        grid.Reposition();
    }

    public void HideBonusStats()
    {
        extraContainer.gameObject.SetActive(false);
        grid.Reposition();
    }

    /// <summary>
    /// Alwayses compares stat1 from foreground(tank in work) and stat2 from background(compareTo tank)
    /// </summary>
    /// <param name="stat1">Tank stat from foreground(tank in work).</param>
    /// <param name="stat2">Tank stat from background(compareTo tank).</param>
    private Color32 GetStatColor(float stat1, float stat2)
    {
        // There are three outcomes: equal, stat1 higher, or stat1 lower, each with its own fixed
        // colour.
        return stat1 == stat2 ? new Color32(174, 191, 111, 255) : (stat1 > stat2 ? new Color32(214, 169, 62, 255) : new Color32(180, 49, 34, 255));
    }

    /// <summary>
    /// Averages min and max into a spread r and returns 100 * r² / 452.16, capped at 100 and
    /// floored to one decimal. For example, min = max = 10 gives 22.116, shown as 22.1. If both are
    /// zero, the float division becomes infinite and the result is 0.
    /// </summary>
    public static float GetAccuracy(float min, float max)
    {
        var _range = (min + max) / 2;
        var accuracy = 100 / (ACCURACY_SPRAY_AREA_RADIUS / (_range * _range));
        accuracy = System.Math.Min(100, accuracy);
        return (float)(System.Math.Floor(accuracy * 10) / 10);
    }
}
