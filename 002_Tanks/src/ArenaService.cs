/*
 * Singleton client for arena requests: each method sends one NetworkHelper request and handles the
 * reply in a callback. The callback runs onComplete first, then, only for a non-null reply,
 * updates the current user, the service cache or NetworkMenu, and finally calls onGet.
 * GetBattleState and GetBattleTops store their replies in the cache. ClaimBattleBestLevelReward
 * later reads the BattleRequestResult stored there, so GetBattleState must have succeeded first.
 */
using System;
using System.Collections.Generic;
using Tanks;
using Utility;

public class ArenaService : AbstractService
{
	public enum DefenceBonus
	{
		ARMOR,
		DAMAGE
	}

	private static ArenaService instance;

	/// <summary>
	/// Created lazily on first access and reused afterwards.
	/// </summary>
	public static ArenaService Instance => instance ?? (instance = new ArenaService());

	protected ArenaService()
	{
	}

	/// <summary>
	/// onComplete fires even when the reply is null, but caching and onGet happen only for real
	/// data.
	/// </summary>
	public void GetBattleState(Action onComplete = null, Action<BattleRequestResult> onGet = null, Action<RequestResult> onError = null)
	{
		NetworkHelper.SendReceiveData<BattleRequestResult>("GetBattleState", JsonHelper.EmptyParameters, delegate(BattleRequestResult receivedData, string serverTime)
		{
			if (onComplete != null)
			{
				onComplete();
			}
			if (receivedData != null)
			{
				AddCache(typeof(BattleRequestResult), receivedData);
				ProcessAction(onGet, receivedData);
			}
		}, onError);
	}

	/// <summary>
	/// Armour is paid with money and damage with gold. A short balance is reported through onError
	/// without contacting the server.
	/// </summary>
	public void BuyBonus(DefenceBonus bonus, BattleRequestResult battleData, Action onComplete = null, Action onGet = null, Action<RequestResult> onError = null)
	{
		User currentUser = Query.instance.CurrentUser;
		if (bonus == DefenceBonus.ARMOR && currentUser.GetMoney() < (int)Settings.Get<JSONObject>(Def.ArenaDefenceBonusPrice).n)
		{
			if (onError != null)
			{
				onError(new RequestResult
				{
					ErrorKey = "ERRMONEY"
				});
			}
			return;
		}
		if (bonus == DefenceBonus.DAMAGE && currentUser.gold < (int)Settings.Get<JSONObject>(Def.ArenaAttackBonusPrice).n)
		{
			if (onError != null)
			{
				onError(new RequestResult
				{
					ErrorKey = "ERRGOLD"
				});
			}
			return;
		}
		Dictionary<string, object> data = new Dictionary<string, object>
		{
			{
				"t",
				string.Empty + (int)bonus
			}
		};
		NetworkHelper.SendReceiveData<RequestResult>("BuyArenaBonus", JsonHelper.ToJson(data), delegate(RequestResult receivedData, string serverTime)
		{
			ProcessAction(onComplete);
			if (receivedData != null)
			{
				// Expiry is server time (milliseconds) plus the configured duration in hours: with
				// server time 1000 and duration 24, the bonus expires at 1000 + 86400000.
				double num = Convert.ToDouble(serverTime);
				if (bonus == DefenceBonus.ARMOR)
				{
					// The price is deducted locally only after the server accepts the purchase,
					// mirroring the check made before sending.
					Query.instance.CurrentUser.AddMoney(-(int)Settings.Get<JSONObject>(Def.ArenaDefenceBonusPrice).n);
					battleData.defenseBonusExpirationTime = num + TimeSpan.FromHours((int)Settings.Get<JSONObject>(Def.ArenaBonusDuration).n).TotalMilliseconds;
				}
				if (bonus == DefenceBonus.DAMAGE)
				{
					Query.instance.CurrentUser.AddGoldWithoutLimits(-(int)Settings.Get<JSONObject>(Def.ArenaAttackBonusPrice).n);
					battleData.attackBonusExpirationTime = num + TimeSpan.FromHours((int)Settings.Get<JSONObject>(Def.ArenaBonusDuration).n).TotalMilliseconds;
				}
				ProcessAction(onGet);
			}
		}, onError);
	}

	/// <summary>
	/// Applies every configured daily bonus to the user. battleConfig may be null, in which case
	/// nothing is added.
	/// </summary>
	public void ClaimBattleReward(Battle battleConfig, Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null)
	{
		NetworkHelper.SendReceiveData<RequestResult>("ClaimBattleReward", JsonHelper.EmptyParameters, delegate(RequestResult receivedData, string serverTime)
		{
			ProcessAction(onComplete);
			if (receivedData != null)
			{
				User currentUser = Query.instance.CurrentUser;
				int goldReward = 0;
				if (battleConfig != null && battleConfig.dailyRewards != null)
				{
					Bonus[] dailyRewards = battleConfig.dailyRewards;
					foreach (Bonus bonus in dailyRewards)
					{
						currentUser.AddBonus(bonus);
						if (bonus.type == BonusType.Gold)
						{
							// With several gold bonuses, only the last one's amount is reported to
							// analytics, and only if it is above zero.
							goldReward = bonus.num;
						}
					}
				}
				if (goldReward > 0)
				{
					AnaliticsManager.ArenaDailyReward(goldReward, currentUser.Tier);
				}
				// Stamps the claim with local milliseconds converted to server time.
				currentUser.battleDailyRewardTime = Query.LocalTimeToServer(TimeUtility.GetMs());
				Query.instance.MoneyChanged();
				ProcessAction(onGet, receivedData);
			}
		}, onError);
	}

