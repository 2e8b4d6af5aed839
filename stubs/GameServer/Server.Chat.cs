/*
 * Stand-in for the game's server: the chat's history, kept for each channel across users.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Server
    {
        private readonly Dictionary<string, JArray> chatHistory = new Dictionary<string, JArray>();

        // The messages kept for each channel ("#name" and "name" are one channel), one array per
        // channel asked, oldest first.
        private string GetChatHistory(UserState user, JObject body)
        {
            JArray reply = new JArray();
            foreach (string channel in body["sl"].Values<string>())
                reply.Add(Channel(channel));
            return new JObject { { "r", true }, { "o", reply } }.ToString(Formatting.None);
        }

        // [channel, login name, user name, text]: the message is kept with the sender's id, level,
        // clan, the server time and his VIP level (User.GetUserVIP); the last 50 of a channel are kept.
        private string AddMessageToHistory(UserState user, JObject body)
        {
            JArray message = (JArray)body["sl"];
            JArray history = Channel((string)message[0]);
            history.Add(new JObject
            {
                { "userId", user.U["i"] }, { "userName", (string)message[2] }, { "message", (string)message[3] },
                { "clanId", user.U["clan_id"] ?? 0 }, { "clanName", (string)UserClan(user)?["name"] ?? string.Empty }, { "level", user.U["l"] },
                { "stamp", Program.Now() }, { "vip", VipRow(user)[0] }
            });
            while (history.Count > 50)
                history.RemoveAt(0);
            return Ok("OK");
        }

        private JArray Channel(string name)
        {
            name = name.TrimStart('#');
            JArray history;
            if (!chatHistory.TryGetValue(name, out history))
                chatHistory.Add(name, history = new JArray());
            return history;
        }
    }
}
