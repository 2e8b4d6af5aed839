/*
 * Handles single-player campaign progress, the tanks in the hangar and their crews.
 * EpisodeComplete posts a finished battle; SetEpisodeRewards then grants the episode's rewards and
 * marks the episode done. When every episode at that difficulty is done, it also grants the
 * campaign reward, stored as the episode-0 entry of Campaigns. The availability and completion
 * checks read the per-difficulty flag sets in UserCampaigns. Hangar code keeps Units, the lazily
 * built Slots cache and crew assignments in step with server replies from SendPost, raising
 * onHangarChanged after crew changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Tanks;

public partial class Query : MonoBehaviour
{
	/// <summary>
	/// Posts a finished episode, applies its rewards and, once the whole campaign is done at this
	/// difficulty, the campaign reward too; onComplete runs only after the result screens close.
	/// </summary>
	public void EpisodeComplete(int campaign, int episode, ServerDifficulty diff, Action onComplete, Action onFail = null)
	{
		// Zero ids return at once, with neither onComplete nor onFail called.
		if (campaign == 0 || episode == 0)
		{
			return;
		}
		int exmoney = 0;
		int exdetails = 0;
		// exmoney and exdetails collect the amounts returned by AddMoney and AddDetails over both
		// reward passes and go to ApplyCompleteBattleResult.
		string resultStr = CompleteBattleResult(Heap.currentResultUser);
		// For campaign 2, episode 3 and difficulty 1 this builds
		// {"t":2,"q":3,"d":1,"s":"[result]"}, with the battle result nested as a quoted string.
		string dataStr = "{\"t\":" + campaign + ",\"q\":" + episode + ",\"d\":" + (int)diff + ",\"s\":\"[" + resultStr + "]\"}";
		SendPost("EpisodeComplete", dataStr, delegate(JSONObject j, string s)
		{
			// The "o" field arrives with single quotes, which are turned into double quotes before
			// parsing; the same parsed object feeds both reward passes.
			JSONObject output = new JSONObject(j.GetField("o").str.Replace("'", "\""), false);
			Dictionary<int, UserMissionEvent> userMissionEvents = GetUserMissionEvents(output);
			if (userMissionEvents != null && userMissionEvents.Count > 0)
			{
				this.userMissionEvents = userMissionEvents;
			}
			int moneyResult;
			int goldResult;
			int experienceResult;
			UserCrew crewResult;
			int productionResult;
			int zoneResult;
			int itemConfigId;
			int itemAmount;
			int itemId;
			int VIPmoney;
			int VIPparts;
			int VIPexp;
			int repair;
			// This call also marks the episode completed, so the count checked later in the
			// GameEndMenu callback already includes it.
			int[] excess = SetEpisodeRewards(s, campaign, episode, diff, output, out moneyResult, out goldResult, out experienceResult, out crewResult, out productionResult, out zoneResult, out itemConfigId, out itemAmount, out itemId, out VIPmoney, out VIPparts, out VIPexp, out repair);
			exmoney += excess[0];
			exdetails += excess[1];
			// Reported reward amounts leave out the VIP bonus, which is kept in the separate VIP
			// fields.
			Heap.currentResultUser.reward.Exp = experienceResult;
			Heap.currentResultUser.reward.Gold = goldResult;
			Heap.currentResultUser.reward.Money = moneyResult;
			Heap.currentResultUser.reward.VIPmoney = VIPmoney;
			Heap.currentResultUser.reward.VIPparts = VIPparts;
			Heap.currentResultUser.reward.VIPexp = VIPexp;
			Heap.currentResultUser.crew = crewResult;
			Heap.currentResultUser.reward.Parts = productionResult;
			Heap.currentResultUser.zoneUnlock = zoneResult;
			Heap.currentResultUser.researchPoints = 0;
			Heap.currentResultUser.reward.ItemConfigId = itemConfigId;
			Heap.currentResultUser.reward.Amount = itemAmount;
			Heap.currentResultUser.reward.ItemId = itemId;
			Heap.currentResultUser.reward.Repair = repair;
			// Repair cost comes from the server reply and is charged here, after the rewards were
			// added.
			CurrentUser.SpendMoney(repair);
			AnaliticsManager.BattleGetEpisode(moneyResult, productionResult, "c0" + campaign + "m0" + episode);
			GameEndMenu.Show(delegate
			{
				// Both counts cover episodes 1 to N at this difficulty only. With 5 episodes,
				// finishing the fifth on Easy makes both sides 5 and triggers the campaign reward.
				if (this.CampaignEpisodes(campaign) == this.CompletedEpisodes(campaign, diff))
				{
					if ((int)Settings.Get<JSONObject>(Def.QueueCampaign).n == campaign)
					{
						CurrentUser.AddFlag(Flags.ThirdBuildingQueue);
					}
					// Episode 0 picks the campaign-wide reward entry; the out variables are
					// overwritten, so the reward screen below shows the campaign reward, not the
					// episode one.
					int[] campaignExcess = SetEpisodeRewards(s, campaign, 0, diff, output, out moneyResult, out goldResult, out experienceResult, out crewResult, out productionResult, out zoneResult, out itemConfigId, out itemAmount, out itemId, out VIPmoney, out VIPparts, out VIPexp, out repair);
					exmoney += campaignExcess[0];
					exdetails += campaignExcess[1];
					ApplyCompleteBattleResult(resultStr, output, false, Convert.ToDouble(s), exmoney, exdetails, false);
					// onComplete is handed to the reward screen here instead of being called
					// directly as in the else branch.
					ShopPurchaseComplete.ShowCampaignRewards(diff, moneyResult, experienceResult, crewResult, productionResult, VIPmoney, VIPparts, VIPexp, zoneResult, onComplete);
					TodoService.Instance.ProcessTodoStep(TodoService.TodoStepType.PlayCampaign);
					AnaliticsManager.CampaignComplete(campaign);
					AnaliticsManager.BattleGetCampaign(moneyResult, productionResult, campaign);
				}
				else
				{
					ApplyCompleteBattleResult(resultStr, output, false, Convert.ToDouble(s), exmoney, exdetails, false);
					onComplete();
				}
			});
		}, delegate(string s)
		{
			// With no onFail, the disconnect handler gets a retry that resends the whole request
			// with the same arguments.
			if (onFail != null)
			{
				onFail();
			}
			else
			{
				Disconnected(s, delegate
				{
					EpisodeComplete(campaign, episode, diff, onComplete, onFail);
				});
			}
		});
	}

	/// <summary>
	/// Grants the up to three rewards of one Campaigns entry and reports them through the out
	/// values. It returns the summed AddMoney and AddDetails results as {money, parts}. A missing
	/// entry leaves every out value zero and crewResult null.
	/// </summary>
	private int[] SetEpisodeRewards(string timestamp, int campaign, int episode, ServerDifficulty diff, JSONObject json, out int moneyResult, out int goldResult, out int experienceResult, out UserCrew crewResult, out int productionResult, out int zoneResult, out int itemConfigId, out int itemAmount, out int itemId, out int VIPmoney, out int VIPparts, out int VIPexp, out int repair)
	{
		int[] excess = new int[2];
		repair = (VIPexp = (VIPparts = (VIPmoney = (itemId = (itemAmount = (itemConfigId = (zoneResult = (productionResult = (experienceResult = (goldResult = (moneyResult = 0)))))))))));
		crewResult = null;
		// The server timestamp string must parse as a double; it feeds the VIP bonus and zone
		// unlock.
		double ts = Convert.ToDouble(timestamp);
		Campaign campaign2 = EpisodeGet(campaign, episode, diff);
		if (campaign2 == null)
		{
			return excess;
		}
		zoneResult = campaign2.zoneOpen;
		// Each slot maps to reward1..3. If two slots share a type, both are granted but only the
		// later value is reported.
		for (int i = 0; i < 3; i++)
		{
			int value = 0;
			BonusType bonusType = BonusType.Money;
			int rewardItem = 0;
			switch (i)
			{
			case 0:
				bonusType = campaign2.reward1;
				value = campaign2.reward1Num;
				rewardItem = campaign2.reward1Item;
				break;
			case 1:
				bonusType = campaign2.reward2;
				value = campaign2.reward2Num;
				rewardItem = campaign2.reward2Item;
				break;
			case 2:
				bonusType = campaign2.reward3;
				value = campaign2.reward3Num;
				rewardItem = campaign2.reward3Item;
				break;
			}
			// The VIP subscription bonus is worked out from the slot's base value at the server
			// time and only added for money, experience and parts.
			int vipBonus = (int)CurrentUser.GetVIPSubscribtionBonus(VIPdata.SubscriptionBonus, value, ts);
			// The reply is re-read on every pass; the same repair value results each time.
			string text = json.GetField("o").ToString().Replace("#", "'").Replace("\"", string.Empty)
				.Replace("\\", string.Empty);
			UserBattleReward userBattleReward = JsonHelper.JsonTo<UserBattleReward>(text);
			if (userBattleReward != null)
			{
				repair = userBattleReward.repair;
			}
			// Zone unlocking needs the user building ids from the "b" array in the reply.
			if (zoneResult > 0 && !CurrentUser.IsZoneOpened(zoneResult))
			{
				int[] ids = JsonHelper.JsonTo<int[]>(json.GetField("b").ToString());
				List<int> userBuildingIds = new List<int>(ids);
				UnlockZone(zoneResult, timestamp, userBuildingIds);
			}
			switch (bonusType)
			{
			case BonusType.Money:
				excess[0] += CurrentUser.AddMoney(value + vipBonus);
				moneyResult = value;
				VIPmoney = vipBonus;
				break;
			case BonusType.Gold:
				AddBonus(bonusType, value, 0, 0, 0);
				goldResult = value;
				break;
			case BonusType.Experience:
				AddBonus(bonusType, value + vipBonus, 0, 0, 0);
				experienceResult = value;
				VIPexp = vipBonus;
				break;
			case BonusType.Parts:
				excess[1] += CurrentUser.AddDetails(value + vipBonus);
				productionResult = value;
				VIPparts = vipBonus;
				break;
			case BonusType.Item:
			{
				// Item data comes from "e" for an episode reward or "c" for the campaign reward;
				// element 4 is the item id and element 5 the config id.
				int[] itemData = JsonHelper.JsonTo<int[]>(json.GetField((episode != 0) ? "e" : "c").ToString());
				AddBonus(bonusType, value, 0, itemData[4], itemData[5]);
				itemId = itemData[4];
				itemConfigId = itemData[5];
				itemAmount = value;
				break;
			}
			}
		}
		// Episode 0 is the campaign reward entry and is not recorded as a completed episode.
		if (episode > 0)
		{
			SetCampaignEpisodeCompleted(campaign, episode, diff);
			SetEpisodeAvailable();
		}
		return excess;
	}

	/// <summary>
	/// Checks whether an episode may be played at a difficulty. Every earlier episode needs its
	/// Easy flag, and each difficulty needs the one below it finished on this episode and its own
	/// flag still unset. If no Campaigns entry matches, true is returned.
	/// </summary>
	public bool IsCampaignEpisodeAvailable(int campaign, int episode, ServerDifficulty diffclt)
	{
		if (UserCampaigns.Length == 0)
		{
			return false;
		}
		bool result = true;
		int campaignIndex = 0;
		// The last UserCampaigns entry with this campaign id wins.
		for (int i = 0; i < UserCampaigns.Length; i++)
		{
			if (UserCampaigns[i].campaign == campaign)
			{
				campaignIndex = i;
			}
		}
		for (int j = 0; j < Campaigns.Length; j++)
		{
			if (Campaigns[j].campaign != campaign || Campaigns[j].episode != episode || Campaigns[j].difficulty != diffclt)
			{
				continue;
			}
			// Earlier episodes are checked only on Easy, whatever the requested difficulty. For
			// episode 3 on Medium: episodes 1 and 2 and episode 3 need Easy set, and episode 3
			// must not have Medium.
			for (int k = episode - 1; k > 0; k--)
			{
				if (!HasFlag(UserCampaigns[campaignIndex].completedEasy, k))
				{
					result = false;
				}
			}
			if (diffclt == ServerDifficulty.Hard)
			{
				if (!HasFlag(UserCampaigns[campaignIndex].completedEasy, episode))
				{
					result = false;
				}
				if (!HasFlag(UserCampaigns[campaignIndex].completedMedium, episode))
				{
					result = false;
				}
				if (HasFlag(UserCampaigns[campaignIndex].completedHard, episode))
				{
					result = false;
				}
			}
			else if (diffclt == ServerDifficulty.Medium)
			{
				if (!HasFlag(UserCampaigns[campaignIndex].completedEasy, episode))
				{
					result = false;
				}
				if (HasFlag(UserCampaigns[campaignIndex].completedMedium, episode))
				{
					result = false;
				}
			}
			else if (diffclt == ServerDifficulty.Easy && HasFlag(UserCampaigns[campaignIndex].completedEasy, episode))
			{
				result = false;
			}
		}
		return result;
	}

	/// <summary>
	/// True only when the episode has all three difficulty flags. It needs a Campaigns entry with
	/// this campaign and episode, of any difficulty, otherwise it returns false.
	/// </summary>
	public bool IsCampaignEpisodeCompleted(int campaign, int episode)
	{
		if (UserCampaigns.Length == 0)
		{
			return false;
		}
		bool result = false;
		int campaignIndex = 0;
		for (int i = 0; i < UserCampaigns.Length; i++)
		{
			if (UserCampaigns[i].campaign == campaign)
			{
				campaignIndex = i;
			}
		}
		for (int j = 0; j < Campaigns.Length; j++)
		{
			if (Campaigns[j].campaign == campaign && Campaigns[j].episode == episode)
			{
				result = (HasFlag(UserCampaigns[campaignIndex].completedEasy, episode) && HasFlag(UserCampaigns[campaignIndex].completedMedium, episode) && HasFlag(UserCampaigns[campaignIndex].completedHard, episode));
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Uses the first matching UserCampaigns entry and returns false for non-positive ids, an
	/// unknown campaign or an unhandled difficulty.
	/// </summary>
	public bool IsCampaignEpisodeCompletedByDifficulty(int campaignId, int episode, ServerDifficulty difficulty)
	{
		if (campaignId <= 0 || episode <= 0 || UserCampaigns.Length == 0)
		{
			return false;
		}
		int campaignIndex = -1;
		for (int i = 0; i < UserCampaigns.Length; i++)
		{
			if (UserCampaigns[i].campaign == campaignId)
			{
				campaignIndex = i;
				break;
			}
		}
		if (campaignIndex < 0)
		{
			return false;
		}
		switch (difficulty)
		{
		case ServerDifficulty.Easy:
			return HasFlag(UserCampaigns[campaignIndex].completedEasy, episode);
		case ServerDifficulty.Medium:
			return HasFlag(UserCampaigns[campaignIndex].completedMedium, episode);
		case ServerDifficulty.Hard:
			return HasFlag(UserCampaigns[campaignIndex].completedHard, episode);
		default:
			return false;
		}
	}

	/// <summary>
	/// Sets the flag locally only, with no server call; difficulties other than the three listed
	/// leave the flags unchanged.
	/// </summary>
	public void SetCampaignEpisodeCompleted(int campaign, int episode, ServerDifficulty diff)
	{
		if (UserCampaigns.Length == 0)
		{
			return;
		}
		int campaignIndex = 0;
		for (int i = 0; i < UserCampaigns.Length; i++)
		{
			if (UserCampaigns[i].campaign == campaign)
			{
				campaignIndex = i;
			}
		}
		if (diff == ServerDifficulty.Easy)
		{
			UserCampaigns[campaignIndex].completedEasy = AddFlag(UserCampaigns[campaignIndex].completedEasy, episode);
		}
		else if (diff == ServerDifficulty.Medium)
		{
			UserCampaigns[campaignIndex].completedMedium = AddFlag(UserCampaigns[campaignIndex].completedMedium, episode);
		}
		else if (diff == ServerDifficulty.Hard)
		{
			UserCampaigns[campaignIndex].completedHard = AddFlag(UserCampaigns[campaignIndex].completedHard, episode);
		}
	}

	public List<Campaign> SingleCampaign(int campaign)
	{
		List<Campaign> list = new List<Campaign>();
		if (Campaigns != null && Campaigns.Length > 0)
		{
			foreach (Campaign campaign2 in Campaigns)
			{
				if (campaign2.campaign == campaign)
				{
					list.Add(campaign2);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// A running episode number across campaigns: each earlier campaign adds its entry count minus
	/// one, then this episode is added. With campaigns 1 and 2 having 6 and 5 entries, campaign 3
	/// episode 2 gives 5 + 4 + 2 = 11.
	/// </summary>
	public int GetCampaignNumber(Campaign cmp)
	{
		int number = 0;
		for (int i = 1; i < cmp.campaign; i++)
		{
			number += SingleCampaign(i).Count() - 1;
		}
		number += cmp.episode;
		return number;
	}

	/// <summary>
	/// Returns the campaign of the first entry that opens this zone, or 0 when none does or
	/// Campaigns is null.
	/// </summary>
	public int GetCampaignIdByZoneId(int zoneId)
	{
		if (Campaigns == null)
		{
			return 0;
		}
		List<Campaign> list = new List<Campaign>(Campaigns);
		Campaign found = list.Find((Campaign campaign) => campaign.zoneOpen == zoneId);
		return (found != null) ? found.campaign : 0;
	}

	/// <summary>
	/// Counts the Campaigns entries with this id, whatever their difficulty, and subtracts one; 6
	/// entries give 5.
	/// </summary>
	public int CampaignEpisodes(int campaign)
	{
		int count = 0;
		foreach (Campaign campaign2 in Campaigns)
		{
			if (campaign2.campaign == campaign)
			{
				count++;
			}
		}
		return count - 1;
	}

	public int CompletedEpisodes(int campaign, ServerDifficulty diff)
	{
		int completed = 0;
		foreach (UserCampaign userCampaign in UserCampaigns)
		{
			if (userCampaign.campaign != campaign)
			{
				continue;
			}
			int completedFlags = 0;
			switch (diff)
			{
			case ServerDifficulty.Easy:
				completedFlags = userCampaign.completedEasy;
				break;
			case ServerDifficulty.Medium:
				completedFlags = userCampaign.completedMedium;
				break;
			case ServerDifficulty.Hard:
				completedFlags = userCampaign.completedHard;
				break;
			}
			// Only flags 1 to CampaignEpisodes are counted, so the episode-0 campaign entry is
			// never included.
			for (int j = 1; j <= CampaignEpisodes(campaign); j++)
			{
				if (HasFlag(completedFlags, j))
				{
					completed++;
				}
			}
		}
		return completed;
	}

	public Campaign EpisodeGet(int campaign, int episode, ServerDifficulty diff)
	{
		foreach (Campaign campaign2 in Campaigns)
		{
			if (campaign2.campaign == campaign && campaign2.episode == episode && campaign2.difficulty == diff)
			{
				return campaign2;
			}
		}
		return null;
	}

	/// <summary>
	/// Compares the summed hangar power with the target power, using a tolerance of 10% rounded
	/// down. For a target of 1000, 850 gives Hard, 900 to 1100 gives Medium and 1150 gives Easy.
	/// </summary>
	public ServerDifficulty GetMissionDiffiuculty(int configUnitPower)
	{
		HangarUnit[] hangar = GetHangar();
		int hangarPower = 0;
		foreach (HangarUnit hangarUnit in hangar)
		{
			hangarPower += hangarUnit.power;
		}
		int targetPower = configUnitPower;
		int tolerance = (int)(targetPower / 100f * 10f);
		if (hangarPower >= targetPower - tolerance && hangarPower <= targetPower + tolerance)
		{
			return ServerDifficulty.Medium;
		}
		return (hangarPower < targetPower - tolerance) ? ServerDifficulty.Hard : ServerDifficulty.Easy;
	}

	public Crew GetDefaultCrewByID(int id)
	{
		for (int i = 0; i < crews.Count; i++)
		{
			if (crews[i].id == id)
			{
				return crews[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Refreshes levelProgress on the crew it finds before returning it.
	/// </summary>
	public UserCrew GetUserCrew(int id)
	{
		for (int i = 0; i < userCrews.Count; i++)
		{
			if (userCrews[i].id == id)
			{
				userCrews[i].levelProgress = GetCrewLevelProgress(userCrews[i]);
				return userCrews[i];
			}
		}
		return null;
	}

	public void AddCrew(HangarUnit tank, UserCrew crew)
	{
		if (tank == null || crew == null)
		{
			return;
		}
		// The crew is only placed in the tank once the server accepts; errors go to ShowError.
		SendPost("AddSFriend", "{\"t\":" + tank.id + ",\"f\":" + crew.id + "}", delegate
		{
			onAddCrew(tank, crew);
		}, ShowError);
	}

	private void onAddCrew(HangarUnit tank, UserCrew crew)
	{
		AssignCrewInTank(tank, crew);
		ActionScreen.Hide();
	}

	/// <summary>
	/// Takes the crew out of any unit that holds the same instance, so one crew sits in at most one
	/// tank. Each affected unit is notified, then the hangar as a whole.
	/// </summary>
	public void AssignCrewInTank(HangarUnit tank, UserCrew crew)
	{
        foreach (HangarUnit item in Units)
        {
            if (item.crew == crew)
            {
                item.crew = null;
                item.Changed();
            }
        }

    	tank.crew = crew;
		tank.Changed();
		HangarChanged();
	}

	/// <summary>
	/// tank.crew must be set, because its id goes into the request.
	/// </summary>
	public void RemoveCrew(HangarUnit tank)
	{
		SendPost("RemFriend", "{\"t\":" + tank.id + ",\"f\":" + tank.crew.id + "}", delegate
		{
			onRemoveCrew(tank);
		}, ShowError);
	}

	public void onRemoveCrew(HangarUnit tank)
	{
		tank.crew = null;
		tank.Changed();
		HangarChanged();
		ActionScreen.Hide();
	}

	/// <summary>
	/// Adds up the experience of every CrewLevels entry at or below the crew's level. The loop
	/// leaves out the last entry.
	/// </summary>
	public float GetTotalCrewExperienceByLevel(UserCrew crew)
	{
		int experience = 0;
		for (int i = 0; i < CrewLevels.Length - 1; i++)
		{
			if (CrewLevels[i].level <= crew.level)
			{
				experience += CrewLevels[i].experience;
			}
		}
		return experience;
	}

	/// <summary>
	/// Divides the crew's experience by the experience of the next level entry. With level 2 at
	/// index 1, 150 experience and 300 at index 2 this gives 0.5. The loop stops one short, so i +
	/// 1 stays in range; an unmatched level gives 0.
	/// </summary>
	public float GetCrewLevelProgress(UserCrew crew)
	{
		for (int i = 0; i < CrewLevels.Length - 1; i++)
		{
			if (crew.level == CrewLevels[i].level)
			{
				return (float)crew.experience / (float)CrewLevels[i + 1].experience;
			}
		}
		return 0f;
	}

	public Crew GetCrew(UserCrew userCrew)
	{
		foreach (Crew crew in crews)
		{
			if (crew.id == userCrew.crewId)
			{
				return crew;
			}
		}
		return null;
	}

	/// <summary>
	/// Renaming to the current name returns without invoking onResult. The success path passes null
	/// to onResult and the failure path passes the error string.
	/// </summary>
	public void RenameTank(HangarUnit tank, string newname, Action<string> onResult = null)
	{
		Action<string> callbackWrap = delegate(string messageKey)
		{
			if (onResult != null)
			{
				onResult(messageKey);
			}
		};
		if (tank.name == newname)
		{
			return;
		}
		SendPost("RenameTank", "{\"t\":" + tank.id + ",\"s\":\"" + EscapeJsonString(newname) + "\"}", delegate
		{
			// This check runs before TankJustRenamed, so it sees the tank as it was before this
			// rename; only then is the configured gold cost taken.
			if (tank.IsRenamed())
			{
				CurrentUser.gold -= (int)Settings.Get<JSONObject>(Def.TankRenameCost).n;
				MoneyChanged();
			}
			tank.TankJustRenamed(newname);
			tank.Changed();
			callbackWrap(null);
		}, callbackWrap);
	}

	private static string EscapeJsonString(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			return value;
		}
		StringBuilder sb = new StringBuilder(value.Length + 8);
		foreach (char c in value)
		{
			switch (c)
			{
			case '"':
				sb.Append("\\\"");
				break;
			case '\\':
				sb.Append("\\\\");
				break;
			default:
				if (c < ' ')
				{
					sb.Append("\\u").Append(((int)c).ToString("x4"));
				}
				else
				{
					sb.Append(c);
				}
				break;
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// Returns the cached Slots, building them on first use; it returns null while Units is null.
	/// ReplaceUserUnit clears the cache so that it is rebuilt.
	/// </summary>
	public List<HangarSlot> GetHangarSlots()
	{
		if (Slots != null)
		{
			return Slots;
		}
		if (Units == null)
		{
			return null;
		}
		getSlots();
		return Slots;
	}

	public HangarUnit[] GetHangar()
	{
		return (Units != null) ? Units.ToArray() : null;
	}

	/// <summary>
	/// Builds one slot per CurrentUser.slots. The first Units.Count slots hold the tanks in list
	/// order and the rest are empty and unlocked.
	/// </summary>
	private void getSlots()
	{
		if (Slots != null)
		{
			return;
		}
		int slots = CurrentUser.slots;
		List<HangarSlot> list = new List<HangarSlot>();
		for (int i = 0; i < slots; i++)
		{
			HangarSlot hangarSlot = new HangarSlot();
			if (i < Units.Count)
			{
				hangarSlot.tank = Units[i];
			}
			else if (i >= Units.Count && i < CurrentUser.slots)
			{
				hangarSlot.locked = false;
			}
			else
			{
				SlotPrice slotPrice = GetSlotPrice(slots);
				hangarSlot.locked = true;
				hangarSlot.costMoney = slotPrice.money;
				hangarSlot.costGold = slotPrice.gold;
			}
			list.Add(hangarSlot);
		}
		Slots = list;
	}

	/// <summary>
	/// Builds Slots first because it changes them in place. When locked is set, a priced locked
	/// slot is appended, unless num is past SlotsInit + SPArr.Length - 2. Otherwise slot num is
	/// unlocked, or it takes hu when hu is given.
	/// </summary>
	public void ChangeSlot(int num, bool locked, HangarUnit hu = null)
	{
		getSlots();
		if (locked)
		{
			if (num > SlotsInit + SPArr.Length - 2)
			{
				return;
			}
			HangarSlot hangarSlot = new HangarSlot();
			SlotPrice slotPrice = GetSlotPrice(num);
			hangarSlot.locked = true;
			hangarSlot.costMoney = slotPrice.money;
			hangarSlot.costGold = slotPrice.gold;
			Slots.Add(hangarSlot);
		}
		else if (hu == null)
		{
			Slots[num].locked = false;
		}
		else
		{
			Slots[num].tank = hu;
		}
	}

	/// <summary>
	/// Copies a server UserUnit into a HangarUnit and resolves the unit definition, both shell
	/// types and the crew by id.
	/// </summary>
	public HangarUnit UnitConvert(UserUnit uu)
	{
		HangarUnit hangarUnit = new HangarUnit();
		hangarUnit.id = uu.id;
		hangarUnit.unit = GetDefaultUnit(uu.unit);
		hangarUnit.HP = uu.HP;
		hangarUnit.shell_num = uu.shell_num;
		hangarUnit.shell_type = GetShellShop(uu.shell_type);
		hangarUnit.extra_shell_num = uu.extra_shell_num;
		hangarUnit.extra_shell_type = GetShellShop(uu.extra_shell_type);
		hangarUnit.crewAutoHeal = uu.autoRepair;
		hangarUnit.autoReload = uu.autoReload;
		hangarUnit.crew = GetUserCrew(uu.crew);
		hangarUnit.upgradesAll = uu.upgradesAll;
		hangarUnit.upgradesSet = uu.upgradesSet;
		hangarUnit.name = uu.name;
		hangarUnit.mask = uu.mask;
		hangarUnit.zone = uu.zone;
		hangarUnit.power = uu.power;
		hangarUnit.sharingClanUnit = uu.sharingClanUnit;
		hangarUnit.sharingData = uu.sharingData;
		hangarUnit.sharingTime = uu.sharingTime;
		hangarUnit.sharingUser = uu.sharingUser;
		hangarUnit.setUpgrades = uu.setUpgrades;
		hangarUnit.user = uu.user;
		return hangarUnit;
	}

	public HangarUnit ReplaceUserUnit(UserUnit userUnit)
	{
		int index = Units.FindIndex((HangarUnit unit) => unit.id == userUnit.id);
		if (index == -1)
		{
			return null;
		}
		Units[index] = UnitConvert(userUnit);
		Slots = null;
		return Units[index];
	}

	/// <summary>
	/// The last matching shop tank wins; with no match a new empty DefaultUnit comes back instead
	/// of null.
	/// </summary>
	public DefaultUnit GetDefaultUnit(int id)
	{
		DefaultUnit defaultUnit = new DefaultUnit();
		for (int i = 0; i < shopTanks.Length; i++)
		{
			if (shopTanks[i].id == id)
			{
				defaultUnit = shopTanks[i];
			}
		}
		return defaultUnit;
	}

	/// <summary>
	/// Returns the first price entry whose num equals id, or null.
	/// </summary>
	public SlotPrice GetSlotPrice(int id)
	{
		SlotPrice result = null;
		for (int i = 0; i < SPArr.Length; i++)
		{
			if (SPArr[i].num == id)
			{
				result = SPArr[i];
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Prices come from the shop definition, adjusted by any user action for this tank. Checks run
	/// in order: resources, free slot, level. Each failure passes a message key to callback, and a
	/// lack of resources first shows a dialog offering the gold screen.
	/// </summary>
	public void BuyTank(DefaultUnit tank, Action onStartBuy = null, Action<string> callback = null)
	{
		Action<string> callbackWrap = delegate(string messageKey)
		{
			if (callback != null)
			{
				callback(messageKey);
			}
		};
		DefaultUnit def = GetDefaultUnit(tank.id);
		UserAction userAction = GetUserActionByItem(ItemType.Tank, def.id, def.gold > 0f);
		float moneyPrice = ((userAction != null) ? userAction.GetPrice(def.money) : def.money);
		float goldPrice = ((userAction != null) ? userAction.GetPrice(def.gold) : def.gold);
		if ((float)CurrentUser.GetMoney() < moneyPrice || CurrentUser.gold < goldPrice)
		{
			string description = string.Format(Localization.Get("ERRINSUFFICIENTRESOURCES_PARAM"), PreparePriceDataStringParameters((int)goldPrice, (int)moneyPrice));
			string title = Localization.Get("ACTION");
			// The gold-screen handler is created once and kept in bng for later dialogs.
			if (bng == null)
			{
				bng = delegate
				{
					MainScreen.instance.ShowGold();
				};
			}
			DialogScreen.Show(description, title, bng, delegate
			{
				callbackWrap("ERRINSUFFICIENTRESOURCES");
			}, Localization.Get("YES"), Localization.Get("NO"));
		}
		else if (CurrentUser.slots <= Units.Count)
		{
			callbackWrap("ERRSLOTEXIST");
		}
		else if (CurrentUser.level < def.min_level)
		{
			callbackWrap("ERRLEVEL");
		}
		else
		{
			if (onStartBuy != null)
			{
				onStartBuy();
			}
			SendPost("BuyUnit", string.Concat("{\"u\":", tank.id, "}"), delegate(JSONObject j, string s)
			{
				OnBuyTank(j, userAction);
				callbackWrap(null);
			}, delegate(string s)
			{
				callbackWrap(s);
			});
			// Analytics are recorded as soon as the request is sent, before the server replies.
			AnaliticsManager.BuyTank(tank.premium, tank.name, instance.CurrentUser.level);
			iOSGCManager.BuyTank(tank);
		}
	}

	/// <summary>
	/// Adds the first unit in the reply to Units and settles the cost locally. It spends the full
	/// list price and then adds back a.GetDiscount of that price, in money and gold. Finally it
	/// puts the new unit into the slot at its index.
	/// </summary>
	private void OnBuyTank(JSONObject json, UserAction a)
	{
		JSONObject output = new JSONObject(json.GetField("o").str.Replace("'", "\""), false);
		JSONObject unit = output.list[0];
		string name = (!unit.HasField("name")) ? string.Empty : unit.GetField("name").str;
		Units.Add(UnitConvert(new UserUnit(Convert.ToInt32(unit.GetField("i").n), Convert.ToInt32(unit.GetField("t").n), Convert.ToInt32(unit.GetField("h").n), Convert.ToInt32(unit.GetField("td").n), Convert.ToInt32(unit.GetField("sn").n), Convert.ToInt32(unit.GetField("st").n), Convert.ToInt32(unit.GetField("en").n), Convert.ToInt32(unit.GetField("et").n), unit.GetField("rd").b, unit.GetField("rr").b, Convert.ToInt32(unit.GetField("up").n), Convert.ToInt32(unit.GetField("fa").n), Convert.ToInt32(unit.GetField("ba").n), Convert.ToInt32(unit.GetField("ra").n), Convert.ToInt32(unit.GetField("hx").n), Convert.ToInt32(unit.GetField("s").n), Convert.ToInt32(unit.GetField("ts").n), Convert.ToInt32(unit.GetField("am").n), Convert.ToInt32(unit.GetField("ax").n), Convert.ToInt32(unit.GetField("v").n), Convert.ToInt32(unit.GetField("g").n), Convert.ToInt32(unit.GetField("a").n), Convert.ToInt32(unit.GetField("rn").n), Convert.ToInt32(unit.GetField("pc").n), Convert.ToInt32(unit.GetField("d").n), Convert.ToInt32(unit.GetField("mask").n), name, Convert.ToInt32(unit.GetField("z").n), Convert.ToInt32(unit.GetField("p").n), Convert.ToInt32(unit.GetField("xc").n), unit.GetField("xt").n, Convert.ToInt32(unit.GetField("xu").n), Convert.ToInt32(unit.GetField("xd").n), Convert.ToInt32(unit.GetField("u").n), Convert.ToInt32(unit.GetField("su").n))));
		DefaultUnit defaultUnit = GetDefaultUnit(Units[Units.Count - 1].unit.id);
		CurrentUser.SpendMoney((int)defaultUnit.money);
		CurrentUser.gold -= defaultUnit.gold;
		CurrentUser.AddMoney((a != null) ? ((int)a.GetDiscount(defaultUnit.money)) : 0);
		CurrentUser.gold += ((a != null) ? a.GetDiscount(defaultUnit.gold) : 0f);
		MoneyChanged();
		// The new unit is last in Units, so its index is Units.Count - 1.
		ChangeSlot(Units.Count - 1, false, Units[Units.Count - 1]);
	}

	public void HangarChanged()
	{
		if (onHangarChanged != null)
		{
			onHangarChanged();
		}
	}

	public int TotalPower()
	{
		int power = 0;
		foreach (HangarUnit unit in Units)
		{
			power += unit.power;
		}
		return power;
	}

	public HangarUnit GetCrewTank(UserCrew crew)
	{
		foreach (HangarUnit unit in Units)
		{
			if (unit.crew == crew)
			{
				return unit;
			}
		}
		return null;
	}

	public int TanksNumByType(TankType type)
	{
		int count = 0;
		foreach (HangarUnit unit in Units)
		{
			if (unit.unit.type == type)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Owned units are searched first, then HiredUnits when that list exists.
	/// </summary>
	public HangarUnit GetHangarUnitByID(int ID)
	{
		foreach (HangarUnit unit in Units)
		{
			if (unit.id == ID)
			{
				return unit;
			}
		}
		if (HiredUnits != null)
		{
			return HiredUnits.FirstOrDefault((HangarUnit hangarUnit) => hangarUnit.id == ID);
		}
		return null;
	}

	/// <summary>
	/// Matches the definition name in unit.name, not the name the player gave the tank.
	/// </summary>
	public HangarUnit GetHangarUnitByName(string name)
	{
		foreach (HangarUnit unit in Units)
		{
			if (unit.unit.name.Equals(name))
			{
				return unit;
			}
		}
		return null;
	}

	public HangarUnit GetHangarUnitByDefaultID(int ID)
	{
		foreach (HangarUnit unit in Units)
		{
			if (unit.unit.id == ID)
			{
				return unit;
			}
		}
		return null;
	}
}