	public void ClaimBattleBestLevelReward(Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null)
	{
		NetworkHelper.SendReceiveData<RequestResult>("ClaimBattleBestLvLReward", JsonHelper.EmptyParameters, delegate(RequestResult receivedData, string serverTime)
		{
			ProcessAction(onComplete);
			if (receivedData != null)
			{
				User currentUser = Query.instance.CurrentUser;
				// The double reward is truncated to int for both analytics and the gold credit. It
				// is then cleared on the user and in the cached state so it cannot be shown again.
				AnaliticsManager.ArenaPlaceReward((int)currentUser.battleBestReward, currentUser.Tier);
				currentUser.AddGoldWithoutLimits((int)currentUser.battleBestReward);
				currentUser.battleBestReward = 0.0;
				BattleRequestResult cache = GetCache<BattleRequestResult>();
				cache.bestLvlReward = 0.0;
				Query.instance.MoneyChanged();
				ProcessAction(onGet, receivedData);
			}
		}, onError);
	}

	/// <summary>
	/// No balance check happens here: gold is reduced by the configured cost after the server
	/// replies. The attempt counter is reset to zero.
	/// </summary>
	public void BuyBattleAttempts(Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null)
	{
		NetworkHelper.SendReceiveData<RequestResult>("BuyBattleAttempts", JsonHelper.EmptyParameters, delegate(RequestResult receivedData, string text)
		{
			ProcessAction(onComplete);
			if (receivedData != null)
			{
				User currentUser = Query.instance.CurrentUser;
				currentUser.battlesLastTime = Query.LocalTimeToServer(TimeUtility.GetMs());
				currentUser.battlesCount = 0;
				int num = (int)Settings.Get<JSONObject>(Def.BattleAttemptsCost).n;
				currentUser.gold -= num;
				AnaliticsManager.ArenaBuyBattles(num, currentUser.Tier);
				Query.instance.MoneyChanged();
				ProcessAction(onGet, receivedData);
			}
		}, onError);
	}

	public void AddBattleDefence(int[] squadParameters, int power, Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null)
	{
		// Power is sent as a number under "q". ScanForBattleOpponents instead sends it as a string
		// under "r".
		Dictionary<string, object> data = new Dictionary<string, object>
		{
			{
				"a",
				squadParameters
			},
			{
				"q",
				power
			}
		};
		NetworkHelper.SendReceiveData<RequestResult>("AddBattleDefence", JsonHelper.ToJson(data), delegate(RequestResult receivedData, string serverTime)
		{
			ProcessAction(onComplete);
			if (receivedData != null)
			{
				ProcessAction(onGet, receivedData);
			}
		}, onError);
	}

	public void GetBattleTops(Action onComplete = null, Action<TopRequestResult> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
	{
		// This request also passes onFail, and the reply is cached for later GetCache reads.
		NetworkHelper.SendReceiveData<TopRequestResult>("GetBattleTops", JsonHelper.EmptyParameters, delegate(TopRequestResult receivedData, string serverTime)
		{
			ProcessAction(onComplete);
			if (receivedData != null)
			{
				AddCache(typeof(TopRequestResult), receivedData);
				ProcessAction(onGet, receivedData);
			}
		}, onError, onFail);
	}

	public void ListBattleLogs(Action onComplete = null, Action<UserBattleLog[]> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
	{
		// Parameters are a literal "{}" rather than JsonHelper.EmptyParameters. The logs are
		// passed straight to onGet and not cached.
		NetworkHelper.SendReceiveData("GetUserLogs", "{}", delegate(UserBattleLog[] receivedData, string str)
		{
			if (onComplete != null)
			{
				onComplete();
			}
			if (receivedData != null && onGet != null)
			{
				onGet(receivedData);
			}
		}, onError, onFail);
	}

	public void ScanForBattleOpponents(int squadPower, int[] squad, Action onComplete = null, Action<UserBattleInfo> onGet = null, Action<RequestResult> onError = null)
	{
		Dictionary<string, object> data = new Dictionary<string, object>
		{
			{
				"r",
				string.Empty + squadPower
			},
			{
				"a",
				squad
			}
		};
		NetworkHelper.SendReceiveData<RequestResult>("ScanForBattleOpponents", JsonHelper.ToJson(data), delegate(RequestResult recievedData, string serverTime)
		{
			ProcessAction(onComplete);
			if (recievedData != null)
			{
				// The reply goes to NetworkMenu first, and the players are then read from
				// NetworkMenu.receivedRoom, so this order must be kept.
				NetworkMenu.instance.OnGameReceive(recievedData);
				foreach (UserBattleInfo player in NetworkMenu.receivedRoom.players)
				{
					// The first player whose id differs from the current user's counts as the
					// opponent. If there is none, onGet never fires.
					if (player.userProfile.id != Query.instance.CurrentUser.id)
					{
						// Stats entries 3 and 4 of the opponent become the user's rating change
						// for a win and for a loss.
						Query.instance.CurrentUser.ratingDeltaWin = player.userProfile.stats[3];
						Query.instance.CurrentUser.ratingDeltaLose = player.userProfile.stats[4];
						ProcessAction(onGet, player);
						break;
					}
				}
			}
		}, onError);
	}
}
