/*
 * Stand-in for the game's server: the base's methods (buildings, the new day).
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
        // A new day: the daily counters and the to-do state start again; the reply is that state.
        private string NewDayStart(UserState user, JObject body)
        {
            user.U["gt"] = Program.Now();
            user.U["sa"] = 0;
            user.U["ma"] = 0;
            user.U["tos"] = "{}";
            user.U["tor"] = string.Empty;
            JObject daily = new JObject { { "gt", user.U["gt"] }, { "sa", 0 }, { "ma", 0 }, { "tos", "{}" }, { "tor", string.Empty } };
            return Ok(daily.ToString(Formatting.None));
        }

        private string GetUserBuildings(UserState user, JObject body)
        {
            return Ok(user.Buildings.ToString(Formatting.None));
        }
    }
}
