/*
 * An item's static settings from the server: its name (also its localization and sprite key), kind
 * (a UserItem.Type name), tier, price, a kind-specific parameter (an amount, or the id of another
 * item or power-up) and the handlers that run when the item is used.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ItemConfig
{
    public int id;

    public string name;

    public string type;

    public int tier;

    public int price;

    public int param;

    public int customId;

    public List<HandlerConfig> onUse;

    public List<HandlerConfig> ListOnUseHandlers()
    {
        return onUse ?? new List<HandlerConfig>();
    }
}
