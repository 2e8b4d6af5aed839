/*
 * Stand-in for the game's server: the battle's methods (the start of a battle, a campaign episode completed,
 * the radar's missions; the fuel a battle costs is the base's SpendFuel). Each mirrors what the client does
 * with the reply: the balance before the repairs the client then makes, the episode's rewards,
 * the zone it opens with its buildings, the battle's result carried into the hangar.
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
        const int BonusMoney = 0, BonusGold = 1, BonusParts = 2, BonusExperience = 3;

        // PreBattleStart {a: unit ids, money, gold}: the balance as the server has it (the client corrects its own
        // to it), then the repairs the client makes (FightService.TryToRepairUserUnits): each damaged unit of the
        // squad, in order, while the money covers its price.
        private string PreBattleStart(UserState user, JObject body)
        {
            JObject reply = new JObject { { "money", (int)(float)user.U["m"] }, { "gold", (int)(float)user.U["g"] } };
            foreach (int id in body["a"].Values<int>())
            {
                JObject unit = UnitOf(user, id);
                if (unit == null || (int)unit["h"] == 0)
                    continue;
                JObject du = DefaultUnit((int)unit["t"]);
                double price = Math.Ceiling(-(int)unit["h"] * (double)du["rm"] / (int)du["hx"]);
                if ((int)(float)user.U["m"] >= price)
                {
                    unit["h"] = 0;
                    user.U["m"] = (float)user.U["m"] - (int)price;
                }
            }
            return Ok(reply.ToString(Formatting.None));
        }

        // EpisodeComplete {t: campaign, q: episode, d: difficulty, s: "[result]"}: the episode becomes done, its
        // rewards (and the campaign's, when this completes it) are added, the zone it opens gets its buildings,
        // and the result is carried into the hangar. The reply "o" holds what Query.EpisodeComplete reads: "o"
        // (the reward's repair), "b" (the new buildings' ids), "e"/"c" (the item rewards), "uw" (wounds).
        private string EpisodeComplete(UserState user, JObject body)
        {
            int campaign = (int)body["t"], episode = (int)body["q"], difficulty = (int)body["d"];
            JObject row = CampaignRow(campaign, episode, difficulty);
            JObject progress = user.Campaigns.Cast<JObject>().FirstOrDefault(c => (int)c["c"] == campaign);
            if (row == null || progress == null)
                return Error(100, "ERR");
            string flagsKey = difficulty == 2 ? "h" : difficulty == 1 ? "m" : "e";
            for (int e = episode - 1; e > 0; e--)
            {
                if (((int)progress["e"] & (1 << e)) == 0)
                    return Error(100, "ERR");
            }

            JObject reply = new JObject { { "o", new JObject { { "repair", 0 } } }, { "uw", new JArray() } };
            bool wasComplete = CampaignComplete(user, campaign, difficulty);
            progress[flagsKey] = (int)progress[flagsKey] | (1 << episode);
            Reward(user, row, reply, "e", true);
            if (!wasComplete && CampaignComplete(user, campaign, difficulty))
            {
                JObject whole = CampaignRow(campaign, 0, difficulty);
                if (whole != null)
                    Reward(user, whole, reply, "c", true);
            }
            ApplyResult(user, (string)body["s"]);
            return Ok(reply.ToString(Formatting.None));
        }

        // GetRadarMissions {u: squad power, b: scan for an ad}: a scan finds as many missions as the radar's level plus
        // one (BuildingHelper.GetRadarMissionsCount), from the static rows "rmt" whose power ("up") is the nearest to the
        // squad's, in the zones the user has opened; they replace the user's missions. A scan not paid by an ad counts,
        // and past the first costs the scan's gold (Def.ScanRadarCost), as CampaignMapMenu.OnScan takes them; once the
        // delay (Def.RadarScanDelay, ms) from the last scan has run out the count starts again, as RadarScanPopup resets it.
        private string GetRadarMissions(UserState user, JObject body)
        {
            JObject radar = user.Buildings.Cast<JObject>().Where(b => (int)b["e"] == 9 && (int)b["l"] > 0).OrderByDescending(b => (int)b["l"]).FirstOrDefault();
            if (radar == null)
                return Error(100, "ERR");
            bool forAd = string.Equals((string)body["b"], "True", StringComparison.OrdinalIgnoreCase);
            int cost = (int)StaticData["def"][6];
            if (Program.Now() > (long)user.U["rs"] + (int)StaticData["def"][7])
                user.U["sa"] = 0;
            if (!forAd)
            {
                if ((int)user.U["sa"] >= 1 && (float)user.U["g"] < cost)
                    return Error(100, "ERRINSUFFICIENTRESOURCES");
                user.U["sa"] = (int)user.U["sa"] + 1;
                if ((int)user.U["sa"] > 1)
                    user.U["g"] = (float)user.U["g"] - cost;
            }
            user.U["rs"] = Program.Now();
            List<int> zones = StaticData["z"].Select(z => (int)z["z"]).Where(z => z > 0 && ((int)user.U["z1"] & (1 << z)) != 0).ToList();
            int power = (int)body["u"];
            int nearest = StaticData["rmt"].Select(r => (int)r["up"]).OrderBy(p => Math.Abs(p - power)).First();
            List<JToken> templates = StaticData["rmt"].Where(r => (int)r["up"] == nearest).ToList();
            user.RadarMissions.Clear();
            for (int i = 0; i < (int)radar["l"] + 1; i++)
            {
                JObject mission = (JObject)templates[i % templates.Count].DeepClone();
                mission["id"] = ++user.LastRadarMission;
                mission["uz"] = zones[i % zones.Count];
                user.RadarMissions.Add(mission);
            }
            return Ok(user.RadarMissions.ToString(Formatting.None));
        }

        // CompleteRadarMission {d: the user's mission, b: won, s: "[result]", ...}: the mission leaves the user's list, a
        // win brings its reward with the VIP level's bonus (money and parts up to the storage, experience), the result is
        // carried into the hangar.
        // The reply is the reward as FightService.ProcessBattleResult reads it, with the "OK" the client checks.
        private string CompleteRadarMission(UserState user, JObject body)
        {
            JObject mission = user.RadarMissions.Cast<JObject>().FirstOrDefault(m => (int)m["id"] == (int)body["d"]);
            if (mission == null)
                return CompleteEventMission(user, body) ?? Error(100, "ERR");
            user.RadarMissions.Remove(mission);
            bool won = string.Equals((string)body["b"], "True", StringComparison.OrdinalIgnoreCase);
            int money = won ? (int)mission["m"] : 0, parts = won ? (int)mission["pp"] : 0, exp = won ? (int)mission["exp"] : 0;
            JObject reward = BattleReward(user, money, parts, exp);
            ApplyResult(user, (string)body["s"]);
            return OkKey(reward.ToString(Formatting.None));
        }

        // A battle's reward (a radar or event mission, a death match or tournament battle, an arena battle) with its VIP
        // bonus is the user's (money and parts up to the storage, experience); the reply's reward as
        // FightService.ProcessBattleResult reads it, the VIP bonus on its money, parts and experience apart ("vipMoney",
        // "vipParts", "vipExp"), which the client credits too.
        private JObject BattleReward(UserState user, int money, int parts, int exp)
        {
            AddBonus(user, BonusMoney, money + VipBonus(user, money));
            AddBonus(user, BonusParts, parts + VipBonus(user, parts));
            AddBonus(user, BonusExperience, exp + VipBonus(user, exp));
            return new JObject
            {
                { "money", money }, { "parts", parts }, { "exp", exp }, { "rating", user.U["r"] },
                { "vipMoney", VipBonus(user, money) }, { "vipParts", VipBonus(user, parts) }, { "vipExp", VipBonus(user, exp) }
            };
        }

        // The VIP bonus a battle's reply carries: the VIP level's (VIPdata.SubscriptionBonus, percent, rounded up) while the
        // user's VIP subscription runs (VIPService.HasActiveSubscription), none without it.
        private int VipBonus(UserState user, int value)
        {
            return ((double?)user.U["vs"] ?? 0) >= Program.Now() ? LevelBonus(user, value) : 0;
        }

        // The VIP level's bonus on a reward, whatever the subscription.
        private int LevelBonus(UserState user, int value)
        {
            return (int)Math.Ceiling(value * VipRow(user)[5] / 100.0);
        }

        // The row's three rewards as the client adds them (money and parts up to the storage), and the zone it
        // opens (the new buildings' ids in "b"). An episode's money, experience and parts get the VIP level's bonus
        // (Query.SetEpisodeRewards: User.GetVIPSubscribtionBonus, VIPdata.SubscriptionBonus, whatever the subscription).
        private void Reward(UserState user, JObject row, JObject reply, string itemKey, bool vip = false)
        {
            OpenZone(user, (int)row["z"], reply);
            for (int i = 1; i <= 3; i++)
            {
                int type = (int)row["r" + i], value = (int)row["n" + i];
                if (vip && type != BonusGold)
                    value += LevelBonus(user, value);
                switch (type)
                {
                    case BonusMoney:
                        user.U["m"] = Math.Min((float)user.U["m"] + value, Math.Max((float)user.U["m"], Limit(user, 5, 13)));
                        break;
                    case BonusGold:
                        user.U["g"] = (float)user.U["g"] + value;
                        break;
                    case BonusExperience:
                        user.U["r1"] = (int)user.U["r1"] + value;
                        break;
                    case BonusParts:
                        user.U["pp"] = Math.Min((int)user.U["pp"] + value, Math.Max((int)user.U["pp"], Limit(user, 6, 14)));
                        break;
                }
            }
        }

        // A zone not yet open is opened with its buildings (types from the zone, levels from its negative twin).
        private void OpenZone(UserState user, int zone, JObject reply)
        {
            int zones = (int)user.U["z1"];
            if (zone <= 0 || zone > 30 || (zones & (1 << zone)) != 0 || !StaticData["z"].Any(z => (int)z["z"] == zone))
                return;
            user.U["z1"] = zones | (1 << zone);
            JArray ids = new JArray();
            JObject types = Zone(zone), levels = Zone(-zone);
            long now = Program.Now();
            int next = user.Buildings.Count == 0 ? (int)user.U["i"] * 100 : user.Buildings.Max(b => (int)b["i"]);
            for (int i = 0; i < types["b"].Count(); i++)
            {
                int type = (int)types["b"][i];
                if (type == 0)
                    continue;
                ids.Add(++next);
                user.Buildings.Add(new JObject
                {
                    { "i", next }, { "z", zone }, { "e", type }, { "l", (int)levels["b"][i] }, { "t", now }, { "r", false }, { "c", now }
                });
            }
            reply["b"] = ids;
        }

        // The result's units ("id:hp lost:shells:extra shells:experience:...") carried into the hangar, as
        // Query.ApplyCompleteBattleResult does.
        private void ApplyResult(UserState user, string result)
        {
            if (string.IsNullOrEmpty(result))
                return;
            foreach (JToken res in JArray.Parse(result.Replace("'", "\"")))
            {
                foreach (string line in res["t"].Values<string>())
                {
                    string[] parts = line.Split(':');
                    JObject unit = UnitOf(user, int.Parse(parts[0]));
                    if (unit == null)
                        continue;
                    unit["h"] = int.Parse(parts[1]);
                    unit["sn"] = int.Parse(parts[2]);
                    unit["en"] = int.Parse(parts[3]);
                    JObject crew = user.Crews.Cast<JObject>().FirstOrDefault(c => (int)c["id"] == (int)unit["td"]);
                    if (crew != null)
                        crew["experience"] = (int)crew["experience"] + int.Parse(parts[4]);
                }
            }
        }

        private bool CampaignComplete(UserState user, int campaign, int difficulty)
        {
            JObject progress = user.Campaigns.Cast<JObject>().First(c => (int)c["c"] == campaign);
            int flags = (int)progress[difficulty == 2 ? "h" : difficulty == 1 ? "m" : "e"];
            return StaticData["cm"].Where(c => (int)c["c"] == campaign && (int)c["d"] == difficulty && (int)c["e"] != 0)
                .All(c => (flags & (1 << (int)c["e"])) != 0);
        }

        private JObject CampaignRow(int campaign, int episode, int difficulty)
        {
            return StaticData["cm"].Cast<JObject>().FirstOrDefault(c => (int)c["c"] == campaign && (int)c["e"] == episode && (int)c["d"] == difficulty);
        }
    }

    public partial class UserState
    {
        public int LastRadarMission;
    }
}
