/*
 * Drives Google Play in-app purchases: it registers the product SKUs, connects to billing, then
 * loads product details and marks the manager ready. A successful purchase is reported to the game
 * server and recorded in PurchasesList under its SKU plus order ID. It is then sent again for
 * validation and consumed at once so it can be bought again. The consume result removes that
 * record. After each product load, one product that is still owned gets consumed. Callers receive
 * outcomes through the static onSuccess and onError delegates, which are read when a purchase
 * result arrives.
 */
using UnityEngine;
using System.Collections.Generic;
using Tanks;

public class AndroidPaymentManager : MonoBehaviour
{
    /// <summary>
    /// Read at the moment a purchase succeeds and passed on to the server request; null means no
    /// callback.
    /// </summary>
    public static System.Action<PaymentManager.PurchaseResult> onSuccess = null;
    public static System.Action<RequestResult> onError = null;
    
    /// <summary>
    /// Becomes true only after billing connects and product details load successfully; nothing here
    /// resets it.
    /// </summary>
    static bool _isInited = false;
    /// <summary>
    /// Pending purchases keyed by SKU concatenated with order ID, so SKU pack and order 123 give
    /// pack123. Entries are added on purchase and removed on consume.
    /// </summary>
    public static Dictionary<string, GooglePurchaseTemplate> PurchasesList = new Dictionary<string, GooglePurchaseTemplate>();

    /// <summary>
    /// Guards init so repeated calls neither re-add products nor subscribe the handlers twice.
    /// </summary>
    static bool ListnersAdded = false;

    public static void init()
    {
        if (ListnersAdded)
            return; 

        //you can use this call on application start
        //it will add product to our “active producst inventory”
        AndroidInAppPurchaseManager.Client.AddProduct(PaymentManager.GOLD_PACK_01);
        AndroidInAppPurchaseManager.Client.AddProduct(PaymentManager.GOLD_PACK_02);
        AndroidInAppPurchaseManager.Client.AddProduct(PaymentManager.GOLD_PACK_03);
        AndroidInAppPurchaseManager.Client.AddProduct(PaymentManager.GOLD_PACK_04);
        AndroidInAppPurchaseManager.Client.AddProduct(PaymentManager.GOLD_PACK_05);
        AndroidInAppPurchaseManager.Client.AddProduct(PaymentManager.GOLD_PACK_06);
        AndroidInAppPurchaseManager.Client.AddProduct(PaymentManager.GOLD_PACK_01_DISCOUNT);
        AndroidInAppPurchaseManager.Client.AddProduct(PaymentManager.GOLD_PACK_02_DISCOUNT);
        AndroidInAppPurchaseManager.Client.AddProduct(PaymentManager.GOLD_PACK_03_DISCOUNT);
        AndroidInAppPurchaseManager.Client.AddProduct(PaymentManager.GOLD_PACK_04_DISCOUNT);
        AndroidInAppPurchaseManager.Client.AddProduct(PaymentManager.GOLD_PACK_05_DISCOUNT);
        AndroidInAppPurchaseManager.Client.AddProduct(PaymentManager.GOLD_PACK_06_DISCOUNT);
        AndroidInAppPurchaseManager.Client.AddProduct(PaymentManager.BEGINNER);
        AndroidInAppPurchaseManager.Client.AddProduct(PaymentManager.TIER2TANK);
        AndroidInAppPurchaseManager.Client.AddProduct(PaymentManager.ELITE);
        AndroidInAppPurchaseManager.Client.AddProduct(PaymentManager.VETERAN);
        
        
        
        // Handlers are attached before Connect so the setup result reaches OnBillingConnected.
        AndroidInAppPurchaseManager.Client.ActionProductPurchased += OnProductPurchased;
        AndroidInAppPurchaseManager.Client.ActionProductConsumed += OnProductConsumed;

        AndroidInAppPurchaseManager.Client.ActionBillingSetupFinished += OnBillingConnected;
        AndroidInAppPurchaseManager.Client.Connect();

        ListnersAdded = true;
    }

    public static void purchase(string SKU)
    {
        AndroidInAppPurchaseManager.Client.Purchase(SKU);
    }

    public static void consume(string SKU)
    {
        AndroidInAppPurchaseManager.Client.Consume(SKU);
    }

    public static bool isInited
    {
        get { return _isInited; }
    }

    static void OnProcessingPurchasedProduct(GooglePurchaseTemplate purchase)
    {
        if (string.IsNullOrEmpty(purchase.SKU))
            return;

        // The validation request is fired and consume is issued right after it, without waiting
        // for the server's reply.
        PaymentValidatedToServer(purchase);

        consume(purchase.SKU);
    }

