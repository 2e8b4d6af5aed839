// Stand-in for the Unity engine: PlayerPrefs kept in a file, written at each change. The file is
// $UNITY_PLAYERPREFS, or "playerprefs.txt" in Application.persistentDataPath; PlayerPrefs.Path can set it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public sealed class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string path;
        static bool dirty;

        /// <summary>
        /// Unity's PlayerPrefs has no such member. Setting it drops the cached values, so the next
        /// read reloads them from the new file.
        /// </summary>
        public static string Path
        {
            get
            {
                if (path == null)
                {
                    path = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS");
                    if (string.IsNullOrEmpty(path))
                        path = System.IO.Path.Combine(Application.persistentDataPath, "playerprefs.txt");
                }
                return path;
            }
            set
            {
                path = value;
                values = null;
            }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, object>();
                    Read();
                }
                return values;
            }
        }

        // One entry a line: kind (s, i, f), a tab, the key in base64, a tab, the value (base64 for strings).
        static void Read()
        {
            if (!File.Exists(Path))
                return;
            foreach (string line in File.ReadAllLines(Path))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3)
                    continue;
                try
                {
                    string key = Encoding.UTF8.GetString(Convert.FromBase64String(parts[1]));
                    switch (parts[0])
                    {
                        case "s":
                            values[key] = Encoding.UTF8.GetString(Convert.FromBase64String(parts[2]));
                            break;
                        case "i":
                            values[key] = int.Parse(parts[2], CultureInfo.InvariantCulture);
                            break;
                        case "f":
                            values[key] = float.Parse(parts[2], CultureInfo.InvariantCulture);
                            break;
                    }
                }
                catch (FormatException)
                {
                }
            }
        }

        public static void Save()
        {
            if (values == null || !dirty)
                return;
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in values)
            {
                string key = Convert.ToBase64String(Encoding.UTF8.GetBytes(kv.Key));
                if (kv.Value is string)
                    sb.Append("s\t").Append(key).Append('\t').Append(Convert.ToBase64String(Encoding.UTF8.GetBytes((string)kv.Value)));
                else if (kv.Value is int)
                    sb.Append("i\t").Append(key).Append('\t').Append(((int)kv.Value).ToString(CultureInfo.InvariantCulture));
                else
                    sb.Append("f\t").Append(key).Append('\t').Append(((float)kv.Value).ToString("R", CultureInfo.InvariantCulture));
                sb.Append('\n');
            }
            string dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path));
            Directory.CreateDirectory(dir);
            string tmp = Path + ".tmp";
            File.WriteAllText(tmp, sb.ToString());
            File.Move(tmp, Path, true);
            dirty = false;
        }

        static void Set(string key, object value)
        {
            Values[key] = value;
            dirty = true;
            // Every change is written to the file at once. Unity keeps changes in memory and
            // writes them only on PlayerPrefs.Save or when the application quits.
            Save();
        }

        public static void SetString(string key, string value)
        {
            Set(key, value ?? "");
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, value);
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
            {
                dirty = true;
                Save();
            }
        }
    }
}
