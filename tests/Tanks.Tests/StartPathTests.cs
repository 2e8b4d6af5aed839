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
    public class StartPathTests
    {
        // The server's stand-in on a free port, then the player from GamePreload: a new user is created and
        // logged in, and the lobby's main screen is shown.
        [Fact]
        public void NewUserReachesTheLobby()
        {
            int port = FreePort();
            Process server = StartServer(port);
            try
            {
                using (PlayerHost host = new PlayerHost())
                {
                    // the settings asset is read anew, as in a new process (an earlier test may have left SC's copy)
                    typeof(SC).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                    host.Start(Program.FindResources(), Path.Combine(Path.GetTempPath(), "player-test-" + Guid.NewGuid().ToString("N")),
                        "http://127.0.0.1:" + port + "/");
                    host.Wait(5);
                    Assert.Equal("", host.Click("UI Root/LoginNew/playButton"));
                    host.Wait(15);

                    Assert.NotNull(MainScreen.instance);
                    Assert.Contains("MainScreen", host.Tree());
                }
            }
            finally
            {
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

        // The server's stand-in, built beside the tests, as its own process, with its start for a user past the
        // first tutorial mission (so the login leads to the lobby); returns once it listens.
        static Process StartServer(int port)
        {
            string dll = Path.Combine(AppContext.BaseDirectory, "GameServer.dll");
            string settings = Path.Combine(Program.FindResources(), "Elements", "tree5.asset");
            string start = Path.Combine(AppContext.BaseDirectory, "Start.lobby.json");
            Process p = Process.Start(new ProcessStartInfo("dotnet",
                "\"" + dll + "\" --port " + port + " --settings \"" + settings + "\" --start \"" + start + "\"") { UseShellExecute = false });
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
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
