/*
 * Drives real-money store purchases and reports them to the server. Init registers push
 * notifications and starts the Android billing wrapper once. BuyItem stores the caller's callbacks
 * in static fields, starts a purchase through AndroidPaymentManager and saves the product id under
 * "LastProduct". A purchased store result reaches BuyOffer, which posts the offer id, receipt and
 * signature to the server and, on "OK", credits gold, forwards the returned PurchaseResult and
 * clears "LastProduct". OnStoreKitInitComplete consumes a product still left under that key,
 * PurchaseForGold buys an offer with in-game gold, and GetUSDCents maps product ids to fixed
 * prices.
 */
using UnityEngine;
using System.Collections.Generic;
using Tanks;

public class PaymentManager
{
	/// <summary>
	/// Store product ids: BuyItem passes them to the billing wrapper, GetUSDCents prices them and
	/// OnTransactionComplete looks offers up by them.
	/// </summary>
	public static string GOLD_PACK_01 = "com.valnebex.zaltenix.gold_offer_01";
	public static string GOLD_PACK_02 = "com.valnebex.zaltenix.gold_offer_02";
	public static string GOLD_PACK_03 = "com.valnebex.zaltenix.gold_offer_03";
	public static string GOLD_PACK_04 = "com.valnebex.zaltenix.gold_offer_04";
	public static string GOLD_PACK_05 = "com.valnebex.zaltenix.gold_offer_05";
	public static string GOLD_PACK_06 = "com.valnebex.zaltenix.gold_offer_06";
	public static string BEGINNER = "com.valnebex.zaltenix.beginnerpack";
	public static string TIER2TANK = "com.valnebex.zaltenix.tank2tier";
	public static string VETERAN = "com.valnebex.zaltenix.veteranpack";
	public static string ELITE = "com.valnebex.zaltenix.elitepack";
	public static string GOLD_PACK_01_DISCOUNT = "com.valnebex.zaltenix.gold_offer_01_discount";
	public static string GOLD_PACK_02_DISCOUNT = "com.valnebex.zaltenix.gold_offer_02_discount";
	public static string GOLD_PACK_03_DISCOUNT = "com.valnebex.zaltenix.gold_offer_03_discount";
	public static string GOLD_PACK_04_DISCOUNT = "com.valnebex.zaltenix.gold_offer_04_discount";
	public static string GOLD_PACK_05_DISCOUNT = "com.valnebex.zaltenix.gold_offer_05_discount";
	public static string GOLD_PACK_06_DISCOUNT = "com.valnebex.zaltenix.gold_offer_06_discount";

	public static bool IsInited = false;
	/// <summary>
	/// Stops a second BuyItem while one is starting; OnStoreKitInitComplete also clears it.
	/// </summary>
	public static bool IsProcessing { get; set; }

	/// <summary>
	/// Set by the latest BuyItem call and read later by OnTransactionComplete; each new call
	/// overwrites them, including with null.
	/// </summary>
	public static System.Action<PurchaseResult> onBuyCallback;
	public static System.Action<RequestResult> onBuyFailCallback;

	/// <summary>
	/// Guards Init so push registration and billing setup run once per process.
	/// </summary>
	private static bool IsInitialized = false;

	public static void Init()
	{
		if (IsInitialized)
			return;

		Debug.Log("Push Init");
		Push.RegDeviceForPushNotifications();

		AndroidPaymentManager.init();
		IsInitialized = true;
		IsInited = true;
	}

	public static void BuyItem(string productId, System.Action onStartBuy = null, System.Action<PurchaseResult> onBuyCallback = null, System.Action<RequestResult> onBuyFailCallback = null)
	{
		// Returns without calling any callback when a purchase is already starting or the id is
		// null or empty.
		if (IsProcessing || string.IsNullOrEmpty(productId))
			return;

		IsProcessing = true;

		PaymentManager.onBuyCallback = onBuyCallback;
		PaymentManager.onBuyFailCallback = onBuyFailCallback;

		if (onStartBuy != null)
			onStartBuy();

		// Purchases go ahead only while the billing client is connected; otherwise the player sees
		// a connection message and no callback runs.
		if (AndroidInAppPurchaseManager.Client.IsConnected)
		{
			AndroidPaymentManager.onSuccess = onBuyCallback;
			AndroidPaymentManager.onError = onBuyFailCallback;
			AndroidPaymentManager.purchase(productId);

			// Saved before the result arrives so an unconsumed product can be consumed at the next
			// store init; BuyOffer deletes it once the server confirms.
			PlayerPrefs.SetString("LastProduct", productId); 
			ApplicationManager.instance.SendLogsToServer(string.Format("{0}, {1}, {2}, {3}",System.DateTime.Now,  "Track", "BuyProduct", productId), null, null, null);
		}
		else
			AndroidMessage.Create("Payment", Localization.Get("GOOGLE_CONNECTION_PROBLEM"));

		// Reset as soon as the purchase is handed to the store, so it guards only this method's
		// own run, not the whole transaction.
		IsProcessing = false;
	}

