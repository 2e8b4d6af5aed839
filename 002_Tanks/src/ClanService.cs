/*
 * Sends guild requests to the server and applies some of the results to the locally held user and
 * guild. Each request builds a small dictionary, serializes it with JsonHelper and passes it to
 * NetworkHelper.SendReceiveData with a success lambda. That lambda always runs onComplete first
 * and then runs the typed callback only when the reply is not null. onError and onFail go straight
 * to NetworkHelper. Level and skill tables come from Query.instance.clanSettings. Gift, donation,
 * invite and statement replies change the user or guild held by Query.instance directly.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ClanService : AbstractService
{
	public const string OfferForGoldBuyName = "money_offer_01";

	private static ClanService instance;

	/// <summary>
	/// Maps a country key to its flag sprite name and is filled once by the static constructor.
	/// </summary>
	public static readonly Dictionary<string, string> countries = new Dictionary<string, string>();
	public static readonly Dictionary<Clan.RankType, string> clanRanks = new Dictionary<Clan.RankType, string>();
	/// <summary>
	/// Turns the chosen join type into the number sent as CreateClan's n field: Invite sends -1 and
	/// Open sends 0.
	/// </summary>
	public static readonly Dictionary<Clan.JoinType, int> joinTypePrices = new Dictionary<Clan.JoinType, int>
	{
		{ Clan.JoinType.Invite, -1 },
		{ Clan.JoinType.Open, 0 }
	};

	protected ClanService() : base()
	{
	}

	/// <summary>
	/// Runs once before the class is first used. Dictionary.Add throws on a repeated key, so each
	/// country and each rank may appear only once here.
	/// </summary>
	static ClanService()
	{
		countries.Add("USA", "flag-usa");
		countries.Add("RUSSIA", "flag-ru");
		countries.Add("GERMANY", "flag-gr");
		countries.Add("SWEDEN", "flag-sw");
		countries.Add("POLAND", "flag-pl");
		countries.Add("ITALY", "flag-it");
		countries.Add("SPAIN", "flag-es");
		countries.Add("LATVIA", "flag-lv");
		countries.Add("SINGAPORE", "flag-sin");
		countries.Add("FRANCE", "flag-fr");
		countries.Add("UKRAINE", "flag-ua");
		countries.Add("BELARUS", "flag-by");
		countries.Add("KAZAKHSTAN", "flag-kz");

		// Holds the same rank-to-sprite pairs as Clan.rankIcons, and GetMemberRankIconByPosition
		// reads this copy.
		clanRanks.Add(Clan.RankType.RankOwner, "rank_leader_01");
		clanRanks.Add(Clan.RankType.RankColonel, "rank_colonel_01");
		clanRanks.Add(Clan.RankType.RankMajor, "rank_officer_01");
		clanRanks.Add(Clan.RankType.RankCommander, "rank_sergeant_01");
		clanRanks.Add(Clan.RankType.RankFighter, "rank_corporal_01");
		clanRanks.Add(Clan.RankType.RankRookie, "rank_private_01");
	}

	public static ClanService Instance
	{
		get
		{
			// The protected constructor means only this property and subclasses create instances,
			// and the one made on first access is reused afterwards.
			return instance ?? (instance = new ClanService());
		}
	}

	public ClanSettings GetClanSettings()
	{
		// Reads the settings Query already holds and makes no request.
		return Query.instance.clanSettings;
	}

	public bool GetClanLevelSettings(int clanLevel, out ClanLevel result)
	{
		var clanSettings = GetClanSettings();

		// List.Find returns the first entry with a matching level, or null when none matches,
		// which the method reports as false.
		result = clanSettings.clanLevelConfig.Find(entry => entry.level == clanLevel);

		return result != null;
	}

	public bool GetSkillLevelSettings(int skillIndex, int skillLevel, out ClanSkillLevel result)
	{
		var clanSettings = GetClanSettings();

		// An entry must match both skill index and level, so skill 3 at level 2 finds only the row
		// with index 3 and level 2.
		result = clanSettings.clanSkillConfig.Find(level => level.index == skillIndex && level.level == skillLevel);

		return result != null;
	}

	public bool IsMaxLevel(int level)
	{
		ClanLevel entry;

		// A level counts as the maximum when the table has no entry for the next level. If the
		// entries stop at 10, IsMaxLevel(10) is true and IsMaxLevel(9) is false.
		return !GetClanLevelSettings(level + 1, out entry);
	}

	public void CreateClan(string name, 
		string flag,
		string logoKey,
		Clan.JoinType joinType,
		bool forGold,
		Action onComplete = null,
		Action<Clan> onCreateClan = null,
		Action<RequestResult> onError = null)
	{
		// Values are sent as text, so forGold becomes "True" or "False" and the join type becomes
		// "-1" or "0".
		var requestData = new Dictionary<string, string>
		{
			{"name", name},
			{"flag", flag},
			{"s", logoKey},
			{"n", "" + joinTypePrices[joinType]},
			{"b", "" + forGold}
		};

		// Unlike the other requests, no onFail handler is passed here.
		NetworkHelper.SendReceiveData<Clan>("CreateClan",
			JsonHelper.ToJson(requestData),
			(Clan receivedData, string str) => 
			{
				// onComplete runs on every success reply, even one without data, while
				// onCreateClan needs a Clan.
				ProcessAction(onComplete);
				if (receivedData != null)
				{
					ProcessAction(onCreateClan, receivedData);
				}
			},
			onError,
			null);
	}

	//change clan data
	public void UpdateClan(List<RequestParameters> data, Action onComplete,
		Action<RequestResult> onUpdateClan = null,
		Action<RequestResult> onError = null,
        Action<string> onFail = null)
	{
		// The whole parameter list goes under the single key dic, which is why this dictionary
		// holds objects rather than strings.
		var requestData = new Dictionary<string, object>
		{
			{"dic", data}
		};

		NetworkHelper.SendReceiveData<RequestResult>("ChangeClanConfig",
			JsonHelper.ToJson(requestData),
			(RequestResult receivedData, string str) => 
			{
				ProcessAction(onComplete);
				if (receivedData != null)
				{
					ProcessAction(onUpdateClan, receivedData);
				}
			},
			onError,
            onFail);
	}

	//Search clan
	public void GetClanByName(string clanName,
		Action onComplete = null,
		Action<Clan> onGetClan = null,
		Action<RequestResult> onError = null,
        Action<string> onFail = null)
	{
		var requestData = new Dictionary<string, string>
		{
			{"s", clanName}
		};

		// The name is sent as s, and the reply is a single Clan rather than a list.
		NetworkHelper.SendReceiveData<Clan>("GetClanByName",
			JsonHelper.ToJson(requestData),
			(Clan receivedData, string serverTime) => 
			{
				ProcessAction(onComplete);
				if (receivedData != null)
				{
					ProcessAction(onGetClan, receivedData);
				}
			},
			onError,
            onFail);
	}

	//get clain by id
	public void GetClanById(int id,
		Action onComplete = null,
		Action<Clan> onGetClan = null,
		Action<RequestResult> onError = null,
        Action<string> onFail = null)
	{
		var requestData = new Dictionary<string, string>
		{
			{"id", "" + id}
		};

		// The server call is named GetClan, not GetClanById.
		NetworkHelper.SendReceiveData<Clan>("GetClan",
			JsonHelper.ToJson(requestData),
			(Clan receivedData, string str) => 
			{
				ProcessAction(onComplete);
				if (receivedData != null) 
				{
					ProcessAction(onGetClan, receivedData);
				}
			},
			onError,
            onFail);
	}

	public void SendGift(int id,
		Action onComplete = null,
		Action<RequestResult> onSuccess = null,
		Action<RequestResult> onError = null,
        Action<string> onFail = null)
	{
		var requestData = new Dictionary<string, string>
		{
			{"id", "" + id}
		};

		NetworkHelper.SendReceiveData<RequestResult>("SendDivMateGift",
			JsonHelper.ToJson(requestData),
			(RequestResult receivedData, string str) => 
			{
				// The gift cost is read from Settings and taken from the local user's money and
				// parts before the null check on the reply. onSuccess still needs data.
				ProcessAction(onComplete);

				// The JSON number n is a double, so the cast to int drops any fraction.
				var giftMoney = (int)Settings.Get<JSONObject>(Def.SendGiftMoney).n;
				var giftParts = (int)Settings.Get<JSONObject>(Def.SendGiftParts).n;

				Query.instance.CurrentUser.AddMoney(-giftMoney);
				Query.instance.CurrentUser.AddDetails(-giftParts);

				if (receivedData != null)
				{
					ProcessAction(onSuccess, receivedData);
				}
			},
			onError,
            onFail);
	}

	//get clain players list by id
	public void GetClanPlayersByClanId(int id,
		Action onComplete = null,
		Action<ClanMember[]> onGetPlayers = null,
		Action<RequestResult> onError = null,
        Action<string> onFail = null)
	{
		var requestData = new Dictionary<string, string>
		{
			{"id", "" + id}
		};
		
		NetworkHelper.SendReceiveData<ClanMember[]>("GetClanPlayers",
			JsonHelper.ToJson(requestData),
			(ClanMember[] receivedData, string str) => 
			{
				ProcessAction(onComplete);
				// An empty array is treated like no data, so only onComplete runs and onGetPlayers
				// does not.
				if (receivedData != null && receivedData.Length > 0) 
				{
					ProcessAction(onGetPlayers, receivedData);
				}
			},
			onError,
            onFail);
	}

	public void BuyClanSkill(Clan.Skills skillType,
		Action onComplete = null,
        Action<RequestResult> onUpgradeSkill = null, 
		Action<RequestResult> onError = null,
        Action<string> onFail = null)
	{
		// The skill goes as its enum number, so CurrentSuspension is sent as "7".
		var requestData = new Dictionary<string, string>
		{
			{"id", "" + (int)skillType}
		};
		
		NetworkHelper.SendReceiveData<RequestResult>("BuyClanSkill",
			JsonHelper.ToJson(requestData),
			(RequestResult receivedData, string str) => 
			{
				ProcessAction(onComplete);
				if (receivedData != null)
				{
					ProcessAction(onUpgradeSkill, receivedData);
				}
			},
			onError,
            onFail);
	}

	public void AddClanTreasury(int donatePackIndex,
		Action onComplete, 
		Action<RequestResult> onInvestIntoClan = null, 
		Action<RequestResult> onError = null,
        Action<string> onFail = null)
	{
		// Only the pack index is sent. The gold amount and multiplier for that index are looked up
		// locally when the reply arrives.
		var requestData = new Dictionary<string, string>
		{
			{"id", "" + donatePackIndex}
		};

		NetworkHelper.SendReceiveData<RequestResult>("AddClanTreasury",
			JsonHelper.ToJson(requestData),
			(RequestResult receivedData, string str) => 
			{
				ProcessAction(onComplete);

				var clan = Query.instance.clan;

				// Both pack arrays are indexed by the same pack index, so an index outside either
				// one throws inside the callback after onComplete has run.
				Query.instance.CurrentUser.gold -= Query.instance.ClanDonateGoldPacks[donatePackIndex];

				// Experience gained is the gold amount times the multiplier, so a 100-gold pack
				// with multiplier 2 adds 200.
				clan.experience += Query.instance.ClanDonateGoldPacks[donatePackIndex] * Query.instance.ClanDonateGoldPacksMult[donatePackIndex];

				ClanLevel settings;

				// The returned bool is ignored because a missing next level leaves settings null,
				// and the loop condition checks for that.
				GetClanLevelSettings(clan.level + 1, out settings);

				// Applies as many level-ups as the experience covers. Example: level 3 with 250
				// experience, and a level-4 entry that needs 200 and adds place 5, gives level 4,
				// place raised by 5 and 50 experience left. The loop then looks up level 5 and
				// stops if there is no entry.
				while (settings != null && clan.experience >= settings.experience)
				{
					clan.level++;
					clan.place += settings.place;
					clan.experience -= settings.experience;

					if (!GetClanLevelSettings(clan.level + 1, out settings)) break;
				}

				// Raises Query's money-changed notice after gold was lowered above.
				Query.instance.MoneyChanged();

				if (receivedData != null) 
				{
					ProcessAction(onInvestIntoClan, receivedData);
				}
			},
			onError,
            onFail);
	}

	//Join clan manual
	public void JoinClanManual(int clanId,
		Action onComplete = null,
        Action<Clan> onJoinClan = null, 
		Action<RequestResult> onError = null,
        Action<string> onFail = null)
	{
		var requestData = new Dictionary<string, string>
		{
			{"id", "" + clanId}
		};
		
		// The reply is the joined Clan, which is handed to onJoinClan.
		NetworkHelper.SendReceiveData<Clan>("JoinClanManual",
			JsonHelper.ToJson(requestData),
			(Clan receivedData, string str) => 
			{
				ProcessAction(onComplete);
				if (receivedData != null)
				{
                    ProcessAction(onJoinClan, receivedData);
				}
			},
			onError,
            onFail);
	}

	//Invite to clan by tag
	public void InviteToClanByTag(string tagName,
		Action onComplete,
        Action<RequestResult> onInvite = null, 
		Action<RequestResult> onError = null,
        Action<string> onFail = null)
	{
		var requestData = new Dictionary<string, string>
		{
			{"s", tagName}
		};
		
		NetworkHelper.SendReceiveData<RequestResult>("InviteToClanByTag",
			JsonHelper.ToJson(requestData),
			(RequestResult receivedData, string str) => 
			{
				ProcessAction(onComplete);
				if (receivedData != null)
				{
                    ProcessAction(onInvite, receivedData);
				}
			},
			onError,
            onFail);
	}

	//Respond clan invite
	public void RespondInvite(int clanId, int mailId, bool accept,
		Action onComplete,
        Action<RequestResult> onResponse = null, 
		Action<RequestResult> onError = null,
        Action<string> onFail = null)
	{
		// Only the mail id and the answer are sent. clanId is used locally once the reply arrives.
		var requestData = new Dictionary<string, string>
		{
			{"id", "" + mailId},
			{"b", "" + accept}
		};
		
		NetworkHelper.SendReceiveData<RequestResult>("RespondClanInvite",
			JsonHelper.ToJson(requestData),
			(RequestResult receivedData, string str) => 
			{
				ProcessAction(onComplete);

				if (accept)
				{
					// When accept is true, the user's guild is set on any reply, before the null
					// check.
					Query.instance.CurrentUser.clan_id = clanId;
					// 6 is the value of RankRookie, so an accepted invite starts the user at the
					// lowest rank.
					Query.instance.CurrentUser.clan_position = 6;
				}

				if (receivedData != null)
				{
                    ProcessAction(onResponse, receivedData);
				}
			},
			onError,
            onFail);
	}

	//Fire from clan by id
	public void FireFromClanById(int clanMemberId,
		Action onComplete,
        Action<RequestResult> onKickByName = null, 
		Action<RequestResult> onError = null,
        Action<string> onFail = null)
	{
		var requestData = new Dictionary<string, string>
		{
			{"id", "" + clanMemberId}
		};
		
		NetworkHelper.SendReceiveData<RequestResult>("FireFromClan",
			JsonHelper.ToJson(requestData),
			(RequestResult receivedData, string str) => 
			{
				ProcessAction(onComplete);
				if (receivedData != null)
				{
                    ProcessAction(onKickByName, receivedData);
				}
			},
			onError,
            onFail);
	}

	public void LeaveClan(
		Action onComplete,
		Action<RequestResult> onLeaveClan = null, 
		Action<RequestResult> onError = null,
        Action<string> onFail = null)
	{
		
		// The request carries no guild id, only the empty parameter set.
		NetworkHelper.SendReceiveData<RequestResult>("LeaveClan",
			JsonHelper.EmptyParameters,
			(RequestResult receivedData, string str) => 
			{
				ProcessAction(onComplete);
				if (receivedData != null)
				{
					ProcessAction(onLeaveClan, receivedData);
				}
			},
			onError,
            onFail);
	}

	//Change clan member rank
	public void ChangeClanMemberRank(int userId, Clan.RankType rankType,
		Action onComplete = null,
		Action<RequestResult> onChangeRank = null, 
		Action<RequestResult> onError = null,
        Action<string> onFail = null)
	{
		// The rank is sent as its number, from 1 for the owner to 6 for a rookie.
		var requestData = new Dictionary<string, string>
		{
			{"id", "" + userId},
			{"r", "" + (int)rankType}
		};
		
		NetworkHelper.SendReceiveData<RequestResult>("ChangeClanRank",
			JsonHelper.ToJson(requestData),
			(RequestResult receivedData, string str) => 
			{
				ProcessAction(onComplete);
				if (receivedData != null)
				{
					ProcessAction(onChangeRank, receivedData);
				}
			},
			onError,
            onFail);
	}

	public void ChangeClanOwnerByTag(string tagName,
		Action onComplete,
        Action<RequestResult> onChangeByTag = null, 
		Action<RequestResult> onError = null,
        Action<string> onFail = null)
	{
		var requestData = new Dictionary<string, string>
		{
			{"s", tagName}
		};
		
		// The new owner is named by tag and sent under s, as InviteToClanByTag does.
		NetworkHelper.SendReceiveData<RequestResult>("ChangeClanOwnerByTag",
			JsonHelper.ToJson(requestData),
			(RequestResult receivedData, string str) => 
			{
				ProcessAction(onComplete);
				if (receivedData != null)
				{
					ProcessAction(onChangeByTag, receivedData);
				}
			},
			onError,
            onFail);
	}

	public void ChangeClanStatement(string statement,
		Action onComplete = null,
		Action<RequestResult> onChange = null,
		Action<RequestResult> onError = null,
        Action<string> onFail = null)
	{
		var requestData = new Dictionary<string, string>
		{
			{"s", statement}
		};
		
		NetworkHelper.SendReceiveData<RequestResult>("ChangeClanStatement",
			JsonHelper.ToJson(requestData),
			(RequestResult receivedData, string str) => 
			{
				ProcessAction(onComplete);
				if (receivedData != null)
				{
					// The cached guild statement changes only after a non-null reply. Otherwise
					// the old text stays.
					Query.instance.clan.statement = statement;

					ProcessAction(onChange, receivedData);
				}
			},
			onError,
            onFail);
	}

	public void SendBroadcastMail(string text,
		Action onComplete = null,
		Action<RequestResult> onSend = null,
		Action<RequestResult> onError = null,
        Action<string> onFail = null)
	{
		var requestData = new Dictionary<string, string>
		{
			{"s", text}
		};
		
		// The text goes to the server's ClanMail call, and the result comes back through onSend.
		NetworkHelper.SendReceiveData<RequestResult>("ClanMail",
			JsonHelper.ToJson(requestData),
			(RequestResult receivedData, string str) => 
			{
				ProcessAction(onComplete);
				if (receivedData != null)
				{
					ProcessAction(onSend, receivedData);
				}
			},
			onError,
            onFail);
	}

	public static string GetMemberRankIconByPosition(Clan.RankType position)
	{
		string sprite;
		// An unknown rank, such as an int cast outside 1 to 6, gives an empty string instead of
		// throwing.
		return !clanRanks.TryGetValue(position, out sprite) ? string.Empty : sprite;
	}
}
