/*
 * Holds a map zone number with its building ids and forLevel and forGold values. Both values
 * default to zero, and buildingIds stays null until assigned.
 */
using ExitGames.Client.Photon;
using UnityEngine;

namespace Tanks
{
    /// <summary>
    /// Зона игровой карты с доступными в ней постройками
    /// </summary>
    public class Zone
    {                                  
         public int zone;
         public int[] buildingIds;
         public int forLevel = 0;
         public int forGold = 0;

         public Zone(int zone) {
            this.zone = zone;
         }
    }
}
