/*
 * Maps each map name to the list of bundles that map needs. The list is parsed from one server
 * string. CreateFrom builds one entry per map, and callers then ask each entry in turn with
 * GetBundlesIfForMap until one matches.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.ServerTypes
{
    public class BundlesForMapInfo
    {
        private readonly string _map;
        private readonly List<string> _bundles;

        public BundlesForMapInfo(string map, List<string> bundles)
        {
            this._bundles = bundles;
            this._map = map;
        }

        /// <summary>
        /// The map names are compared by exact, case-sensitive string equality. On a match, the
        /// stored list itself is handed out, so a change the caller makes to it changes this entry
        /// too.
        /// </summary>
        public bool GetBundlesIfForMap(string map, out List<string> bundles)
        {
            if (this._map == map)
            {
                bundles = this._bundles;
                return true;
            }
            bundles = null;
            return false;
        }

        /// <summary>
        /// Reads records separated by semicolons, each written as a map name followed by bundle
        /// names separated by commas. Example: "forest, a, b;desert" gives forest with [a, b] and
        /// desert with an empty list. Names are trimmed only after splitting.
        /// </summary>
        public static List<BundlesForMapInfo> CreateFrom(string data)
        {
            if (data == null)
            {
                // A null string is rejected at once rather than failing inside Split.
                throw new NullReferenceException();
            }
            
            var result = new List<BundlesForMapInfo>();
            var lines =data.Split(new[]{';'}, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                var items = line.Split(new[]{','}, StringSplitOptions.RemoveEmptyEntries);
                // After the empty lines are removed, this case occurs only for a line made
                // entirely of commas, such as ",,". Such a line is skipped.
                if (items.Length == 0)
                {
                    continue;
                }
                var bundles = new List<string>();
                var map = items[0].Trim();
                for (var i = 1; i < items.Length; i++)
                {
                    bundles.Add(items[i].Trim());
                }
                result.Add(new BundlesForMapInfo(map, bundles));
            }
            return result;
        }
    }
}
