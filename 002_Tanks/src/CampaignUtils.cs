/*
 * Answers campaign-map questions from the zone graph and episode progress held by Query.instance.
 * These are whether a zone is still locked, whether a campaign or one mission is finished on Easy,
 * whether a linked zone is opened, and what opening a zone costs. A non-zero entry in row zoneId
 * of campaignGraph marks a linked zone, and the column loop is bounded by the number of rows.
 * GetUnlockPrice and GetRequiredZonesList both walk back through GetPreviousZone until they reach
 * a zone the current user has opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CampaignUtils : MonoBehaviour
{
	/// <summary>
	/// Starts locked and unlocks on the first linked zone that qualifies. It qualifies if column 1
	/// of this zone's row holds 1, or if every non-zero episode of the linked zone's campaign is
	/// completed on Easy. A campaign with no such episodes never unlocks, because the Count check
	/// fails before All runs.
	/// </summary>
	public static bool IsLockedByCampaignProgress(int zoneId)
	{
		int[][]	campaignGraph = Query.instance.campaignGraph;

		bool isLocked = true;
		// The bound is the number of rows, and it is used as the column range of row zoneId.
		for (int i = 0; i <= campaignGraph.GetUpperBound(0); i++)
		{
			if (campaignGraph[zoneId][i] == 0)
			{
				continue;
			}
			
			if (campaignGraph[zoneId][1] == 1)
			{
				isLocked = false;
				break;
			}
			
			int campaignId = Query.instance.GetCampaignIdByZoneId(i);
			List<Tanks.Campaign> campaignMissions = Query.instance.SingleCampaign(campaignId);
			List<Tanks.Campaign> missions = campaignMissions.FindAll(mission => mission.episode != 0);
			if (missions.Count > 0 
			    && missions.All(mission => Query.instance.IsCampaignEpisodeCompletedByDifficulty(campaignId, mission.episode, Tanks.ServerDifficulty.Easy)))
			{
				isLocked = false;
				break;
			}
		}
		return isLocked;
	}

	public static bool IsZoneCampaignFinished(int campaignId)
	{
		List<Tanks.Campaign> campaignMissions = Query.instance.SingleCampaign(campaignId);
		List<Tanks.Campaign> missions = campaignMissions.FindAll(campaign => campaign.episode != 0);
		// Episode 0 entries are left out; with none left, the campaign counts as unfinished
		// instead of passing All on an empty list.
		if (missions.Count == 0)
		{
			return false;
		}
		return missions.All(campaign => Query.instance.IsCampaignEpisodeCompletedByDifficulty(campaignId, campaign.episode, Tanks.ServerDifficulty.Easy));
	}

	public static bool IsZoneCampaignMissionFinished(int zone, int number)
	{
		bool missionComplete = Query.instance.IsCampaignEpisodeCompletedByDifficulty(zone, number, Tanks.ServerDifficulty.Easy);
		return missionComplete;
	}

	/// <summary>
	/// True as soon as any zone linked from row zoneId is opened by the current user.
	/// </summary>
	public static bool IsAvailableNext(int zoneId)
	{
		int[][] campaignGraph = Query.instance.campaignGraph;
		bool isAvailableNext = false;
		for (int i = 0; i <= campaignGraph.GetUpperBound(0); i++)
		{
			if (campaignGraph[zoneId][i] == 0)
			{
				continue;
			}
			if (Query.instance.CurrentUser.IsZoneOpened(i))
			{
				isAvailableNext = true;
				break;
			}
		}
		return isAvailableNext;
	}

	/// <summary>
	/// Returns the first column whose entry in row zoneId is exactly 1, so larger graph values
	/// never count as a predecessor; with no such column it falls back to zone 1.
	/// </summary>
	public static int GetPreviousZone(int zoneId)
	{
		int[][] campaignGraph = Query.instance.campaignGraph;
		for (int i = 0; i <= campaignGraph.GetUpperBound(0); i++)
		{
			if (campaignGraph[zoneId][i] == 1)
			{
				return i;
			}
		}
		return 1;
	}

	/// <summary>
	/// Sums forGold over the zone and each predecessor until an opened zone is reached, and the
	/// opened zone itself is not charged. Example: chain 5 → 4 → 3 with only 3 opened and forGold
	/// 30 and 20 gives 50; an already opened zone costs 0.
	/// </summary>
	public static int GetUnlockPrice(int zoneId)
	{
		Tanks.Zone zone = Query.instance.GetZone(zoneId);
		int gold = 0;
		while (!Query.instance.CurrentUser.IsZoneOpened(zoneId))
		{
			zone = Query.instance.GetZone(zoneId);
			gold += zone.forGold;
			zoneId = CampaignUtils.GetPreviousZone(zoneId);
		}
		return gold;
	}

	public static List<int> GetRequiredZonesList(int zoneId)
	{
		List<int> result = new List<int>();
		while (!Query.instance.CurrentUser.IsZoneOpened(zoneId))
		{
			result.Add(zoneId);
			zoneId = CampaignUtils.GetPreviousZone(zoneId);
		}

		// Reversed so the list runs from the zone next to the opened one out to zoneId, e.g. [4,
		// 5] for the chain 5 → 4 → 3.
		result.Reverse();
		return result;
	}
}