	private static void UnlockProducts(string productIdentifier)
	{
	}

	/// <summary>
	/// Logs the state to the server before acting on it.
	/// </summary>
	private static void OnTransactionComplete (IOSStoreKitResult response)
	{
		Debug.Log("OnTransactionComplete: " + response.ProductIdentifier);
		Debug.Log("OnTransactionComplete: state: " + response.State);
		ApplicationManager.instance.SendLogsToServer(string.Format("{0}, {1}, {2}, {3}",System.DateTime.Now,  "Track", "response.State", response.State), null, null, null);
		// Only Purchased leads to a server report; Restored goes to UnlockProducts, and Deferred
		// and Failed take no action beyond logging.
		switch(response.State) {
			case InAppPurchaseState.Purchased:
				BuyOffer(Query.instance.GetOfferByName(response.ProductIdentifier), response.Receipt, response.TransactionIdentifier, onBuyCallback, onBuyFailCallback);
				break;
			case InAppPurchaseState.Restored:
				UnlockProducts(response.ProductIdentifier);
				break;
			case InAppPurchaseState.Deferred:
				break;
			case InAppPurchaseState.Failed:
				Debug.Log("Transaction failed with error, code: " + response.Error.Code);
				Debug.Log("Transaction failed with error, description: " + response.Error.Description);
				break;
		}
		
		if(response.State == InAppPurchaseState.Failed) {
			if(Tanks.Heap.isDev) Debug.Log("Transaction Failed:" + "Error code: " +response.Error.Code + "\n" + "Error description:" + response.Error.Description);
		}
	}

	private static void OnRestoreComplete(IOSStoreKitRestoreResult res){
		if(res.IsSucceeded) {
			if(Tanks.Heap.isDev) Debug.Log("SuccessRestore Compleated");
		} else {
			if(Tanks.Heap.isDev) Debug.Log("Error: " + res.Error.Code + res.Error.Description);
		}
	}

	private static void HandleOnVerificationComplete (IOSStoreKitVerificationResponse response) {
		if(Tanks.Heap.isDev) Debug.Log("Verification Transaction verification status: " + response.status.ToString());
		Debug.Log("ORIGINAL JSON: " + response.originalJSON);
	}


	private static void OnStoreKitInitComplete (ISN_Result result) {
		if(result.IsSucceeded) {
			Debug.Log("StoreKit Init Succeeded Available products count: " + ISN_Singleton<IOSInAppPurchaseManager>.instance.products.Count);
			IsProcessing = false;  
			if (PlayerPrefs.HasKey("LastProduct"))
			{
				// A product id still stored under LastProduct is consumed and the key removed, so
				// each leftover id is tried once.
				AndroidPaymentManager.consume (PlayerPrefs.GetString ("LastProduct"));
				ApplicationManager.instance.SendLogsToServer(string.Format("{0}, {1}, {2}, {3}", System.DateTime.Now, "Track", "TryConsumeOffer", PlayerPrefs.GetString("LastProduct")), null, null, null);
				PlayerPrefs.DeleteKey("LastProduct"); 
			}
		} else {
			if(Tanks.Heap.isDev) Debug.Log("StoreKit Init Failed:" + "Error code: " +result.Error.Code + "\n" + "Error description:" + result.Error.Description);
		}
	}

	public static int GetUSDCents(string productID)
	{
		// Ids that match no group, like the 01 packs and TIER2TANK, price at 99 cents. Each check
		// is a separate if, so the last match wins, and no id falls in two groups;
		// GOLD_PACK_04_DISCOUNT returns 2799.
		int res = 99;
		if (productID == PaymentManager.GOLD_PACK_01 ||
		    productID == PaymentManager.GOLD_PACK_01_DISCOUNT ||
		    productID == PaymentManager.TIER2TANK)
			res = 99;
		if (productID == PaymentManager.GOLD_PACK_02 ||
		    productID == PaymentManager.GOLD_PACK_02_DISCOUNT)
			res = 399;
		if (productID == PaymentManager.BEGINNER)
			res = 499;
		if (productID == PaymentManager.GOLD_PACK_03 ||
		    productID == PaymentManager.GOLD_PACK_03_DISCOUNT)
			res = 1099;
		if (productID == PaymentManager.GOLD_PACK_04 ||
		    productID == PaymentManager.GOLD_PACK_04_DISCOUNT)
			res = 2799;
		if (productID == PaymentManager.GOLD_PACK_05 ||
		    productID == PaymentManager.GOLD_PACK_05_DISCOUNT)
			res = 5499;
		if (productID == PaymentManager.GOLD_PACK_06 ||
		    productID == PaymentManager.GOLD_PACK_06_DISCOUNT)
			res = 9999;
		return res;
	}

