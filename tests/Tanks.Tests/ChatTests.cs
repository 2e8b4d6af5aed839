using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Chat.Message;
using UnityEngine;
using Xunit;

namespace Tanks.Tests
{
    // The lobby's chat (ChatManager over yIRC) against the local chat server (ngircd on 127.0.0.1:6667, .ci/run).
    public class ChatTests : IDisposable
    {
        static readonly string Global = ChatManager.GetGlobalChannel();
        readonly int[] pushSettings = (int[])Heap.pushSettings.Clone();
        readonly string chatAddress = ChatManager.IPSERVER;
        ChatManager chat;

        // The lobby's chat: connects with the player's nick, joins the global and clan channels, posts to the
        // shown channel, shows what another player posts there, and answers him, clanless, in private (duel invite).
        [Fact]
        public void LobbyChatJoinsPostsReceivesAndAnswersInPrivate()
        {
            int otherId = NewId();
            using (Peer peer = new Peer(Nick(otherId, 5, "0", 0, 2), "Bob", Global))
            {
                int id = NewId();
                StartChat(id, 12, "{\"clan\":{\"id\":7,\"name\":\"Foxes\"}}", "127.0.0.1");
                string nick = Nick(id, 12, "Foxes", 7, 1);
                peer.Next(l => l.StartsWith(":" + nick + "!") && l.Contains(" JOIN "));
                Until(() => chat.channelsMessages.ContainsKey("#7") && chat.ircClient.GetIrcUser(peer.Nick)?.Realname == "Bob");

                List<ChatMessage> shown = new List<ChatMessage>();
                chat.OnReceiveMessage += shown.Add;
                chat.activeChannel = Global; // the chat panel shows the global channel (ChatMenu.SwitchChannel)
                chat.PostMessage(Query.instance.CurrentUser, Query.instance.clan, "hello");
                peer.Next(l => l.StartsWith(":" + nick + "!") && l.EndsWith(" PRIVMSG " + Global + " :hello"));
                Assert.Equal(id, chat.channelsMessages[Global].FindLast(m => m.message == "hello").userId);

                peer.Send("PRIVMSG " + Global + " :hi");
                Until(() => shown.Exists(m => m.message == "hi"));
                ChatMessage r = shown.Find(m => m.message == "hi");
                Assert.Equal((otherId, "Bob", 5, "0", 0, 2), (r.userId, r.userName, r.level, r.clanName, r.clanId, r.vip));

                chat.PrivateMessage(new UserProfile { id = r.userId, level = r.level, vip = r.vip }, "duel|invite|Tanker|100"); // no clan, as GetProfile gives
                peer.Next(l => l.StartsWith(":" + nick + "!") && l.EndsWith(" PRIVMSG " + peer.Nick + " :duel|invite|Tanker|100"));
            }
        }

        // Two players of one clan against one server and the chat server: A (this process) posts in the global and
        // the clan channel; B (his own process) logs in, sees A's lines in both tabs and posts his own; A sees them come.
        [Fact]
        public void TwoPlayersSeeEachOthersLinesInGlobalAndClanChannels()
        {
            using (GameRun run = new GameRun("Start.clan.json"))
            {
                string b = ClanTests.ClanOfTwo(run);
                const string Chat = "UI Root/MainScreen/chatPanel";
                string clan = "#" + Query.instance.clan.id;
                RunUntil(run, () => ChatManager.Instance.channelsMessages.ContainsKey(clan));
                Assert.Equal("", run.Run("type " + Chat + "/inputChatMessage Hi all from A; click " + Chat + " OnBtnClickPostMessage;"
                    + "click " + Chat + " OnBtnClickSwitchToClanChannel; type " + Chat + "/inputChatMessage Hi clan from A; click " + Chat + " OnBtnClickPostMessage; wait 1"));

                // B's frames run in game time; his waits leave the chat server the wall-clock time to answer his login
                string seen = run.RunOther(b, ClanTests.Login + "; wait 60; tree; click " + Chat + " OnBtnClickSwitchToClanChannel; tree;"
                    + "type " + Chat + "/inputChatMessage Hi clan from B; click " + Chat + " OnBtnClickPostMessage;"
                    + "click " + Chat + " OnBtnClickSwitchToGlobalChannel; type " + Chat + "/inputChatMessage Hi all from B; click " + Chat + " OnBtnClickPostMessage; wait 30");
                int clanTab = seen.LastIndexOf("chatPanel [ChatMenu]");
                Assert.Contains("\"Hi all from A\"", seen.Substring(0, clanTab));
                Assert.Contains("\"Hi clan from A\"", seen.Substring(clanTab));
                RunUntil(run, () => ChatManager.Instance.channelsMessages[Global].Exists(m => m.message == "Hi all from B")
                    && ChatManager.Instance.channelsMessages[clan].Exists(m => m.message == "Hi clan from B"));
                Assert.Empty(run.Exceptions);
            }
        }

