/*
 * Buys VIP time with gold and checks whether VIP is active. BuySubscription works out days and
 * price locally, applying any running discount action, and returns silently when gold is short. On
 * server success it deducts gold and extends VIPsubscription, an expiry held in server-time
 * milliseconds.
 */
using System;

namespace Tanks
{
	internal class VIPService :  AbstractService
	{
	    private static VIPService instance;

	    protected VIPService()
	    {
	    }

	    public static VIPService Instance
	    {
	        get
	        {
	            return instance ?? (instance = new VIPService());
	        }
	    }

		public void BuySubscription(VIPdata data, Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
		{
			double days = 1;
			// Any other VIPdata value buys one day.
			if (data == VIPdata.GoldFor30Day) days = 30;
			else if (data == VIPdata.GoldFor7Day) days = 7;
			int[] VIPgoldSettings = Query.instance.CurrentUser.GetVIPData();
			// The VIPdata value indexes the user's VIP price table.
			int Cost = VIPgoldSettings[(int)data];
			UserAction VIPaction = Query.instance.GetUserActionByItem(ItemType.VIPSubscription, (int)days, true);
			if (VIPaction != null)
				Cost = (int)VIPaction.GetPrice(Cost);
			if (Query.instance.CurrentUser.gold < Cost) return;

			var p = new System.Collections.Generic.Dictionary<string, string> ();
      p.Add ("n", string.Empty + (int)data);
			NetworkHelper.SendReceiveData<RequestResult>
			(
				"BuySubscription",
				JsonHelper.ToJson(p),
				(result, str) =>
				{
					ProcessAction(onComplete);

					if (result != null)
					{
						double servTime = Convert.ToDouble(str);
						Query.instance.CurrentUser.gold -= Cost;
						// A subscription that has not expired is extended from its current end; an
						// expired one restarts from the server time sent with the reply. E.g. 7
						// days adds 604,800,000 ms.
						if (Query.instance.CurrentUser.VIPsubscription > servTime)
						{
							Query.instance.CurrentUser.VIPsubscription += days * 86400000;
						}
						else
						{
							Query.instance.CurrentUser.VIPsubscription = (servTime + (days * 86400000));
						}
						Query.instance.MoneyChanged();
						// The discount action is removed from userActions only when its counter is
						// above zero.
						if (VIPaction != null && VIPaction.counter > 0)
							Query.instance.userActions.Remove(VIPaction);

						ProcessAction(onGet, result);
					}
				},
				onError,
				onFail
			);
		}

		public bool HasActiveSubscription()
		{
			// Local time is converted to server time so it matches the stored expiry.
			return Query.instance.CurrentUser.VIPsubscription >= Query.LocalTimeToServer(Query.GetTimeNow());
		}
	}
}
