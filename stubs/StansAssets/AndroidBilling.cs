// Stand-in for the Stan's Assets Android billing (AndroidInAppPurchaseManager and its results). Billing
// is not rebuilt and always answers unpaid: the connection and product query succeed with an empty
// inventory (no product details, nothing owned), every purchase is cancelled and every consume finds
// nothing owned. Results are reported at once through the events.
using System;
using System.Collections.Generic;

public class GooglePurchaseTemplate
{
    public string SKU;
    public string OrderId;
    public string OriginalJson;
    public string Signature;
}

public class GoogleProductTemplate
{
    public string SKU;
    public string Title;
    public float Price;
    public string PriceCurrencyCode;
}

/// <summary>Outcome of a billing call: Response is the Google Play billing response code (0 is OK).</summary>
public class BillingResult
{
    internal const int BILLING_RESPONSE_RESULT_OK = 0;
    internal const int BILLING_RESPONSE_RESULT_USER_CANCELED = 1;
    internal const int BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED = 8;

    public int Response { get; private set; }
    public string Message { get; private set; }
    public GooglePurchaseTemplate Purchase { get; private set; }

    public BillingResult(int response, string message, GooglePurchaseTemplate purchase = null)
    {
        Response = response;
        Message = message;
        Purchase = purchase;
    }

    public int response
    {
        get { return Response; }
    }

    public string message
    {
        get { return Message; }
    }

    public bool IsSuccess
    {
        get { return Response == BILLING_RESPONSE_RESULT_OK; }
    }
}

/// <summary>Products whose details the store returned, and what the player owns: both empty here.</summary>
public class AndroidInventory
{
    public List<GoogleProductTemplate> Products = new List<GoogleProductTemplate>();

    public GoogleProductTemplate GetProductDetails(string SKU)
    {
        return Products.Find(delegate(GoogleProductTemplate p) { return p.SKU == SKU; });
    }

    public bool IsProductPurchased(string SKU)
    {
        return false;
    }
}

public class AndroidInAppPurchaseManager
{
    private static AndroidInAppPurchaseManager client;
    private readonly List<string> requestedProducts = new List<string>();

    public static AndroidInAppPurchaseManager Client
    {
        get { return client ?? (client = new AndroidInAppPurchaseManager()); }
    }

    public event Action<BillingResult> ActionBillingSetupFinished;
    public event Action<BillingResult> ActionRetrieveProducsFinished;
    public event Action<BillingResult> ActionProductPurchased;
    public event Action<BillingResult> ActionProductConsumed;

    public bool IsConnected { get; private set; }
    public bool IsInventoryLoaded { get; private set; }
    public AndroidInventory Inventory { get; private set; } = new AndroidInventory();

    /// <summary>Adds a product id to those asked about by RetrieveProducDetails.</summary>
    public void AddProduct(string SKU)
    {
        if (!requestedProducts.Contains(SKU))
            requestedProducts.Add(SKU);
    }

    public void Connect()
    {
        IsConnected = true;
        if (ActionBillingSetupFinished != null)
            ActionBillingSetupFinished(new BillingResult(BillingResult.BILLING_RESPONSE_RESULT_OK, "Billing service connected"));
    }

    /// <summary>The store sells nothing here: the inventory loads with no product details and nothing owned.</summary>
    public void RetrieveProducDetails()
    {
        Inventory = new AndroidInventory();
        IsInventoryLoaded = true;
        if (ActionRetrieveProducsFinished != null)
            ActionRetrieveProducsFinished(new BillingResult(BillingResult.BILLING_RESPONSE_RESULT_OK, "Inventory loaded: " + requestedProducts.Count + " products asked, none sold"));
    }

    /// <summary>Every purchase is cancelled; nothing is paid or owned.</summary>
    public void Purchase(string SKU)
    {
        if (ActionProductPurchased != null)
            ActionProductPurchased(new BillingResult(BillingResult.BILLING_RESPONSE_RESULT_USER_CANCELED, "Purchase cancelled: billing is not available",
                new GooglePurchaseTemplate { SKU = SKU }));
    }

    /// <summary>Nothing is ever owned, so there is nothing to consume.</summary>
    public void Consume(string SKU)
    {
        if (ActionProductConsumed != null)
            ActionProductConsumed(new BillingResult(BillingResult.BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED, "Item not owned: " + SKU,
                new GooglePurchaseTemplate { SKU = SKU }));
    }
}
