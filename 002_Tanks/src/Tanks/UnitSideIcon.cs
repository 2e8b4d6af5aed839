/*
 * Maps three unit sides to icon name strings, using a table filled once by the static constructor.
 */
using System.Collections.Generic;

namespace Tanks
{
    public class UnitSideIcon
    {
        //Атрибуты и переменные класса --------------------------
        private static Dictionary<UnitSide, string> smallIcons;
        //-------------------------------------------------------

        static UnitSideIcon()
        {
            smallIcons = new Dictionary<UnitSide, string>();
            smallIcons[UnitSide.Ussr] = "side_ussr_01";
            smallIcons[UnitSide.Germany] = "side_germany_01";
            smallIcons[UnitSide.Allies] = "side_allies_01";
        }

        public static string GetSideFlag(UnitSide side)
        {
            // Sides with no entry get the empty string instead of an indexer exception.
            if (!smallIcons.ContainsKey(side))
                return string.Empty;

            return smallIcons[side];
        }
    }
}
