/*
 * Stand-in for the game's server: the shops' and purchases' methods.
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
        // Money (type 0) or parts (1) for gold, as Shop.GetNumber and GetPrice count them: the item's
        // percentage of the user's storage limit, at the item's price per unit.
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
                user.U["pp"] = (int)user.U["pp"] + number;
            else
                user.U["m"] = (float)user.U["m"] + number;
            return Ok(price.ToString());
        }
    }
}
