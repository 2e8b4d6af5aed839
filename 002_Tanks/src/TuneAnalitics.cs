/*
 * The game's wrapper over the install-attribution service (Tune): it reports named events and gold
 * purchases. That service is a host that is not rebuilt here, so the events only go to the log.
 */
using UnityEngine;

public static class TuneAnalitics
{
    // An event by category and name, with its value (AnaliticsManager reports the bought offers).
    public static void NewEvent(string category, string name, string value)
    {
        Debug.Log("Tune event " + category + ":" + name + " = " + value);
    }

    // A gold purchase the server accepted: the gold given (goods plus bonus), the product name, the store's
    // currency and local price, and the store receipt with its signature.
    public static void NewPurchaseEvent(int amount, string productName, string currency, string localPrice, string receipt, string signature)
    {
        Debug.Log("Tune purchase " + productName + ": " + amount + " gold for " + localPrice + " " + currency);
    }
}
