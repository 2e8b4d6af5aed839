/*
 * Wraps two backend calls for the in-game market as a lazily created singleton. GetMarket sends a
 * slot number, caches the returned offer list and passes it to the caller. BuyItemFromMarket sends
 * an offer's slot and waits for the server's answer. It then charges the discounted price locally,
 * adds the bought tank, crew or item to the current user's collections through
 * ProcessPurchasedItems, and notifies the caller. In both calls onComplete runs on every response
 * before the result is checked, while onGet runs only when the response is not null.
 */
using System;
using System.Collections.Generic;
using Tanks;
using UnityEngine;

/// <summary>
/// Market service.
/// </summary>
public class MarketService : AbstractService
{
	/// <summary>
	/// The instance of the current service.
	/// </summary>
	private static MarketService instance = null;

	/// <summary>
	/// Constructor.
	/// </summary>
	protected MarketService()
	{
	}

	/// <summary>
	/// Gets the instance.
	/// </summary>
	public static MarketService Instance
	{
		// Created on first access, with no locking.
		get { return instance ?? (instance = new MarketService()); }
	}

	public void GetMarket(int slot,
	                                  Action onComplete = null,
	                                  Action<Result> onGet = null,
	                                  Action<RequestResult> onError = null,
	                                  Action<string> onFail = null)
	{
		Dictionary<string, string> jsonData = new Dictionary<string, string>();
		// The slot is sent as a string under the key "d"; BuyItemFromMarket uses the same key for
		// the offer's slot.
		jsonData.Add("d", string.Empty + slot);
		
		NetworkHelper.SendReceiveData<Result>("GetMarket", 
		                                                          JsonHelper.ToJson(jsonData),
		                                                          (result, str) => 
		                                                          {	
			ProcessAction(onComplete);
			if(result != null)
			{
				AddCache(typeof(Result), result);
				ProcessAction(onGet, result);
			}
		}, onError);
	}

	public void BuyItemFromMarket(UserMarket item,
	                              int discount,
	                              Action onComplete = null,
	                              Action<BuyRequestResult> onGet = null,
	                              Action<RequestResult> onError = null,
	                              Action<string> onFail = null)
	{
		Dictionary<string, string> jsonData = new Dictionary<string, string>();
		jsonData.Add("d", string.Empty + item.slot);
		
		NetworkHelper.SendReceiveData<BuyRequestResult>("BuyItemFromMarket", 
		                          JsonHelper.ToJson(jsonData),
		                          (receivedData, str) => 
		                          {	
			ProcessAction(onComplete);
			if(receivedData != null)
			{
				// The discounted money price is rounded up: money 999 with discount 15 gives 999 -
				// 149.85 = 849.15, so 850 is spent. Gold is reduced by the same formula without
				// rounding, so 20 gold at discount 15 takes 17.
				Query.instance.CurrentUser.SpendMoney( Mathf.CeilToInt( item.money - ( (float)item.money * ( (float)discount / 100f ) ) ) );
				Query.instance.CurrentUser.gold -=  item.gold - ( (float)item.gold * ( (float)discount / 100f ) );
				// Raised only after both balances have been updated.
				Query.instance.MoneyChanged ();
				// The inventory is updated before onGet, so the caller already sees the new unit,
				// crew or item.
				ProcessPurchasedItems(receivedData, item);
				ProcessAction(onGet, receivedData);
			}
		}, onError);
	}

	private void ProcessPurchasedItems(BuyRequestResult requestResult, UserMarket userMarket)
	{
		User user = Query.instance.CurrentUser;

		switch(userMarket.type)
		{
			case Tanks.MarketType.Tank:
				HangarUnit unitToAdd = Query.instance.UnitConvert (requestResult.unit);

				Query.instance.Units = Query.instance.Units ?? new List<HangarUnit> ();
				Query.instance.Units.Add (unitToAdd);

				// Selects the newly added unit, which is always the last entry of the list.
				Query.instance.ChangeSlot ( Query.instance.Units.Count - 1, false, Query.instance.Units [Query.instance.Units.Count - 1] );
				break;
			case Tanks.MarketType.Crew:
				Query.instance.userCrews = Query.instance.userCrews ?? new List<UserCrew> ();
				Query.instance.userCrews.Add (requestResult.crew);
				break;
			case Tanks.MarketType.Item: 
				ItemParameters itemParameters;
				// Items whose parameters are not found are skipped, but the purchase is still
				// passed to AnaliticsManager below.
				if (ItemService.Instance.GetItemParametersByItemId (userMarket.itemId, out itemParameters)) {
					// Shop items are added under their config param; other items are added under
					// their config id.
					if (itemParameters.type == UserItem.Type.ShopItem) {
						ItemService.Instance.AddItem (user.id, requestResult.userItemId, itemParameters.itemConfig.param, userMarket.count);
					} else {
						ItemService.Instance.AddItem (user.id, requestResult.userItemId, itemParameters.itemConfig.id, userMarket.count);
					}
				}
				break;
		}
		AnaliticsManager.BuyMarketItem (userMarket.type, userMarket.itemId, userMarket.gold, userMarket.money);
	}

	public class BuyRequestResult
	{
		public UserUnit unit;
		public UserCrew crew;
		public int userItemId;
	}

	public class Result
	{
		public List<UserMarket> items;
		public int[] reqMarket;
		public int marketAttempts;
	}
}
