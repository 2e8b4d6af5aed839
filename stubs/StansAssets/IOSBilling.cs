// Stand-in for the Stan's Assets iOS StoreKit types (IOSInAppPurchaseManager and its results). Billing
// is not rebuilt: the store lists no products, and no purchase, restore or verification result is
// ever produced.
using System.Collections.Generic;

public enum InAppPurchaseState
{
    Purchased,
    Restored,
    Deferred,
    Failed
}

public class ISN_Error
{
    public int Code;
    public string Description;
}

public class ISN_Result
{
    public bool IsSucceeded;
    public ISN_Error Error;
}

public class IOSStoreKitResult : ISN_Result
{
    public string ProductIdentifier;
    public InAppPurchaseState State;
    public string Receipt;
    public string TransactionIdentifier;
}

public class IOSStoreKitRestoreResult : ISN_Result
{
}

public class IOSStoreKitVerificationResponse
{
    public int status;
    public string originalJSON;
}

public class IOSProductTemplate
{
}

public class IOSInAppPurchaseManager : ISN_Singleton<IOSInAppPurchaseManager>
{
    /// <summary>The products the store offers: none.</summary>
    public List<IOSProductTemplate> products = new List<IOSProductTemplate>();
}
