/*
 * Keeps the client copy of the player's item bag in Query.instance.userItems and runs the server
 * requests that change it. Reads find items either by bag entry id or by item type id, checked
 * against Query.instance.itemSettings. GetUserItems replaces the whole bag, while the sell, use
 * and daily-reward callbacks update it locally once the server answers and then run the item's
 * on-use handlers. Handlers receive the server's response buffer and write their results into a
 * per-call dictionary, which is passed on to onGet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tanks;

public class ItemService : AbstractService
{
	public delegate bool Predicate<T1, T2>(T1 obj1, T2 obj2);

	private static ItemService instance;

	public static ItemService Instance
	{
		get
		{
			return instance ?? (instance = new ItemService());
		}
	}

	protected ItemService()
	{
	}

	public bool GetUserItemById(int id, out UserItem result)
	{
		result = null;
		Dictionary<int, UserItem> userItems = Query.instance.userItems;
		return userItems != null && userItems.TryGetValue(id, out result);
	}

	public UserItem GetUserItemByItemId(int itemId)
	{
		Dictionary<int, UserItem> source = Query.instance.userItems ?? new Dictionary<int, UserItem>();
		// A linear scan that returns the first entry of that item type, or null. When several
		// stacks share the type, dictionary order decides which one is found.
		KeyValuePair<int, UserItem> entry = source.FirstOrDefault((KeyValuePair<int, UserItem> pair) => pair.Value.itemId == itemId);
		return entry.Value;
	}

	public bool GetItemParametersByItemId(int itemId, out ItemParameters result)
	{
		result = null;
		Dictionary<int, ItemParameters> itemSettings = Query.instance.itemSettings;
		return itemSettings != null && itemSettings.TryGetValue(itemId, out result);
	}

	public int GetItemCustomIdByUserItem(UserItem userItem)
	{
		if (userItem == null)
		{
			return 0;
		}
		return GetItemCustomIdByItemId(userItem.itemId);
	}

	public int GetItemCustomIdByItemId(int itemId)
	{
		ItemParameters result;
		if (!GetItemParametersByItemId(itemId, out result))
		{
			return 0;
		}
		return result.itemConfig.customId;
	}

	/// <summary>
	/// Keeps the entries whose item settings exist and pass the filter, keyed as they are in the
	/// bag.
	/// </summary>
	public Dictionary<int, UserItem> ListUserUserItemsByType(Predicate<UserItem, ItemParameters> filter)
	{
		Dictionary<int, UserItem> filtered = new Dictionary<int, UserItem>();
		foreach (KeyValuePair<int, UserItem> item in ListUserUserItems())
		{
			UserItem bagItem;
			if (!GetUserItemById(item.Key, out bagItem))
			{
				continue;
			}
			ItemParameters itemParameters;
			if (GetItemParametersByItemId(bagItem.itemId, out itemParameters) && filter(item.Value, itemParameters))
			{
				filtered.Add(item.Key, item.Value);
			}
		}
		return filtered;
	}

	public Dictionary<int, UserItem> ListUserUserItems()
	{
		return Query.instance.userItems ?? new Dictionary<int, UserItem>();
	}

	public bool ConsumeUserItemById(int id, int amount = 1)
	{
		UserItem result;
		if (!GetUserItemById(id, out result))
		{
			return false;
		}
		result.amount -= amount;
		// An entry that drops to zero or below is removed. The result is true if stock remains or
		// the removal happened. Example: amount 3 minus 3 leaves 0, so the entry is removed and
		// true is returned.
		return result.amount > 0 || Query.instance.userItems.Remove(id);
	}

	public bool RemoveUserItemById(int id)
	{
		UserItem result;
		if (!GetUserItemById(id, out result))
		{
			return false;
		}
		return Query.instance.userItems.Remove(id);
	}

	/// <summary>
	/// Local only: there is no server call, and handlers get a null response buffer and result
	/// dictionary, so handlers that read a server reply grant nothing here.
	/// </summary>
	public void UseItemByItemId(User user, int itemId, int amount = 1)
	{
		UserItem userItemByItemId = GetUserItemByItemId(itemId);
		if (userItemByItemId != null)
		{
			ConsumeUserItemById(userItemByItemId.id, amount);
			ProcessOnUseHandlers(user, userItemByItemId.itemId, null, null);
		}
	}

	/// <summary>
	/// Creating a new entry adds it straight into Query.instance.userItems, so the bag must already
	/// be loaded.
	/// </summary>
	public bool AddItem(int userId, int id, int itemId, int amount)
	{
		ItemParameters itemParameters;
		if (!GetItemParametersByItemId(itemId, out itemParameters) || amount <= 0)
		{
			return false;
		}
		UserItem userItem;
		if (GetUserItemById(id, out userItem))
		{
			userItem.amount += amount;
		}
		else
		{
			Query.instance.userItems.Add(id, new UserItem(userId, id, itemId, amount));
		}
		return true;
	}

	/// <summary>
	/// The amount is clamped at zero and the entry is kept. The result is true even when the id is
	/// not in the bag.
	/// </summary>
	public bool RemoveItem(int userId, int id, int itemId, int amount)
	{
		ItemParameters itemParameters;
		if (!GetItemParametersByItemId(itemId, out itemParameters) || amount <= 0)
		{
			return false;
		}
		UserItem userItem;
		if (GetUserItemById(id, out userItem))
		{
			userItem.amount -= amount;
			userItem.amount = Math.Max(userItem.amount, 0);
		}
		return true;
	}

	/// <summary>
	/// Nothing is sent and no callback runs when the item has no settings.
	/// </summary>
	public void SellItem(User user, UserItem userItem, int amount, Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null)
	{
		if (!GetItemParametersByItemId(userItem.itemId, out ItemParameters itemParameters))
		{
			return;
		}
		Dictionary<string, string> requestParams = new Dictionary<string, string>();
		requestParams.Add("id", string.Empty + userItem.id);
		requestParams.Add("n", string.Empty + amount);
		NetworkHelper.SendReceiveData("SellItem", JsonHelper.ToJson(requestParams), delegate(RequestResult receivedData, string str)
		{
			// onComplete runs on every reply, even an empty one; the bag and the money change only
			// when data came back. The money credited is price times amount, e.g. price 50 with 3
			// sold gives 150.
			ProcessAction(onComplete);
			if (receivedData != null)
			{
				ConsumeUserItemById(userItem.id, amount);
				user.AddMoney(itemParameters.itemConfig.price * amount);
				AnaliticsManager.Sell(AnaliticsManager._TypeOfGoods.item, itemParameters.itemConfig.name, itemParameters.itemConfig.price);
				Query.instance.MoneyChanged();
				ProcessAction(onGet, receivedData);
			}
		}, onError);
	}

	public void UseItem(User user, UserItem userItem, Action onComplete = null, Action<ItemUseRequestResult, Dictionary<Type, object>> onGet = null, Action<RequestResult> onError = null)
	{
		if (!GetItemParametersByItemId(userItem.itemId, out ItemParameters itemParameters))
		{
			return;
		}
		Dictionary<string, string> requestParams = new Dictionary<string, string>();
		requestParams.Add("id", string.Empty + userItem.id);
		NetworkHelper.SendReceiveData("UseItem", JsonHelper.ToJson(requestParams), delegate(ItemUseRequestResult receivedData, string str)
		{
			ProcessAction(onComplete);
			if (receivedData != null)
			{
				AnaliticsManager.ItemUse(itemParameters.itemConfig.name, 1);
				ConsumeUserItemById(userItem.id);
				Dictionary<Type, object> handlerResults = new Dictionary<Type, object>();
				// Handlers read their payloads from the reply's data and store their results in
				// this dictionary, keyed by their own Type; onGet then receives the dictionary.
				ProcessOnUseHandlers(user, userItem.itemId, receivedData.data, handlerResults);
				ProcessAction(onGet, receivedData, handlerResults);
				Query.instance.ItemsBagChanged();
			}
		}, onError);
	}

	public void ClaimDailyReward(User user, int itemId, Action onComplete = null, Action<ItemUseRequestResult, Dictionary<Type, object>> onGet = null, Action<RequestResult> onError = null)
	{
		NetworkHelper.SendReceiveData("ClaimDailyReward", JsonHelper.EmptyParameters, delegate(ItemUseRequestResult receivedData, string str)
		{
			ProcessAction(onComplete);
			if (receivedData != null)
			{
				Dictionary<Type, object> handlerResults = new Dictionary<Type, object>();
				ProcessOnUseHandlers(user, itemId, receivedData.data, handlerResults);
				user.dailyRewardTime = Query.LocalTimeToServer(Utility.TimeUtility.GetMs());
				// Advances the reward index and wraps after the last reward: with 7 rewards, index
				// 6 goes back to 0. The claim time is stored in server time.
				user.dailyRewardIndex = ((user.dailyRewardIndex < Query.instance.dailyRewardSettings.rewards.Length - 1) ? (user.dailyRewardIndex + 1) : 0);
				ProcessAction(onGet, receivedData, handlerResults);
			}
		}, onError);
	}

	public void GetUserItems(User user, Action onComplete = null, Action<UserItem[]> onGet = null, Action<RequestResult> onError = null)
	{
		NetworkHelper.SendReceiveData("GetUserItems", JsonHelper.EmptyParameters, delegate(UserItem[] receivedData, string str)
		{
			ProcessAction(onComplete);
			if (receivedData != null)
			{
				Heap.refreshItemInventory = false;
				// The whole bag is replaced with the server list, keyed by entry id.
				Query.instance.userItems = new Dictionary<int, UserItem>();
				foreach (UserItem userItem in receivedData)
				{
					Query.instance.userItems.Add(userItem.id, userItem);
				}
				ProcessAction(onGet, receivedData);
			}
		}, onError);
	}

	public void ProcessOnUseHandlers(User user, int itemId, Dictionary<int, string> responseBuffer, Dictionary<Type, object> handlersResult)
	{
		if (GetItemParametersByItemId(itemId, out ItemParameters itemParameters))
		{
			foreach (IOnUseItemHandler item in itemParameters.ListOnUseHandlers())
			{
				item.Process(user, responseBuffer, handlersResult);
			}
			// Money change is signalled even when no handler altered money.
			Query.instance.MoneyChanged();
		}
	}
}
