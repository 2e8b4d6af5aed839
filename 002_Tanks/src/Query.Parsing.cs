/*
 * Builds the client's model objects from parsed server JSON: the user record, units, mail,
 * buildings, static game tables and event settings. Each method reads one named field of the given
 * object. It then either copies short keys into a positional constructor or passes the field's
 * JSON text to JsonHelper.JsonTo for typed deserialization. Only GetUser also stores session
 * values on this Query instance, and it calls ConvertUser for the nested user record. Numbers
 * arrive as floats and are narrowed with Convert.ToInt32, which rounds to the nearest integer and
 * sends halves to the even neighbour, so 2.5 becomes 2 and 3.5 becomes 4.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using Tanks;
using UnityEngine;

public partial class Query : MonoBehaviour
{
    /// <summary>
    /// Reads the login payload as a side effect: it fills buildingConstructedSrc, LocaleFolder,
    /// StaticVersion, ClientVersion and deathMatchEndTime on this instance before it builds the
    /// User. Any required key that is missing makes GetField return null, and the member access on
    /// that null throws.
    /// </summary>
    private User GetUser(JSONObject json)
    {
        // ToString gives the whole JSON array text of "bc", so JsonTo sees something like "[1,2]"
        // and not a single value.
        buildingConstructedSrc = JsonHelper.JsonTo<int[]>(json.GetField("bc").ToString());
		LocaleFolder = json.GetField("lf").str;
		StaticVersion = Convert.ToInt32(json.GetField("sv").n);
		ClientVersion = json.GetField("cv").str;
        JSONObject userJson =  json.GetField("u");
	    // An absent "dmet" leaves the end time at 0 instead of throwing.
	    deathMatchEndTime = json.HasField("dmet")
	        ? Convert.ToDouble(json.GetField("dmet").n)
	        : 0;

        // The nested "u" object holds the user record, and ConvertUser maps it field by field.
        User user = ConvertUser(userJson);

        // The "rg" flag chooses among three outcomes: 0 clears the stored PlayerPrefs key, 1
        // reports the starting money, details and gold to AnaliticsManager, and any other value
        // does neither.
        if (Convert.ToInt32(userJson.GetField("rg").n) == 0)
        {
            if(PlayerPrefs.HasKey("FBName1"))
                PlayerPrefs.DeleteKey("FBName1");
        }
            
        if (Convert.ToInt32(userJson.GetField("rg").n) == 1)
        {
            AnaliticsManager.ResStartGame(user.GetMoney(), user.GetDetails(), (int)user.gold);
        }


        // The bonus block is optional; "b.a" holds the pending bonus entries and "b.d" holds
        // discount ids.
        if (json.HasField("b"))
        {
            JSONObject bonus = json.GetField("b");
            JSONObject b = bonus.GetField("a");
            List<Bonus> bonusesOutstanding = new List<Bonus>();
            // A non-array "a" yields an empty bonus list instead of an exception.
            if (b.type == JSONObject.Type.ARRAY)
            {
                for (int i = 0; i < b.list.Count; i++)
                {
                    JSONObject k = b.list[i];
                    // Each entry maps the keys "i", "t", "n", "s" and "o" to the Bonus constructor
                    // in that order, with "s" read as a bool.
                    bonusesOutstanding.Add(new Bonus(Convert.ToInt32(k.GetField("i").n), Convert.ToInt32(k.GetField("t").n), 
                        Convert.ToInt32(k.GetField("n").n), k.GetField("s").b, Convert.ToInt32(k.GetField("o").n)));
                }
            }
            JSONObject discountsJson = bonus.GetField("d");
            int[] discounted = new int[discountsJson.list.Count];
            if (discountsJson.type == JSONObject.Type.ARRAY)
            {
                // The loop walks backwards, but every index is assigned directly, so the array
                // holds the ids in source order.
                for (int i = discountsJson.list.Count - 1; i >= 0; i--)
                {
                    discounted[i] = Convert.ToInt32(discountsJson.list[i].n);
                }
            }
        }
        return user;
    }

	/// <summary>
	/// Passes about fifty values to the User constructor by position, so changing any argument
	/// order must match that constructor exactly. Keys tested with HasField are optional and fall
	/// back to 0, an empty list, an empty string ("ts") or null ("tos", "tor", "evr"). All other
	/// keys are required. "bu", "tor" and "evr" arrive as comma-separated strings and get
	/// bracket-wrapped before parsing, so "4,7" becomes "[4,7]" and then int[]{4,7}. "tos" is JSON
	/// text stored inside a string, and "skills" is a real nested array read through ToString.
	/// </summary>
	public User ConvertUser(JSONObject json)
    {
	    User user = new User(Convert.ToInt32(json.GetField("i").n), json.GetField("n").str,
		    json.GetField("s").str, Convert.ToInt32(json.GetField("r").n),
		    Convert.ToInt32(json.GetField("l").n), json.GetField("g").f, json.GetField("m").f,
		    json.GetField("lc").str, Convert.ToInt32(json.GetField("r1").n),
		    Convert.ToInt32(json.GetField("r2").n), Convert.ToInt32(json.GetField("r3").n),
		    Convert.ToInt32(json.GetField("sl").n), Convert.ToInt32(json.GetField("r4").n),
		    json.GetField("v").str, json.GetField("w").str,
		    Convert.ToInt32(json.GetField("b").n), Convert.ToInt32(json.GetField("ps").n),
		    Convert.ToInt32(json.GetField("pp").n), Convert.ToInt32(json.GetField("tr").n),
		    !json.HasField("clan_id") ? 0 : Convert.ToInt32(json.GetField("clan_id").n),
		    !json.HasField("clan_position") ? 0 : Convert.ToInt32(json.GetField("clan_position").n),
		    Convert.ToInt32(json.GetField("z1").n), Convert.ToInt32(json.GetField("z2").n),
		    Convert.ToInt32(json.GetField("sa").n), Convert.ToDouble(json.GetField("rs").n),
		    Convert.ToInt32(json.GetField("sy").n),
		    !json.HasField("bu")
			    ? new List<int>()
			    : new List<int>(JsonHelper.JsonTo<int[]>("[" + json.GetField("bu").str + "]")),
		    !json.HasField("bs") ? 0 : Convert.ToInt32(json.GetField("bs").n),
		    !json.HasField("bls") ? 0 : Convert.ToDouble(json.GetField("bls").n),
		    !json.HasField("bc") ? 0 : Convert.ToInt32(json.GetField("bc").n),
		    !json.HasField("bt") ? 0 : Convert.ToDouble(json.GetField("bt").n),
		    !json.HasField("blt") ? 0 : Convert.ToDouble(json.GetField("blt").n),
		    !json.HasField("bdrt") ? 0 : Convert.ToDouble(json.GetField("bdrt").n),
		    !json.HasField("bbrw") ? 0 : Convert.ToDouble(json.GetField("bbrw").n),
            !json.HasField("ts") ? string.Empty : json.GetField("ts").str,
		    !json.HasField("tos") ? null : JsonHelper.JsonTo<Dictionary<int, int>>(json.GetField("tos").str),
		    !json.HasField("tor") ? null : JsonHelper.JsonTo<int[]>("[" + json.GetField("tor").str + "]"),
		    !json.HasField("gt") ? 0 : Convert.ToDouble(json.GetField("gt").n),
		    !json.HasField("bet") ? 0 : Convert.ToDouble(json.GetField("bet").n),
		    !json.HasField("skills") ? new List<int>() : new List<int>(JsonHelper.JsonTo<int[]>(json.GetField("skills").ToString())),
		    !json.HasField("drt") ? 0 : Convert.ToDouble(json.GetField("drt").n),
		    !json.HasField("dri") ? 0 : Convert.ToInt32(json.GetField("dri").n),
		    !json.HasField("er") ? 0 : Convert.ToInt32(json.GetField("er").n),
		    !json.HasField("vg") ? 0 : json.GetField("vg").n,
		    !json.HasField("vs") ? 0 : json.GetField("vs").n,
		    !json.HasField("ea") ? 0 : Convert.ToInt32(json.GetField("ea").n),
		    !json.HasField("ma") ? 0 : Convert.ToInt32(json.GetField("ma").n),
            !json.HasField("evr") ? null : JsonHelper.JsonTo<int[]>("[" + json.GetField("evr").str + "]")
		    );
	    return user;
    }

    /// <summary>
    /// Maps each element of the "uu" array to a UserUnit through a positional constructor of over
    /// thirty arguments. When "uu" is not an array the result is an empty list.
    /// </summary>
    public List<UserUnit> GetUU(JSONObject json)
    {
        JSONObject jarr = json.GetField("uu");
        List<UserUnit> arr = new List<UserUnit>();
        if (jarr.type == JSONObject.Type.ARRAY)
        {
            for (int i = 0; i < jarr.list.Count; i++)
            {
                JSONObject uu = jarr.list[i];
                // "name" is the only optional key here and defaults to an empty string. Every
                // other key must be present.
                string name = (!uu.HasField("name"))
                    ? string.Empty
                    :  uu.GetField("name").str;
                // "rd" and "rr" are read as bools and "xt" as the raw float. All the other numeric
                // keys are rounded to int.
                UserUnit u = new UserUnit(Convert.ToInt32(uu.GetField("i").n), Convert.ToInt32(uu.GetField("t").n), Convert.ToInt32(uu.GetField("h").n),
                        Convert.ToInt32(uu.GetField("td").n), Convert.ToInt32(uu.GetField("sn").n), Convert.ToInt32(uu.GetField("st").n),
                        Convert.ToInt32(uu.GetField("en").n), Convert.ToInt32(uu.GetField("et").n), uu.GetField("rd").b,
                        uu.GetField("rr").b, Convert.ToInt32(uu.GetField("up").n), Convert.ToInt32(uu.GetField("fa").n),
                        Convert.ToInt32(uu.GetField("ba").n), Convert.ToInt32(uu.GetField("ra").n), Convert.ToInt32(uu.GetField("hx").n),
                        Convert.ToInt32(uu.GetField("s").n), Convert.ToInt32(uu.GetField("ts").n),
                        Convert.ToInt32(uu.GetField("am").n), Convert.ToInt32(uu.GetField("ax").n),
                        Convert.ToInt32(uu.GetField("v").n), Convert.ToInt32(uu.GetField("g").n),
                        Convert.ToInt32(uu.GetField("a").n), Convert.ToInt32(uu.GetField("rn").n),
                        Convert.ToInt32(uu.GetField("pc").n), Convert.ToInt32(uu.GetField("d").n), Convert.ToInt32(uu.GetField("mask").n), name,
                        Convert.ToInt32(uu.GetField("z").n), Convert.ToInt32(uu.GetField("p").n), Convert.ToInt32(uu.GetField("xc").n),
                        uu.GetField("xt").n, Convert.ToInt32(uu.GetField("xu").n), Convert.ToInt32(uu.GetField("xd").n),
                        Convert.ToInt32(uu.GetField("u").n), Convert.ToInt32(uu.GetField("su").n));
                arr.Add(u);
            }
        }
        return arr;
    }

    /// <summary>
    /// Builds mailbox items and attaches the clan ("mcc") and sender member ("mcm") each message
    /// refers to. The two lookup lists are filled first, because every message in "mm" is matched
    /// against them.
    /// </summary>
    public List<MailboxItem> GetUMM(JSONObject json)
    {
        List<Clan> messageClans = new List<Clan>();
        List<ClanMember> messageClanMembers = new List<ClanMember>();
        JSONObject jarr = json.GetField("mcc");
        if (jarr.type == JSONObject.Type.ARRAY)
        {
            for (int i = 0; i < jarr.list.Count; i++)
            {
                JSONObject jsonClan = jarr.list[i];
                messageClans.Add(JsonHelper.JsonTo<Clan>(jsonClan.ToString()));
            }
        }

        JSONObject jarrClanMember = json.GetField("mcm");
        if (jarrClanMember.type == JSONObject.Type.ARRAY)
        {
            for (int i = 0; i < jarrClanMember.list.Count; i++)
            {
                JSONObject jsonClanMember = jarrClanMember.list[i];
                messageClanMembers.Add(JsonHelper.JsonTo<ClanMember>(jsonClanMember.ToString()));
            }
        }
        // Extra default-constructed entries go on the end of both lookup lists after the parsed
        // ones.
        messageClans.Add(new Clan());
        messageClanMembers.Add(new ClanMember());

        JSONObject item = json.GetField("mm");
        List<MailboxItem> list = new List<MailboxItem>();
        if (item.type == JSONObject.Type.ARRAY)
        {
            for (int i = 0; i < item.list.Count; i++)
            {
                JSONObject it = item.list[i];
                Clan messageClan = new Clan();
                ClanMember clanMember = new ClanMember();

                // The loop does not break, so when several clans share the id in "d" the last one
                // in list order wins. With no match the fresh Clan created for this message is
                // used.
                foreach (var t in messageClans)
                {
                    if (t.id == Convert.ToInt32(it.GetField("d").n))
                    {
                        messageClan = t;
                    }
                }

                // The sender is matched by "s" against member ids in the same way, and the last
                // match wins.
                foreach (var t in messageClanMembers)
                {
                    if (t.id == Convert.ToInt32(it.GetField("s").n))
                    {
                        clanMember = t;
                    }
                }

                // "r" is optional. When present, its JSON text becomes a Bonus array, and
                // otherwise the item gets null rewards.
                string eventItems = !it.HasField("r") ? null : it.GetField("r").ToString();
                MailboxItem mi = new MailboxItem(Convert.ToInt32(it.GetField("i").n), Convert.ToInt32(it.GetField("u").n), 
                    Convert.ToInt32(it.GetField("t").n), it.GetField("b").n, it.GetField("e").n, it.GetField("m").str,
                    eventItems != null ? JsonHelper.JsonTo<Bonus[]>(eventItems) : null, it.GetField("p").str,
                    messageClan, clanMember, it.GetField("x").b);
                list.Add(mi);
            }
        }
        return list;
    }

    /// <summary>
    /// Turns each "us" element into a UserShell from its "i", "s" and "n" keys. The result is empty
    /// when the field is not an array.
    /// </summary>
    List<UserShell> GetUS(JSONObject json)
    {
        JSONObject js = json.GetField("us");
        List<UserShell> lus = new List<UserShell>();
        if (js.type == JSONObject.Type.ARRAY)
        {
            for (int i = 0; i < js.list.Count; i++)
            {
                JSONObject us = js.list[i];
                UserShell u = new UserShell(Convert.ToInt32(us.GetField("i").n), Convert.ToInt32(us.GetField("s").n), Convert.ToInt32(us.GetField("n").n));
                lus.Add(u);
            }
        }
        return lus;
    }

    /// <summary>
    /// Turns each "uw" element into a UserWound. "s" and "e" keep their float values, and the other
    /// keys are rounded to int.
    /// </summary>
    List<UserWound> GetUW(JSONObject json)
    {
        JSONObject j = json.GetField("uw");
        List<UserWound> luw = new List<UserWound>();
        if (j.type == JSONObject.Type.ARRAY)
        {
            for (int i = 0; i < j.list.Count; i++)
            {
                JSONObject uw = j.list[i];
                UserWound u = new UserWound(Convert.ToInt32(uw.GetField("i").n), Convert.ToInt32(uw.GetField("f").n), Convert.ToInt32(uw.GetField("w").n),
                    uw.GetField("s").n, uw.GetField("e").n, Convert.ToInt32(uw.GetField("d").n));
                luw.Add(u);
            }
        }
        return luw;
    }

    /// <summary>
    /// Returns null when "ur" is absent, and otherwise a list deserialized from its JSON text.
    /// </summary>
    public List<UserCrew> GetUF(JSONObject json)
    {
        var ejc = json.GetField("ur");
        if (ejc == null)
            return null;

        return new List<UserCrew>(JsonHelper.JsonTo<UserCrew[]>(ejc.ToString()));
    }

    /// <summary>
    /// Groups the "sk" skill records by skillId. Records sharing an id keep their input order
    /// inside their list, so ids 3, 5, 3 give {3: [first, third], 5: [second]}.
    /// </summary>
    Dictionary<int, List<Skills>> GetSK(JSONObject json)
    {
        var ejc = json.GetField("sk");
        if (ejc == null)
            return null;

        var skills = new Dictionary<int, List<Skills>>();

        foreach(var skillInfo in JsonHelper.JsonTo<Skills[]>(ejc.ToString()))
        {
            if (!skills.ContainsKey(skillInfo.skillId))
                skills.Add(skillInfo.skillId, new List<Skills>());

            skills[skillInfo.skillId].Add(skillInfo);
        }

        return skills;
    }

    /// <summary>
    /// Returns null when "cs" is absent, and otherwise the deserialized crew list.
    /// </summary>
    List<Crew> GetCS(JSONObject json)
    {
        var ejc = json.GetField("cs");
        if (ejc == null)
            return null;

        return new List<Crew>(JsonHelper.JsonTo<Crew[]>(ejc.ToString()));
    }

	/// <summary>
	/// Builds item parameters keyed by item id and attaches on-use handlers created by reflection.
	/// A repeated id makes Dictionary.Add throw, and so does an unknown type name in Enum.Parse.
	/// </summary>
	Dictionary<int, ItemParameters> GetItemSettings(JSONObject json)
	{
		var ejc = json.GetField("ii");
		if (ejc == null)
			return null;

		var itemConfigs = JsonHelper.JsonTo<ItemConfig[]>(ejc.ToString());
		if (itemConfigs == null)
			return null;

		var ip = new Dictionary<int, ItemParameters>();
		foreach (var ic in itemConfigs)
		{
			// The config's type string must exactly match a member name of UserItem.Type, or
			// Enum.Parse throws.
			var itemP = new ItemParameters((UserItem.Type) Enum.Parse(typeof(UserItem.Type), ic.type), ic);
			ip.Add(ic.id, itemP);
			foreach(var h in ic.ListOnUseHandlers())
			{
				// Type.GetType resolves the handler name. A name that is not assembly-qualified is
				// looked up only in the calling assembly and the core library.
				var handlerType = Type.GetType(h.name);
				if (handlerType == null || !typeof(IOnUseItemHandler).IsAssignableFrom(handlerType))
					throw new InvalidCastException("Type " + h.name + " does not implement IOnUseItemHandler");
				// Activator.CreateInstance passes h.args as the single constructor argument, so
				// each handler type needs a constructor that takes that one value. Handlers are
				// added in config order.
				itemP.AddOnUseHandler(
					(IOnUseItemHandler) Activator.CreateInstance(handlerType, new object[]{h.args}));
			}
		}

		return ip;
	}

	/// <summary>
	/// Returns null when "dr" is absent or fails to deserialize, and otherwise a new list copy of
	/// the battles.
	/// </summary>
	List<Battle> GetBattleSettings(JSONObject json)
	{
		var ejc = json.GetField("dr");
		if (ejc == null)
			return null;

		Battle[] battles = JsonHelper.JsonTo<Battle[]>(ejc.ToString());
		if (battles == null)
			return null;

		return new List<Battle>(battles);
	}

	/// <summary>
	/// Keys evolve entries by defaultUnitId. Two entries with the same unit id make ToDictionary
	/// throw.
	/// </summary>
	Dictionary<int, Evolve> GetEvolveSettings(JSONObject json)
	{
		var ejc = json.GetField("ec");
		if (ejc == null)
			return null;

		var evolves = JsonHelper.JsonTo<Evolve[]>(ejc.ToString());
		if (evolves == null)
			return null;

		return evolves.ToDictionary(evolve => evolve.defaultUnitId);
	}

	/// <summary>
	/// Each element of "dmr" is deserialized on its own into one reward tier.
	/// </summary>
	List<List<Bonus>> GetDeathMatchRewards(JSONObject json)
	{
		var ejc = json.GetField("dmr");
		if (ejc == null)
			return null;

		var rewards = new List<List<Bonus>>();
		// An element that deserializes to null is skipped, so every later tier moves up one index
		// in the result.
		foreach(var jsonBonus in ejc.list)
		{
			var bonuses = JsonHelper.JsonTo<Bonus[]>(jsonBonus.ToString());
			if (bonuses != null)
				rewards.Add(new List<Bonus>(bonuses));
		}

		return rewards;
	}

    /// <summary>
    /// Returns null when "me" is absent or fails to deserialize.
    /// </summary>
    List<MissionEvent> GetMissionEventSettings(JSONObject json)
    {
        var ejc = json.GetField("me");
        if (ejc == null)
            return null;

        MissionEvent[] objectives = JsonHelper.JsonTo<MissionEvent[]>(ejc.ToString());
        if (objectives == null)
            return null;

        return new List<MissionEvent>(objectives);
    }

    Dictionary<int, TodoObjective> GetTodoObjectiveSettings(JSONObject json)
    {
        var ejc = json.GetField("tos");
        if (ejc == null)
            return null;

        var objectives = JsonHelper.JsonTo<TodoObjective[]>(ejc.ToString());

        return objectives.ToDictionary(objective => objective.todoId);
    }

    /// <summary>
    /// Returns null when "tohr" is absent, and otherwise the deserialized settings object.
    /// </summary>
    TodoSettings GetTodoSettings(JSONObject json)
    {
        var ejc = json.GetField("tohr");
        if (ejc == null)
            return null;

        return JsonHelper.JsonTo<TodoSettings>(ejc.ToString());
    }

    /// <summary>
    /// Returns null when "drs" is absent, and otherwise the deserialized daily reward settings.
    /// </summary>
    DailyRewardSettings GetDailyRewardSettings(JSONObject json)
    {
        var ejc = json.GetField("drs");
        if (ejc == null)
            return null;

        return JsonHelper.JsonTo<DailyRewardSettings>(ejc.ToString());
    }

    /// <summary>
    /// Checks for "ttl" with HasField first and also guards against GetField returning null.
    /// </summary>
    TechTreeLink[] GetTechTreeSettings(JSONObject json)
    {
        if (!json.HasField("ttl"))
            return null;

        var ejc = json.GetField("ttl");
        if (ejc == null)
            return null;
                       
        return JsonHelper.JsonTo<TechTreeLink[]>(ejc.ToString());
    }

    /// <summary>
    /// Returns null when "ems" is absent, and otherwise the deserialized event settings.
    /// </summary>
    EventSettings GetEventSettings(JSONObject json)
    {
        var ejc = json.GetField("ems");
        if (ejc == null)
            return null;

        return JsonHelper.JsonTo<EventSettings>(ejc.ToString());
    }

	/// <summary>
	/// Builds a two-level lookup, first by requirement index and then by level. Entries (index 1,
	/// level 2) and (index 1, level 3) share one inner dictionary.
	/// </summary>
	Dictionary<int, Dictionary<int, SkillRequirement>> GetSkillRequirementSettings(JSONObject json)
	{
		var ejc = json.GetField("sst");
		if (ejc == null)
			return null;

		var reqs = JsonHelper.JsonTo<SkillRequirement[]>(ejc.ToString());

		var rd = new Dictionary<int, Dictionary<int, SkillRequirement>>();
		foreach(var r in reqs)
		{
			Dictionary<int, SkillRequirement> ld;
			// The inner dictionary is created the first time an index appears and reused after
			// that.
			if (!rd.TryGetValue(r.index, out ld))
			{
				ld = new Dictionary<int, SkillRequirement>();
				rd.Add(r.index, ld);
			}
			// A second requirement with the same index and level makes Add throw.
			ld.Add(r.level, r);
		}
		return rd;
	}

	/// <summary>
	/// Returns null when "cls" is absent, and otherwise the deserialized clan settings.
	/// </summary>
	ClanSettings GetClanSettings(JSONObject json)
	{
		var ejc = json.GetField("cls");
		if (ejc == null)
			return null;

		return JsonHelper.JsonTo<ClanSettings>(ejc.ToString());
	}

	/// <summary>
	/// Reads the same "ii" key as GetItemSettings but deserializes it as UserItem records keyed by
	/// id.
	/// </summary>
	Dictionary<int, UserItem> GetUserItems(JSONObject json)
	{
		var ejc = json.GetField("ii");
		if (ejc == null)
			return null;

		var userItems = JsonHelper.JsonTo<UserItem[]>(ejc.ToString());
		if (userItems == null)
			return null;

		var ip = new Dictionary<int, UserItem>();
		// A duplicate item id makes Dictionary.Add throw.
		foreach (var ui in userItems)
			ip.Add(ui.id, ui);
		return ip;
	}

    /// <summary>
    /// Rebuilds each user mission event field by field from "ume" and keys the results by event
    /// record id. A duplicate id throws on Add.
    /// </summary>
    Dictionary<int, UserMissionEvent> GetUserMissionEvents(JSONObject json)
    {
        var ejc = json.GetField("ume");
        if (ejc == null)
            return null;

        var missionEvents = new Dictionary<int, UserMissionEvent>();
        if (ejc.type == JSONObject.Type.ARRAY)
        {
            for (int i = 0; i < ejc.list.Count; i++)
            {
                var ume = ejc.list[i];
              
                UserMissionEvent missionEvent = new UserMissionEvent();
                missionEvent.id = Convert.ToInt32(ume.GetField("id").n);
                missionEvent.userId = Convert.ToInt32(ume.GetField("userId").n);
                missionEvent.eventId = Convert.ToInt32(ume.GetField("eventId").n);
                missionEvent.startTime = Convert.ToDouble(ume.GetField("startTime").n);
                missionEvent.userTier = Convert.ToInt32(ume.GetField("userTier").n);
                missionEvent.userPower = Convert.ToInt32(ume.GetField("userPower").n);
                // "lastUserProfile" is optional and stays null when absent.
                missionEvent.lastUserProfile = !ume.HasField("lastUserProfile") ? null : JsonHelper.JsonTo<UserProfile>(ume.GetField("lastUserProfile").ToString());
                missionEvent.map = JsonHelper.JsonTo<UserEventMapState[]>(ume.GetField("mapData").ToString());
                missionEvent.lastCellIndex = Convert.ToInt32(ume.GetField("lastCellIndex").n);
                missionEvent.repMultiply = Convert.ToInt32(ume.GetField("repMultiply").n);
                // "bonus" is a comma-separated string that is wrapped in brackets before parsing
                // as an int array, in the same way as "bu" in ConvertUser.
                missionEvent.bonus = JsonHelper.JsonTo<int[]>(JsonHelper.WrapString(ume.GetField("bonus").str, "[", "]"));

				// "squadData" is JSON text held inside a string, so .str is parsed here. The
				// mission fields below are nested JSON and go through ToString instead.
				var squadUnitState = JsonHelper.JsonTo<UnitState[]>(ume.GetField("squadData").str);
				if (squadUnitState != null)
				{
					missionEvent.squadData = new List<UnitState>(squadUnitState);
				}
				// Each mission list is assigned only when parsing gives a non-null array, so a
				// null result leaves that field at whatever UserMissionEvent sets by default.
				var missions = JsonHelper.JsonTo<NewMission[]>(ume.GetField("fightMissionsData").ToString());
				if (missions != null)
                {
                    missionEvent.fightMissions = new List<NewMission>(missions);
                }

                missions = JsonHelper.JsonTo<NewMission[]>(ume.GetField("targetMissionsData").ToString());
				if (missions != null)
                {
                    missionEvent.targetMissions = new List<NewMission>(missions);
                }

                missions = JsonHelper.JsonTo<NewMission[]>(ume.GetField("encounterMissionsData").ToString());
				if (missions != null)
                {
					missionEvent.encounterMissions = new List<NewMission>(missions);
                }

                missionEvents.Add(missionEvent.id, missionEvent);
            }
        }
        return missionEvents;
    }

    /// <summary>
    /// Returns null when "clan" is absent, and otherwise the deserialized clan.
    /// </summary>
    public Clan GetUserClan(JSONObject json)
    {
        var jsonClan = json.GetField("clan");
        if (jsonClan == null)
            return null;

        return JsonHelper.JsonTo<Clan>(jsonClan.ToString());
    }

    /// <summary>
    /// Fills a slot price array of the same length and order as the "sl" list. "m" and "g" are kept
    /// as floats.
    /// </summary>
    private SlotPrice[] GetSlotPrices(JSONObject json)
    {
        JSONObject jarr = json.GetField("sl");
        SlotPrice[] arr = new SlotPrice[jarr.list.Count];
        if (jarr.type == JSONObject.Type.ARRAY)
        {
            for (int i = 0; i < jarr.list.Count; i++)
            {
                JSONObject sl = jarr.list[i];
                SlotPrice s = new SlotPrice(Convert.ToInt32(sl.GetField("n").n), (sl.GetField("m").f), (sl.GetField("g").f));
                arr[i] = s;
            }
        }
        return arr;
    }

    /// <summary>
    /// The field name defaults to "cd", and callers can pass another key holding the same jagged
    /// int array shape.
    /// </summary>
    private int[][] GetCampaignGraph(JSONObject json, string fld = "cd")
    {
        var cd = json.GetField(fld);
        var val = JsonHelper.JsonTo<int[][]>(cd.ToString());
        return val;
    }

    /// <summary>
    /// Unlike the List-building readers above, this one returns null and not an empty list when "z"
    /// is not an array.
    /// </summary>
    private List<Zone> GetStaticZones(JSONObject json)
    {
        JSONObject jarr = json.GetField("z");
        if (jarr.type != JSONObject.Type.ARRAY)
            return null;

        var zonesList = new List<Zone>(jarr.list.Count);
        foreach (var z in jarr.list)
        {
            Zone s = new Zone(Convert.ToInt32(z.GetField("z").n));
            // "b", "l" and "g" are each optional. When one is missing, the matching Zone member
            // keeps its constructor value.
            if (z.HasField("b"))
                s.buildingIds = JsonHelper.JsonTo<int[]>(z.GetField("b").ToString());
            if (z.HasField("l"))
                s.forLevel = Convert.ToInt32(z.GetField("l").n);
            if (z.HasField("g"))
                s.forGold = Convert.ToInt32(z.GetField("g").n);

            zonesList.Add(s);
        }
        return zonesList;
    }

    /// <summary>
    /// Builds one Building per "b" element, at the same index. "t" and "p" keep their float values,
    /// and the other keys are rounded to int.
    /// </summary>
    private Building[] GetStaticBuildings(JSONObject json)
    {
        JSONObject jarr = json.GetField("b");
        Building[] arr = new Building[jarr.list.Count];
        if (jarr.type == JSONObject.Type.ARRAY)
        {
            for (int i = 0; i < jarr.list.Count; i++)
            {
                JSONObject b = jarr.list[i];
                Building zb = new Building(
                    Convert.ToInt32(b.GetField("i").n), 
                    Convert.ToInt32(b.GetField("e").n),
                    Convert.ToInt32(b.GetField("l").n), 
                    Convert.ToInt32(b.GetField("h").n),
                    Convert.ToInt32(b.GetField("m").n), 
                    b.GetField("t").n, 
                    Convert.ToInt32(b.GetField("g").n),
                    Convert.ToInt32(b.GetField("z").n), 
                    b.GetField("p").n);
                arr[i] = zb;
            }
        }
        return arr;
    }

    /// <summary>
    /// Maps each "ub" element to a UserBuilding. "t" and "c" stay floats and "r" is read as a bool.
    /// </summary>
    private List<UserBuilding> GetUZ(JSONObject json)
    {
        JSONObject jarr = json.GetField("ub");
        List<UserBuilding> arr = new List<UserBuilding>();
        if (jarr.type == JSONObject.Type.ARRAY)
        {
            for (int i = 0; i < jarr.list.Count; i++)
            {
                JSONObject uz = jarr.list[i];
                UserBuilding u = new UserBuilding(
                    Convert.ToInt32(uz.GetField("i").n), 
                    Convert.ToInt32(uz.GetField("z").n), 
                    Convert.ToInt32(uz.GetField("e").n), 
                    Convert.ToInt32(uz.GetField("l").n),
                    (uz.GetField("t").n), 
                    uz.GetField("r").b,
                    uz.GetField("c").n);
                arr.Add(u);
            }
        }
        return arr;
    }
    /// <summary>
    /// Builds the default unit table in "du" order through a positional constructor of over thirty
    /// arguments. The "t" key is rounded and cast to TankType.
    /// </summary>
    private DefaultUnit[] GetStaticDU(JSONObject json)
    {
        JSONObject jarr = json.GetField("du");
        DefaultUnit[] arr = new DefaultUnit[jarr.list.Count];
        if (jarr.type == JSONObject.Type.ARRAY)
        {
            for (int i = 0; i < jarr.list.Count; i++)
            {
                JSONObject du = jarr.list[i];
                DefaultUnit d = new DefaultUnit(Convert.ToInt32(du.GetField("i").n), du.GetField("n").str, Convert.ToInt32(du.GetField("s").n),
                    Convert.ToInt32(du.GetField("rm").n), Convert.ToInt32(du.GetField("az").n), du.GetField("ts").f,
                    du.GetField("tt").f, du.GetField("at").f, du.GetField("cd").f, du.GetField("rd").f, Convert.ToInt32(du.GetField("cs").n),
                    du.GetField("vr").f, Convert.ToInt32(du.GetField("c").n), Convert.ToInt32(du.GetField("hx").n), du.GetField("sp").f,
                    du.GetField("ms").f, Convert.ToInt32(du.GetField("fa").n), Convert.ToInt32(du.GetField("ba").n), Convert.ToInt32(du.GetField("ra").n),
                    Convert.ToInt32(du.GetField("am").n), Convert.ToInt32(du.GetField("ax").n), (TankType)Convert.ToInt32(du.GetField("t").n),
                    Convert.ToInt32(du.GetField("z").n), du.GetField("kr").f, Convert.ToInt32(du.GetField("lm").n), du.GetField("m").f, du.GetField("g").f,
                    Convert.ToInt32(du.GetField("rg").n), Convert.ToInt32(du.GetField("p").n), Convert.ToInt32(du.GetField("sz").n), du.GetField("pc").f,
                    du.GetField("dg").f, Convert.ToInt32(du.GetField("lx").n), Convert.ToInt32(du.GetField("prs").n));
                arr[i] = d;
            }
        }
        return arr;
    }

    /// <summary>
    /// Builds shop shell entries in "ss" order. Several stats stay floats, and "ic" is read as a
    /// string.
    /// </summary>
    private ShellShop[] GetStaticSS(JSONObject json)
    {
        JSONObject jarr = json.GetField("ss");
        ShellShop[] arr = new ShellShop[jarr.list.Count];
        if (jarr.type == JSONObject.Type.ARRAY)
        {
            for (int i = 0; i < jarr.list.Count; i++)
            {
                JSONObject ss = jarr.list[i];
                ShellShop s = new ShellShop(Convert.ToInt32(ss.GetField("i").n), ss.GetField("n").str, ss.GetField("k").f,
                    Convert.ToInt32(ss.GetField("b").n), ss.GetField("m").f, ss.GetField("g").f, ss.GetField("dm").f, ss.GetField("dx").f,
                    ss.GetField("ao").f, ss.GetField("r").f, Convert.ToInt32(ss.GetField("t").n), Convert.ToInt32(ss.GetField("ut").n),
                    Convert.ToInt32(ss.GetField("z").n), Convert.ToInt32(ss.GetField("s").n), ss.GetField("ic").str);
                arr[i] = s;
            }
        }
        return arr;
    }

    /// <summary>
    /// Builds campaign entries in "cm" order. Every key except the string "n" is rounded to int, so
    /// any key added to the Campaign constructor must go in at its matching position.
    /// </summary>
    private Campaign[] GetStaticCM(JSONObject json)
    {
        JSONObject jarr = json.GetField("cm");
        Campaign[] arr = new Campaign[jarr.list.Count];
        if (jarr.type == JSONObject.Type.ARRAY)
        {
            for (int i = 0; i < jarr.list.Count; i++)
            {
                JSONObject cm = jarr.list[i];
                Campaign c = new Campaign(Convert.ToInt32(cm.GetField("i").n), Convert.ToInt32(cm.GetField("c").n), Convert.ToInt32(cm.GetField("e").n), 
                    cm.GetField("n").str, Convert.ToInt32(cm.GetField("d").n), Convert.ToInt32(cm.GetField("l").n), Convert.ToInt32(cm.GetField("u").n), 
                    Convert.ToInt32(cm.GetField("r1").n), Convert.ToInt32(cm.GetField("n1").n), Convert.ToInt32(cm.GetField("r2").n), 
                    Convert.ToInt32(cm.GetField("n2").n), Convert.ToInt32(cm.GetField("r3").n), Convert.ToInt32(cm.GetField("n3").n), 
                    Convert.ToInt32(cm.GetField("p").n), Convert.ToInt32(cm.GetField("i1").n), Convert.ToInt32(cm.GetField("i2").n),
                    Convert.ToInt32(cm.GetField("i3").n), Convert.ToInt32(cm.GetField("z").n), Convert.ToInt32(cm.GetField("f").n));
                arr[i] = c;
            }
        }
        return arr;
    }
}
