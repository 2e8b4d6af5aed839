/*
 * Stand-in for the game's server: the users it keeps in memory, the login and the dispatch of r.ashx
 * methods. Each area's methods stand in their own file of this partial class (Server.<Area>.cs), each
 * named as the r.ashx method it answers and taking the user and the request's body.
 * Each reply is computed from the request and the user's state; a method it does not know gets the
 * client's error reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Server
    {
        public readonly JObject StaticData;
        private readonly JObject start;
        private readonly Dictionary<string, UserState> users = new Dictionary<string, UserState>();
        private int lastId;

        public Server(JObject staticData, JObject start)
        {
            StaticData = staticData;
            this.start = start;
        }

        // {"r":false,"e":code,"d":"TEXT"}: the error reply the client reads.
        public static string Error(int code, string text)
        {
            return new JObject { { "r", false }, { "e", code }, { "d", text } }.ToString(Formatting.None);
        }

        // {"r":true,"o":data}: data is a string, as RequestResult.Data and the "o".str readers take it.
        internal static string Ok(string data = null)
        {
            JObject reply = new JObject { { "r", true } };
            if (data != null)
                reply.Add("o", data);
            return reply.ToString(Formatting.None);
        }

        public string Handle(Request request)
        {
            JObject body = string.IsNullOrEmpty(request.Body) ? new JObject() : JObject.Parse(request.Body);
            if (request.Method == "GetUser")
                return GetUser(request, body);

            UserState user;
            users.TryGetValue(request.User, out user);
            if (request.Method == "LogUser")
                return LogUser(request, user);
            if (user == null)
                return Error(108, "NOUSER");
            if (user.Device != request.Device)
                return Error(174, "ERRDEVICE");
            user.LastRequest = Program.Now();

            MethodInfo method = GetType().GetMethod(request.Method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new[] { typeof(UserState), typeof(JObject) }, null);
            if (method != null && method.ReturnType == typeof(string))
                return (string)method.Invoke(this, new object[] { user, body });
            return Error(100, "ERR");
        }

        #region login

        // Register: a fresh user with a new login (socid), the requested name (101 when taken) and
        // the start the static data defines. The reply is the whole user object.
        private string GetUser(Request request, JObject body)
        {
            string name = (string)body["nm"];
            int id = ++lastId;
            if (string.IsNullOrEmpty(name) || name == (string)start["name"])
                name = (string)start["name"] + id;
            else if (users.Values.Any(u => (string)u.U["n"] == name))
                return Error(101, "ERREXIST");

            UserState user = NewUser(id, name, request, body);
            users.Add((string)user.U["s"], user);
            user.U["rg"] = 1;
            string reply = LoginReply(user);
            user.U["rg"] = 0;
            return reply;
        }

        // Log in by the login the client sends; the device it logs in from becomes the user's.
        private string LogUser(Request request, UserState user)
        {
            if (user == null)
                return Error(108, "NOUSER");
            user.Device = request.Device;
            return LoginReply(user);
        }

        private UserState NewUser(int id, string name, Request request, JObject body)
        {
            long now = Program.Now();
            JArray levels = (JArray)StaticData["lv"];
            JObject first = (JObject)levels[0];
            UserState user = new UserState();
            user.Device = request.Device;
            user.U = new JObject
            {
                { "i", id }, { "n", name }, { "s", Program.Md5(name + id + now) }, { "r", 0 },
                { "l", (int?)start["level"] ?? (int)first["l"] }, { "g", (float?)first["g"] ?? 0 }, { "m", (float?)first["m"] ?? 0 },
                { "lc", (string)body["lc"] ?? (string)start["locale"] }, { "r1", 0 }, { "r2", 0 },
                { "r3", 0 }, { "sl", (int)StaticData["si"] }, { "r4", 0 },
                { "v", (string)body["v"] ?? string.Empty }, { "w", (string)body["w"] ?? string.Empty },
                { "b", (int)start["flags"] }, { "ps", 1 }, { "pp", (int)start["parts"] }, { "tr", 1 },
                { "z1", 1 << 1 }, { "z2", 0 }, { "sa", 0 }, { "rs", 0 }, { "sy", 0 }, { "rg", 0 },
                { "ts", (string)start["ts"] }, { "gt", now }, { "drt", 0 }, { "dri", 0 }
            };
            if (start["tier"] != null)
                user.U["tr"] = (int)start["tier"]; // a start at a later tier (Start.pvp.json)

            // The buildings of zone 1: types from zone 1, levels from zone -1. The headquarters start
            // with a full fuel tank, the market and the factory full (collected from the past), the
            // others empty. A Ground slot is removable: it can be cleared for gold (Query.Build).
            JObject zone = Zone(1);
            JObject levelsOfZone = Zone(-1);
            int buildingId = id * 100;
            for (int i = 0; i < zone["b"].Count(); i++)
            {
                int type = (int)zone["b"][i];
                int level = (int)levelsOfZone["b"][i];
                if (type == 0)
                    continue;
                JObject building = Building(type, level);
                double collect = (type == 1 || type == 3 || type == 4) && building != null ? now - (int)building["z"] * (double)building["p"] * 1000 : now;
                user.Buildings.Add(new JObject
                {
                    { "i", ++buildingId }, { "z", 1 }, { "e", type }, { "l", level },
                    { "t", now - 1000 }, { "r", type == 19 }, { "c", collect }
                });
            }

            // The hangar: one unit (the start's "copies" units) of every tank that costs nothing, with full ammunition of
            // its shell, a crew and no upgrade set.
            int unitId = id * 100;
            foreach (JObject du in StaticData["du"].SelectMany(d => Enumerable.Repeat(d, (int?)start["copies"] ?? 1)))
            {
                if ((float)du["m"] != 0 || (float)du["g"] != 0)
                    continue;
                user.Units.Add(NewUnit(du, ++unitId, id));
                AddStartCrew(user, (JObject)user.Units.Last);
            }

            // One row per campaign; the start's finished campaigns have every episode done (easy).
            List<int> finished = start["finished"].Values<int>().ToList();
            foreach (int campaign in StaticData["cm"].Select(c => (int)c["c"]).Distinct())
            {
                int episodes = 0;
                if (finished.Contains(campaign))
                {
                    foreach (JToken c in StaticData["cm"].Where(c => (int)c["c"] == campaign && (int)c["e"] != 0))
                        episodes |= 1 << (int)c["e"];
                }
                user.Campaigns.Add(new JObject { { "i", campaign }, { "c", campaign }, { "h", 0 }, { "m", 0 }, { "e", episodes } });
            }
            GiveStartItems(user);
            JoinEvent(user);
            return user;
        }

        private JObject Zone(int number)
        {
            return StaticData["z"].Cast<JObject>().First(z => (int)z["z"] == number);
        }

        // A unit of the default unit du as the user object carries it (UserUnitConverter): whole (h: the health lost, as
        // the client reads it), with full ammunition of its shell
        // and no upgrade set (fa...d count the upgrade points set in each stat).
        private JObject NewUnit(JToken du, int unitId, int userId)
        {
            JObject shell = StaticData["ss"].Cast<JObject>()
                .FirstOrDefault(s => (int)s["ut"] == (int)du["t"] && (int)s["s"] == (int)du["sz"]);
            return new JObject
            {
                { "i", unitId }, { "t", du["i"] }, { "h", 0 }, { "td", 0 }, { "sn", du["az"] },
                { "st", shell == null ? 0 : (int)shell["i"] }, { "en", 0 }, { "et", 0 }, { "rd", false },
                { "rr", false }, { "up", 0 }, { "fa", 0 }, { "ba", 0 }, { "ra", 0 },
                { "hx", 0 }, { "s", 0 }, { "ts", 0 }, { "am", 0 }, { "ax", 0 },
                { "v", 0 }, { "g", 0 }, { "a", 0 }, { "rn", 0 }, { "pc", 0 },
                { "d", 0 }, { "mask", 0 }, { "name", du["n"] }, { "z", 1 }, { "p", 100 }, { "xc", 0 },
                { "xt", 0 }, { "xu", 0 }, { "xd", 0 }, { "u", userId }, { "su", 0 }
            };
        }

        // The whole user object that Query.Login parses.
        private string LoginReply(UserState user)
        {
            JObject reply = new JObject
            {
                { "bc", new JArray() }, { "lf", Program.BaseUrl + "Static/" }, { "sv", StaticData["sv"] },
                { "cv", Program.Version }, { "u", user.U }, { "uu", user.Units }, { "ub", user.Buildings },
                { "uc", user.Campaigns }, { "us", user.Shells }, { "uw", user.Wounds }, { "rr", Researches(user) }, { "ur", user.Crews },
                { "ua", user.Offers }, { "ii", user.Items }, { "ume", user.Event }, { "ems", user.EventState }
            };
            foreach (KeyValuePair<string, JToken> mail in MailData(user))
                reply.Add(mail.Key, mail.Value);
            if (UserClan(user) != null)
                reply.Add("clan", UserClan(user));
            return reply.ToString(Formatting.None);
        }

        #endregion

        #region methods

        private string SaveTutorial(UserState user, JObject body)
        {
            user.U["ts"] = (string)body["s"] ?? string.Empty;
            return Ok();
        }

        // The device check: the state waiting for the user (a clan kick, a tournament invite), none here.
        private string TryDevice(UserState user, JObject body)
        {
            JObject data = new JObject();
            if (WaitingTournamentInvite(user) != null)
                data.Add("tournamentInvite", WaitingTournamentInvite(user)); // Server.Pvp.cs
            return new JObject { { "r", true }, { "Data", data } }.ToString(Formatting.None);
        }

        // A storage limit as the client's SetLimits counts it: the built storages of that type and the
        // headquarters' share at its level.
        private int Limit(UserState user, int storageType, int headquartersType)
        {
            int limit = 0;
            foreach (JObject building in user.Buildings)
            {
                int level = (int)building["l"];
                if (level > 0 && (int)building["e"] == storageType)
                    limit += StorageSize(storageType, level);
                if (level > 0 && (int)building["e"] == 1)
                    limit += StorageSize(headquartersType, level);
            }
            return limit;
        }

        private int StorageSize(int type, int level)
        {
            JObject building = Building(type, level);
            return building == null ? 0 : (int)building["z"];
        }

        private JObject Building(int type, int level)
        {
            return StaticData["b"].Cast<JObject>().FirstOrDefault(b => (int)b["e"] == type && (int)b["l"] == level);
        }

        #endregion
    }

    public partial class UserState
    {
        public string Device;
        public JObject U;
        public JArray Units = new JArray();
        public JArray Buildings = new JArray();
        public JArray Campaigns = new JArray();
        public JArray Mail = new JArray();
        public JArray Crews = new JArray();
        public JArray Items = new JArray();
        public JArray Offers = new JArray();
        public JToken Event = new JArray();
        public JObject EventState = new JObject();
    }
}
