/*
 * Loads effect, marker and projectile prefabs from Resources when the component wakes, and exposes
 * them through a static instance so other code can spawn them. Each prefab comes from a fixed
 * Resources path. The buff and bonus tables are filled per enum value from "Elements/PowerUps/"
 * plus that value's name. The instance is cleared when the object is destroyed.
 */
using System;
using System.Collections.Generic;
using Tanks;
using UnityEngine;

public class Effects : MonoBehaviour {

    /// <summary>
    /// Set in Awake and cleared in OnDestroy; it is null before the component wakes or after it is
    /// gone.
    /// </summary>
    public static Effects instance;

    public GameObject TotalExplosion
        ,
        MissEffect
        ,
        Leaves
        ,
        zaborDestruction
        ,
        metalDestruction
        ,
        MissEffectArtillery
        ,
        targetPoint
        ,
        ripple
        ,
        craterBig
        ,
        craterSmall
        ,
        capturingIndicator
        ,
        controlPointTimer
        ,
        birds
        ,
        rangeIndicator
        ,
        smokeGas
        ,
        exploring
        ,
        repairPowerUp
        ,
        refuelPowerUp
        ,
        accuracyPowerUp
        ,
        explorePointPowerUp
        ,
        bombFallPowerUp
        ,
        bombFallDirectPowerUp
        ,
        artilleryStrikePoint
        ,
        airStrikePoint
        ,
        shootFire01
        ,
        shootFire02
        ,
        dust
        ,
        trailSmall
        ,
        trailNormal
        ,
        healthBar;

    public GameObject[] specialShell;
    public GameObject mineExplode;
    public GameObject mineSmokeCloud;
    public GameObject AOEExplosion;
    public GameObject hpRestoreShell;
    public GameObject smokeCloud;

    public GameObject activeAbility;

    /// <summary>
    /// Keyed by enum value; filled in Awake from the value names.
    /// </summary>
    public Dictionary<PowerUpBuffCategory, GameObject> buffs = new Dictionary<PowerUpBuffCategory, GameObject>();
    public Dictionary<BonusType, GameObject> bonuses = new Dictionary<BonusType, GameObject>();

    void Awake()
    {
        instance = this;
        // Resources.Load returns null for a missing path, so any field can be null if its prefab
        // is absent.
        TotalExplosion = Resources.Load("Effects/TotalExplosion") as GameObject;
        MissEffect = Resources.Load("Effects/MissEffect") as GameObject;
        Leaves = Resources.Load("Effects/Leaves") as GameObject;
        zaborDestruction = Resources.Load("Effects/ZaborDestruction") as GameObject;
        metalDestruction = Resources.Load("Effects/ZaborDestruction") as GameObject;
        MissEffectArtillery = Resources.Load("Effects/VzryvMimoArtillery") as GameObject;
        targetPoint = Resources.Load("Elements/PointCursor") as GameObject;
        ripple = Resources.Load("Elements/ripple01") as GameObject;
        craterBig = Resources.Load("Effects/Crater01") as GameObject;
        craterSmall = Resources.Load("Effects/Crater02") as GameObject;
        capturingIndicator = Resources.Load("Elements/CapturingIndicator") as GameObject;
        controlPointTimer = Resources.Load("Elements/ControlPointTimer") as GameObject;
        birds = Resources.Load("Effects/Birds") as GameObject;
        rangeIndicator = Resources.Load("Elements/RangeIndicator") as GameObject;
        smokeGas = Resources.Load("Effects/SmokeGas") as GameObject;
        exploring = Resources.Load("Effects/Exploring") as GameObject;
        int buffCategoryCount = (byte)Enum.GetValues(typeof(PowerUpBuffCategory)).Length;
        // Filled only when empty, so a second Awake on an already populated table adds nothing and
        // throws no duplicate-key error.
        if (buffs.Count == 0)
        {
            for (int i = 0; i < buffCategoryCount; i++)
            {
                // Keys are the integers 0 through count-1 cast to the enum, so a three-member enum
                // gives keys 0, 1 and 2, each with a path built from that value's ToString.
                buffs.Add((PowerUpBuffCategory)i, Resources.Load("Elements/PowerUps/" + ((PowerUpBuffCategory)i).ToString())
                    as GameObject);
            }
        }

        int bonusTypeCount = (byte)Enum.GetValues(typeof (BonusType)).Length;
        if (bonuses.Count == 0)
        {
            for (int i = 0; i < bonusTypeCount; i++)
            {
                // Same scheme as the buff table: one entry per integer below the member count,
                // with a path taken from the value's name.
                bonuses.Add((BonusType)i, Resources.Load("Elements/PowerUps/" + ((BonusType)i).ToString())
                    as GameObject);
            }
        }
        bombFallPowerUp = Resources.Load("Elements/PowerUps/BombFall") as GameObject;
        bombFallDirectPowerUp = Resources.Load("Elements/PowerUps/BombFallDirect") as GameObject;
        explorePointPowerUp = Resources.Load("Elements/PowerUps/ExplorePoint") as GameObject;
        artilleryStrikePoint = Resources.Load("Elements/PowerUps/Artillery") as GameObject;
        airStrikePoint = Resources.Load("Elements/PowerUps/Airstrike") as GameObject;
        shootFire01 = Resources.Load("Effects/ShootFire01") as GameObject;
        shootFire02 = Resources.Load("Effects/ShootFire02") as GameObject;
        dust = Resources.Load("Effects/Dust") as GameObject;
        trailSmall = Resources.Load("Effects/TrailSmall") as GameObject;
        trailNormal = Resources.Load("Effects/TrailNormal") as GameObject;
        healthBar = Resources.Load("Elements/AdditionalHealthBar") as GameObject;
        specialShell = new GameObject[7];
        // Array index i holds prefab number i+1, so specialShell[0] is SO_Special_1 and
        // specialShell[6] is SO_Special_7.
        for (int i = 0; i < 7; i++)
        {
            specialShell[i] = Resources.Load("ShootObjects/SO_Special_" + (i + 1)) as GameObject;
        }
        mineExplode = Resources.Load("Effects/MineExplode") as GameObject;
        mineSmokeCloud = Resources.Load("Effects/MineSmokeCloud") as GameObject;
        smokeCloud = Resources.Load("Effects/SmokeCloud") as GameObject;
        activeAbility = Resources.Load("Effects/ActiveAbility") as GameObject;
        AOEExplosion = Resources.Load("Effects/AOEExplosion") as GameObject;
        hpRestoreShell = Resources.Load("ShootObjects/SO_HPRestore") as GameObject;
    }

    void OnDestroy()
    {
        // Clears the static reference so callers do not keep a destroyed component.
        instance = null;
    }
}
