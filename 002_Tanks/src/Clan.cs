/*
 * Holds one guild's data as the server returns it. It also has static helpers that turn a logo key
 * or a rank into a sprite name. Update copies another instance into this one, so a cached object
 * can be refreshed in place.
 */
using System.Collections.Generic;

public class Clan
{
	public enum JoinType
	{
		Invite,
		Open
	}

	public enum RankType
	{
		/// <summary>
		/// Ranks run from 1 for the owner to 6 for the newest member, and these numbers are what
		/// the server receives as ranks.
		/// </summary>
		RankOwner = 1,
		RankColonel = 2,
		RankMajor = 3,
		RankCommander = 4,
		RankFighter = 5,
		RankRookie = 6,
	}

	public enum Skills
	{
		CurrentMaterialsCars = 1,
		CurrentMaterialsMiddle = 2,
		CurrentMaterialsHeavy = 3,
		RechargeCarsLight = 4,
		RechargeOthers = 5,
		SensorSystems = 6,
		CurrentSuspension = 7
	}

	public int id;
	public string name;
	public string flag;
	public string logo;
	public double experience;
	public double tax;
	public int places;
	public int join_price;
	public string statement;
	public int level;
	public string leaderName;
	public int power;
	public int players;
	public int place;

	public static Dictionary<RankType, string> rankIcons = new Dictionary<RankType, string>
	{
		{ RankType.RankOwner, "rank_leader_01" },
		{ RankType.RankColonel, "rank_colonel_01" },
		{ RankType.RankMajor, "rank_officer_01" },
		{ RankType.RankCommander, "rank_sergeant_01" },
		{ RankType.RankFighter, "rank_corporal_01" },
		{ RankType.RankRookie, "rank_private_01" },
	};

	/// <summary>
	/// Overwrites every field with the values from clan and returns this for chaining; a null clan
	/// throws.
	/// </summary>
	public Clan Update(Clan clan)
	{
		id = clan.id;
		name = clan.name;
		flag = clan.flag;
		logo = clan.logo;
		experience = clan.experience;
		tax = clan.tax;
		places = clan.places;
		join_price = clan.join_price;
		statement = clan.statement;
		level = clan.level;
		leaderName = clan.leaderName;
		power = clan.power;
		players = clan.players;
		place = clan.place;

		return this;
	}

	public static string GetClanIconByLogoKey(string logoKey)
	{
		// A key of "07" gives "clan_icon07".
		return "clan_icon" + logoKey;
	}

	public static string GetRankIcon(RankType rank)
	{
		// Indexes the dictionary directly, so a value outside the six ranks throws
		// KeyNotFoundException, whereas ClanService.GetMemberRankIconByPosition returns an empty
		// string.
		return rankIcons[rank];
	}
}
