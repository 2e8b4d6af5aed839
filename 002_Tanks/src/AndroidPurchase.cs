/// <summary>
/// Holds one purchase record's order, package, product, time, state and token as plain public
/// fields.
/// </summary>
public class AndroidPurchase
{
    public string orderId;
    public string packageName;
    public string productId;
    public double purchaseTime;
    public int purchaseState;
    public string purchaseToken;
}
