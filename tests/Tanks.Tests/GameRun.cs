using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Player;
using Xunit;

namespace Tanks.Tests
{
    // The game as the README starts it: the server's stand-in as its own process on a free port with a start
    // file, then the player from GamePreload in this process. The exceptions the game logs (the engine's
    // Debug writes "EXCEPTION: ..." to standard error) are kept in Exceptions.
    public sealed class GameRun : IDisposable
    {
        public readonly PlayerHost Host = new PlayerHost();
        public readonly int Port;
        public readonly List<string> Exceptions = new List<string>();
        readonly Process server;
        readonly TextWriter oldError = Console.Error;

        public GameRun(string start = "Start.lobby.json", string prefs = null, string clock = null)
        {
            Port = FreePort();
            server = StartServer(Port, start, clock);
            Console.SetError(new ExceptionWriter(this));
            UnityEngine.Resources.Root = Program.FindResources(); // the game's statics, first touched below, read the settings asset
            // Query's events start empty, as in a new process (a menu an earlier test left open may listen)
            foreach (FieldInfo f in typeof(Query).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
                if (typeof(Delegate).IsAssignableFrom(f.FieldType))
                    f.SetValue(null, null);
            Host.Dispose(); // the objects earlier tests left (and their frames' code) are gone, as in a new process
            NetworkMenu.BattleResults = new List<UserBattleResult>(); // and the battle results they made
            Heap.awaitingPlayers = false; // and a PvP search they ended without a battle
            // the settings asset is read anew (with this run's server) as in a new process: an earlier test may have left SC's copy
            typeof(SC).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Host.Start(Program.FindResources(), prefs ?? NewPrefs(), "http://127.0.0.1:" + Port + "/");
        }

        /// <summary>A new user logged in and shown the lobby, as the README's run does (clock: the server's --clock).</summary>
        public static GameRun Lobby(string start = "Start.lobby.json", string clock = null)
        {
            GameRun run = new GameRun(start, null, clock);
            run.Run("wait 5; click UI Root/LoginNew/playButton; wait 15");
            return run;
        }

        public static string NewPrefs()
        {
            return Path.Combine(Path.GetTempPath(), "player-test-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>Runs the commands ("cmd; cmd", as the player's --run); returns what they print. Then waits out in
        /// real time the 100 ms the client adds to a reply's time as its latency (Query.ReqLatency): on this machine its
        /// reckoning of the server's time runs that much behind, so a timer that a reply ended reads as ended after it.</summary>
        public string Run(string commands)
        {
            StringBuilder printed = new StringBuilder();
            foreach (string cmd in commands.Split(';'))
                printed.Append(Host.Execute(cmd));
            Thread.Sleep(100);
            return printed.ToString();
        }

        /// <summary>Another player against the same server, as its own player process (the engine is one per
        /// process): runs the commands with the PlayerPrefs folder (a new folder: a new user; an earlier one: the
        /// same user again); returns what they print and keeps the exceptions it logs in Exceptions.</summary>
        public string RunOther(string prefs, string commands)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Player.dll"), "--server", "http://127.0.0.1:" + Port + "/", "--prefs", prefs, "--run", commands })
                info.ArgumentList.Add(arg);
            using (Process p = Process.Start(info))
            {
                p.ErrorDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("EXCEPTION: ")) lock (Exceptions) Exceptions.Add(e.Data); };
                p.BeginErrorReadLine();
                string printed = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return printed;
            }
        }

        /// <summary>Asserts that no command printed a failure (no object, a disabled button) and no exception was logged.</summary>
        public void RunClean(string commands)
        {
            Assert.Equal("", Run(commands));
            Assert.True(Exceptions.Count == 0, string.Join("\n", Exceptions));
        }

        public void Dispose()
        {
            // the chat's connection closes as when the application quits (the chat server takes few from one address)
            if (ChatManager.Instance != null && ChatManager.Instance.ircClient != null)
                ChatManager.Instance.ircClient.Disconnect();
            Host.Dispose();
            Console.SetError(oldError);
            server.Kill();
        }

        static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // The server's stand-in, built beside the tests, as its own process; returns once it says it listens (a
        // connection while HttpListener.Start runs can bring the server down, so the port is not probed).
        static Process StartServer(int port, string start, string clock)
        {
            string dll = Path.Combine(AppContext.BaseDirectory, "GameServer.dll");
            string settings = Path.Combine(Program.FindResources(), "Elements", "tree5.asset");
            Process p = Process.Start(new ProcessStartInfo("dotnet",
                "\"" + dll + "\" --port " + port + " --settings \"" + settings + "\" --start \"" + Path.Combine(AppContext.BaseDirectory, start) + "\"" + (clock == null ? "" : " --clock " + clock))
                { UseShellExecute = false, RedirectStandardOutput = true });
            ManualResetEventSlim listening = new ManualResetEventSlim();
            p.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("GameServer on ")) listening.Set(); };
            p.BeginOutputReadLine();
            listening.Wait(10000);
            return p;
        }

        sealed class ExceptionWriter : TextWriter
        {
            readonly GameRun run;
            bool stackNext;

            public ExceptionWriter(GameRun run)
            {
                this.run = run;
            }

            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }

            public override void WriteLine(string value)
            {
                if (value != null && value.StartsWith("EXCEPTION: "))
                    run.Exceptions.Add(value);
                else if (stackNext && run.Exceptions.Count > 0)
                    run.Exceptions[run.Exceptions.Count - 1] += "\n" + value; // the stack the engine writes after it
                stackNext = value != null && value.StartsWith("EXCEPTION: ");
                run.oldError.WriteLine(value);
            }
        }
    }
}