        // Frames with the wall clock running until done (lines come from another process), for at most 20 seconds.
        static void RunUntil(GameRun run, Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed.TotalSeconds < 20, "timed out");
                run.Run("wait 0.05");
                Thread.Sleep(20);
            }
        }

        // A private message is kept under the sender's nick, not shown in the channel; the sender's details come
        // from a player's nick only when the sender shares a channel (his real name known), else the nick is the name.
        [Theory]
        [InlineData(true, true)]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void PrivateMessageIsKeptUnderTheSenderWithDetailsFromHisNick(bool playerNick, bool sharesChannel)
        {
            int otherId = NewId();
            string peerNick = playerNick ? Nick(otherId, 5, "Owls", 9, 3) : "plain" + otherId;
            using (Peer peer = new Peer(peerNick, "Bob", sharesChannel ? Global : null))
            {
                int id = NewId();
                StartChat(id, 3, "{}", "127.0.0.1");
                Until(() => chat.channelsMessages.ContainsKey(Global) && (!sharesChannel || chat.ircClient.GetIrcUser(peerNick)?.Realname != null));
                List<ChatMessage> shown = new List<ChatMessage>();
                chat.OnReceiveMessage += shown.Add;
                chat.activeChannel = Global;

                peer.Send("PRIVMSG " + Nick(id, 3, "0", 0, 1) + " :psst");
                Until(() => chat.channelsMessages.ContainsKey(peerNick));
                ChatMessage m = Assert.Single(chat.channelsMessages[peerNick]);
                bool details = playerNick && sharesChannel;
                Assert.Equal((details ? otherId : 0, sharesChannel ? "Bob" : peerNick, details ? 5 : 0, details ? "Owls" : "", details ? 9 : 0, details ? 3 : 1, "psst"),
                    (m.userId, m.userName, m.level, m.clanName, m.clanId, m.vip, m.message));
                Assert.DoesNotContain(shown, x => x.message == "psst");
                Assert.DoesNotContain(chat.channelsMessages[Global], x => x.message == "psst");
            }
        }

        // The chat server down at the start: the lobby tries again a minute later. A connection the server closes
        // (a line longer than it takes): the chat connects, logs in and joins again at once, and receives again.
        [Fact]
        public void ChatComesBackAfterTheServerWasDownOrDroppedTheConnection()
        {
            using (Peer peer = new Peer(Nick(NewId(), 5, "0", 0, 2), "Bob", Global))
            {
                int id = NewId();
                StartChat(id, 12, "{}", "::1"); // no chat server listens there
                Frames(30);
                Assert.False(chat.IsConnected());
                ChatManager.IPSERVER = "127.0.0.1";
                Frames(147);
                Assert.False(chat.IsConnected());
                Frames(6);
                Until(() => chat.channelsMessages.ContainsKey(Global));

                string nick = Nick(id, 12, "0", 0, 1);
                chat.activeChannel = Global;
                chat.PostMessage(Query.instance.CurrentUser, null, new string('x', 600));
                peer.Next(l => l.StartsWith(":" + nick + "!") && l.Contains(" QUIT "));
                peer.Next(l => l.StartsWith(":" + nick + "!") && l.Contains(" JOIN "));
                Until(() => chat.ircClient.GetIrcUser(peer.Nick) != null);
                peer.Send("PRIVMSG " + Global + " :back");
                Until(() => chat.channelsMessages[Global].Exists(m => m.message == "back"));
            }
        }

        // The player as the login sets him (Query.ConvertUser, GetUserClan), the chat's address as the static
        // data's "csu" sets it, then the lobby's chat object started as MainScreen.Start starts it.
        void StartChat(int id, int level, string clanJson, string address)
        {
            ChatManager.IPSERVER = address;
            Query.instance.CurrentUser = Query.instance.ConvertUser(new JSONObject("{\"i\":" + id + ",\"n\":\"Tanker\",\"s\":\"t\",\"r\":0,\"l\":" + level
                + ",\"g\":0,\"m\":0,\"lc\":\"ru\",\"r1\":0,\"r2\":0,\"r3\":0,\"sl\":0,\"r4\":0,\"v\":\"\",\"w\":\"\",\"b\":0,\"ps\":0,\"pp\":0,\"tr\":0,"
                + "\"z1\":0,\"z2\":0,\"sa\":0,\"rs\":0,\"sy\":0,\"clan_id\":" + (clanJson == "{}" ? 0 : 7) + "}"));
            Query.instance.clan = Query.instance.GetUserClan(new JSONObject(clanJson));
            Query.instance.enabled = false; // its checks against the game server, not here
            chat = new GameObject("ChatManager").AddComponent<ChatManager>();
            PlayerLoop.Step(0.02f);
            chat.AutoConnect();
        }

        public void Dispose()
        {
            if (chat != null && chat.ircClient != null)
                chat.ircClient.Disconnect();
            if (chat != null)
                UnityEngine.Object.Destroy(chat.gameObject);
            UnityEngine.Object.Destroy(Query.instance.gameObject);
            PlayerLoop.Step(0.02f);
            ChatManager.Instance = null;
            ChatManager.IPSERVER = chatAddress;
            ChatManager.ChatChannelClan = string.Empty;
            Heap.pushSettings = pushSettings;
        }

        static int NewId()
        {
            return System.Random.Shared.Next(1000000, 20000000);
        }

        static string Nick(int id, int level, string clanName, int clanId, int vip)
        {
            return "u" + TriHex.GetCode(id) + "|" + level + "|" + clanName + "|" + clanId + "|" + vip;
        }

        static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                PlayerLoop.Step(1f / 3f);
        }

        // Runs frames (the chat polls the server in Update) until done, for at most 15 seconds.
        static void Until(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed.TotalSeconds < 15, "timed out");
                PlayerLoop.Step(0.02f);
                Thread.Sleep(5);
            }
        }

        // A second chat user: IRC lines over a plain TCP connection.
        sealed class Peer : IDisposable
        {
            readonly TcpClient tcp = new TcpClient("127.0.0.1", 6667);
            readonly List<byte> received = new List<byte>();
            readonly Queue<string> lines = new Queue<string>();
            public readonly string Nick;

            public Peer(string nick, string realName, string channel)
            {
                Nick = nick;
                Send("NICK " + nick);
                Send("USER peer 0 * :" + realName);
                Next(l => l.Contains(" 001 "));
                if (channel != null)
                {
                    Send("JOIN " + channel);
                    Next(l => l.Contains(" 366 "));
                }
            }

            public void Send(string line)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(line + "\r\n");
                tcp.GetStream().Write(bytes, 0, bytes.Length);
            }

            // The next line received that matches, while the game runs its frames.
            public string Next(Func<string, bool> match)
            {
                string found = null;
                Until(() =>
                {
                    Read();
                    while (found == null && lines.Count > 0)
                    {
                        string line = lines.Dequeue();
                        if (match(line))
                            found = line;
                    }
                    return found != null;
                });
                return found;
            }

            void Read()
            {
                while (tcp.Available > 0)
                {
                    byte[] bytes = new byte[tcp.Available];
                    received.AddRange(new ArraySegment<byte>(bytes, 0, tcp.GetStream().Read(bytes, 0, bytes.Length)));
                }
                int end;
                while ((end = received.IndexOf((byte)'\n')) >= 0)
                {
                    string line = Encoding.UTF8.GetString(received.GetRange(0, end).ToArray()).TrimEnd('\r');
                    received.RemoveRange(0, end + 1);
                    if (line.StartsWith("PING"))
                        Send("PONG" + line.Substring(4));
                    else
                        lines.Enqueue(line);
                }
            }

            public void Dispose()
            {
                Send("QUIT :bye");
                tcp.Close();
            }
        }
    }
}
