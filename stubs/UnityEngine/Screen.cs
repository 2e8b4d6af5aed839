// Stand-in for the Unity engine: Screen, SleepTimeout and SystemInfo (values the player may set).
using System;

namespace UnityEngine
{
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
        public static string deviceModel { get; set; } = "PC";

        public static string operatingSystem { get; set; } = Environment.OSVersion.ToString();

        public static int systemMemorySize { get; set; } = 4096;

        public static bool supportsRenderTextures { get; set; } = true;
    }
}
