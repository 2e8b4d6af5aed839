/*
 * Stand-in for the game's server: the hangar's, research's and crews' methods (ammunition, auto reload
 * and heal, upgrades, renaming and selling a tank, sharing and hiring with the clan, researching and
 * buying a tank, the officer school's skill upgrades and training, a crew into or out of a tank).
 * Each changes the user's state as the client's own handling of the reply does and answers with the
 * fields the client reads.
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
        // The unit row's upgrade counts, indexed as the client's UpgradeType (1 frontArmor ... 14 damage).
        private static readonly string[] upgradeKeys = { null, "fa", "ba", "ra", "hx", "s", "ts", "am", "ax", "v", "g", "a", "rn", "pc", "d" };

        // Indices of the settings array "def" (the client's Def enum order).
        private const int DefSellTankPrice = 10, DefTankRenameCost = 11, DefUnitHirePriceG = 13, DefUnitHirePriceMPercent = 14,
            DefUnitHireTimeH = 15, DefUnitSharingTimeH = 16;

        private const int MaskRenamed = 1;
        private const int FlagHireUnit = 2;

        #region state helpers

        private static JObject UnitOf(UserState user, JToken id)
        {
            return user.Units.Cast<JObject>().FirstOrDefault(u => (int)u["i"] == (int)id);
        }

        private static JObject CrewOf(UserState user, JToken id)
        {
            return user.Crews.Cast<JObject>().FirstOrDefault(c => (int)c["id"] == (int)id);
        }

        private JObject DefaultUnit(int id)
        {
            return StaticData["du"].Cast<JObject>().FirstOrDefault(d => (int)d["i"] == id);
        }

        private JObject ShellConfig(int id)
        {
            return StaticData["ss"].Cast<JObject>().FirstOrDefault(s => (int)s["i"] == id);
        }

        // The upgrade config of a tank type and tier ("sz", as DefaultUnit reads it; ResearchService.GetUpgradeConfig).
        private JObject UpgradeConfig(JObject du)
        {
            return StaticData["un"].Cast<JObject>().FirstOrDefault(c => (int)c["t"] == (int)du["t"] && (int)c["r"] == (int)du["sz"]);
        }

        private static float Money(UserState user) { return (float)user.U["m"]; }
        private static int Parts(UserState user) { return (int)user.U["pp"]; }
        private static void AddMoney(UserState user, double n) { user.U["m"] = (float)(Money(user) + n); }
        private static void AddGold(UserState user, double n) { user.U["g"] = (float)(Gold(user) + n); }

        private static int NextId(JArray rows, string key, int first)
        {
            return rows.Count == 0 ? first : Math.Max(first, rows.Max(r => (int)r[key]) + 1);
        }

        // The user's researches: every vehicle the user has is researched (it was bought or given).
        private JArray Researches(UserState user)
        {
            foreach (JObject unit in user.Units)
            {
                if (!user.Researches.Any(r => (int)r["unitId"] == (int)unit["t"] && (int)r["upgradeId"] == 0))
                    user.Researches.Add(Research(user, (int)unit["t"], 0, 0));
            }
            return user.Researches;
        }

        private JObject Research(UserState user, int unitId, int upgradeId, double time)
        {
            return new JObject
            {
                { "id", NextId(user.Researches, "id", 1) }, { "userId", user.U["i"] }, { "unitId", unitId },
                { "upgradeId", upgradeId }, { "time", time }
            };
        }

        private JObject FindResearch(UserState user, int unitId, int upgradeId)
        {
            return Researches(user).Cast<JObject>().FirstOrDefault(r => (int)r["unitId"] == unitId && (int)r["upgradeId"] == upgradeId);
        }

        private bool Researched(UserState user, int unitId, int upgradeId)
        {
            JObject research = FindResearch(user, unitId, upgradeId);
            return research != null && (double)research["time"] <= Program.Now();
        }

        // As ResearchService.GetState: Available once what it follows is researched.
        private bool ResearchAvailable(UserState user, int unitId, int upgradeId)
        {
            if (upgradeId > 0)
                return Researched(user, unitId, 0) && (upgradeId == 1 || Researched(user, unitId, upgradeId - 1));
            JToken[] sources = StaticData["ttl"].Where(l => (int)l["d"] == unitId).ToArray();
            return sources.Length == 0 || sources.Any(l => Researched(user, (int)l["s"], 0));
        }

        private int ItemAmount(UserState user, int itemId)
        {
            return user.Items.Where(i => (int)i["itemId"] == itemId).Sum(i => (int)i["amount"]);
        }

        private void TakeItems(UserState user, int itemId, int amount)
        {
            foreach (JObject item in user.Items.Cast<JObject>().Where(i => (int)i["itemId"] == itemId).ToList())
            {
                int take = Math.Min(amount, (int)item["amount"]);
                item["amount"] = (int)item["amount"] - take;
                amount -= take;
                if ((int)item["amount"] == 0)
                    item.Remove();
            }
        }

        // Bonus rows {t, n, o} as EvolveService.HasRequirements counts what the user owns.
        private bool HasRequirements(UserState user, IEnumerable<JToken> requirements)
        {
            foreach (JToken r in requirements)
            {
                int n = (int?)r["n"] ?? 0;
                switch ((int?)r["t"] ?? 0)
                {
                    case 0: if (Money(user) < n) return false; break;
                    case 1: if (Gold(user) < n) return false; break;
                    case 2: if (Parts(user) < n) return false; break;
                    case 4: if (ItemAmount(user, (int?)r["o"] ?? 0) < n) return false; break;
                }
            }
            return true;
        }

        // As EvolveService.ConsumeRequirements.
        private void ConsumeRequirements(UserState user, IEnumerable<JToken> requirements)
        {
            foreach (JToken r in requirements)
            {
                int n = (int?)r["n"] ?? 0;
                switch ((int?)r["t"] ?? 0)
                {
                    case 0: AddMoney(user, -n); break;
                    case 1: AddGold(user, -n); break;
                    case 2: AddParts(user, -n); break;
                    case 3: user.U["e"] = ((int?)user.U["e"] ?? 0) - n; break;
                    case 4: TakeItems(user, (int?)r["o"] ?? 0, n); break;
                }
            }
        }

        private void AddShells(UserState user, int shellId, int num)
        {
            if (num <= 0)
                return;
            JObject row = user.Shells.Cast<JObject>().FirstOrDefault(s => (int)s["s"] == shellId);
            if (row != null)
                row["n"] = (int)row["n"] + num;
            else
                user.Shells.Add(new JObject { { "i", NextId(user.Shells, "i", 1) }, { "s", shellId }, { "n", num } });
        }

        // Takes up to num shells from the storage; returns how many were missing.
        private int TakeShells(UserState user, int shellId, int num)
        {
            JObject row = user.Shells.Cast<JObject>().FirstOrDefault(s => (int)s["s"] == shellId);
            if (row == null)
                return num;
            int take = Math.Min((int)row["n"], num);
            row["n"] = (int)row["n"] - take;
            if ((int)row["n"] == 0)
                row.Remove();
            return num - take;
        }

        #endregion

        #region ammunition, auto reload and heal

        // n shells of type j more into slot d of tank t (Query.UnassignAmmo): a slot's other shell type
        // goes back to the storage, the other slot gives back what no longer fits, the storage gives
        // what it has and the rest is bought in whole clips.
        private string AddShell(UserState user, JObject body)
        {
            JObject unit = UnitOf(user, body["t"]);
            JObject shell = ShellConfig((int)body["j"]);
            int num = (int)body["n"];
            int slot = (int)body["d"];
            if (unit == null || shell == null || num <= 0 || slot < 0 || slot > 1)
                return Error(100, "ERR");
            JObject du = DefaultUnit((int)unit["t"]);
            int size = (int)du["az"], clip = Math.Max(1, (int)du["cs"]);
            string numKey = slot == 0 ? "sn" : "en", typeKey = slot == 0 ? "st" : "et";
            string otherNum = slot == 0 ? "en" : "sn", otherType = slot == 0 ? "et" : "st";

            int have = (int)unit[typeKey] == shell["i"].Value<int>() ? (int)unit[numKey] : 0;
            int take = Math.Min(num, size - have);
            int fromStorage = Math.Min(take, user.Shells.Where(s => (int)s["s"] == (int)shell["i"]).Sum(s => (int)s["n"]));
            int missing = take - fromStorage;
            int buy = missing + (missing % clip <= 0 ? 0 : clip - missing % clip);
            double money = (double)shell["m"] * buy, gold = (double)shell["g"] * buy;
            if (Money(user) < money || Gold(user) < gold)
                return Error(103, "ERRINSUFFICIENTRESOURCES");

            if ((int)unit[typeKey] != 0 && (int)unit[typeKey] != (int)shell["i"])
            {
                AddShells(user, (int)unit[typeKey], (int)unit[numKey]);
                unit[typeKey] = 0;
                unit[numKey] = 0;
            }
            int back = Math.Max(0, (int)unit[otherNum] - (size - take - (int)unit[numKey]));
            if (back > 0)
            {
                AddShells(user, (int)unit[otherType], back);
                unit[otherNum] = (int)unit[otherNum] - back;
                if ((int)unit[otherNum] == 0)
                    unit[otherType] = 0;
            }
            if (take > 0)
            {
                unit[numKey] = (int)unit[numKey] + take;
                unit[typeKey] = shell["i"];
                TakeShells(user, (int)shell["i"], take);
                AddMoney(user, -money);
                AddGold(user, -gold);
                AddShells(user, (int)shell["i"], buy - missing);
            }
            return Ok();
        }

        // n shells of type j out of slot d of tank t, back into the storage.
        private string RemShell(UserState user, JObject body)
        {
            JObject unit = UnitOf(user, body["t"]);
            int shellId = (int)body["j"], num = (int)body["n"], slot = (int)body["d"];
            if (unit == null || num <= 0 || slot < 0 || slot > 1)
                return Error(100, "ERR");
            string numKey = slot == 0 ? "sn" : "en", typeKey = slot == 0 ? "st" : "et";
            if ((int)unit[typeKey] != shellId)
                return Error(100, "ERR");
            int take = Math.Min(num, (int)unit[numKey]);
            unit[numKey] = (int)unit[numKey] - take;
            AddShells(user, shellId, take);
            if ((int)unit[numKey] == 0)
                unit[typeKey] = 0;
            return Ok();
        }

        // The flag comes as the text "True"/"False".
        private string SetReload(UserState user, JObject body)
        {
            JObject unit = UnitOf(user, body["t"]);
            if (unit == null)
                return Error(100, "ERR");
            unit["rd"] = string.Equals((string)body["b"], "true", StringComparison.OrdinalIgnoreCase);
            return Ok();
        }

        private string SetRepair(UserState user, JObject body)
        {
            JObject unit = UnitOf(user, body["t"]);
            if (unit == null)
                return Error(100, "ERR");
            unit["rr"] = string.Equals((string)body["b"], "true", StringComparison.OrdinalIgnoreCase);
            return Ok();
        }

        // Heals the crew of wound f for n money (the client's price for the time left): the crew's wounds go.
        private string HealCrew(UserState user, JObject body)
        {
            JObject wound = user.Wounds.Cast<JObject>().FirstOrDefault(w => (int)w["i"] == (int)body["f"]);
            int price = (int?)body["n"] ?? 0;
            if (wound == null || price < 0)
                return Error(100, "ERR");
            if (Money(user) < price)
                return Error(103, "ERRINSUFFICIENTRESOURCES");
            foreach (JObject w in user.Wounds.Cast<JObject>().Where(w => (int)w["f"] == (int)wound["f"]).ToList())
                w.Remove();
            AddMoney(user, -price);
            return Ok();
        }

        #endregion

        #region upgrades, rename, sell

        // Sets researched upgrade `up` on tank id: one point into its type, the config's parts paid.
        private string SetUpgrade(UserState user, JObject body)
        {
            JObject unit = UnitOf(user, body["id"]);
            int up = (int)body["up"];
            if (unit == null)
                return Error(100, "ERR");
            JObject config = UpgradeConfig(DefaultUnit((int)unit["t"]));
            if (config == null || up < 1 || up > 12 || (int)config["u" + up] <= 0 || (int)config["u" + up] >= upgradeKeys.Length)
                return Error(100, "ERR");
            if (!Researched(user, (int)unit["t"], up))
                return Error(100, "ERRNOTRESEARCHED");
            if (((int)unit["su"] & (1 << up)) != 0)
                return Error(100, "ERR");
            int set = upgradeKeys.Skip(1).Sum(k => (int)unit[k]);
            if (set >= (int)unit["up"] + (int)DefaultUnit((int)unit["t"])["lx"])
                return Error(100, "ERRNOUPGRADES");
            if (Parts(user) < (int)config["p"])
                return Error(103, "ERRPRODUCTION");
            string key = upgradeKeys[(int)config["u" + up]];
            unit[key] = (int)unit[key] + 1;
            unit["su"] = (int)unit["su"] | (1 << up);
            AddParts(user, -(int)config["p"]);
            return Ok();
        }

        // Takes upgrade `up` off tank id for the drop price in gold (static "ud").
        private string DropUpgrade(UserState user, JObject body)
        {
            JObject unit = UnitOf(user, body["id"]);
            int up = (int)body["up"];
            if (unit == null || up < 1 || up > 30 || ((int)unit["su"] & (1 << up)) == 0)
                return Error(100, "ERR");
            JObject config = UpgradeConfig(DefaultUnit((int)unit["t"]));
            int price = (int)StaticData["ud"];
            if (Gold(user) < price)
                return Error(103, "ERRGOLD");
            if (config != null && up <= 12 && (int)config["u" + up] > 0 && (int)config["u" + up] < upgradeKeys.Length)
            {
                string key = upgradeKeys[(int)config["u" + up]];
                unit[key] = Math.Max(0, (int)unit[key] - 1);
            }
            unit["su"] = (int)unit["su"] & ~(1 << up);
            AddGold(user, -price);
            return Ok();
        }

        // The first rename is free, later ones cost the rename price in gold.
        private string RenameTank(UserState user, JObject body)
        {
            JObject unit = UnitOf(user, body["t"]);
            string name = (string)body["s"];
            if (unit == null || string.IsNullOrEmpty(name))
                return Error(100, "ERR");
            bool renamed = ((int)unit["mask"] & MaskRenamed) != 0;
            int price = renamed ? (int)Def(DefTankRenameCost) : 0;
            if (Gold(user) < price)
                return Error(103, "ERRGOLD");
            AddGold(user, -price);
            unit["mask"] = (int)unit["mask"] | MaskRenamed;
            unit["name"] = name;
            return Ok();
        }

        // The tank goes for its price share (rounded up) of money, parts and gold; the last tank stays.
        private string SellTank(UserState user, JObject body)
        {
            JObject unit = UnitOf(user, body["id"]);
            if (unit == null)
                return Error(100, "ERR");
            if (user.Units.Count <= 1)
                return Error(100, "ERRLASTTANK");
            JObject du = DefaultUnit((int)unit["t"]);
            double share = (double)StaticData["def"][DefSellTankPrice];
            AddMoney(user, Math.Ceiling((double)du["m"] * share));
            AddParts(user, (int)Math.Ceiling((int)du["prs"] * share));
            AddGold(user, Math.Ceiling((double)du["g"] * share));
            unit.Remove();
            return Ok();
        }

        #endregion

        #region clan sharing and hiring

        private string UnitShare(UserState user, JObject body)
        {
            JObject unit = UnitOf(user, body["u"]);
            int clan = (int?)user.U["clan_id"] ?? 0;
            if (unit == null)
                return Error(100, "ERR");
            if (clan == 0)
                return Error(100, "ERRNOCLAN");
            if ((int)unit["td"] == 0)
                return Error(100, "ERRTANKNOTHAVECREW");
            if ((int)unit["xc"] != 0)
                return Error(100, "ERR");
            unit["xc"] = clan;
            unit["xt"] = Program.Now() + Def(DefUnitSharingTimeH) * 3600000.0;
            unit["xu"] = 0;
            unit["xd"] = 0;
            return Ok();
        }

        // The money the tank earned while shared comes back as the reply's data.
        private string UnitUnshare(UserState user, JObject body)
        {
            JObject unit = UnitOf(user, body["u"]);
            if (unit == null || (int)unit["xc"] == 0)
                return Error(100, "ERR");
            int refund = (int)unit["xd"];
            AddMoney(user, Math.Max(0, Math.Min(refund, Limit(user, 5, 13) - Money(user))));
            unit["xc"] = 0;
            unit["xt"] = 0;
            unit["xu"] = 0;
            unit["xd"] = 0;
            return Ok(refund.ToString());
        }

        // Hires a clan member's shared tank: [money paid, the hired copy's id, its crew copy's id].
        private string UnitHire(UserState user, JObject body)
        {
            int clan = (int?)user.U["clan_id"] ?? 0;
            int id = (int)body["u"];
            if (clan == 0)
                return Error(100, "ERRNOCLAN");
            if ((((int?)user.U["b"] ?? 0) & (1 << FlagHireUnit)) != 0)
                return Error(100, "ERRHIRELIMIT");
            UserState owner = users.Values.FirstOrDefault(u => u != user && UnitOf(u, id) != null);
            JObject unit = owner == null ? null : UnitOf(owner, id);
            if (unit == null || (int)unit["xc"] != clan || (double)unit["xt"] <= Program.Now())
                return Error(100, "ERR");
            JObject du = DefaultUnit((int)unit["t"]);
            double gmc = (double?)StaticData["gmc"] ?? 1;
            int priceInMoney = (int)Math.Ceiling(gmc * (double)du["g"] + (double)du["m"]);
            int price = (int)Math.Ceiling(priceInMoney * Def(DefUnitHirePriceMPercent) / 100.0);
            if (Money(user) < price)
                return Error(103, "ERRINSUFFICIENTRESOURCES");
            AddMoney(user, -price);
            unit["xd"] = (int)unit["xd"] + price;
            unit["xu"] = user.U["i"];
            int hired = ((int?)user.U["ht"] ?? 0) + 1;
            user.U["ht"] = hired;
            if (hired >= 5)
                user.U["b"] = ((int?)user.U["b"] ?? 0) | (1 << FlagHireUnit);
            int copyId = ++hireIds, crewId = ++hireIds;
            return Ok(new JArray(price, copyId, crewId).ToString(Formatting.None));
        }

        private int hireIds = 1000000;

        // Hiring again once the hire limit is reached, for gold.
        private string HireAgain(UserState user, JObject body)
        {
            int price = (int)Def(DefUnitHirePriceG);
            if (Gold(user) < price)
                return Error(103, "ERRGOLD");
            AddGold(user, -price);
            user.U["b"] = ((int?)user.U["b"] ?? 0) & ~(1 << FlagHireUnit);
            user.U["ht"] = 0;
            return Ok();
        }

        #endregion

        #region research and buying

        // The upgrade types of each class (HangarUnit.upgradeListByClass): attack, defence, electroparts, movement.
        private static readonly int[][] upgradeClasses = { new[] { 14, 11, 12, 13 }, new[] { 2, 1, 3, 4 }, new[] { 8, 7, 9, 10 }, new[] { 5, 6 } };

        // Starts researching vehicle u (up 0) or its upgrade up: the requirements are paid, a vehicle's
        // research ends after its time requirement (minutes), an upgrade's at once.
        private string ResearchUnit(UserState user, JObject body)
        {
            int unitId = (int)body["u"], up = (int?)body["up"] ?? 0;
            JObject du = DefaultUnit(unitId);
            if (du == null || FindResearch(user, unitId, up) != null)
                return Error(100, "ERR");
            if (!ResearchAvailable(user, unitId, up))
                return Error(100, "ERRNOTAVAILABLE");
            List<JToken> requirements;
            double minutes = 0;
            if (up == 0)
            {
                JToken evolve = StaticData["ec"].FirstOrDefault(e => (int)e["defaultUnitId"] == unitId);
                requirements = evolve == null ? new List<JToken>() : evolve["requirements"].ToList();
                minutes = requirements.Where(r => (int)r["t"] == 9).Sum(r => (int)r["n"]);
                requirements = requirements.Where(r => (int)r["t"] != 9).ToList();
            }
            else
            {
                JObject config = UpgradeConfig(du);
                if (config == null || up > 12)
                    return Error(100, "ERR");
                // money, and the evolve part of the upgrade's class (ResearchService.GetReqComponentId)
                int type = (int)config["u" + up];
                int upgradeClass = Array.FindIndex(upgradeClasses, c => c.Contains(type));
                JToken part = StaticData["ii"].FirstOrDefault(i => (string)i["type"] == "EvolvePart" && (int)i["param"] == upgradeClass);
                requirements = new List<JToken>
                {
                    new JObject { { "t", 0 }, { "n", config["m"] } },
                    new JObject { { "t", 4 }, { "o", part == null ? 0 : (int)part["id"] }, { "n", config["c"] } }
                };
            }
            if (!HasRequirements(user, requirements))
                return Error(103, "ERRINSUFFICIENTRESOURCES");
            ConsumeRequirements(user, requirements);
            JObject research = Research(user, unitId, up, Program.Now() + minutes * 60000);
            user.Researches.Add(research);
            return Ok(new JObject { { "research", research } }.ToString(Formatting.None));
        }

        // Ends a running research at once for the minutes left (rounded up) at the config's gold per minute.
        private string AccelerateResearch(UserState user, JObject body)
        {
            int unitId = (int)body["u"], up = (int?)body["up"] ?? 0;
            JObject research = FindResearch(user, unitId, up);
            if (research == null)
                return Error(100, "ERR");
            double left = (double)research["time"] - Program.Now();
            if (left <= 0)
                return Error(100, "ERRRESEARCHED");
            JObject config = UpgradeConfig(DefaultUnit(unitId));
            int price = config == null ? 0 : (int)Math.Ceiling(Math.Ceiling(left / 60000.0) * (double)config["gpm"]);
            if (Gold(user) < price)
                return Error(103, "ERRGOLD");
            AddGold(user, -price);
            research["time"] = Program.Now();
            return Ok(new JObject { { "research", research } }.ToString(Formatting.None));
        }

        // Buys researched vehicle u at its price (gold, or money and parts) into a free hangar slot.
        private string BuyTank(UserState user, JObject body)
        {
            int unitId = (int)body["u"];
            JObject du = DefaultUnit(unitId);
            if (du == null)
                return Error(100, "ERR");
            if (!Researched(user, unitId, 0))
                return Error(100, "ERRNOTRESEARCHED");
            if (user.Units.Count >= (int)user.U["sl"])
                return Error(100, "ERRSLOTEXIST");
            double gold = (double)du["g"], money = (double)du["m"];
            int parts = (int)du["prs"];
            if (gold > 0 ? Gold(user) < gold : Money(user) < money || Parts(user) < parts)
                return Error(103, "ERRINSUFFICIENTRESOURCES");
            if (gold > 0)
                AddGold(user, -gold);
            else
            {
                AddMoney(user, -money);
                AddParts(user, -parts);
            }
            JObject unit = NewUnit(du, NextId(user.Units, "i", (int)user.U["i"] * 100 + 1), (int)user.U["i"]);
            user.Units.Add(unit);
            return Ok(new JObject { { "unit", unit } }.ToString(Formatting.None));
        }

        #endregion

        #region crews

        private static readonly string[] skillLevelKeys = { null, "skilllvl1", "skilllvl2", "skilllvl3", "skilllvl4", "skilllvl5", "eliteSkilllvl" };
        private static readonly string[] skillIdKeys = { null, "skillId1", "skillId2", "skillId3", "skillId4", "skillId5", "eliteSkillId" };

        // The requirement row of a skill slot at a level ("sst").
        private JToken SkillRequirement(int index, int level)
        {
            return StaticData["sst"].FirstOrDefault(r => (int)r["index"] == index && (int)r["level"] == level);
        }

        private int SkillMaxLevel(int index)
        {
            return StaticData["sst"].Count(r => (int)r["index"] == index) - 1;
        }

        // Slot n one level up: the crew level and the requirements of the next level.
        private string UpgradeCrewSkill(UserState user, JObject body)
        {
            JObject crew = CrewOf(user, body["id"]);
            int index = (int)body["n"];
            if (crew == null || index < 1 || index > 6)
                return Error(100, "ERR");
            int level = (int?)crew[skillLevelKeys[index]] ?? 0;
            JToken req = SkillRequirement(index, level + 1);
            if (level >= SkillMaxLevel(index) || req == null)
                return Error(100, "ERRMAXLEVEL");
            if ((int)crew["level"] < (int)req["crewLevel"])
                return Error(100, "ERRLEVEL");
            List<JToken> requirements = req["requirements"] == null ? new List<JToken>() : req["requirements"].ToList();
            if (!HasRequirements(user, requirements))
                return Error(103, "ERRINSUFFICIENTRESOURCES");
            ConsumeRequirements(user, requirements);
            crew[skillLevelKeys[index]] = level + 1;
            return Ok();
        }

        // Slot n gets skill d (one of the crew template's skills for that slot) for the slot's level-0
        // requirements; its level drops by one.
        private string ChangeCrewSkill(UserState user, JObject body)
        {
            JObject crew = CrewOf(user, body["id"]);
            int index = (int)body["n"], skill = (int)body["d"];
            if (crew == null || index < 1 || index > 5)
                return Error(100, "ERR");
            JToken template = StaticData["cs"].FirstOrDefault(c => (int)c["i"] == (int)crew["crewId"]);
            string slot = "s" + index;
            if (template == null || !new[] { slot, slot + "b", slot + "c" }.Any(k => template[k] != null && (int)template[k] == skill && skill > 0))
                return Error(100, "ERRSKILL");
            JToken req = SkillRequirement(index, 0);
            List<JToken> requirements = req == null || req["requirements"] == null ? new List<JToken>() : req["requirements"].ToList();
            if (!HasRequirements(user, requirements))
                return Error(103, "ERRINSUFFICIENTRESOURCES");
            ConsumeRequirements(user, requirements);
            crew[skillIdKeys[index]] = skill;
            crew[skillLevelKeys[index]] = Math.Max(((int?)crew[skillLevelKeys[index]] ?? 0) - 1, 0);
            return Ok();
        }

        // d training items n: each gives the item's param in experience; levels follow the crew
        // levels' table ("fl") as UserCrew.RecalculateLevelBasedOnExp counts them.
        private string TrainCrew(UserState user, JObject body)
        {
            JObject crew = CrewOf(user, body["id"]);
            int itemId = (int)body["n"], amount = (int)body["d"];
            JToken item = StaticData["ii"].FirstOrDefault(i => (int)i["id"] == itemId);
            if (crew == null || item == null || amount <= 0)
                return Error(100, "ERR");
            if (ItemAmount(user, itemId) < amount)
                return Error(103, "ERRINSUFFICIENTRESOURCES");
            TakeItems(user, itemId, amount);
            JArray levels = (JArray)StaticData["fl"];
            int level = (int)crew["level"], experience = (int)crew["experience"] + (int)item["param"] * amount;
            while (level < levels.Count && experience >= (int)levels[level]["e"])
            {
                experience -= (int)levels[level]["e"];
                level++;
            }
            crew["level"] = level;
            crew["experience"] = experience;
            return Ok();
        }

        // A crew already renamed (its name before this one other than the template's) pays the rename price in gold
        // (CrewService.RenameCrew asks before it sets the name).
        private string RenameCrew(UserState user, JObject body)
        {
            JObject crew = CrewOf(user, body["id"]);
            string name = (string)body["name"];
            if (crew == null || string.IsNullOrEmpty(name))
                return Error(100, "ERR");
            JToken template = StaticData["cs"].FirstOrDefault(c => (int)c["i"] == (int)crew["crewId"]);
            int price = template == null || (string)template["n"] != (string)crew["name"] ? (int)Def(DefTankRenameCost) : 0;
            if (Gold(user) < price)
                return Error(103, "ERRGOLD");
            AddGold(user, -price);
            crew["name"] = name;
            return Ok();
        }

        // The crew leaves (and its tank); its experience comes back as common training items ("item,amount").
        private string SellCrew(UserState user, JObject body)
        {
            JObject crew = CrewOf(user, body["id"]);
            if (crew == null)
                return Error(100, "ERR");
            foreach (JObject unit in user.Units.Where(u => (int)u["td"] == (int)crew["id"]))
                unit["td"] = 0;
            JArray levels = (JArray)StaticData["fl"];
            int experience = (int)crew["experience"] + levels.Where(l => (int)l["l"] <= (int)crew["level"]).Sum(l => (int)l["e"]);
            JToken common = StaticData["ii"].FirstOrDefault(i => (int)i["id"] == 90);
            int amount = common == null || (int)common["param"] <= 0 ? 0 : experience / (int)common["param"];
            crew.Remove();
            if (amount > 0)
                AddItem(user, 90, amount);
            return Ok(amount > 0 ? "90," + amount : string.Empty);
        }

        // Crew f into tank t; a crew sits in one tank at a time.
        private string AddSFriend(UserState user, JObject body)
        {
            JObject unit = UnitOf(user, body["t"]);
            JObject crew = CrewOf(user, body["f"]);
            if (unit == null || crew == null)
                return Error(100, "ERR");
            foreach (JObject other in user.Units.Where(u => (int)u["td"] == (int)crew["id"]))
                other["td"] = 0;
            unit["td"] = crew["id"];
            return Ok();
        }

        private string RemFriend(UserState user, JObject body)
        {
            JObject unit = UnitOf(user, body["t"]);
            if (unit == null || (int)unit["td"] != (int)body["f"])
                return Error(100, "ERR");
            unit["td"] = 0;
            return Ok();
        }

        #endregion
    }

    public partial class UserState
    {
        public JArray Shells = new JArray();
        public JArray Researches = new JArray();
        public JArray Wounds = new JArray();
    }
}
