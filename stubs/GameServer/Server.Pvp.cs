/*
 * Stand-in for the game's server: real-time PvP's methods (the death match's state and top, its rooms, the battle's
 * start and end with its reward; the clan's tournament, its squad, the search's room, invites). Rooms live in the
 * server's memory across users, in the form GameRoomConverter reads ("pl": the players as UserBattleInfo). Photon's
 * cloud is not rebuilt (stubs/Photon keeps a client alone in its room), so a room fills only with this server's users.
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
        const int DeathMatch2x2 = 9, BaseVsBase = 8;

        private readonly Dictionary<int, JObject> rooms = new Dictionary<int, JObject>();
        private int lastRoomId;

        #region death match

        // GetDeathMatchState {}: the state DeathMatchPopup shows (DeathMatchEvent): the user's battles, his place in the
        // top, the top (users with battles, most first) and the event's end (the end of the server's day).
        private string GetDeathMatchState(UserState user, JObject body)
        {
            List<UserState> top = DeathMatchRanked();
            long now = Program.Now();
            JObject state = new JObject
            {
                { "battles", user.DeathMatchBattles }, { "place", top.IndexOf(user) + 1 }, { "top", DeathMatchTop(top) },
                { "endTime", now - now % 86400000 + 86400000 }
            };
            return Ok(state.ToString(Formatting.None));
        }

        // GetRoom {t: mission type, r: squad power, d: power's delta, a: units}: an open room of the type whose power is
        // within the delta and that has a free place takes the user; else a new room is his. The room as GameRoom.
        private string GetRoom(UserState user, JObject body)
        {
            int type = (int)body["t"], power = (int)body["r"], delta = (int)body["d"];
            JObject map = PvpMap(type);
            if (map == null)
                return Error(100, "ERRNOMISSIONS");
            LeaveRooms(user);
            JObject room = rooms.Values.FirstOrDefault(r => (int)r["mt"] == type && (bool)r["o"] && !(bool)r["started"]
                && ((JArray)r["pl"]).Count < (int)r["mp"] && Math.Abs((int)r["p"] - power) <= delta);
            if (room == null)
                room = NewRoom(type, power, map, (int)user.U["tr"]);
            AddPlayer(room, user, body["a"], FreeSide(room));
            return Ok(RoomReply(room));
        }

        // JoinRoom {id, r: power, a: units, d: side + 1}: the user takes his place in an open room.
        private string JoinRoom(UserState user, JObject body)
        {
            JObject room = Room(body["id"]);
            if (room == null || !(bool)room["o"])
                return Error(100, "ERRBATTLENOROOM");
            if (Player(room, user) == null)
            {
                if (((JArray)room["pl"]).Count >= (int)room["mp"])
                    return Error(100, "ERRBATTLEROOMFULL");
                AddPlayer(room, user, body["a"], (int)body["d"]);
            }
            return OkKey(RoomReply(room));
        }

        // GetRoomState {id, d}: the room as it stands now.
        private string GetRoomState(UserState user, JObject body)
        {
            JObject room = Room(body["id"]);
            if (room == null || Player(room, user) == null)
                return Error(100, "ERRBATTLENOROOM");
            return OkKey(RoomReply(room));
        }

        // StartGame {id, b: with the bot}: the room's battle starts and the room closes; the room as GameRoom. With the
        // bot (nobody joined in the wait) the room's real players have no side (0) and the bot, with the starter's squad
        // (the room's power) and an id below zero as the client tells bots (ID <= 0), is on the other side (2):
        // NetworkMenu.CreateBotUnit makes the enemies (Heap.bots) of the listed players with a side, and
        // StartDeathmatchWithBot puts the user on SideA.
        private string StartGame(UserState user, JObject body)
        {
            JObject room = Room(body["id"]);
            JObject me = room == null ? null : Player(room, user);
            if (me == null)
                return Error(100, "ERRBATTLENOROOM");
            room["o"] = false;
            room["started"] = true;
            room["bot"] = string.Equals((string)body["b"], "True", StringComparison.OrdinalIgnoreCase);
            if ((bool)room["bot"])
            {
                JArray players = (JArray)room["pl"];
                foreach (JObject player in players)
                    player["s"] = 0;
                JObject bot = (JObject)me.DeepClone();
                bot["s"] = 2;
                bot["up"]["id"] = -1;
                bot["up"]["name"] = "Bot";
                bot["up"]["clan"] = null;
                foreach (JObject unit in bot["uu"])
                    unit["i"] = -(int)unit["i"];
                players.Add(bot);
            }
            return OkKey(RoomReply(room));
        }

        // LeaveRoom {id, s}: the user leaves the room; an empty room is gone.
        private string LeaveRoom(UserState user, JObject body)
        {
            JObject room = Room(body["id"]);
            if (room == null || Player(room, user) == null)
                return Error(100, "ERRBATTLENOROOM");
            RemovePlayer(room, user);
            return OkKey();
        }

        // KillRoom {id}: a room whose battle has not started is gone, with its players.
        private string KillRoom(UserState user, JObject body)
        {
            JObject room = Room(body["id"]);
            if (room == null || Player(room, user) == null)
                return Error(100, "ERRBATTLENOROOM");
            if ((bool)room["started"])
                return Error(100, "ERRBATTLESTARTED");
            rooms.Remove((int)room["id"]);
            return OkKey();
        }

        // EndGame {id, t: 0 lost / 1 won / 2 tie, n: points, brs: the user's result (BattleResultStat)}: the user's battle
        // in the room ends. The reward is the map's for a win or for a loss ("pvm": wm/wp/we, lm/lp/le: money, parts,
        // experience) with its VIP bonus, money and parts up to the storages; a death match counts one battle more. The units' state
        // ("us": hi the hangar unit, hp/mh its HP, sn its shells) is carried into the hangar, as the client's
        // ApplyCompleteBattleResult does. The reply is the reward as FightService.ProcessBattleResult reads it.
        private string EndGame(UserState user, JObject body)
        {
            JObject room = Room(body["id"]);
            if (room == null || !(bool)room["started"] || Player(room, user) == null)
                return Error(100, "ERRBATTLENOROOM");
            JObject map = PvpMap((int)room["mt"]);
            string k = (string)body["t"] == "1" ? "w" : "l";
            int money = (int)map[k + "m"], parts = (int)map[k + "p"], exp = (int)map[k + "e"];
            JObject reward = BattleReward(user, money, parts, exp);
            JToken brs = body["brs"];
            foreach (JToken res in brs == null || brs["us"] == null ? Enumerable.Empty<JToken>() : brs["us"])
            {
                JObject unit = UnitOf(user, (int)res["hi"]);
                if (unit == null)
                    continue;
                unit["h"] = (int)res["hp"] - (int)res["mh"];
                unit["sn"] = res["sn"];
            }
            if ((int)room["mt"] == DeathMatch2x2)
                user.DeathMatchBattles++;
            RemovePlayer(room, user);
            return OkKey(reward.ToString(Formatting.None));
        }

        #endregion

        #region tournament

        // GetTournament {}: the clan's tournament as TournamentPopup reads it: the clan's points and place, the user as
        // participant with his saved squad, the clan's members, the division's clans by points with the own clan last.
        private string GetTournament(UserState user, JObject body)
        {
            JObject clan = OwnClan(user);
            if (clan == null)
                return Error(100, "ERRNOCLAN");
            List<JObject> division = Division();
            JArray top = DivisionTop(division, division.Take(10).Concat(new[] { clan }));
            JObject tournament = new JObject
            {
                { "points", (int?)clan["tournamentPoints"] ?? 0 }, { "place", division.IndexOf(clan) + 1 },
                { "participant", Participant(user) }, { "participants", new JArray(Members((int)clan["id"]).Select(Participant)) }, { "top", top }
            };
            return Ok(tournament.ToString(Formatting.None));
        }

        // SaveTournamentUnitsState {a: unit ids}: the user's tournament squad, his own units only.
        private string SaveTournamentUnitsState(UserState user, JObject body)
        {
            List<int> ids = body["a"].Values<int>().ToList();
            if (ids.Count > 5 || ids.Any(id => UnitOf(user, id) == null))
                return Error(100, "ERRSQUADNOTSET");
            user.TournamentSquad = ids;
            return OkKey();
        }

        // TeamPrepare {t: mission type, r: power, f: ally, a: units}: a clan member's search for a tournament opponent
        // opens a room of two with him on the first side; the room as RequestResult.Data with the "OK" the client checks.
        private string TeamPrepare(UserState user, JObject body)
        {
            int type = (int)body["t"];
            JObject map = PvpMap(type);
            if (OwnClan(user) == null)
                return Error(100, "ERRNOCLAN");
            if (map == null)
                return Error(100, "ERRNOMISSIONS");
            LeaveRooms(user);
            JObject room = NewRoom(type, (int)body["r"], map, (int)user.U["tr"]);
            AddPlayer(room, user, body["a"], 1);
            return OkKey(RoomReply(room));
        }

        // SendTournamentInvite {id}: a clan mate is invited to the tournament; the invite waits for him (TryDevice).
        private string SendTournamentInvite(UserState user, JObject body)
        {
            UserState other = UserById((int)body["id"]);
            if (other == null || !SameClan(user, other))
                return Error(100, "ERRNOCLAN");
            other.TournamentInvite = new JObject { { "fromUserId", user.U["i"] }, { "toUserId", other.U["i"] }, { "name", user.U["n"] } };
            return OkKey();
        }

        // RespondTournamentInvite {b: "True"/"False"}: the user answers the invite waiting for him; it is gone.
        private string RespondTournamentInvite(UserState user, JObject body)
        {
            if (user.TournamentInvite == null)
                return Error(100, "ERRNOINVITE");
            user.TournamentInvite = null;
            return OkKey();
        }

        // The invite waiting for the user, as Query.ParseTryDevice reads it ("tournamentInvite"), or null.
        internal JObject WaitingTournamentInvite(UserState user)
        {
            return user.TournamentInvite;
        }

        #endregion

        #region helpers

        // The users with death-match battles, most first.
        private List<UserState> DeathMatchRanked()
        {
            return users.Values.Where(u => u.DeathMatchBattles > 0).OrderByDescending(u => u.DeathMatchBattles).ToList();
        }

        // The first ten of them as DeathMatchTop reads them.
        private JArray DeathMatchTop(List<UserState> top)
        {
            JArray rows = new JArray();
            for (int i = 0; i < top.Count && i < 10; i++)
            {
                JObject clan = UserClan(top[i]);
                rows.Add(new JObject
                {
                    { "userId", top[i].U["i"] }, { "playerName", top[i].U["n"] }, { "place", i + 1 }, { "battles", top[i].DeathMatchBattles },
                    { "lvl", top[i].U["l"] }, { "clanLogo", clan == null ? null : clan["logo"] }, { "clanName", clan == null ? null : clan["name"] }
                });
            }
            return rows;
        }

        // The tournament's division: the clans by their tournament points.
        private List<JObject> Division()
        {
            return clans.Values.OrderByDescending(c => (int?)c["tournamentPoints"] ?? 0).ToList();
        }

        // Clans of the division as TournamentDivisionTop reads them, with their places in it.
        private JArray DivisionTop(List<JObject> division, IEnumerable<JObject> listed)
        {
            JArray top = new JArray();
            foreach (JObject c in listed)
            {
                UserState owner = Members((int)c["id"]).FirstOrDefault(m => (int)m.U["clan_position"] == Owner);
                top.Add(new JObject
                {
                    { "clanId", c["id"] }, { "clanLeaderName", owner == null ? null : owner.U["n"] }, { "clanLogo", c["logo"] },
                    { "clanName", c["name"] }, { "place", division.IndexOf(c) + 1 }, { "points", (int?)c["tournamentPoints"] ?? 0 }
                });
            }
            return top;
        }

        // {"r":true,"d":"OK","o":data}: a RequestResult whose ErrorKey the client checks.
        private static string OkKey(string data = null)
        {
            JObject reply = new JObject { { "r", true }, { "d", "OK" } };
            if (data != null)
                reply.Add("o", data);
            return reply.ToString(Formatting.None);
        }

        // The map of a mission type (static rows "pvm": t the type, n the map, mp the players, mi the mission).
        private JObject PvpMap(int type)
        {
            return StaticData["pvm"] == null ? null : StaticData["pvm"].Cast<JObject>().FirstOrDefault(m => (int)m["t"] == type);
        }

        private JObject NewRoom(int type, int power, JObject map, int tier)
        {
            JObject room = new JObject
            {
                { "id", ++lastRoomId }, { "p", power }, { "o", true }, { "n", map["n"] }, { "mp", map["mp"] }, { "mt", type },
                { "mi", map["mi"] }, { "t", tier }, { "pl", new JArray() }, { "started", false }, { "bot", false }
            };
            rooms.Add(lastRoomId, room);
            return room;
        }

        private JObject Room(JToken id)
        {
            JObject room;
            return rooms.TryGetValue((int)id, out room) ? room : null;
        }

        private static JObject Player(JObject room, UserState user)
        {
            return room["pl"].Cast<JObject>().FirstOrDefault(p => (int)p["up"]["id"] == (int)user.U["i"]);
        }

        // The side (server's 1 or 2) with fewer players.
        private static int FreeSide(JObject room)
        {
            int a = room["pl"].Count(p => (int)p["s"] == 1);
            return a * 2 <= room["pl"].Count() ? 1 : 2;
        }

        // The user as UserBattleInfo: side, squad's power, units and their crews, profile.
        private void AddPlayer(JObject room, UserState user, JToken unitIds, int side)
        {
            List<JObject> units = (unitIds ?? new JArray()).Values<int>().Select(id => UnitOf(user, id)).Where(u => u != null).ToList();
            JArray crews = new JArray(user.Crews.Cast<JObject>().Where(c => units.Any(u => (int)u["td"] == (int)c["id"])));
            JObject clan = UserClan(user);
            JObject profile = new JObject
            {
                { "id", user.U["i"] }, { "name", user.U["n"] }, { "level", user.U["l"] }, { "clan_position", user.U["clan_position"] ?? 0 },
                { "rating", user.U["r"] }, { "clan", clan }
            };
            ((JArray)room["pl"]).Add(new JObject
            {
                { "s", side }, { "sp", units.Sum(u => (int?)u["p"] ?? 0) }, { "uu", new JArray(units) }, { "uc", crews },
                { "up", profile }, { "hab", false }, { "hdb", false }, { "r", user.U["r"] }
            });
        }

        // A room without users (a bot's id is below zero) is gone.
        private void RemovePlayer(JObject room, UserState user)
        {
            Player(room, user).Remove();
            if (!room["pl"].Any(p => (int)p["up"]["id"] > 0))
                rooms.Remove((int)room["id"]);
        }

        // A user searching anew leaves the rooms he is waiting in.
        private void LeaveRooms(UserState user)
        {
            foreach (JObject room in rooms.Values.Where(r => !(bool)r["started"] && Player(r, user) != null).ToList())
                RemovePlayer(room, user);
        }

        private static string RoomReply(JObject room)
        {
            JObject reply = (JObject)room.DeepClone();
            reply.Remove("started");
            reply.Remove("bot");
            return reply.ToString(Formatting.None);
        }

        // A participant as TournamentParticipantConverter reads it; the squad is the user's saved tournament squad.
        private JObject Participant(UserState user)
        {
            JArray squad = new JArray(user.TournamentSquad.Select(id => UnitOf(user, id)).Where(u => u != null));
            return new JObject
            {
                { "id", user.U["i"] }, { "name", user.U["n"] }, { "level", user.U["l"] }, { "position", user.U["clan_position"] ?? 0 },
                { "power", squad.Sum(u => (int?)u["p"] ?? 0) }, { "squad", squad }
            };
        }

        #endregion
    }

    public partial class UserState
    {
        public int DeathMatchBattles;
        public List<int> TournamentSquad = new List<int>();
        public JObject TournamentInvite;
    }
}
