// Stand-in for the yIRC chat client: a small IRC client over TCP (RFC 1459 lines: NICK, USER, JOIN,
// PART, PRIVMSG, WHO, PING/PONG, QUIT). It runs on the caller's thread: the game polls ListenOnce(false)
// every frame, which sends what is due and raises the events for the lines that have arrived.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;

namespace yIRC
{
    public class IrcClient
    {
        /// <summary>Receives the replies to a channel list (LIST): Clear, one Add per channel, Finished.</summary>
        public interface IListConsumer<T>
        {
            void Add(T entry);
            void Clear();
            void Finished();
        }

        private TcpClient tcp;
        private NetworkStream stream;
        private bool connected;
        private bool registered;
        private bool quitting;
        private string address;
        private int port;
        private string nickname;
        private string realname;
        private readonly List<byte> received = new List<byte>();
        private readonly byte[] readBuffer = new byte[4096];
        private readonly Queue<string> sendQueue = new Queue<string>();
        private DateTime lastSend = DateTime.MinValue;

        /// <summary>The clock that paces the sends (SendDelay): the wall clock, or the host's (a player whose
        /// frames run in game time sets the game's clock).</summary>
        public static Func<DateTime> Clock = () => DateTime.UtcNow;
        private readonly List<string> joinedChannels = new List<string>();
        private readonly Dictionary<string, IrcUser> users = new Dictionary<string, IrcUser>(StringComparer.OrdinalIgnoreCase);
        private IListConsumer<ChannelInfo> channelListConsumer;

        /// <summary>Text encoding of the lines sent and received.</summary>
        public Encoding Encoding { get; set; } = Encoding.UTF8;
        /// <summary>Least time in milliseconds between two lines sent to the server.</summary>
        public int SendDelay { get; set; }
        /// <summary>Asks the server who is in a channel (WHO) on joining, and who joins later, so GetIrcUser knows their real names.</summary>
        public bool ActiveChannelSyncing { get; set; }
        /// <summary>Connects again when the connection is lost (not after Quit or Disconnect).</summary>
        public bool AutoReconnect { get; set; }
        /// <summary>Logs in again with the last nick and real name after reconnecting.</summary>
        public bool AutoRelogin { get; set; }
        /// <summary>Joins the channels it was in again after reconnecting.</summary>
        public bool AutoRejoin { get; set; }

        public bool IsConnected
        {
            get { return connected; }
        }

        public event EventHandler OnConnected;
        public event EventHandler OnConnectionError;
        public event EventHandler<AutoConnectErrorEventArgs> OnAutoConnectError;
        /// <summary>Raised for every line from the server, before the more specific events.</summary>
        public event EventHandler<IrcEventArgs> OnRawMessage;
        /// <summary>Raised for a private message (PRIVMSG to this client's nick).</summary>
        public event EventHandler<IrcEventArgs> OnQueryMessage;
        /// <summary>Raised when this client has joined a channel.</summary>
        public event EventHandler<JoinEventArgs> OnJoin;
        /// <summary>Raised when this client has left a channel.</summary>
        public event EventHandler<PartEventArgs> OnPart;
        public event EventHandler<ErrorEventArgs> OnError;

        public void RegisterChannelListConsumer(IListConsumer<ChannelInfo> consumer)
        {
            channelListConsumer = consumer;
        }

        /// <summary>Opens the TCP connection; throws ConnectionException when the server cannot be reached.</summary>
        public void Connect(string address, int port)
        {
            if (connected)
                Close();
            this.address = address;
            this.port = port;
            try
            {
                tcp = new TcpClient();
                tcp.NoDelay = true;
                tcp.Connect(address, port);
                stream = tcp.GetStream();
            }
            catch (Exception e)
            {
                Close();
                throw new ConnectionException("Could not connect to " + address + ":" + port + ": " + e.Message, e);
            }
            connected = true;
            registered = false;
            quitting = false;
            received.Clear();
            sendQueue.Clear();
            users.Clear();
            joinedChannels.Clear();
            if (OnConnected != null)
                OnConnected(this, EventArgs.Empty);
        }

        /// <summary>Registers on the server with this nick and real name.</summary>
        public void Login(string nick, string realname)
        {
            nickname = nick;
            this.realname = realname;
            var user = new StringBuilder();
            foreach (char c in nick)
            {
                if (char.IsLetterOrDigit(c) && c < 128)
                    user.Append(c);
            }
            Write("NICK " + nick);
            Write("USER " + (user.Length > 0 ? user.ToString() : "user") + " 0 * :" + realname);
        }

        public void Join(string channel)
        {
            Write("JOIN " + channel);
        }

        public void Part(string channel)
        {
            Write("PART " + channel);
        }

        /// <summary>Changes this client's nick.</summary>
        public void Nick(string newNick)
        {
            Write("NICK " + newNick);
        }

