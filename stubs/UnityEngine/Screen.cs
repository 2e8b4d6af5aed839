// Stand-in for the Unity engine: Screen, SleepTimeout and SystemInfo (values the player may set).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Screen size and system details are settable fixed defaults (1280 by 720, 4096 MB, model
    /// "PC") here, unlike Unity, where they report the real device and are read-only.
    /// </summary>
    public static class Screen
    {
        public static int width { get; set; } = 1280;

        public static int height { get; set; } = 720;

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        static string uniqueId;

        // Stable per machine: a hash of the machine id (or of the host name).
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (uniqueId == null)
                {
                    string seed = Environment.MachineName;
                    try
                    {
                        if (File.Exists("/etc/machine-id"))
                            seed = File.ReadAllText("/etc/machine-id").Trim();
                    }
                    catch (Exception)
                    {
                    }
                    uniqueId = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(seed))).ToLowerInvariant();
                }
                return uniqueId;
            }
            set { uniqueId = value; }
        }

        public static string deviceModel { get; set; } = "PC";

        public static string operatingSystem { get; set; } = Environment.OSVersion.ToString();

        public static int systemMemorySize { get; set; } = 4096;

        public static bool supportsRenderTextures { get; set; } = true;
    }
}
