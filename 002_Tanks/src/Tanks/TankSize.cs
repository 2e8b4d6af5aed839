/*
 * Maps tank sizes and types to short label and icon name strings, and converts between integers
 * and a base-30 text code. Every lookup checks ContainsKey first, so an unmapped enum value
 * returns an empty string instead of throwing. TriHex uses a 30-character alphabet in which a
 * character's value is its position, and GetNumber reverses GetCode for non-negative numbers.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tanks {
    public static class TankSizeExt {
        static readonly Dictionary<TankSize, string> map = new Dictionary<TankSize, string> {
            {TankSize.Scout, string.Empty}
        };

        /// <summary>
        /// Sizes not in the map get string.Empty instead of a KeyNotFoundException.
        /// </summary>
        public static string GetLabel(this TankSize size) {
            if(!map.ContainsKey(size))
                return string.Empty;

            return map[size];
        }
    }

    public class TankTypeIcon {
        private static readonly Dictionary<TankType, string> TypeMap;

        /// <summary>
        /// The static constructor fills the map once, before the first GetIcon call.
        /// </summary>
        static TankTypeIcon() {
            TypeMap = new Dictionary<TankType, string>();
            TypeMap[TankType.Car] = "SC_type_01";
            TypeMap[TankType.Light] = "LT_type_01";
            TypeMap[TankType.Medium] = "MT_type_01";
            TypeMap[TankType.Heavy] = "HT_type_01";
            TypeMap[TankType.Artillery] = "SPG_type_01";
            TypeMap[TankType.AntiTank] = "AT_type_01";
        }

        public static string GetIcon(TankType type) {

            if (!TypeMap.ContainsKey(type))
                return string.Empty;

            return TypeMap[type];
        }
    }

    public static class TankTypeExt {
        static readonly Dictionary<TankType, string> Map = new Dictionary<TankType, string> {
            {TankType.Car, "SC"},
            {TankType.Light, "LT"},
            {TankType.Medium, "MT"},
            {TankType.Heavy, "HT"},
            {TankType.Artillery, "SPG"},
            {TankType.AntiTank, "TD"}
        };

        /// <summary>
        /// Returns the short class label for a type, or an empty string for an unmapped type.
        /// </summary>
        public static string GetLabel(this TankType type) {
            if(!Map.ContainsKey(type))
                return string.Empty;

            return Map[type];
        }
    }

    public static class TriHex
    {
        /// <summary>
        /// Index 0 is "1" and index 29 is "Z". SymbolString holds the same characters in the same
        /// order for IndexOf and Contains lookups.
        /// </summary>
        static readonly string[] Symbols = {"1", "2", "3", "4", "5", "6", "7", "8", "9", "B", "C", "D", "F", "G", "H", "J", "K", "L", "M", "N", "P", "Q", "R", "S", "T", "V", "W", "X", "Y", "Z"};
        const string SymbolString = "123456789BCDFGHJKLMNPQRSTVWXYZ";
        const int basis = 30;
        /// <summary>
        /// Collects remainders least significant digit first, then reverses them. Example: 31 gives
        /// remainder 1 ("2") and quotient 1 ("2"), so "22"; 0 gives "1". A negative number indexes
        /// Symbols with a negative value and throws.
        /// </summary>
        public static string GetCode(int number)
        {
            string code = "";
            while (number >= basis) { code += Symbols[number % basis]; number = number / basis;  }
            code += Symbols[number];
            var charArray = code.ToCharArray();
            System.Array.Reverse(charArray);
            return new string(charArray);
        }
        /// <summary>
        /// Weights each character's alphabet index by 30 to the power of its distance from the end,
        /// so "22" gives 1*30 + 1 = 31. The code must come without the leading '#' that IsValid can
        /// require.
        /// </summary>
        public static int GetNumber(string Code)
        {
            int number = 0;
            for (int i = 0; i < Code.Length; i++)
            {
                number += SymbolString.IndexOf(Code.Substring(Code.Length - i - 1, 1)) * ((int)System.Math.Pow(basis, i));
            }
            return number;
        }
        /// <summary>
        /// Null or empty is invalid. With hasNumberSign, the first character must be '#', and every
        /// later character must be in the alphabet, so "#22" passes and "#" alone also passes.
        /// </summary>
        public static bool IsValid (string code, bool hasNumberSign = true)
        {
            bool valid = false;
            if (!string.IsNullOrEmpty(code))
            {
                if (hasNumberSign)
                    valid = (code [0] == '#');
                else
                    valid = true;

                if (valid)
                {
                    for (int i=hasNumberSign ? 1 : 0; i<code.Length; i++)
                    {
                        if (!SymbolString.Contains (code.Substring (i, 1)))
                        {
                            return false;
                        }
                    }
                }
            }
            return valid;
        }
    }
}