        public void SendMessage(SendType type, string destination, string message)
        {
            Privmsg(destination, message);
        }

        public void Privmsg(string destination, string message)
        {
            foreach (string line in message.Replace("\r", string.Empty).Split('\n'))
            {
                Write("PRIVMSG " + destination + " :" + line);
            }
        }

        /// <summary>Leaves the server; the connection closing afterwards is not reconnected.</summary>
        public void Quit(string message)
        {
            Write("QUIT :" + message);
        }

        /// <summary>Sends what is still queued and closes the connection.</summary>
        public void Disconnect()
        {
            if (connected)
            {
                quitting = true;
                try
                {
                    while (sendQueue.Count > 0)
                        SendNow(sendQueue.Dequeue());
                }
                catch (Exception)
                {
                }
            }
            Close();
        }

        /// <summary>The user with this nick, as known from the joined channels, or null.</summary>
        public IrcUser GetIrcUser(string nick)
        {
            IrcUser user;
            if (nick != null && users.TryGetValue(nick, out user))
                return user;
            return null;
        }

        /// <summary>
        /// Sends the lines that are due and handles the lines received so far. With blocking false it
        /// returns at once when nothing has arrived; with true it waits until data arrives.
        /// </summary>
        public void ListenOnce(bool blocking)
        {
            Flush();
            if (!connected)
                return;
            try
            {
                if (blocking || tcp.Client.Poll(0, SelectMode.SelectRead))
                {
                    int n = stream.Read(readBuffer, 0, readBuffer.Length);
                    if (n <= 0)
                    {
                        ConnectionLost();
                        return;
                    }
                    for (int i = 0; i < n; i++)
                        received.Add(readBuffer[i]);
                    while (tcp != null && tcp.Available > 0)
                    {
                        n = stream.Read(readBuffer, 0, Math.Min(readBuffer.Length, tcp.Available));
                        for (int i = 0; i < n; i++)
                            received.Add(readBuffer[i]);
                    }
                }
            }
            catch (Exception)
            {
                ConnectionLost();
                return;
            }
            int end;
            while (connected && (end = received.IndexOf((byte)'\n')) >= 0)
            {
                string line = Encoding.GetString(received.GetRange(0, end).ToArray()).TrimEnd('\r');
                received.RemoveRange(0, end + 1);
                if (line.Length > 0)
                    HandleLine(line);
            }
            Flush();
        }

        /// <summary>Queues a line to send; without a connection it is dropped.</summary>
        private void Write(string line)
        {
            if (!connected)
                return;
            if (line.StartsWith("QUIT", StringComparison.Ordinal))
                quitting = true;
            sendQueue.Enqueue(line);
            Flush();
        }

        /// <summary>
        /// Sends queued lines, one per SendDelay. Lines other than NICK, USER and QUIT wait until the
        /// server has accepted the registration (reply 001).
        /// </summary>
        private void Flush()
        {
            if (!connected)
                return;
            try
            {
                while (sendQueue.Count > 0 && (Clock() - lastSend).TotalMilliseconds >= SendDelay)
                {
                    string line = sendQueue.Peek();
                    if (!registered && !(line.StartsWith("NICK ") || line.StartsWith("USER ") || line.StartsWith("QUIT")))
                        return;
                    sendQueue.Dequeue();
                    SendNow(line);
                }
            }
            catch (Exception)
            {
                ConnectionLost();
            }
        }

        private void SendNow(string line)
        {
            byte[] bytes = Encoding.GetBytes(line + "\r\n");
            stream.Write(bytes, 0, bytes.Length);
            lastSend = Clock();
        }

        private void Close()
        {
            connected = false;
            registered = false;
            try
            {
                if (stream != null)
                    stream.Dispose();
                if (tcp != null)
                    tcp.Close();
            }
            catch (Exception)
            {
            }
            stream = null;
            tcp = null;
        }

        private void ConnectionLost()
        {
            bool wanted = quitting;
            Close();
            if (wanted)
                return;
            if (OnConnectionError != null)
                OnConnectionError(this, EventArgs.Empty);
            if (!AutoReconnect)
                return;
            var channels = new List<string>(joinedChannels);
            try
            {
                Connect(address, port);
            }
            catch (ConnectionException)
            {
                if (OnAutoConnectError != null)
                    OnAutoConnectError(this, new AutoConnectErrorEventArgs());
                return;
            }
            if (AutoRelogin && nickname != null)
                Login(nickname, realname);
            if (AutoRejoin)
            {
                foreach (string channel in channels)
                    Join(channel);
            }
        }

        private static bool IsChannel(string target)
        {
            return !string.IsNullOrEmpty(target) && "#&+!".IndexOf(target[0]) >= 0;
        }

