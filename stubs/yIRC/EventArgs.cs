// Stand-in for the yIRC chat client: the event data its IrcClient raises to the game.
using System;

namespace yIRC
{
    /// <summary>What kind of line arrived: a message to a channel, a private message, or anything else.</summary>
    public enum ReceiveType
    {
        Unknown,
        ChannelMessage,
        QueryMessage
    }

    /// <summary>How SendMessage sends its text (PRIVMSG).</summary>
    public enum SendType
    {
        Message
    }

    /// <summary>One parsed server line.</summary>
    public class IrcMessageData
    {
        public ReceiveType Type;
        /// <summary>The sender's nick when the line came from a user, otherwise null.</summary>
        public string Nick;
        /// <summary>The channel of a channel message, join or part, otherwise null.</summary>
        public string Channel;
        /// <summary>The last (trailing) parameter of the line.</summary>
        public string Message;
    }

    public class IrcEventArgs : EventArgs
    {
        public IrcMessageData Data { get; private set; }

        public IrcEventArgs(IrcMessageData data)
        {
            Data = data;
        }
    }

    public class JoinEventArgs : IrcEventArgs
    {
        public string Channel { get; private set; }

        public JoinEventArgs(IrcMessageData data, string channel) : base(data)
        {
            Channel = channel;
        }
    }

    public class PartEventArgs : IrcEventArgs
    {
        public string Channel { get; private set; }

        public PartEventArgs(IrcMessageData data, string channel) : base(data)
        {
            Channel = channel;
        }
    }

    /// <summary>Raised for an ERROR line from the server.</summary>
    public class ErrorEventArgs : IrcEventArgs
    {
        public string ErrorMessage { get; private set; }

        public ErrorEventArgs(IrcMessageData data, string errorMessage) : base(data)
        {
            ErrorMessage = errorMessage;
        }
    }

    /// <summary>Raised when reconnecting after a lost connection fails.</summary>
    public class AutoConnectErrorEventArgs : EventArgs
    {
    }

    /// <summary>Thrown by Connect when the server cannot be reached.</summary>
    public class ConnectionException : Exception
    {
        public ConnectionException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    /// <summary>One entry of a channel list (LIST reply).</summary>
    public class ChannelInfo
    {
        public string Channel { get; private set; }

        public ChannelInfo(string channel)
        {
            Channel = channel;
        }
    }

    /// <summary>A user seen in a joined channel; Realname comes from the WHO reply.</summary>
    public class IrcUser
    {
        public string Realname { get; private set; }

        public IrcUser(string realname)
        {
            Realname = realname;
        }
    }
}
