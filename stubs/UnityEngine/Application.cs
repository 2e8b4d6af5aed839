// Stand-in for the Unity engine: Application (paths, language, reachability, scene loading by name,
// quitting, the log callback) and its enums. The player's stand-in may set the values.
using System;
using System.IO;

namespace UnityEngine
{
    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum ThreadPriority
    {
        Low = 0,
        Normal = 2
    }

    public enum SystemLanguage
    {
        Belarusian = 3,
        English = 10,
        Russian = 30,
        Ukrainian = 38
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static LogCallback registered;

        public static void RegisterLogCallback(LogCallback handler)
        {
            registered = handler;
        }

        [ThreadStatic] static bool inLogCallback;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (inLogCallback || registered == null)
                return;
            inLogCallback = true;
            try
            {
                registered(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("log callback failed: " + e.Message);
            }
            finally
            {
                inLogCallback = false;
            }
        }

        public static bool isEditor { get; set; }

        /// <summary>
        /// Always true in this stub, unlike Unity, where it is false in the editor outside play
        /// mode.
        /// </summary>
        public static bool isPlaying
        {
            get { return true; }
        }

        /// <summary>
        /// Defaults to English here whatever the machine's language, unlike Unity, which reports
        /// the device's language.
        /// </summary>
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        /// <summary>
        /// Stays reachable over a local network unless set, unlike Unity, which reports the
        /// device's actual connection.
        /// </summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static int targetFrameRate { get; set; } = -1;

        public static bool runInBackground { get; set; }

        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        static string DefaultDir(string envName, string sub)
        {
            string p = Environment.GetEnvironmentVariable(envName);
            if (string.IsNullOrEmpty(p))
                p = Path.Combine(AppContext.BaseDirectory, sub);
            return p;
        }

        static string persistentPath;
        static string dataPathValue;

        // $UNITY_PERSISTENT_DATA_PATH, or "persistent" beside the program (where PlayerPrefs keeps its file).
        public static string persistentDataPath
        {
            get
            {
                if (persistentPath == null)
                {
                    persistentPath = DefaultDir("UNITY_PERSISTENT_DATA_PATH", "persistent");
                    Directory.CreateDirectory(persistentPath);
                }
                return persistentPath;
            }
            set { persistentPath = value; }
        }

        // $UNITY_DATA_PATH, or "Data" beside the program.
        public static string dataPath
        {
            get
            {
                if (dataPathValue == null)
                    dataPathValue = DefaultDir("UNITY_DATA_PATH", "Data");
                return dataPathValue;
            }
            set { dataPathValue = value; }
        }

        /// <summary>
        /// Always false in this stub, unlike Unity, which reports the license in use.
        /// </summary>
        public static bool HasProLicense()
        {
            return false;
        }

        // Nothing is opened here: the address goes to the log.
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void Quit()
        {
            PlayerLoop.Quit();
        }

        // ---- scenes ----

        public static string loadedLevelName
        {
            get { return PlayerLoop.LoadedSceneName; }
        }

        public static void LoadLevel(string name)
        {
            PlayerLoop.RequestSceneLoad(name);
        }

        public static AsyncOperation LoadLevelAsync(string name)
        {
            return PlayerLoop.RequestSceneLoad(name);
        }
    }
}
