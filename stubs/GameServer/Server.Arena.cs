/*
 * Stand-in for the game's server: the arena (asynchronous PvP, ArenaService and FightService.StartBattle/EndBattle)
 * and its battle logs. The user's arena figures live in the user object the login sends (rating "r", defence squad
 * "bu", battles today "bc" and their time "blt", the daily reward's time "bdrt", the best league's unclaimed reward
 * "bbrw"); the bonuses, the logs and the opponent found live beside it. An opponent is another user's defence squad,
 * or, where no other user has one, as many of the static data's weakest tank (du) as the attacker brings.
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
        // Def's places in the static "def" array (Settings.FromJson pairs them in the enum's order).
        const int DefBattleMaxAttempts = 22, DefBattleAttemptsCost = 23, DefAttackBonusPrice = 24, DefDefenceBonusPrice = 25, DefBonusDuration = 26;
        const string ArenaMap = "a01";
        const int ArenaMissionType = 5; // MissionType.AsynchronousPvP

        int lastRoom;

        // GetBattleState: the user's rating, league (sector), defence squad, new logs, unclaimed best-league reward and
        // the bonuses' ends (BattleRequestResultConverter). A new day gives the day's battles back.
        private string GetBattleState(UserState user, JObject body)
        {
            long now = Program.Now();
            if (Math.Floor(((double?)user.U["blt"] ?? 0) / Day) < Math.Floor(now / Day))
                user.U["bc"] = 0;
            int sector = Sector(user);
            if (user.BestSector == 0 || sector < user.BestSector)
            {
                if (user.BestSector != 0)
                    user.U["bbrw"] = ((double?)user.U["bbrw"] ?? 0) + LeagueGold(sector);
                user.BestSector = sector;
            }
            JObject state = new JObject
            {
                { "newLogs", user.NewLogs }, { "sector", sector }, { "squad", new JArray(DefenceSquad(user)) },
                { "bestLvlReward", (double?)user.U["bbrw"] ?? 0 }, { "rating", user.U["r"] },
                { "attackBonusExpirationTime", user.AttackBonusEnd }, { "defenseBonusExpirationTime", user.DefenceBonusEnd }
            };
            return Ok(state.ToString(Formatting.None));
        }

        // The league of the user's place by rating: the first dr row whose places hold it, else the last row.
        int Sector(UserState user)
        {
            int place = 1 + users.Values.Count(u => (int)u.U["r"] > (int)user.U["r"]);
            JObject row = StaticData["dr"].Cast<JObject>().FirstOrDefault(r => (int)r["fromPlace"] <= place && place <= (int)r["toPlace"])
                ?? StaticData["dr"].Cast<JObject>().Last();
            return (int)row["league"];
        }

        JObject League(int sector)
        {
            return StaticData["dr"].Cast<JObject>().First(r => (int)r["league"] == sector);
        }

        int LeagueGold(int sector)
        {
            return League(sector)["dailyRewards"].Where(b => (int)b["t"] == BonusGold).Sum(b => (int)b["n"]);
        }

        // ClaimBattleReward: once a day, the league's daily rewards (ArenaService adds each with User.AddBonus).
        private string ClaimBattleReward(UserState user, JObject body)
        {
            long now = Program.Now();
            if (Math.Floor(((double?)user.U["bdrt"] ?? 0) / Day) >= Math.Floor(now / Day))
                return Error(100, "ERR");
            foreach (JObject bonus in League(Sector(user))["dailyRewards"])
            {
                JObject row = new JObject { { "z", 0 }, { "r1", bonus["t"] }, { "n1", bonus["n"] }, { "r2", -1 }, { "n2", 0 }, { "r3", -1 }, { "n3", 0 } };
                Reward(user, row, new JObject(), "e");
            }
            user.U["bdrt"] = now;
            return Ok();
        }

        // ClaimBattleBestLvLReward: the gold of a better league reached, once.
        private string ClaimBattleBestLvLReward(UserState user, JObject body)
        {
            double reward = (double?)user.U["bbrw"] ?? 0;
            if (reward <= 0)
                return Error(100, "ERR");
            user.U["g"] = (float)user.U["g"] + (int)reward;
            user.U["bbrw"] = 0;
            return Ok();
        }

        // BuyBattleAttempts: the day's battles back for gold (Def.BattleAttemptsCost).
        private string BuyBattleAttempts(UserState user, JObject body)
        {
            int cost = Def(DefBattleAttemptsCost);
            if ((float)user.U["g"] < cost)
                return Error(100, "ERRGOLD");
            user.U["g"] = (float)user.U["g"] - cost;
            user.U["bc"] = 0;
            user.U["blt"] = Program.Now();
            return Ok();
        }

        // BuyArenaBonus {t: 0 armour for money, 1 damage for gold}: the defenders' bonus for ArenaBonusDuration hours.
        private string BuyArenaBonus(UserState user, JObject body)
        {
            bool armour = (int)body["t"] == 0;
            string key = armour ? "m" : "g";
            int price = Def(armour ? DefDefenceBonusPrice : DefAttackBonusPrice);
            if ((float)user.U[key] < price)
                return Error(100, armour ? "ERRMONEY" : "ERRGOLD");
            user.U[key] = (float)user.U[key] - price;
            double end = Program.Now() + Def(DefBonusDuration) * 3600000.0;
            if (armour)
                user.DefenceBonusEnd = end;
            else
                user.AttackBonusEnd = end;
            return Ok();
        }

        // AddBattleDefence {a: unit ids, q: power}: the squad that defends the user against others' attacks.
        private string AddBattleDefence(UserState user, JObject body)
        {
            List<int> squad = body["a"].Values<int>().ToList();
            if (squad.Count(id => id != 0) == 0 || squad.Any(id => id != 0 && UnitOf(user, id) == null))
                return Error(100, "ERR");
            user.U["bu"] = string.Join(",", squad);
            return Ok();
        }

        List<int> DefenceSquad(UserState user)
        {
            string squad = (string)user.U["bu"];
            return string.IsNullOrEmpty(squad) ? new List<int>() : squad.Split(',').Select(int.Parse).ToList();
        }

        // ResetBattleCooldown: the time of the last arena battle ("bt") is cleared; the reply is the cooldown left.
        private string ResetBattleCooldown(UserState user, JObject body)
        {
            user.U["bt"] = 0;
            return Ok("0");
        }

        // ScanForBattleOpponents {r: power, a: squad}: a room (GameRoomConverter) with the user's entry and an opponent's
        // on the arena's map; the opponent is kept for StartBattle. The reply's "d" is "OK", as NetworkMenu.OnGameReceive checks.
        private string ScanForBattleOpponents(UserState user, JObject body)
        {
            List<int> squad = body["a"].Values<int>().Where(id => id != 0).ToList();
            if (squad.Count == 0 || squad.Any(id => UnitOf(user, id) == null))
                return Error(100, "ERR");
            int rating = (int)user.U["r"];
            UserState defender = Defender(user);
            JArray units, crews = new JArray();
            JObject profile;
            bool attackBonus = false, defenceBonus = false;
            int opponentRating;
            long now = Program.Now();
            if (defender != null)
            {
                units = new JArray(DefenceSquad(defender).Where(id => id != 0).Select(id => UnitOf(defender, id)));
                foreach (JObject unit in units)
                {
                    JObject crew = defender.Crews.Cast<JObject>().FirstOrDefault(c => (int)c["id"] == (int)unit["td"]);
                    if (crew != null)
                        crews.Add(crew);
                }
                opponentRating = (int)defender.U["r"];
                profile = Profile(defender.U);
                attackBonus = defender.AttackBonusEnd > now;
                defenceBonus = defender.DefenceBonusEnd > now;
            }
            else
            {
                JToken weakest = StaticData["du"].OrderBy(d => (int)d["hx"]).First();
                units = new JArray(squad.Select(id => NewUnit(weakest, 0, 0)));
                opponentRating = rating;
                profile = new JObject { { "id", 0 }, { "name", "Bot" }, { "level", user.U["l"] }, { "rating", rating } };
            }
            int win = Math.Max(5, Math.Min(40, 20 + (opponentRating - rating) / 10));
            int lose = -Math.Max(5, Math.Min(40, 20 - (opponentRating - rating) / 10));
            profile["stats"] = new JArray(0, 0, 0, win, lose);
            JObject opponent = new JObject
            {
                { "s", 2 }, { "sp", units.Sum(u => (int)u["p"]) }, { "uu", units }, { "uc", crews }, { "up", profile },
                { "hab", attackBonus }, { "hdb", defenceBonus }, { "r", opponentRating }
            };
            JArray own = new JArray(squad.Select(id => UnitOf(user, id)));
            JObject me = new JObject
            {
                { "s", 1 }, { "sp", (int)body["r"] }, { "uu", own },
                { "uc", new JArray(user.Crews.Cast<JObject>().Where(c => own.Any(u => (int)u["td"] == (int)c["id"]))) },
                { "up", Profile(user.U) }, { "hab", user.AttackBonusEnd > now }, { "hdb", user.DefenceBonusEnd > now }, { "r", rating }
            };
            user.ArenaOpponent = new JObject { { "user", defender == null ? 0 : (int)defender.U["i"] }, { "entry", opponent }, { "win", win }, { "lose", lose } };
            JObject room = new JObject
            {
                { "id", ++lastRoom }, { "p", (int)body["r"] }, { "o", false }, { "n", ArenaMap }, { "mp", 2 },
                { "mt", ArenaMissionType }, { "mi", 0 }, { "t", user.U["tr"] }, { "pl", new JArray(me, opponent) }
            };
            return OkKey(room.ToString(Formatting.None));
        }

        // The opponent a scan finds: the other user with a defence squad whose rating is the nearest the user's.
        UserState Defender(UserState user)
        {
            return users.Values.Where(u => u != user && DefenceSquad(u).Any(id => id != 0))
                .OrderBy(u => Math.Abs((int)u.U["r"] - (int)user.U["r"])).FirstOrDefault();
        }

        // GetRecommendedPower {t: mission type, none from the arena's squad screen; r: the squad's power}: the power of
        // the opponent an arena scan would find, its defence squad's; with none (or not the arena), the bot's: a new unit
        // for each of the squad's, so the squad's power, as every unit has a new unit's power.
        private string GetRecommendedPower(UserState user, JObject body)
        {
            UserState defender = (int)body["t"] == 0 ? Defender(user) : null;
            int power = defender == null ? (int)body["r"] : DefenceSquad(defender).Where(id => id != 0).Sum(id => (int)UnitOf(defender, id)["p"]);
            return Ok(power.ToString());
        }

        JObject Profile(JObject u)
        {
            return new JObject { { "id", u["i"] }, { "name", u["n"] }, { "level", u["l"] }, { "rating", u["r"] } };
        }

        // StartBattle {a: squad, id: opponent, f: fuel}: one of the day's battles against the opponent found, its fuel spent.
        private string StartBattle(UserState user, JObject body)
        {
            JObject found = user.ArenaOpponent;
            if (found == null || (int)found["entry"]["up"]["id"] != (int)body["id"])
                return Error(100, "ERR");
            if (((int?)user.U["bc"] ?? 0) >= Def(DefBattleMaxAttempts))
                return Error(100, "ERRBATTLEATTEMPTS");
            int fuel = (int)body["f"];
            if (fuel > 0)
            {
                string spent = SpendFuel(user, new JObject { { "f", fuel } });
                if (!(bool)JObject.Parse(spent)["r"])
                    return spent;
            }
            user.U["bc"] = ((int?)user.U["bc"] ?? 0) + 1;
            user.U["blt"] = user.U["bt"] = Program.Now();
            found["squad"] = new JArray(body["a"].Values<int>().Where(id => id != 0).Select(id => UnitOf(user, id)).Where(u => u != null));
            user.ArenaBattle = found;
            user.ArenaOpponent = null;
            return Ok();
        }

        // EndBattle {id: opponent, d: mission, t: 1 won, q: power, brs: the result (BattleResultStat, its units in "us")}: the rating moves by
        // the deltas the scan told, the defender's the other way; the units' health, shells and crews' experience and the
        // money and experience they earned, with the VIP bonus, are the user's; each side gets a log entry. The reply is UserBattleReward's.
        private string EndBattle(UserState user, JObject body)
        {
            JObject battle = user.ArenaBattle;
            if (battle == null || (int)battle["entry"]["up"]["id"] != (int)body["id"])
                return Error(100, "ERR");
            user.ArenaBattle = null;
            bool won = (string)body["t"] == "1";
            int delta = won ? (int)battle["win"] : (int)battle["lose"];
            int before = (int)user.U["r"];
            user.U["r"] = Math.Max(0, before + delta);
            user.U[won ? "r2" : "r3"] = (int)user.U[won ? "r2" : "r3"] + 1;
            int money = 0, exp = 0;
            foreach (JToken res in body["brs"]?["us"] ?? new JArray())
            {
                money += (int)(double)res["m"];
                exp += (int)res["exp"];
                JObject unit = UnitOf(user, (int)res["hi"]);
                if (unit == null)
                    continue;
                unit["h"] = (int)res["hp"] - (int)res["mh"];
                unit["sn"] = res["sn"];
                JObject crew = user.Crews.Cast<JObject>().FirstOrDefault(c => (int)c["id"] == (int)unit["td"]);
                if (crew != null)
                    crew["experience"] = (int)crew["experience"] + (int)res["exp"];
            }
            JObject reward = BattleReward(user, money, 0, exp);

            JObject entry = (JObject)battle["entry"];
            JArray squad = (JArray)battle["squad"];
            long now = Program.Now();
            user.ArenaLogs.Add(Log(user, 1, (int)entry["up"]["id"], (string)entry["up"]["name"], (int)entry["up"]["level"],
                (JArray)entry["uu"], won, (int)user.U["r"] - before, now));
            UserState defender = users.Values.FirstOrDefault(u => (int)u.U["i"] == (int)battle["user"] && u != user);
            if (defender != null)
            {
                int defenderBefore = (int)defender.U["r"];
                defender.U["r"] = Math.Max(0, defenderBefore - delta);
                defender.ArenaLogs.Add(Log(defender, 0, (int)user.U["i"], (string)user.U["n"], (int)user.U["l"], squad, !won,
                    (int)defender.U["r"] - defenderBefore, now));
                defender.NewLogs++;
            }
            reward.Add("repair", 0);
            reward.Add("rewards", new JArray());
            return Ok(reward.ToString(Formatting.None));
        }

        JObject Log(UserState user, int type, int enemyId, string enemyName, int enemyLevel, JArray enemyUnits, bool won, int delta, long now)
        {
            return new JObject
            {
                { "id", user.ArenaLogs.Count + 1 }, { "userId", user.U["i"] }, { "enemyId", enemyId }, { "enemyName", enemyName },
                { "enemyLvl", enemyLevel }, { "enemySquadPower", enemyUnits.Sum(u => (int)u["p"]) }, { "logType", type },
                { "win", won }, { "ratingDelta", delta }, { "timestamp", now },
                { "enemySquad", new JArray(enemyUnits.Select(u => new JObject { { "power", u["p"] }, { "unitId", u["t"] } })) }
            };
        }

        // GetUserLogs: the user's arena battles, the latest first; none is new any more.
        private string GetUserLogs(UserState user, JObject body)
        {
            user.NewLogs = 0;
            return Ok(new JArray(user.ArenaLogs.Reverse()).ToString(Formatting.None));
        }
    }

    public partial class UserState
    {
        public double AttackBonusEnd;
        public double DefenceBonusEnd;
        public int NewLogs;
        public int BestSector;
        public JArray ArenaLogs = new JArray();
        public JObject ArenaOpponent;
        public JObject ArenaBattle;
    }
}
