/*
 * Stand-in for the game's server: the event map (EventService, EventStartPopup, EventMapMenu). The user's event is
 * kept as the login reply's "ume" carries it (UserState.Event, one row: the cells' states in mapData, the bonuses
 * owned as a text "n,n,...", the squad as a JSON text, the fight missions), the event's settings as "ems"
 * (UserState.EventState: rewards, reset days, map index). Static data (Static/event.json): "evs" the settings,
 * "evm" the map as the server knows it (cells by index, the start cell, the fuel a cell costs), "eve" the
 * encounters' actions in the client's handler notation, "evf" the fight missions by event. Each method changes the
 * state as EventService's own handling of its reply does and refuses what the state refuses.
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
        const int EventTower = 18;
        // Cell.Type and Cell.StateType as the client numbers them.
        const int CellFight = 1, CellEncounter = 3, CellEncounterBlocking = 4;
        const int Closed = 1, AvailableForOpen = 2, Open = 3, Blocked = 4;
        // Cell.BonusType: the count of bonus kinds, Restore.
        const int BonusKinds = 9, BonusRestore = 6;

        // A new user whose start names an event ("event": its id) joins it: the map closed but for the start cell,
        // the cells next to it open for opening, no bonus, the event's fight missions in the map's order; the event
        // not yet started (lastCellIndex 0: EventStartPopup resets the rewards first).
        private void JoinEvent(UserState user)
        {
            if (start["event"] == null)
                return;
            JObject map = (JObject)StaticData["evm"];
            int cells = (int)map["cellsPerX"] * (int)map["cellsPerY"];
            int id = (int)user.U["i"];
            int eventId = (int)start["event"];
            JArray mapData = new JArray();
            for (int i = 0; i < cells; i++)
            {
                JObject cell = EventCell(i);
                mapData.Add(new JObject
                {
                    { "id", i + 1 }, { "userId", id }, { "eventId", eventId }, { "index", i },
                    { "state", Closed }, { "bonus", cell == null ? 0 : (int?)cell["bonus"] ?? 0 }
                });
            }
            // The fight missions' ids are the user's missions' own (as a radar mission's), so a mission's end names one.
            JArray fights = (JArray)StaticData["evf"][eventId.ToString()].DeepClone();
            foreach (JObject fight in fights)
                fight["id"] = ++user.LastRadarMission;
            JObject userEvent = new JObject
            {
                { "id", id }, { "userId", id }, { "eventId", eventId }, { "startTime", Program.Now() },
                { "userTier", user.U["tr"] }, { "userPower", 0 }, { "mapData", mapData }, { "lastCellIndex", 0 },
                { "repMultiply", 1 }, { "bonus", string.Join(",", new int[BonusKinds]) }, { "squadData", "[]" },
                { "fightMissionsData", fights },
                { "targetMissionsData", new JArray() }, { "encounterMissionsData", new JArray() }
            };
            OpenEventCell(userEvent, (int)map["start"]);
            userEvent["lastCellIndex"] = 0;
            user.Event = new JArray(userEvent);
            user.EventState = (JObject)StaticData["evs"].DeepClone();
            user.U["er"] = 0;
            user.U["evr"] = string.Empty;
        }

        #region methods

        // The event started over: the claimed rewards and the reputation gathered are dropped.
        private string ResetEventRewards(UserState user, JObject body)
        {
            if (!user.Event.Any())
                return Error(100, "ERR");
            user.U["evr"] = string.Empty;
            user.U["er"] = 0;
            return Ok();
        }

        // A reward of the event's rewards, once, when the reputation reaches its points: its bonuses to the user.
        private string ClaimEventReward(UserState user, JObject body)
        {
            int index = (int)body["i"];
            JArray rewards = (JArray)user.EventState["rewards"];
            List<int> claimed = Claimed(user, "evr");
            if (rewards == null || index < 0 || index >= rewards.Count || claimed.Contains(index)
                || (int)rewards[index]["points"] > (int)user.U["er"])
                return Error(100, "ERR");
            claimed.Add(index);
            user.U["evr"] = string.Join(",", claimed);
            foreach (JObject bonus in rewards[index]["rewards"])
                AddBonus(user, (int)bonus["t"], (int)bonus["n"]);
            return Ok();
        }

        // A cell next to an open one opened for the map's fuel cost: its bonus collected, its closed neighbours open
        // for opening. Fights and encounters are not opened so.
        private string OpenEventCell(UserState user, JObject body)
        {
            JObject userEvent = UserEvent(user, body);
            int index = (int?)body["c"] ?? -1;
            JObject cell = EventCell(index);
            if (userEvent == null || !CanOpen(userEvent, index) || cell != null && EventFightOrEncounter(cell))
                return Error(100, "ERR");
            if (!SpendEventFuel(user, (int)StaticData["evm"]["fuelCost"]))
                return Error(100, "ERRFUEL");
            OpenEventCell(userEvent, index);
            JObject state = MapState(userEvent, index);
            if ((int)state["bonus"] > 0)
            {
                AddEventBonus(userEvent, (int)state["bonus"], 1);
                state["bonus"] = 0;
            }
            return Ok(new JObject { { "itemUseRequestResult", null } }.ToString(Formatting.None));
        }

        // An action of the encounter on a blocked cell or one next to an open cell: its handlers' effects
        // (ResourcesEncounterHandler: event fuel, reputation, money, parts; AddBonusEncounterHandler: bonuses), refused
        // when a cost is not covered; when no handler keeps the cell blocked (a battle), the cell opens.
        private string EventEncounterAction(UserState user, JObject body)
        {
            JObject userEvent = UserEvent(user, body);
            int index = (int?)body["c"] ?? -1;
            JObject cell = EventCell(index);
            if (userEvent == null || cell == null || (int?)cell["encounter"] != (int?)body["n"]
                || (int)MapState(userEvent, index)["state"] != Blocked && !CanOpen(userEvent, index))
                return Error(100, "ERR");
            JObject encounter = StaticData["eve"].Cast<JObject>().FirstOrDefault(e => (int)e["id"] == (int)body["n"]);
            int actionIndex = (int?)body["a"] ?? -1;
            if (encounter == null || actionIndex < 0 || actionIndex >= encounter["actions"].Count())
                return Error(100, "ERR");
            List<JObject> handlers = encounter["actions"][actionIndex]["actionHandlers"].Cast<JObject>().ToList();
            foreach (JObject handler in handlers.Where(h => (string)h["name"] == "ResourcesEncounterHandler"))
            {
                int[] data = Numbers((string)handler["args"]);
                if (data[0] < 0 && EventFuel(user) < -data[0] || data[1] < 0 && (int)user.U["er"] < -data[1]
                    || data[2] < 0 && (float)user.U["m"] < -data[2] || data[3] < 0 && (int)user.U["pp"] < -data[3])
                    return Error(103, "ERRINSUFFICIENTRESOURCES");
            }
            bool unblockable = true;
            foreach (JObject handler in handlers)
            {
                string args = (string)handler["args"];
                switch ((string)handler["name"])
                {
                    case "ResourcesEncounterHandler":
                        int[] data = Numbers(args);
                        if (data[0] > 0)
                            EventTowerOf(user)["c"] = Program.Now() - EventFuelUnit(user) * Limit(user, EventTower, 0);
                        else if (data[0] < 0)
                            SpendEventFuel(user, -data[0]);
                        user.U["er"] = Math.Max(0, (int)user.U["er"] + data[1]);
                        user.U["m"] = (float)user.U["m"] + data[2];
                        user.U["pp"] = (int)user.U["pp"] + data[3];
                        break;
                    case "AddBonusEncounterHandler":
                        string[] parts = args.Split(',');
                        AddEventBonus(userEvent, (int)Enum.Parse(typeof(EventBonus), parts[0].Trim()), int.Parse(parts[1].Trim()));
                        break;
                    case "StartBattleEncounterHandler":
                        unblockable = false;
                        break;
                }
            }
            if (unblockable)
                UnblockEventCell(userEvent, index);
            return Ok(new JObject { { "data", new JObject() } }.ToString(Formatting.None));
        }

        // A blocked cell unblocked: open, its closed neighbours open for opening.
        private string UnblockEventCell(UserState user, JObject body)
        {
            JObject userEvent = UserEvent(user, body);
            int index = (int?)body["c"] ?? -1;
            if (userEvent == null || MapState(userEvent, index) == null || (int)MapState(userEvent, index)["state"] != Blocked)
                return Error(100, "ERR");
            UnblockEventCell(userEvent, index);
            return Ok();
        }

        // One bonus owned used on a cell: repair heals the squad, free gold opens the cell; the others' effects are
        // the client's (scouting shows, ally power strengthens the squad for the event).
        private string UseEventBonus(UserState user, JObject body)
        {
            JObject userEvent = UserEvent(user, body);
            int type = (int?)body["b"] ?? 0;
            int index = (int?)body["c"] ?? -1;
            if (userEvent == null || type <= 0 || type >= BonusKinds || EventBonuses(userEvent)[type] <= 0)
                return Error(100, "ERR");
            AddEventBonus(userEvent, type, -1);
            if (type == (int)EventBonus.RepairAll)
            {
                JArray squad = JArray.Parse((string)userEvent["squadData"]);
                foreach (JObject unit in squad.Where(u => !(bool)u["isBot"] && (int)u["hp"] > 0))
                    unit["hp"] = MaxHp(user, (int)unit["unitId"]);
                userEvent["squadData"] = squad.ToString(Formatting.None);
            }
            else if (type == (int)EventBonus.FreeGold && MapState(userEvent, index) != null)
                OpenEventCell(userEvent, index);
            return Ok();
        }

        // One bonus bought: for def EventMapBonusPriceGold gold, or for an ad once a day a kind; no more than def
        // EventMapBonusMaxLimit owned.
        private string BuyEventBonus(UserState user, JObject body)
        {
            JObject userEvent = UserEvent(user, body);
            int type = (int?)body["b"] ?? 0;
            bool forGold = (string)body["g"] == "1";
            if (userEvent == null || type <= 0 || type >= BonusKinds || EventBonuses(userEvent)[type] >= Def(38))
                return Error(100, "ERR");
            string day = "evad" + type + "_" + DateTimeOffset.FromUnixTimeMilliseconds(Program.Now()).ToString("yyyyMMdd");
            if (forGold && Gold(user) < Def(39))
                return Error(103, "ERRINSUFFICIENTRESOURCES");
            if (!forGold && ((int?)user.U[day] ?? 0) >= 1)
                return Error(100, "ERR");
            if (forGold)
                user.U["g"] = Gold(user) - Def(39);
            else
                user.U[day] = ((int?)user.U[day] ?? 0) + 1;
            AddEventBonus(userEvent, type, 1);
            return Ok();
        }

        // The event tower's fuel restored: in full for def EventFuelPrice gold (or a VIP restore), by half for an ad.
        private string BuyEventFuel(UserState user, JObject body)
        {
            bool forGold = (string)body["g"] == "1", forAds = (string)body["a"] == "1";
            if (forGold && Gold(user) < Def(2))
                return Error(103, "ERRINSUFFICIENTRESOURCES");
            if (forGold)
                user.U["g"] = Gold(user) - Def(2);
            EventTowerOf(user)["c"] = Program.Now() - EventFuelUnit(user) * Limit(user, EventTower, 0) * (forAds ? 0.5 : 1);
            return Ok();
        }

        // A destroyed tank of the squad back with full hit points, for one restore bonus.
        private string ResurrectEventTank(UserState user, JObject body)
        {
            JObject userEvent = UserEvent(user, body);
            int id = (int?)body["id"] ?? 0;
            if (userEvent == null || EventBonuses(userEvent)[BonusRestore] <= 0)
                return Error(100, "ERR");
            JArray squad = JArray.Parse((string)userEvent["squadData"]);
            JObject unit = squad.Cast<JObject>().FirstOrDefault(u => (int)u["unitId"] == id);
            if (unit == null || (int)unit["hp"] > 0)
                return Error(100, "ERR");
            AddEventBonus(userEvent, BonusRestore, -1);
            unit["hp"] = MaxHp(user, id);
            userEvent["squadData"] = squad.ToString(Formatting.None);
            return Ok();
        }

        // The end of an event's fight mission, sent as a radar mission's (RadarService.CompleteMission, d: the mission):
        // null when d is no fight mission of the user's event. A win opens the fight's cell (the map's fight cells
        // take the fight missions in turn, as EventMapMenu lays them) and brings the mission's money and experience with
        // the VIP bonus; the result is carried into the hangar. The reply is CompleteRadarMission's.
        private string CompleteEventMission(UserState user, JObject body)
        {
            JObject userEvent = user.Event.Cast<JObject>().FirstOrDefault(e => e["fightMissionsData"].Any(m => (int)m["id"] == (int)body["d"]));
            if (userEvent == null)
                return null;
            JArray fights = (JArray)userEvent["fightMissionsData"];
            JObject mission = fights.Cast<JObject>().First(m => (int)m["id"] == (int)body["d"]);
            int index = (int)StaticData["evm"]["cells"].Where(c => (int)c["type"] == CellFight).OrderBy(c => (int)c["index"])
                .ElementAt(fights.IndexOf(mission))["index"];
            bool won = string.Equals((string)body["b"], "True", StringComparison.OrdinalIgnoreCase);
            if (!CanOpen(userEvent, index))
                return Error(100, "ERR");
            int money = won ? (int)mission["money"] : 0, exp = won ? (int)mission["exp"] : 0;
            if (won)
                OpenEventCell(userEvent, index);
            JObject reward = BattleReward(user, money, 0, exp);
            ApplyResult(user, (string)body["s"]);
            KeepSquad(user, userEvent, index, (string)body["s"]);
            return OkKey(reward.ToString(Formatting.None));
        }

        // The squad's units as the fight left them (the result's "unitId:lost hp:..." lines): their hit points on the map,
        // read when the next fight spawns them (a unit at 0 is dead until revived).
        private void KeepSquad(UserState user, JObject userEvent, int index, string result)
        {
            if (string.IsNullOrEmpty(result))
                return;
            JArray squad = JArray.Parse((string)userEvent["squadData"]);
            foreach (JToken res in JArray.Parse(result.Replace("'", "\"")))
            {
                foreach (string line in res["t"].Values<string>())
                {
                    string[] parts = line.Split(':');
                    JObject unit = UnitOf(user, int.Parse(parts[0]));
                    if (unit == null)
                        continue;
                    JObject state = squad.Cast<JObject>().FirstOrDefault(u => (int)u["unitId"] == (int)unit["i"]);
                    if (state == null)
                        squad.Add(state = new JObject { { "unitId", unit["i"] }, { "defaultUnitId", unit["t"] }, { "isBot", false } });
                    state["cellIndex"] = index;
                    state["hp"] = Math.Max(0, MaxHp(user, (int)unit["i"]) + int.Parse(parts[1]));
                }
            }
            userEvent["squadData"] = squad.ToString(Formatting.None);
        }

        #endregion

        #region helpers

        enum EventBonus { None, ScoutingBonus, ScoutingEnemy, AllyPower, Artillery, RepairAll, Restore, FreeGold, Gift }

        // The user's event the request names (e), or null.
        private static JObject UserEvent(UserState user, JObject body)
        {
            return user.Event.Cast<JObject>().FirstOrDefault(e => (int)e["id"] == ((int?)body["e"] ?? -1));
        }

        private JObject EventCell(int index)
        {
            return StaticData["evm"]["cells"].Cast<JObject>().FirstOrDefault(c => (int)c["index"] == index);
        }

        private static bool EventFightOrEncounter(JObject cell)
        {
            int type = (int)cell["type"];
            return type == CellFight || type == CellEncounter || type == CellEncounterBlocking;
        }

        private static JObject MapState(JObject userEvent, int index)
        {
            return userEvent["mapData"].Cast<JObject>().FirstOrDefault(s => (int)s["index"] == index);
        }

        // The cells across a side of a cell, in the map's row-major grid.
        private IEnumerable<int> CrossCells(int index)
        {
            int perX = (int)StaticData["evm"]["cellsPerX"], perY = (int)StaticData["evm"]["cellsPerY"];
            int x = index % perX, y = index / perX;
            if (x > 0) yield return index - 1;
            if (x < perX - 1) yield return index + 1;
            if (y > 0) yield return index - perX;
            if (y < perY - 1) yield return index + perX;
        }

        // A cell not open nor blocked that borders an open one.
        private bool CanOpen(JObject userEvent, int index)
        {
            JObject state = MapState(userEvent, index);
            return state != null && ((int)state["state"] == Closed || (int)state["state"] == AvailableForOpen)
                && CrossCells(index).Any(i => (int)MapState(userEvent, i)["state"] == Open);
        }

        // Open (a blocking encounter blocked), the squad's cell; the closed cells across its sides open for opening.
        private void OpenEventCell(JObject userEvent, int index)
        {
            JObject cell = EventCell(index);
            bool blocking = cell != null && (int)cell["type"] == CellEncounterBlocking;
            MapState(userEvent, index)["state"] = blocking ? Blocked : Open;
            userEvent["lastCellIndex"] = index;
            if (!blocking)
                OpenNeighbours(userEvent, index);
        }

        private void UnblockEventCell(JObject userEvent, int index)
        {
            MapState(userEvent, index)["state"] = Open;
            OpenNeighbours(userEvent, index);
        }

        private void OpenNeighbours(JObject userEvent, int index)
        {
            foreach (int i in CrossCells(index))
            {
                if ((int)MapState(userEvent, i)["state"] == Closed)
                    MapState(userEvent, i)["state"] = AvailableForOpen;
            }
        }

        private static int[] EventBonuses(JObject userEvent)
        {
            int[] bonuses = Numbers((string)userEvent["bonus"]);
            Array.Resize(ref bonuses, Math.Max(bonuses.Length, BonusKinds));
            return bonuses;
        }

        private static void AddEventBonus(JObject userEvent, int type, int amount)
        {
            int[] bonuses = EventBonuses(userEvent);
            bonuses[type] += amount;
            userEvent["bonus"] = string.Join(",", bonuses);
        }

        private static int[] Numbers(string text)
        {
            return text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => int.Parse(p.Trim())).ToArray();
        }

        private JObject EventTowerOf(UserState user)
        {
            return user.Buildings.Cast<JObject>().First(b => (int)b["e"] == EventTower);
        }

        // Milliseconds the event tower takes to make one barrel of event fuel.
        private double EventFuelUnit(UserState user)
        {
            return (double)InEffect(EventTowerOf(user), Program.Now())["p"] * 1000;
        }

        // The event fuel the tower holds, as UserBuilding.CollectableResourses counts it: up to the tower's storage.
        private int EventFuel(UserState user)
        {
            double made = (Program.Now() - (double)EventTowerOf(user)["c"]) / EventFuelUnit(user);
            return (int)Math.Min(Limit(user, EventTower, 0), Math.Floor(made));
        }

        // Event fuel spent as RadarService.SpendFuel spends it (the tower full at most), refused when short.
        private bool SpendEventFuel(UserState user, int count)
        {
            if (EventFuel(user) < count)
                return false;
            JObject tower = EventTowerOf(user);
            double unit = EventFuelUnit(user);
            tower["c"] = Math.Max(Program.Now() - Limit(user, EventTower, 0) * unit, (double)tower["c"]) + unit * count;
            return true;
        }

        // A unit's full hit points: its tank's (du hx, as a new unit's h).
        private int MaxHp(UserState user, int unitId)
        {
            JObject unit = UnitOf(user, unitId);
            JObject tank = unit == null ? null : DefaultUnit((int)unit["t"]);
            return tank == null ? 0 : (int)tank["hx"];
        }

        #endregion
    }
}