    static void OnProcessingConsumeProduct(GooglePurchaseTemplate purchase)
    {
        if (string.IsNullOrEmpty(purchase.SKU))
            return;
        
        if (Heap.isDev)
        {
            AndroidMessage.Create("OnConsume", purchase.SKU);
        }

        // Uses the same key format as OnProductPurchased, so the consume result finds the record
        // added at purchase time.
        string key = purchase.SKU + purchase.OrderId;
        if (PurchasesList.ContainsKey(key))
        {
            // When the consume result lacks the original receipt JSON, the stored purchase is used
            // instead; the entry is removed either way.
            if (string.IsNullOrEmpty(purchase.OriginalJson))
            {
                purchase = PurchasesList[key];
            }
            PurchasesList.Remove(key);
        }

        if (Heap.isDev)
        {
            Debug.Log("OnConsume success " + purchase.SKU);
        }
    }

    private static void OnProductPurchased(BillingResult result)
    {
        // A null result is ignored entirely, including the response log below.
        if (result == null)
            return;

        if (result.IsSuccess)
        {
            // Order matters here: the server report uses the current static callbacks, and the
            // record is stored before consume so OnProcessingConsumeProduct can find it.
            // Dictionary.Add throws if the same SKU and order ID pair is already present.
            PaymentSendToServer(result.Purchase, onSuccess, onError);
            //consume produxt to be able to buy it again (in case of consumable product)
            PurchasesList.Add(result.Purchase.SKU + result.Purchase.OrderId, result.Purchase);
            OnProcessingPurchasedProduct(result.Purchase);
        }
        else 
        {
            if (Heap.isDev)
                AndroidMessage.Create("Product Purchase Failed", result.Response.ToString() + " " + result.Message);
        }

        if (Heap.isDev)
            Debug.Log("Purchased Responce: " + result.Response.ToString());
    }

    /// <summary>
    /// В случаи успешного перемещения транзакции на клиенте, перемещаем её на сервер.
    /// </summary>
    static void PaymentSendToServer(
        GooglePurchaseTemplate purchase,
        System.Action<PaymentManager.PurchaseResult> onSuccess,
        System.Action<RequestResult> onError)
    {
        // The offer is looked up by SKU. Without one, the exception is logged and no request is
        // sent, so neither callback runs.
        var item = Query.instance.GetOfferByName(purchase.SKU);
        // USD and an empty local price are the fallbacks when the inventory or the product's
        // details are not loaded.
        string currency = "USD";
        string localPrice = string.Empty;

        if (item == null)
        {
            Debug.LogException(new System.Exception("Offer not found in the shop/receipt: "));
            return;
        }

        if (AndroidInAppPurchaseManager.Client.IsInventoryLoaded)
        {
            // Product details are fetched by the offer's name rather than by the purchase SKU.
            var productData = AndroidInAppPurchaseManager.Client.Inventory.GetProductDetails(item.name);
            if (productData != null)
            {
                localPrice = productData.Price.ToString();
                currency = productData.PriceCurrencyCode;
            }
        }

        Dictionary<string, string> hash = new Dictionary<string, string>();

        // The payload carries the SKU, the signature and the original receipt JSON under the short
        // keys s, sn and sp.
        hash.Add("s", "" + purchase.SKU);
        hash.Add("sn", "" + purchase.Signature);
        hash.Add("sp", "" + purchase.OriginalJson);

        NetworkHelper.SendReceiveData<RequestResult>("SendAndroidPaymentData", JsonHelper.ToJson(hash), delegate(RequestResult result, string str)
        {
            // A null result on the success path does nothing: no gold, no analytics and no
            // callback.
            if (result != null)
            {
                Debug.Log(result.ErrorKey);

                // The payment is also reported through SocialManager's OK integration, but only
                // for premium players with isOkUser set to 1, and only after OkInit reports
                // success.
                if (AndroidInAppPurchaseManager.Client.IsInventoryLoaded && Heap.IsPremium && PlayerPrefs.GetInt("isOkUser", 0) == 1)
                {
                    SocialManager.OkInit(b =>
                    {
                        if (b)
                        {
                            SocialManager.Instance.OkReportPayment(purchase.OriginalJson, localPrice, currency, s =>
                            {
                                Debug.Log(s);
                            });
                        }
                    });
                }

                Debug.Log("Server answer that purchase is OK");
                // Quantity is goods plus bonus, so 100 goods and 20 bonus report 120.
                TuneAnalitics.NewPurchaseEvent((int)(item.goodsNum + item.goodsBonus), item.name, currency, localPrice, purchase.OriginalJson, purchase.Signature);
                // Gold is applied with the raw server response string, whatever ErrorKey says.
                Query.instance.ApplyGold(item, localPrice, currency, str);
                if (result != null)
                {
                    if (Heap.isDev)
                    {
                        Debug.Log(result.Data);
                    }

                    // onSuccess receives the parsed Data only when ErrorKey is OK. Any other key
                    // yields onSuccess(null), so callers must treat null as a non-OK answer.
                    if (result.ErrorKey == "OK")
                    {
                        if (onSuccess != null)
                        {
                            onSuccess(JsonHelper.JsonTo<PaymentManager.PurchaseResult>(result.Data));
                        }
                    } else if (onSuccess != null)
                    {
                        onSuccess(null);
                    }
                }
                // The money and building queue change notifications fire after every non-null
                // server answer.
                Query.instance.MoneyChanged();
                Query.instance.BuildingQueueChanged();
                return;
            }
        }, delegate (RequestResult result)
        {
            // The failure path only reports to onError; no gold is applied.
            Debug.Log(result.ErrorKey);
            if (onError != null)
            {
                onError(result);
            }
        });
    }

