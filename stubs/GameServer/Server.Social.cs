/*
 * Stand-in for the game's server: friends and social sign-in, profiles and the top lists. A linked
 * account's login becomes its network id ("vk200001"), which the client reads back as the network the
 * user signed in with; friends are kept by their network ids.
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
        // {'r':0}: no other account has this network id; {'r':1,'d':[level,gold]}: one has (the client
        // asks before switching to it).
        private string AccountLinked(UserState user, JObject body)
        {
            UserState other = Linked(SocialId(body), user);
            string reply = other == null ? "{'r':0}"
                : "{'r':1,'d':[" + (int)other.U["l"] + "," + (int)Gold(other) + "]}";
            return Ok(reply);
        }

        // The network id is linked to this user, whose login becomes it; where another account already
        // has it, the device switches to that account. The reply is the whole login object.
        private string LinkAccount(UserState user, JObject body)
        {
            string id = SocialId(body);
            if (string.IsNullOrEmpty(id))
                return Error(100, "ERR");
            UserState other = Linked(id, user);
            if (other != null)
            {
                other.Device = user.Device;
                return LoginReply(other);
            }
            user.U[(int)body["t"] == 2 ? "w" : "v"] = id;
            users.Remove((string)user.U["s"]);
            user.U["s"] = id;
            users[id] = user;
            return LoginReply(user);
        }

        private static string SocialId(JObject body)
        {
            return (int?)body["t"] == 2 ? (string)body["w"] : (string)body["v"];
        }

        private UserState Linked(string id, UserState except)
        {
            return users.Values.FirstOrDefault(u => u != except && ((string)u.U["v"] == id || (string)u.U["w"] == id || (string)u.U["s"] == id));
        }

        // The friends the user added by network id: a player of the server with its level, rating, clan,
        // the minutes since its day in the game began and its activity (1: in the game today); an id
        // nobody plays with has activity -1.
        private string GetFriendList(UserState user, JObject body)
        {
            JArray list = new JArray();
            foreach (string id in user.Friends)
            {
                UserState f = users.Values.FirstOrDefault(u => (string)u.U["v"] == id || (string)u.U["s"] == id);
                if (f == null)
                {
                    list.Add(new JObject { { "id", 0 }, { "n", id }, { "l", 0 }, { "s", id }, { "r", 0 }, { "t", 0 }, { "ci", 0 }, { "cn", "" }, { "d", 0 }, { "a", -1 }, { "cl", "" } });
                    continue;
                }
                long away = Program.Now() - (long)f.U["gt"];
                JObject clan = UserClan(f);
                list.Add(new JObject
                {
                    { "id", f.U["i"] }, { "n", f.U["n"] }, { "l", f.U["l"] }, { "s", id }, { "r", f.U["r"] }, { "t", f.U["tr"] },
                    { "ci", f.U["clan_id"] ?? 0 }, { "cn", clan == null ? "" : clan["name"] }, { "d", away / 60000 },
                    { "a", away < Day ? 1 : 0 }, { "cl", clan == null ? "" : clan["logo"] }
                });
            }
            return new JObject { { "r", true }, { "o", list } }.ToString(Formatting.None);
        }

        // The friends whose reward can be taken today: those in the game today, none once taken.
        private string CheckFriends(UserState user, JObject body)
        {
            return Ok(ActiveFriends(user).ToString());
        }

        // The friends' reward: the settings' gold for each friend in the game today, once a day; the reply's
        // "OK" is the ErrorKey SocialManager.ClaimReward checks.
        private string ClaimReward(UserState user, JObject body)
        {
            int count = ActiveFriends(user);
            if (count == 0)
                return Error(100, "ERR");
            user.FriendRewardDay = (long)(Program.Now() / Day);
            AddGold(user, count * Def(DefUserFriendReward));
            return OkKey();
        }

        private const int DefUserFriendReward = 20;

        private int ActiveFriends(UserState user)
        {
            if (user.FriendRewardDay == (long)(Program.Now() / Day))
                return 0;
            return user.Friends.Count(id => users.Values.Any(u => ((string)u.U["v"] == id || (string)u.U["s"] == id)
                && Program.Now() - (long)u.U["gt"] < Day));
        }

        private string AddFriends(UserState user, JObject body)
        {
            foreach (string id in body["sl"].Values<string>())
            {
                if (!user.Friends.Contains(id) && id != (string)user.U["v"])
                    user.Friends.Add(id);
            }
            return Ok("OK");
        }

        private string DeleteFriend(UserState user, JObject body)
        {
            if (!user.Friends.Remove((string)body["s"]))
                return Error(100, "ERR");
            return Ok("OK");
        }

        // Another player's public profile by id (the battle tag's number); his clan is null without one (RemoteUserProfileMenu
        // shows no division), his VIP level the one his chat nick carries (ChatManager.PrivateMessage writes to that nick).
        private string GetProfile(UserState user, JObject body)
        {
            UserState other = UserById((int)body["id"]);
            if (other == null)
                return Error(108, "ERRNOSUCHUSER");
            return new JObject { { "r", true }, { "o", Profile(other) } }.ToString(Formatting.None);
        }

        private JObject Profile(UserState user)
        {
            JArray best = new JArray(user.Units.Take(5).Select(u => u["t"]));
            return new JObject
            {
                { "id", user.U["i"] }, { "name", user.U["n"] }, { "level", user.U["l"] },
                { "clan_position", user.U["clan_position"] ?? 0 }, { "rating", user.U["r"] }, { "clan", UserClan(user) },
                { "stats", new JArray(user.U["r2"], user.U["r3"], user.U["r4"]) }, { "bestTanks", best }, { "vip", VipRow(user)[0] }
            };
        }

        // A new name not taken by another player: the first change is free (the ChangeName flag is set),
        // later ones cost the static data's price in gold.
        private string ChangeName(UserState user, JObject body)
        {
            string name = (string)body["s"];
            if (string.IsNullOrEmpty(name))
                return Error(100, "ERR");
            if (users.Values.Any(u => u != user && (string)u.U["n"] == name))
                return Error(101, "ERREXIST");
            int flags = (int)user.U["b"];
            if ((flags & (1 << FlagChangeName)) != 0)
            {
                float price = (float)StaticData["cn"];
                if (Gold(user) < price)
                    return Error(103, "ERRINSUFFICIENTRESOURCES");
                AddGold(user, -price);
            }
            user.U["b"] = flags | (1 << FlagChangeName);
            user.U["n"] = name;
            return Ok("OK");
        }

        private const int FlagChangeName = 1;

        // The top lists: the server's players ranked by rating, its clans by level, then experience (each list
        // with the user's own row and its place), the tournament's division and the death match's top as their
        // own menus list them (Server.Pvp.cs).
        private string GetBattleTops(UserState user, JObject body)
        {
            List<UserState> ranked = users.Values.OrderByDescending(u => (int)u.U["r"]).ThenBy(u => (int)u.U["i"]).ToList();
            JArray battles = new JArray();
            JObject own = null;
            for (int i = 0; i < ranked.Count; i++)
            {
                JObject row = new JObject
                {
                    { "i", ranked[i].U["i"] }, { "ui", ranked[i].U["i"] }, { "p", i + 1 }, { "up", Profile(ranked[i]) },
                    { "sp", 0 }, { "r", ranked[i].U["r"] }, { "ab", 0 }, { "db", 0 }, { "su", new JArray() }, { "sc", new JArray() }
                };
                battles.Add(row);
                if (ranked[i] == user)
                    own = row;
            }
            JArray clanRows = new JArray();
            JObject ownClan = null;
            foreach (JObject clan in clans.Values.OrderByDescending(c => (int)c["level"]).ThenByDescending(c => (double)c["treasury"]).ThenBy(c => (int)c["id"]))
            {
                JObject row = JObject.Parse(ClanReply(clan));
                row["place"] = clanRows.Count + 1;
                clanRows.Add(row);
                if ((int)row["id"] == ((int?)user.U["clan_id"] ?? 0))
                    ownClan = row;
            }
            JObject top = new JObject
            {
                { "clans", clanRows }, { "battles", battles }, { "tournaments", DivisionTop(Division(), Division().Take(10)) },
                { "deathmatches", DeathMatchTop(DeathMatchRanked()) }, { "clan", ownClan }, { "battle", own }
            };
            return new JObject { { "r", true }, { "o", top } }.ToString(Formatting.None);
        }
    }

    public partial class UserState
    {
        public List<string> Friends = new List<string>();
        public long FriendRewardDay;
    }
}
