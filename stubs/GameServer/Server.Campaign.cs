/*
 * Stand-in for the game's server: the campaign map's methods, and the crews a new user's tanks start with.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Server
    {
        // The map's state: the radar missions the user holds ("data", as GlobalMapStateConverter reads them) and the
        // scans made ("sc", the user's scan attempts).
        private string GetGlobalMapState(UserState user, JObject body)
        {
            return Ok(new JObject { { "data", user.RadarMissions }, { "sc", user.U["sa"] } }.ToString(Formatting.None));
        }

        // A crew for the unit from the first crew template that costs nothing (UserCrewConverter's fields); the unit
        // carries its id ("td").
        private void AddStartCrew(UserState user, JObject unit)
        {
            JObject template = StaticData["cs"].Cast<JObject>().FirstOrDefault(c => (int)c["m"] == 0 && (int)c["g"] == 0);
            if (template == null)
                return;
            int id = (int)user.U["i"] * 100 + user.Crews.Count + 1;
            user.Crews.Add(new JObject
            {
                { "id", id }, { "user", user.U["i"] }, { "crewId", template["i"] }, { "name", template["n"] },
                { "tier", 1 }, { "level", 1 }, { "experience", 0 }, { "skillId1", template["s1"] ?? 0 },
                { "skillId2", template["s2"] ?? 0 }, { "skillId3", template["s3"] ?? 0 }, { "skillId4", template["s4"] ?? 0 },
                { "skillId5", template["s5"] ?? 0 }
            });
            unit["td"] = id;
        }
    }

    public partial class UserState
    {
        public JArray RadarMissions = new JArray();
    }
}
