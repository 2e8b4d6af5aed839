/*
 * Shows the player's arena rank: sector number, shield and rank icons, current bracket or
 * percentage, and the daily rewards for that sector. Show builds the popup and fills it through
 * SetData inside Init. The static places table maps a sector number to icon sprite suffixes and is
 * also exposed through GetShieldIcon and GetRankIcon for use elsewhere.
 */
using Tanks;
using UnityEngine;

public class ArenaInfoPopup : UIMenu
{
	public UILabel placeLabel;

	public UILabel topPlaceLabel;

	public UILabel currentBracketLabel;

	public UIGrid rewardGrid;

	public UISprite rankIcon;

	public UISprite rankBack;

	public GameObject rewardPrefab;

	/// <summary>
	/// Indexed directly by sector. Value1 is the rank sprite number and Value2 is the shield
	/// background number. For example, sector 5 gives (9, 2), so the sprites are "rank9" and
	/// "back2". Entries 0 and 16 are both (0, 0). A sector below 0 or above 16 throws
	/// IndexOutOfRangeException.
	/// </summary>
	public static readonly DataHolder<int, int>[] places = new DataHolder<int, int>[17]
	{
		new DataHolder<int, int>(0, 0),
		new DataHolder<int, int>(10, 3),
		new DataHolder<int, int>(10, 2),
		new DataHolder<int, int>(10, 1),
		new DataHolder<int, int>(9, 3),
		new DataHolder<int, int>(9, 2),
		new DataHolder<int, int>(9, 1),
		new DataHolder<int, int>(8, 3),
		new DataHolder<int, int>(8, 2),
		new DataHolder<int, int>(8, 1),
		new DataHolder<int, int>(8, 0),
		new DataHolder<int, int>(7, 3),
		new DataHolder<int, int>(7, 2),
		new DataHolder<int, int>(7, 1),
		new DataHolder<int, int>(7, 0),
		new DataHolder<int, int>(6, 3),
		new DataHolder<int, int>(0, 0)
	};

	public static UIMenu Show(BattleRequestResult brr)
	{
		GameObject popupObject = Create<UIRoot, ArenaInfoPopup>("GUI/popups/arena/ArenaInfoPopup", Vector4.zero, true);
		ArenaInfoPopup instance = popupObject.GetComponent<ArenaInfoPopup>();
		instance.Init(delegate
		{
			instance.SetData(brr);
		});
		return instance;
	}

	public void SetData(BattleRequestResult brr)
	{
		placeLabel.text = brr.sector.ToString();
		rankBack.spriteName = GetShieldIcon(brr.sector);
		rankIcon.spriteName = GetRankIcon(brr.sector);
		Battle rankInfoBySector = Query.instance.GetRankInfoBySector(brr.sector);
		// A non-zero percentage means the sector is shown as a share of all players. Otherwise it
		// is shown as a from–to place range.
		if (rankInfoBySector.percentage != 0)
		{
			currentBracketLabel.text = string.Format(Localization.Get("ratingInfo.currentPercentage"), Query.instance.GetTotalPercentage(brr.sector));
		}
		else
		{
			currentBracketLabel.text = string.Format(Localization.Get("ratingInfo.currentBracket"), rankInfoBySector.fromPlace, rankInfoBySector.toPlace);
		}
		// With no daily rewards the method returns before the grid is repositioned, and the grid
		// stays empty.
		if (rankInfoBySector.dailyRewards == null)
		{
			return;
		}
		foreach (Bonus dailyReward in rankInfoBySector.dailyRewards)
		{
			// One ItemRenderer is created per reward. The grid is repositioned only once, after
			// all of them are added.
			GameObject rewardObject = NGUITools.AddChild(rewardGrid.gameObject, rewardPrefab);
			ItemRenderer itemRenderer = rewardObject.GetComponent<ItemRenderer>();
			itemRenderer.SetData(dailyReward.type, dailyReward.item, dailyReward.num);
		}
		rewardGrid.Reposition();
	}

	public static string GetShieldIcon(int sector)
	{
		return "back" + places[sector].Value2;
	}

	public static string GetRankIcon(int sector)
	{
		return "rank" + places[sector].Value1;
	}
}