        /// <summary>Parses "[:prefix] COMMAND params [:trailing]" and raises the matching events.</summary>
        private void HandleLine(string line)
        {
            string prefix = null;
            string rest = line;
            if (rest.StartsWith(":"))
            {
                int space = rest.IndexOf(' ');
                if (space < 0)
                    return;
                prefix = rest.Substring(1, space - 1);
                rest = rest.Substring(space + 1).TrimStart(' ');
            }
            string trailing = null;
            int colon = rest.IndexOf(" :", StringComparison.Ordinal);
            if (colon >= 0)
            {
                trailing = rest.Substring(colon + 2);
                rest = rest.Substring(0, colon);
            }
            var parts = new List<string>(rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            if (parts.Count == 0)
                return;
            string command = parts[0].ToUpperInvariant();
            parts.RemoveAt(0);
            if (trailing != null)
                parts.Add(trailing);

            var data = new IrcMessageData();
            data.Type = ReceiveType.Unknown;
            data.Message = parts.Count > 0 ? parts[parts.Count - 1] : string.Empty;
            if (prefix != null && prefix.IndexOf('!') > 0)
                data.Nick = prefix.Substring(0, prefix.IndexOf('!'));
            string first = parts.Count > 0 ? parts[0] : null;
            bool fromMe = data.Nick != null && string.Equals(data.Nick, nickname, StringComparison.OrdinalIgnoreCase);

            if (command == "PRIVMSG" && first != null)
            {
                if (IsChannel(first))
                {
                    data.Type = ReceiveType.ChannelMessage;
                    data.Channel = first;
                }
                else
                {
                    data.Type = ReceiveType.QueryMessage;
                }
            }
            else if ((command == "JOIN" || command == "PART") && first != null)
            {
                data.Channel = first;
            }

            if (OnRawMessage != null)
                OnRawMessage(this, new IrcEventArgs(data));

            switch (command)
            {
                case "PING":
                    SendAtOnce("PONG :" + data.Message);
                    break;
                case "001":
                    registered = true;
                    if (first != null)
                        nickname = first;
                    break;
                case "433":
                    if (!registered && nickname != null)
                    {
                        nickname += "_";
                        SendAtOnce("NICK " + nickname);
                    }
                    break;
                case "PRIVMSG":
                    if (data.Type == ReceiveType.QueryMessage && OnQueryMessage != null)
                        OnQueryMessage(this, new IrcEventArgs(data));
                    break;
                case "JOIN":
                    if (data.Channel == null)
                        break;
                    if (fromMe)
                    {
                        if (!joinedChannels.Contains(data.Channel))
                            joinedChannels.Add(data.Channel);
                        if (ActiveChannelSyncing)
                            Write("WHO " + data.Channel);
                        if (OnJoin != null)
                            OnJoin(this, new JoinEventArgs(data, data.Channel));
                    }
                    else if (data.Nick != null)
                    {
                        if (!users.ContainsKey(data.Nick))
                            users[data.Nick] = new IrcUser(null);
                        if (ActiveChannelSyncing)
                            Write("WHO " + data.Nick);
                    }
                    break;
                case "PART":
                    if (fromMe && data.Channel != null)
                    {
                        joinedChannels.Remove(data.Channel);
                        if (OnPart != null)
                            OnPart(this, new PartEventArgs(data, data.Channel));
                    }
                    break;
                case "QUIT":
                    if (data.Nick != null)
                        users.Remove(data.Nick);
                    break;
                case "NICK":
                    if (data.Nick != null && first != null)
                    {
                        IrcUser user;
                        if (users.TryGetValue(data.Nick, out user))
                        {
                            users.Remove(data.Nick);
                            users[first] = user;
                        }
                        if (fromMe)
                            nickname = first;
                    }
                    break;
                case "352":
                    // me channel user host server nick flags :hopcount realname
                    if (parts.Count >= 8)
                    {
                        string nick = parts[5];
                        string hopsAndName = parts[parts.Count - 1];
                        int space = hopsAndName.IndexOf(' ');
                        string name = space >= 0 ? hopsAndName.Substring(space + 1) : string.Empty;
                        users[nick] = new IrcUser(name);
                    }
                    break;
                case "321":
                    if (channelListConsumer != null)
                        channelListConsumer.Clear();
                    break;
                case "322":
                    if (channelListConsumer != null && parts.Count >= 2)
                        channelListConsumer.Add(new ChannelInfo(parts[1]));
                    break;
                case "323":
                    if (channelListConsumer != null)
                        channelListConsumer.Finished();
                    break;
                case "ERROR":
                    if (OnError != null)
                        OnError(this, new ErrorEventArgs(data, data.Message));
                    break;
            }
        }

        /// <summary>Sends a line ahead of the queue (replies the server waits for).</summary>
        private void SendAtOnce(string line)
        {
            try
            {
                SendNow(line);
            }
            catch (Exception)
            {
                ConnectionLost();
            }
        }
    }
}
