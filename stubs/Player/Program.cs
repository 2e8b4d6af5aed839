// Stand-in for the Unity player: the program. Options: --resources DIR (the game's Resources folder; else
// $UNITY_RESOURCES, or found by walking up from the program's or the working folder to 002_Tanks/Resources),
// --prefs DIR (PlayerPrefs' folder; a fresh temp folder by default, so each run is a new user), --server URL
// (replaces the settings' server address), --run "cmd; cmd" (runs the commands and exits; otherwise commands
// are read from standard input, one a line).
using System;
using System.IO;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string resources = null, prefs = null, server = null, script = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--resources": resources = args[i + 1]; break;
                    case "--prefs": prefs = args[i + 1]; break;
                    case "--server": server = args[i + 1]; break;
                    case "--run": script = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine("usage: Player [--resources DIR] [--prefs DIR] [--server URL] [--run \"cmd; cmd\"]");
                        return 2;
                }
            }
            resources = resources ?? FindResources();
            if (resources == null)
            {
                Console.Error.WriteLine("002_Tanks/Resources not found; give --resources DIR");
                return 2;
            }
            prefs = prefs ?? Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N"));

            PlayerHost host = new PlayerHost();
            host.Start(resources, prefs, server);
            if (script != null)
            {
                foreach (string cmd in script.Split(';'))
                {
                    Console.Write(host.Execute(cmd));
                    if (host.Quit)
                        break;
                }
                return 0;
            }
            string line;
            while (!host.Quit && (line = Console.ReadLine()) != null)
                Console.Write(host.Execute(line));
            return 0;
        }

        // $UNITY_RESOURCES, or walks up from the program's folder, then from the working folder.
        public static string FindResources()
        {
            string set = Environment.GetEnvironmentVariable("UNITY_RESOURCES");
            if (!string.IsNullOrEmpty(set))
                return set;
            foreach (string start in new[] { AppContext.BaseDirectory, Environment.CurrentDirectory })
            {
                for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    string r = Path.Combine(d.FullName, "002_Tanks", "Resources");
                    if (Directory.Exists(r))
                        return r;
                }
            }
            return null;
        }
    }
}
