/*
 * A static table mapping each power-up type to the presentation object that formats its
 * description and cooldown. One shared instance serves each entry, and mine fields reuse the
 * artillery presentation.
 */
using System.Collections.Generic;
using Tanks;
using UnityEngine;



public class PowerUpPresentation
{
    private static Dictionary<PowerUpType, IPowerUpPresentation> data = new Dictionary<PowerUpType, IPowerUpPresentation> { 
        {PowerUpType.None, new DefaultPowerUpPresentation()},
        {PowerUpType.Airstrike, new AirstrikePowerUpPresentation()},
        {PowerUpType.Artillery, new ArtilleryPowerUpPresentation()},
        {PowerUpType.Exploring, new ExploringPowerUpPresentation()},
        {PowerUpType.Repair, new RepairPowerUpPresentation()},
        {PowerUpType.Stats, new StatsPowerUpPresentation()},
        {PowerUpType.MineField, new ArtilleryPowerUpPresentation()},
    };
    
    public static IPowerUpPresentation Get(PowerUpType powerUpTypeowerUp)
    {
        // A type with no entry makes the dictionary indexer throw KeyNotFoundException.
        return data[powerUpTypeowerUp];
    }
}
