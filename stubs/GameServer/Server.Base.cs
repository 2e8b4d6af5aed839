/*
 * Stand-in for the game's server: the base's methods (buildings, fuel, the new day, the daily reward,
 * level up, free gold, the to-do objectives). Each follows the client's own handling of its reply
 * (Query.Build/Collect/Accelerate/BuyQueue/BuyFuel/SetThirdFuel/NewLevelActions, RadarService.SpendFuel,
 * ItemService.ClaimDailyReward, AdManager.GetFreeGold, TodoService): the user's state changes as the
 * client's does, and a request the state refuses gets an error reply.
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
        const int Headquarters = 1, Market = 4, Factory = 3, Ground = 19, StorageFuel = 7;
        const int FreeGoldCount = 10000000; // the place of the free-gold count in "ea", as AdManager adds it

        // A new day: the daily counters (the ads for free gold among them) and the to-do state start again;
        // the reply is that state.
        private string NewDayStart(UserState user, JObject body)
        {
            user.U["gt"] = Program.Now();
            user.U["sa"] = 0;
            user.U["ma"] = 0;
            user.U["ea"] = ((int?)user.U["ea"] ?? 0) % FreeGoldCount;
            user.U["tos"] = "{}";
            user.U["tor"] = string.Empty;
            JObject daily = new JObject { { "gt", user.U["gt"] }, { "sa", 0 }, { "ma", 0 }, { "tos", "{}" }, { "tor", string.Empty } };
            return Ok(daily.ToString(Formatting.None));
        }

        private string GetUserBuildings(UserState user, JObject body)
        {
            return Ok(user.Buildings.ToString(Formatting.None));
        }

        #region buildings

        // An upgrade (t is the building's type), a new building on a Ground slot (t another type), or
        // clearing a removable slot for gold (t is Ground); "b" pays the missing money in gold at the
        // price of the shop offer money_offer_02.
        private string Build(UserState user, JObject body)
        {
            JObject building = UserBuilding(user, (int)body["n"]);
            int type = (int)body["t"];
            long now = Program.Now();
            if (building == null)
                return Error(100, "ERR");
            if (type == Ground)
            {
                int price = (int)StaticData["br"];
                if (!(bool)building["r"])
                    return Error(100, "ERR");
                if (Gold(user) < price)
                    return Error(103, "ERRINSUFFICIENTRESOURCES");
                user.U["g"] = Gold(user) - price;
                building["l"] = 1;
                building["t"] = now + Minutes(Building(Ground, 0));
                building["c"] = building["t"];
                return Ok(Actions(user));
            }

            int current = (int)building["e"];
            bool onGround = current == Ground;
            int level = onGround ? 1 : (int)building["l"] + 1;
            JObject next = Building(type, level);
            if (next == null || (!onGround && type != current) || (double)building["t"] > now)
                return Error(100, "ERR");
            if (user.Buildings.Count(b => (double)b["t"] > now) >= QueueLimit(user))
                return Error(100, "ERRQUEUE");
            if ((int)next["h"] > HeadquartersLevel(user, now))
                return Error(100, "ERRHQLEVEL");
            if (onGround && user.Buildings.Count(b => (int)b["e"] == type) >= (int)StaticData["bq"][type])
                return Error(100, "ERR");

            int cost = (int)next["m"];
            float money = (float)user.U["m"];
            if ((bool)body["b"] && cost > money)
            {
                JObject offer = StaticData["so"].Cast<JObject>().First(s => (string)s["l"] == "money_offer_02");
                int gold = (int)((cost - (int)money) * (double)offer["m"]);
                if (Gold(user) < gold)
                    return Error(103, "ERRINSUFFICIENTRESOURCES");
                user.U["g"] = Gold(user) - gold;
                user.U["m"] = 0f;
            }
            else
            {
                if (money < cost)
                    return Error(103, "ERRINSUFFICIENTRESOURCES");
                user.U["m"] = money - cost;
            }

            long done = now + Minutes(next);
            JObject row = Building(current, level - 1);
            if (onGround)
                building["c"] = done;
            else if (type == Headquarters || (int)building["z"] == 1)
            {
                double full = type == Headquarters ? Limit(user, StorageFuel, Headquarters) : (int)row["z"];
                building["c"] = Math.Max((double)building["c"], now - full * 1000 * (double)row["p"]);
            }
            building["e"] = type;
            building["l"] = level;
            building["t"] = done;
            if (level > 1)
                TodoStep(user, 101);
            return Ok(Actions(user));
        }

        // Finishes a construction at once for q gold: the price the client counted (the next level's
        // acceleration price for the time left), refused when it is below the price now.
        private string Accelerate(UserState user, JObject body)
        {
            JObject building = UserBuilding(user, (int)body["n"]);
            int offered = (int)body["q"];
            long now = Program.Now();
            if (building == null || (double)building["t"] <= now)
                return Error(100, "ERR");
            JObject next = Building((int)building["e"], (int)building["l"]);
            int price = (int)Math.Ceiling((double)next["g"] * ((double)building["t"] - now) / ((double)next["t"] * 60000));
            if (offered < price)
                return Error(100, "ERRGOLD");
            if (Gold(user) < offered)
                return Error(103, "ERRINSUFFICIENTRESOURCES");
            user.U["g"] = Gold(user) - offered;
            building["t"] = now;
            return Ok(Actions(user));
        }

        // The market's money or the factory's parts made since the last collection, up to the storage.
        private string Collect(UserState user, JObject body)
        {
            JObject building = UserBuilding(user, (int)body["n"]);
            long now = Program.Now();
            if (building == null || ((int)building["e"] != Market && (int)building["e"] != Factory))
                return Error(100, "ERR");
            JObject row = InEffect(building, now);
            double unit = (double)row["p"] * 1000;
            bool market = (int)building["e"] == Market;
            string field = market ? "m" : "pp";
            int limit = market ? Limit(user, 5, 13) : Limit(user, 6, 14);
            double collect = Math.Max((double)building["c"], now - (int)row["z"] * unit);
            int made = unit <= 0 ? 0 : Math.Max(0, (int)Math.Floor((now - collect) / unit));
            int collected = Math.Min(made, Math.Max(0, limit - (int)(float)user.U[field]));
            if (collected <= 0)
                return Error(100, "ERR");
            building["c"] = Math.Max(now - limit * unit, collect) + unit * collected;
            user.U[field] = market ? (JToken)((float)user.U[field] + collected) : (int)user.U[field] + collected;
            if (market && collected >= 400)
                TodoStep(user, 151);
            return Ok();
        }

        // The third construction queue for gold (def QueueGold): the user's flag ThirdBuildingQueue.
        private string BuyQueue(UserState user, JObject body)
        {
            int price = Def(3);
            if (((int)user.U["b"] & (1 << 5)) != 0)
                return Error(100, "ERR");
            if (Gold(user) < price)
                return Error(103, "ERRINSUFFICIENTRESOURCES");
            user.U["g"] = Gold(user) - price;
            user.U["b"] = (int)user.U["b"] | (1 << 5);
            return Ok();
        }

        #endregion

        #region fuel

        // The fuel tank filled for gold (def FuelPrice).
        private string BuyFuel(UserState user, JObject body)
        {
            int price = Def(0);
            if (Gold(user) < price)
                return Error(103, "ERRINSUFFICIENTRESOURCES");
            JObject hq = HeadquartersOf(user);
            user.U["g"] = Gold(user) - price;
            hq["c"] = Program.Now() - FuelUnit(hq) * Limit(user, StorageFuel, Headquarters);
            return Ok();
        }

        // A third of the tank for a watched ad.
        private string SetThirdFuel(UserState user, JObject body)
        {
            JObject hq = HeadquartersOf(user);
            hq["c"] = (double)hq["c"] - Math.Ceiling(Limit(user, StorageFuel, Headquarters) * (double)InEffect(hq, Program.Now())["p"] * 0.334f * 1000);
            return Ok();
        }

        // f barrels of fuel spent (a mission's cost), refused when the tank holds fewer.
        private string SpendFuel(UserState user, JObject body)
        {
            int count = (int)body["f"];
            long now = Program.Now();
            JObject hq = HeadquartersOf(user);
            double unit = FuelUnit(hq);
            int limit = Limit(user, StorageFuel, Headquarters);
            if (count < 0 || Math.Min(limit, Math.Floor((now - (double)hq["c"]) / unit)) < count)
                return Error(100, "ERRFUEL");
            hq["c"] = Math.Max(now - limit * unit, (double)hq["c"]) + unit * count;
            return Ok();
        }

        #endregion

        #region new level, daily reward, free gold

        // Level n reached by experience: the level's gold and money (lv g and m, as Query reads them) and
        // def FuelPerLvl barrels of fuel, up to the tank's limit.
        private string NewLevel(UserState user, JObject body)
        {
            int level = (int)body["n"];
            JObject row = StaticData["lv"].Cast<JObject>().FirstOrDefault(l => (int)l["l"] == level);
            if (row == null || (int)user.U["l"] + 1 != level || (int)user.U["r1"] < (int)row["e"])
                return Error(100, "ERRLEVEL");
            user.U["l"] = level;
            AddBonus(user, 1, (int)(float)row["g"]);
            AddBonus(user, 0, (int)(float)row["m"]);
            TodoStep(user, 152);

            JObject hq = HeadquartersOf(user);
            long now = Program.Now();
            double unit = FuelUnit(hq);
            int limit = Limit(user, StorageFuel, Headquarters);
            int fuel = (int)Math.Min(limit, Math.Floor((now - (double)hq["c"]) / unit));
            if (fuel != limit)
                hq["c"] = Math.Max(now - limit * unit, (double)hq["c"]) - unit * Math.Min(limit - fuel, Def(1));
            return Ok(Actions(user));
        }

        // The airfield's daily chest: drs.rewards at the airfield's level names the item, claimable
        // drs.timeMs[index] after the last claim; the chest's bonus (its param in gold) goes to the user
        // and the reply carries it for the item's first handler (ChestOnUseItemHandler).
        private string ClaimDailyReward(UserState user, JObject body)
        {
            long now = Program.Now();
            JObject settings = (JObject)StaticData["drs"];
            JObject airfield = user.Buildings.Cast<JObject>().FirstOrDefault(b => (int)b["e"] == 10);
            int index = Math.Min((int)user.U["dri"], 7);
            int level = airfield == null ? 0 : (int)airfield["l"] - ((double)airfield["t"] > now ? 1 : 0);
            if (level < 1 || now < (double)user.U["drt"] + (double)settings["timeMs"][index])
                return Error(100, "ERR");
            int itemId = (int)settings["rewards"][level];
            JObject item = StaticData["ii"].Cast<JObject>().First(i => (int)i["id"] == itemId);
            JArray bonuses = new JArray(new JObject { { "i", 0 }, { "t", 1 }, { "n", item["param"] }, { "s", false }, { "o", 0 } });
            AddBonus(user, 1, (int)item["param"]);
            user.U["drt"] = now;
            user.U["dri"] = (int)user.U["dri"] < settings["rewards"].Count() - 1 ? (int)user.U["dri"] + 1 : 0;
            JObject reply = new JObject { { "data", new JObject { { "0", bonuses.ToString(Formatting.None) } } } };
            return Ok(reply.ToString(Formatting.None));
        }

        // Gold for a watched ad (def GoldPerAd), three a day: AdManager counts the ad in "ea".
        private string GetFreeGold(UserState user, JObject body)
        {
            int attempts = (int?)user.U["ea"] ?? 0;
            if (attempts / FreeGoldCount >= 3)
                return Error(100, "ERRFREEGOLDAMOUNT");
            user.U["g"] = Gold(user) + Def(5);
            user.U["ea"] = attempts + FreeGoldCount;
            return Ok();
        }

        #endregion

        #region to-do

        // A to-do objective's step (the client sends the steps it does not count alone).
        private string UpdateTodoStep(UserState user, JObject body)
        {
            if (!TodoStep(user, (int)body["id"]))
                return Error(100, "ERR");
            return Ok();
        }

        // The reward of keystone id (tohr.rewards[id]) once the day's points reach it, once a day.
        private string ClaimTodoReward(UserState user, JObject body)
        {
            int index = (int)body["id"];
            JArray rewards = (JArray)StaticData["tohr"]["rewards"];
            List<int> claimed = Claimed(user);
            if (index < 0 || index >= rewards.Count || claimed.Contains(index) || TodoPoints(user) < (int)rewards[index]["points"])
                return Error(100, "ERR");
            foreach (JObject bonus in rewards[index]["rewards"])
                AddBonus(user, (int)bonus["t"], (int)bonus["n"]);
            claimed.Add(index);
            user.U["tor"] = string.Join(",", claimed);
            return Ok(rewards[index]["rewards"].ToString(Formatting.None));
        }

        // One step of an objective of tos, as User.UpdateTodoState counts it; false once it is done.
        private bool TodoStep(UserState user, int todoId)
        {
            JObject objective = StaticData["tos"].Cast<JObject>().FirstOrDefault(o => (int)o["todoId"] == todoId);
            JObject state = TodoState(user);
            int done = (int?)state[todoId.ToString()] ?? 0;
            if (objective == null || done >= (int)objective["count"])
                return false;
            state[todoId.ToString()] = done + 1;
            user.U["tos"] = state.ToString(Formatting.None);
            return true;
        }

        private int TodoPoints(UserState user)
        {
            int points = 0;
            foreach (KeyValuePair<string, JToken> step in TodoState(user))
            {
                JObject objective = StaticData["tos"].Cast<JObject>().FirstOrDefault(o => (string)o["todoId"] == step.Key);
                if (objective != null)
                    points += (int)step.Value * (int)objective["points"];
            }
            return points;
        }

        private static JObject TodoState(UserState user)
        {
            string text = (string)user.U["tos"];
            return string.IsNullOrEmpty(text) ? new JObject() : JObject.Parse(text);
        }

        // The indexes of the rewards claimed, kept as the login reply's text "n,n,..." (tor, evr).
        private static List<int> Claimed(UserState user, string key = "tor")
        {
            return ((string)user.U[key] ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
        }

        #endregion

        #region helpers

        private static JObject UserBuilding(UserState user, int id)
        {
            return user.Buildings.Cast<JObject>().FirstOrDefault(b => (int)b["i"] == id);
        }

        // The level a building works at: the one below while it is under construction.
        private JObject InEffect(JObject building, long now)
        {
            return Building((int)building["e"], (int)building["l"] - ((double)building["t"] > now ? 1 : 0));
        }

        private JObject HeadquartersOf(UserState user)
        {
            return user.Buildings.Cast<JObject>().First(b => (int)b["e"] == Headquarters);
        }

        private int HeadquartersLevel(UserState user, long now)
        {
            return (int)InEffect(HeadquartersOf(user), now)["l"];
        }

        // Milliseconds to make one barrel of fuel at the headquarters.
        private double FuelUnit(JObject hq)
        {
            return (double)InEffect(hq, Program.Now())["p"] * 1000;
        }

        private static long Minutes(JObject row)
        {
            return row == null ? 0 : (long)((double)row["t"] * 60000);
        }

        // The queues a user may build in at once: bz, one less without the ThirdBuildingQueue flag.
        private int QueueLimit(UserState user)
        {
            int queue = (int)StaticData["bz"];
            return ((int)user.U["b"] & (1 << 5)) != 0 ? queue : queue - 1;
        }

        private int Def(int index)
        {
            return (int)StaticData["def"][index];
        }

        private static float Gold(UserState user)
        {
            return (float)user.U["g"];
        }

        // A bonus as User.AddNowBonus takes it: money and parts up to the storage limits, gold, experience.
        private void AddBonus(UserState user, int type, int number)
        {
            switch (type)
            {
                case 0:
                    user.U["m"] = (float)user.U["m"] + Math.Min(number, Math.Max(0, Limit(user, 5, 13) - (int)(float)user.U["m"]));
                    break;
                case 1:
                    user.U["g"] = Gold(user) + number;
                    break;
                case 2:
                    user.U["pp"] = (int)user.U["pp"] + Math.Min(number, Math.Max(0, Limit(user, 6, 14) - (int)user.U["pp"]));
                    break;
                case 3:
                    user.U["r1"] = (int)user.U["r1"] + number;
                    break;
            }
        }

        // The user's actions (offers) as the build replies carry them: {'a':'[...]'} with # for quotes.
        private static string Actions(UserState user)
        {
            return "{'a':'" + user.Offers.ToString(Formatting.None).Replace("\"", "#") + "'}";
        }

        #endregion
    }
}