    static void PaymentValidatedToServer(GooglePurchaseTemplate purchase)
    {
        // Sends the same payload as PaymentSendToServer to a separate endpoint; its outcome is
        // only logged and changes no state.
        Dictionary<string, string> hash = new Dictionary<string, string>();

        hash.Add("s", "" + purchase.SKU);
        hash.Add("sn", "" + purchase.Signature);
        hash.Add("sp", "" + purchase.OriginalJson);

        NetworkHelper.SendReceiveData<RequestResult>("ValidatedPaymentData", JsonHelper.ToJson(hash), delegate(RequestResult result, string str)
        {
            if (result != null)
            {
                Debug.Log("Validated");
            }
        }, delegate(RequestResult result)
        {
            Debug.Log(result.ErrorKey);
        }, null);
    }

    private static void OnProductConsumed(BillingResult result)
    {
        // Only a successful consume clears the PurchasesList record; a failed one stays until
        // UpdateStoreData clears the list.
        if (result.IsSuccess)
        {
            OnProcessingConsumeProduct(result.Purchase);
        }
        else
        {
            if (Heap.isDev)
                AndroidMessage.Create("Product Cousume Failed", result.Response.ToString() + " " + result.Message);
        }

        Debug.Log("Consume Responce: " + result.Message);
    }

    private static void OnBillingConnected(BillingResult result)
    {
        // Unsubscribes first so only the first setup result is handled. On failure, no product
        // retrieval starts and isInited stays false.
        AndroidInAppPurchaseManager.Client.ActionBillingSetupFinished -= OnBillingConnected;
        if (result.IsSuccess)
        {
            //Store connection is Successful. Next we loading product and customer purchasing details
            AndroidInAppPurchaseManager.Client.ActionRetrieveProducsFinished += OnRetrieveProductsFinised;
            AndroidInAppPurchaseManager.Client.RetrieveProducDetails();
        }

        if (Heap.isDev)
            AndroidMessage.Create("Connection Responce", result.response.ToString() + " " + result.message);
        
        Debug.Log("Connection Responce: " + result.message);
    }

    private static void OnRetrieveProductsFinised(BillingResult result)
    {
        // Also unsubscribes itself, so a later retrieval would need a fresh subscription.
        AndroidInAppPurchaseManager.Client.ActionRetrieveProducsFinished -= OnRetrieveProductsFinised;
        if (result.IsSuccess)
        {
            UpdateStoreData();

            _isInited = true;
        }
        else
        {
            if (Heap.isDev)
                AndroidMessage.Create("Connection Responce", result.Response.ToString() + " " + result.Message);
        }
    }

    static void UpdateStoreData()
    {
        // Clearing drops any pending purchase records before the loaded inventory is scanned.
        PurchasesList.Clear();

        foreach (GoogleProductTemplate p in AndroidInAppPurchaseManager.Client.Inventory.Products)
        {
            Debug.Log("Loaded product: " + p.Title);

            if (AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(p.SKU))
            {
                if (Heap.isDev)
                {
                    AndroidMessage.Create("Responce", p.SKU);
                    Debug.Log(p.SKU + " " + p.Title);
                }
                // The break means at most one owned product is consumed per call: the first one
                // found in inventory order.
                consume(p.SKU);
                break;
            }
        }
        
    }
}