	public static void PurchaseForGold(string ident, System.Action onComplete = null, System.Action<PurchaseResult> onPurchase = null, System.Action<RequestResult> onError = null)
	{
	  var p1 = new System.Collections.Generic.Dictionary<string, string>();
	  // The offer name is sent under "nm".
	  p1.Add("nm", ident);
		NetworkHelper.SendReceiveData<PurchaseResult>(
		"PurchaseForGold",
		JsonHelper.ToJson(p1),
		(PurchaseResult receivedData, string str) =>
		{
			UserAction offer = Query.instance.GetUserActionByName(ident);

			if (onComplete != null)
				onComplete();
			// onPurchase gets the server's PurchaseResult only for a non-null reply; onComplete
			// runs either way.
			if (receivedData != null)
			{
				if (onPurchase != null)
				{
					onPurchase(receivedData);
				}
			}
		},
		onError);
	}

	/// <summary>
	/// Reply of PurchaseForGold, and also the Data payload of a confirmed Purchase.
	/// </summary>
	public class PurchaseResult
	{
		public List<int> ids = new List<int>();
		public UserUnit tank;
		public List<UserCrew> crew;
	}

	public static void BuyOffer(Tanks.Offer item, string receipt, string signature, System.Action<PurchaseResult> onSuccess, System.Action<RequestResult> onError)
	{
		string currency = "USD";
		string localPrice = string.Empty; 
		ApplicationManager.instance.SendLogsToServer (string.Format("{0}, {1}, {2}, {3}", System.DateTime.Now, "Track", "BuyOffer", item != null ? item.name : null), null, null, null);
		// An unmatched product id leaves item null: the error callback gets ErrorKey "ERROFFER"
		// and nothing is sent to the server, though the log call above already ran.
		if (item == null) {
			Debug.LogException (new System.Exception ("Offer not found in the shop/receipt: " + receipt));
			if (onError != null)
				onError(new RequestResult() { ErrorKey = "ERROFFER" });
			return;
		}
		// Always false here, so "b" is always sent as the string "False".
		bool isGold = false; // Тип предложния

		// Сообщить серверу
		System.Collections.Generic.Dictionary<string, string> p = new
			System.Collections.Generic.Dictionary<string, string>();
		p.Add ("n", item.id.ToString ());
		p.Add ("b", isGold.ToString ());
		// The receipt goes under "s" and the signature argument under "lc"; OnTransactionComplete
		// passes the transaction identifier as the signature.
		p.Add ("s", receipt);
		p.Add ("lc", signature);


		NetworkHelper.SendReceiveData<RequestResult>(
			"Purchase",
			JsonHelper.ToJson (p),
			(receivedData, str) =>
			{
				// Any other ErrorKey does nothing here: no callback runs and LastProduct stays set
				// for the consume at the next store init.
				if (receivedData.ErrorKey == "OK")
				{
					// Если все нормально
					// Сообщить тунелю об успешной покупке

					if (item.gold == true) {
						Debug.Log ("Server answer that purchase is OK");
						// The amount reported is goods plus bonus, so 500 goods with a 100 bonus
						// reports 600; localPrice is always empty and currency always USD here.
						TuneAnalitics.NewPurchaseEvent ((int)(item.goodsNum + item.goodsBonus),item.name,currency,localPrice,receipt,signature);

						// Дать пользователю голду
						Query.instance.ApplyGold(item, localPrice, currency, str);
					}
					// Вызвать экшн выше, если он есть (например открыть танк)
					if (!string.IsNullOrEmpty(receivedData.Data) && onSuccess != null)
					{
						// Data holds the granted items as JSON; when it is empty the success
						// callback is skipped.
						onSuccess(JsonHelper.JsonTo<PurchaseResult>(receivedData.Data));
					}
					// Money and building-queue listeners are notified after every confirmed
					// purchase, gold or not.
					Query.instance.MoneyChanged();
					Query.instance.BuildingQueueChanged();
					PlayerPrefs.DeleteKey ("LastProduct");
					ApplicationManager.instance.SendLogsToServer(string.Format("{0}, {1}, {2}, {3}", System.DateTime.Now, "Track", "PurchaseComplete", item.name), null, null, null);
				} 
			},
			onError);
	}
}
