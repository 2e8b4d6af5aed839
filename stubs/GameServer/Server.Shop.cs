/*
 * Stand-in for the game's server: the shops, the items and the purchases. The market (GetMarket,
 * BuyItemFromMarket), the items of the bag (GetUserItems, UseItem, SellItem), money or parts for gold
 * (BuyShopItem), the user's special offers for gold (PurchaseForGold), VIP time (BuySubscription), a
 * power-up slot (BuyPowerSlot) and the client's log lines (SaveUserLogs). Each one changes the user's
 * state as the client's handling of its reply does and refuses what the state does not allow.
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
        const int MarketPageSize = 6;
        const double MarketPeriod = 6 * 3600 * 1000.0;
        const double Day = 86400000.0;

        // A new user's start items and offers (the start file's "items" and "offers", the ids of the
        // static "ua" rows), each offer running from now for its "du" seconds.
        private void GiveStartItems(UserState user)
        {
            foreach (JObject item in (start["items"] ?? new JArray()).Cast<JObject>())
                AddItem(user, (int)item["itemId"], (int)item["amount"]);
            double now = Program.Now();
            foreach (int id in (start["offers"] ?? new JArray()).Values<int>())
            {
                JObject offer = (JObject)StaticData["ua"].Cast<JObject>().First(a => (int)a["i"] == id).DeepClone();
                offer["st"] = now - 1000;
                offer["et"] = now + (double)offer["du"] * 1000;
                offer.Remove("du");
                user.Offers.Add(offer);
            }
        }

        #region market

        // "d" 0: the market of the current six hours, made anew when they change. "d" n > 0: the page of
        // slot n - 1 refreshed for gold (Def.RefreshMarketPrice), one more of the refreshes the user's VIP
        // level allows (VIPConfig.MarketAttempts).
        private string GetMarket(UserState user, JObject body)
        {
            int slot = int.Parse((string)body["d"] ?? "0");
            int period = (int)Math.Floor(Program.Now() / MarketPeriod);
            if (user.Market == null || user.MarketPeriod != period)
            {
                user.MarketPeriod = period;
                user.MarketOffsets = new int[3];
                user.Market = new JArray();
                for (int page = 0; page < 3; page++)
                    FillMarketPage(user, page);
            }
            if (slot > 0)
            {
                int page = (slot - 1) / MarketPageSize;
                if (page >= 3)
                    return Error(100, "ERR");
                int price = (int)StaticData["def"][8];
                int attempts = (int?)user.U["ma"] ?? 0;
                if (attempts >= VipRow(user)[8])
                    return Error(100, "COMPONENT_SHOP_REFRESH_LIMIT_REACHED");
                if ((float)user.U["g"] < price)
                    return Error(103, "ERRGOLD");
                user.U["g"] = (float)user.U["g"] - price;
                user.U["ma"] = attempts + 1;
                user.MarketOffsets[page]++;
                FillMarketPage(user, page);
            }
            JObject result = new JObject
            {
                { "items", user.Market }, { "reqMarket", StaticData["mk"]["r"] }, { "marketAttempts", (int?)user.U["ma"] ?? 0 }
            };
            return Ok(result.ToString(Formatting.None));
        }

        // The page's six slots take the page's rows in turn, from the six hours' and the refreshes' offset.
        private void FillMarketPage(UserState user, int page)
        {
            JArray rows = (JArray)StaticData["mk"]["p"][page];
            for (int i = 0; i < MarketPageSize; i++)
            {
                int slot = page * MarketPageSize + i;
                JObject offer = (JObject)rows[(i + user.MarketPeriod + user.MarketOffsets[page]) % rows.Count].DeepClone();
                offer["slot"] = slot;
                offer["sold"] = false;
                if (user.Market.Count > slot)
                    user.Market[slot] = offer;
                else
                    user.Market.Add(offer);
            }
        }

        // A slot of the market, open at the user's market level and not sold: its price less the
        // offer's discount is taken (money rounded up, as the client takes it) and the goods given.
        private string BuyItemFromMarket(UserState user, JObject body)
        {
            int slot = int.Parse((string)body["d"] ?? "-1");
            JObject offer = user.Market == null ? null : user.Market.Cast<JObject>().FirstOrDefault(o => (int)o["slot"] == slot);
            if (offer == null || (bool)offer["sold"] || !MarketSlotOpen(user, slot))
                return Error(100, "ERR");
            int type = (int)offer["type"];
            int itemId = (int)offer["itemId"];
            int money = (int)offer["money"];
            int gold = (int)offer["gold"];
            int discount = ActionDiscount(user, MarketItemType(type, itemId), itemId, gold > 0);
            int moneyPrice = (int)Math.Ceiling(money - money * (discount / 100f));
            float goldPrice = gold - gold * (discount / 100f);
            if ((float)user.U["m"] < moneyPrice || (float)user.U["g"] < goldPrice)
                return Error(103, "ERRINSUFFICIENTRESOURCES");

            JObject result = new JObject { { "unit", null }, { "crew", null }, { "userItemId", 0 } };
            if (type == 1)
            {
                JObject crew = StaticData["cs"].Cast<JObject>().FirstOrDefault(c => (int)c["i"] == itemId);
                if (crew == null)
                    return Error(100, "ERR");
                JObject userCrew = NewCrew(user, crew);
                user.Crews.Add(userCrew);
                result["crew"] = userCrew;
            }
            else if (type == 2)
            {
                JObject config = ItemConfig(itemId);
                if (config == null)
                    return Error(100, "ERR");
                // a shop item gives the item its param names
                int given = (string)config["type"] == "ShopItem" ? (int)config["param"] : itemId;
                result["userItemId"] = AddItem(user, given, (int)offer["count"]);
            }
            else
                return Error(100, "ERR");
            user.U["m"] = (float)user.U["m"] - moneyPrice;
            user.U["g"] = (float)user.U["g"] - goldPrice;
            offer["sold"] = true;
            return Ok(result.ToString(Formatting.None));
        }

        // ComponentShop.SetData: three slots a page, one more for each market level reached.
        private bool MarketSlotOpen(UserState user, int slot)
        {
            int level = user.Buildings.Where(b => (int)b["e"] == 4).Select(b => (int)b["l"]).DefaultIfEmpty(0).Max();
            int open = 3 + StaticData["mk"]["r"].Values<int>().Count(l => level >= l);
            return slot % MarketPageSize < open;
        }

        // The ItemType a market slot's goods count as among the offers (MarketService's callers:
        // a crew, else Actions.ActionsData of the item's kind, a shop item's by its param).
        private int MarketItemType(int marketType, int itemId)
        {
            if (marketType == 1)
                return 4;
            JObject config = ItemConfig(itemId);
            if (config != null && (string)config["type"] == "ShopItem")
                config = ItemConfig((int)config["param"]);
            switch (config == null ? "" : (string)config["type"])
            {
                case "Resources": return 0;
                case "EvolvePart": return 6;
                case "Book": case "Exp": return 7;
                case "PowerUp": return 5;
                default: return -1;
            }
        }

        // Query.GetUserActionByItem: the running offer of the highest priority that discounts this
        // item (Single: the item itself; GroupGold/GroupMoney: its kind for gold/money).
        private int ActionDiscount(UserState user, int itemType, int itemId, bool forGold)
        {
            JObject offer = DiscountOffer(user, itemType, itemId, forGold);
            return offer == null ? 0 : (int)offer["d"];
        }

        private JObject DiscountOffer(UserState user, int itemType, int itemId, bool forGold)
        {
            double now = Program.Now();
            JObject found = null;
            foreach (JObject offer in user.Offers)
            {
                if ((found != null && (int)found["p"] >= (int)offer["p"]) || (double)offer["et"] <= now || (double)offer["st"] >= now)
                    continue;
                int[] types = JArray.Parse((string)offer["itp"]).Values<int>().ToArray();
                int[] ids = JArray.Parse((string)offer["ii"]).Values<int>().ToArray();
                int kind = (int)offer["stp"];
                if (types.Length > 0 && types[0] == itemType && ((kind == 1 && ids[0] == itemId) || (kind == 3 && forGold) || (kind == 2 && !forGold)))
                    found = offer;
            }
            return found;
        }

        private JObject NewCrew(UserState user, JObject crew)
        {
            user.LastCrewId = Math.Max(user.LastCrewId, user.Crews.Select(c => (int)c["id"]).DefaultIfEmpty((int)user.U["i"] * 100).Max()) + 1;
            return new JObject
            {
                { "id", user.LastCrewId }, { "user", user.U["i"] }, { "crewId", crew["i"] }, { "name", crew["n"] },
                { "tier", 1 }, { "level", 1 }, { "experience", 0 }, { "battleLevelUps", 0 },
                { "battleLevelProgress", 0 }, { "eliteSkillId", crew["is"] ?? 0 }, { "skillId1", crew["s1"] ?? 0 },
                { "skillId2", crew["s2"] ?? 0 }, { "skillId3", crew["s3"] ?? 0 }, { "skillId4", crew["s4"] ?? 0 },
                { "skillId5", crew["s5"] ?? 0 }, { "skilllvl1", 1 }, { "skilllvl2", 0 }, { "skilllvl3", 0 },
                { "skilllvl4", 0 }, { "skilllvl5", 0 }, { "eliteSkilllvl", 1 }
            };
        }

        #endregion

        #region items

        private JObject ItemConfig(int itemId)
        {
            return StaticData["ii"].Cast<JObject>().FirstOrDefault(i => (int)i["id"] == itemId);
        }

        // Adds to the user's stack of the item (ItemService.AddItem: the stack the id names grows, or a
        // new one); returns the stack's id.
        private int AddItem(UserState user, int itemId, int amount)
        {
            JObject stack = user.Items.Cast<JObject>().FirstOrDefault(i => (int)i["itemId"] == itemId);
            if (stack != null)
            {
                stack["amount"] = (int)stack["amount"] + amount;
                return (int)stack["id"];
            }
            user.LastItemId = Math.Max(user.LastItemId, user.Items.Select(i => (int)i["id"]).DefaultIfEmpty((int)user.U["i"] * 1000).Max()) + 1;
            user.Items.Add(new JObject { { "id", user.LastItemId }, { "userId", user.U["i"] }, { "itemId", itemId }, { "amount", amount } });
            return user.LastItemId;
        }

        private JObject Stack(UserState user, JObject body)
        {
            int id = int.Parse((string)body["id"] ?? "0");
            return user.Items.Cast<JObject>().FirstOrDefault(i => (int)i["id"] == id);
        }

        // ItemService.ConsumeUserItemById: a stack that reaches 0 leaves the bag.
        private static void Consume(UserState user, JObject stack, int amount)
        {
            stack["amount"] = (int)stack["amount"] - amount;
            if ((int)stack["amount"] <= 0)
                user.Items.Remove(stack);
        }

        // User.AddMoney / AddDetails: what goes past the storage's limit is lost.
        private void AddMoney(UserState user, int amount)
        {
            float money = (float)user.U["m"];
            user.U["m"] = money + Math.Min(amount, Math.Max(0, Limit(user, 5, 13) - money));
        }

        private void AddParts(UserState user, int amount)
        {
            int parts = (int)user.U["pp"];
            user.U["pp"] = parts + Math.Min(amount, Math.Max(0, Limit(user, 6, 14) - parts));
        }

        private string GetUserItems(UserState user, JObject body)
        {
            return Ok(user.Items.ToString(Formatting.None));
        }

        // One item used: its handlers run in turn, as the client's do (ItemService.ProcessOnUseHandlers);
        // a chest's bonuses (its handler's args, a JSON list of bonuses) are granted and sent back under the
        // handler's number; a chest that lists none gives nothing. A power-up has no handlers: used in a battle
        // (RTMPowerUpRenderer.Used), it is only spent.
        private string UseItem(UserState user, JObject body)
        {
            JObject stack = Stack(user, body);
            JObject config = stack == null ? null : ItemConfig((int)stack["itemId"]);
            JArray handlers = config == null ? null : (JArray)config["onUse"] ?? new JArray();
            if (handlers == null || handlers.Count == 0 && (string)config["type"] != "PowerUp")
                return Error(100, "ERR");
            Consume(user, stack, 1);
            JObject data = new JObject();
            for (int i = 0; i < handlers.Count; i++)
            {
                string name = (string)handlers[i]["name"];
                string args = (string)handlers[i]["args"];
                if (name == "AddResourcesOnUseItemHandler")
                {
                    string[] values = args.Split(',');
                    AddMoney(user, int.Parse(values[0]));
                    AddParts(user, int.Parse(values[1]));
                }
                else if ((name == "ChestOnUseItemHandler" || name == "OrderItemOnUseItemHandler") && !string.IsNullOrEmpty(args))
                {
                    JArray bonuses = JArray.Parse(args);
                    foreach (JObject bonus in bonuses)
                        GiveBonus(user, bonus);
                    data[i.ToString()] = bonuses.ToString(Formatting.None);
                }
            }
            return Ok(new JObject { { "data", data } }.ToString(Formatting.None));
        }

        // User.AddNowBonus: money, gold, parts, experience, or an item into its stack (the bonus's "i").
        private void GiveBonus(UserState user, JObject bonus)
        {
            int num = (int?)bonus["n"] ?? 0;
            switch ((int?)bonus["t"] ?? 0)
            {
                case 0: AddMoney(user, num); break;
                case 1: user.U["g"] = (float)user.U["g"] + num; break;
                case 2: AddParts(user, num); break;
                case 3: user.U["r1"] = (int)user.U["r1"] + num; break;
                case 4: bonus["i"] = AddItem(user, (int)bonus["o"], num); break;
            }
        }

        // "n" of the stack sold at the item's price each (ItemsMenu allows it when the price is above 0).
        private string SellItem(UserState user, JObject body)
        {
            JObject stack = Stack(user, body);
            int amount = int.Parse((string)body["n"] ?? "0");
            JObject config = stack == null ? null : ItemConfig((int)stack["itemId"]);
            if (config == null || amount <= 0 || amount > (int)stack["amount"] || (int)config["price"] <= 0)
                return Error(100, "ERR");
            Consume(user, stack, amount);
            AddMoney(user, (int)config["price"] * amount);
            return Ok();
        }

        #endregion

        #region purchases

        // Money (type 0) or parts (1) for gold, as Shop.GetNumber and GetPrice count them: the item's
        // percentage of the user's storage limit, at the item's price per unit; what goes past the
        // storage's limit is lost, as the client's AddMoney/AddDetails lose it.
        private string BuyShopItem(UserState user, JObject body)
        {
            int id = (int)body["n"];
            JObject item = StaticData["so"].Cast<JObject>().FirstOrDefault(s => (int)s["i"] == id);
            if (item == null)
                return Error(100, "ERR");
            bool parts = (int)item["t"] == 1;
            int limit = parts ? Limit(user, 6, 14) : Limit(user, 5, 13);
            int number = (int)Math.Floor(limit * (double)item["n"] / 100.0);
            int price = (int)Math.Ceiling(number * ((bool)item["k"] ? (double)item["g"] : (double)item["m"]));
            if ((float)user.U["g"] < price)
                return Error(103, "ERRINSUFFICIENTRESOURCES");
            user.U["g"] = (float)user.U["g"] - price;
            if (parts)
                AddParts(user, number);
            else
                AddMoney(user, number);
            return Ok(price.ToString());
        }

        // A running offer of the user's for gold (OfferManager.BuyForGold): its price less the discount
        // (rounded up) is taken, its items go to the bag and its VIP days to the subscription; "ids"
        // holds each entry's stack id (0 for what is not an item). A one-time offer is gone after.
        private string PurchaseForGold(UserState user, JObject body)
        {
            string name = (string)body["nm"];
            double now = Program.Now();
            JObject offer = user.Offers.Cast<JObject>().FirstOrDefault(o => (string)o["n"] == name);
            if (offer == null || (bool)offer["ip"] || (double)offer["st"] > now || (double)offer["et"] <= now)
                return Error(100, "ERR");
            double price = Math.Ceiling((int)offer["pr"] * ((100.0f - (int)offer["d"]) / 100.0f));
            if ((float)user.U["g"] < price)
                return Error(103, "ERRGOLD");
            int[] types = JArray.Parse((string)offer["itp"]).Values<int>().ToArray();
            int[] ids = JArray.Parse((string)offer["ii"]).Values<int>().ToArray();
            int[] amounts = JArray.Parse((string)offer["a"]).Values<int>().ToArray();
            user.U["g"] = (float)user.U["g"] - (float)price;
            JArray given = new JArray();
            for (int i = 0; i < types.Length; i++)
            {
                int id = 0;
                if (types[i] == 8)
                    id = AddItem(user, ids[i], amounts[i]);
                else if (types[i] == 10)
                    ExtendVip(user, amounts[i], now);
                given.Add(id);
            }
            if ((int)offer["c"] == 1)
                user.Offers.Remove(offer);
            return Ok(new JObject { { "ids", given }, { "tank", null }, { "crew", null } }.ToString(Formatting.None));
        }

        // The VIP table's row of the user's level (User.GetUserVIP: the last row whose start gold the
        // user's bought gold reaches).
        private int[] VipRow(UserState user)
        {
            double bought = (double?)user.U["vg"] ?? 0;
            int[][] rows = StaticData["vmx"].ToObject<int[][]>();
            return rows.LastOrDefault(r => bought >= r[1]) ?? rows[0];
        }

        private static void ExtendVip(UserState user, int days, double now)
        {
            double end = (double?)user.U["vs"] ?? 0;
            user.U["vs"] = (end > now ? end : now) + days * Day;
        }

        // "n": the VIP table's column of the price (VIPdata GoldFor1Day, GoldFor7Day, GoldFor30Day) at
        // the user's level, less a running VIP offer's discount (VIPService.BuySubscription), the offer
        // then gone unless it has no counter.
        private string BuySubscription(UserState user, JObject body)
        {
            int column = int.Parse((string)body["n"] ?? "0");
            int[] row = VipRow(user);
            if (column < 2 || column > 4)
                return Error(100, "ERR");
            int days = column == 4 ? 30 : column == 3 ? 7 : 1;
            int cost = row[column];
            JObject offer = DiscountOffer(user, 10, days, true);
            if (offer != null)
                cost -= (int)Math.Ceiling((int)offer["d"] * cost / 100.0);
            if ((float)user.U["g"] < cost)
                return Error(103, "ERRGOLD");
            user.U["g"] = (float)user.U["g"] - cost;
            ExtendVip(user, days, Program.Now());
            if (offer != null && (int)offer["c"] > 0)
                user.Offers.Remove(offer);
            return Ok();
        }

        // The next power-up slot ("n" = the user's slots + 1, three at most) at its static price ("psp").
        private string BuyPowerSlot(UserState user, JObject body)
        {
            int slot = (int)body["n"];
            JArray prices = (JArray)StaticData["psp"];
            if (slot != (int)user.U["ps"] + 1 || slot >= prices.Count)
                return Error(100, "ERR");
            int price = (int)prices[slot];
            if ((float)user.U["g"] < price)
                return Error(103, "ERRGOLD");
            user.U["g"] = (float)user.U["g"] - price;
            user.U["ps"] = slot;
            return Ok(price.ToString());
        }

        // The client's log lines (ApplicationManager.SendLogsToServer), kept with the user.
        private string SaveUserLogs(UserState user, JObject body)
        {
            user.Logs.Add((string)body["s"] ?? string.Empty);
            return Ok();
        }

        #endregion
    }

    public partial class UserState
    {
        public JArray Market;
        public int MarketPeriod;
        public int[] MarketOffsets;
        public int LastItemId;
        public int LastCrewId;
        public List<string> Logs = new List<string>();
    }
}
