using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Player;
using Xunit;

namespace Tanks.Tests
{
    // Skipped while the game's assembly lacks the classes of the start path (the core not yet in the build).
    public sealed class StartPathFactAttribute : FactAttribute
    {
        public StartPathFactAttribute()
        {
            foreach (string name in new[] { "GamePreload", "ApplicationManager", "LoginNew", "MainScreen", "Query", "SC" })
            {
                if (GameTypes.Find(name) == null)
                {
                    Skip = "the game's assembly does not hold " + name + " yet (files still in NotYetBuilt)";
                    return;
                }
            }
        }
    }

    public class StartPathTests
    {
        // Server stand-in on a free port, then the player from GamePreload: a new user is created and logged in,
        // and the lobby's main screen is shown.
        [StartPathFact]
        public void NewUserReachesTheLobby()
        {
            int port = FreePort();
            using (Process server = StartServer(port))
            {
                PlayerHost host = new PlayerHost();
                host.Start(Program.FindResources(), Path.Combine(Path.GetTempPath(), "player-test-" + Guid.NewGuid().ToString("N")),
                    "http://127.0.0.1:" + port + "/");
                host.Wait(5);
                Assert.Equal("", host.Click("UI Root/LoginNew/playButton"));
                host.Wait(15);

                object mainScreen = GameTypes.Find("MainScreen").GetField("instance", BindingFlags.Public | BindingFlags.Static).GetValue(null);
                Assert.NotNull(mainScreen);
                Assert.Contains("MainScreen", host.Tree());
                server.Kill();
            }
        }

        static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static Process StartServer(int port)
        {
            ProcessStartInfo psi = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "GameServer.dll") + "\" --port " + port);
            psi.UseShellExecute = false;
            Process p = Process.Start(psi);
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (TcpClient c = new TcpClient("127.0.0.1", port))
                        return p;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            return p;
        }
    }
}
