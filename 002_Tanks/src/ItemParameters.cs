/*
 * An item's settings as the game uses them: its kind, its configuration and the handlers that run
 * when it is used, numbered in the order they are added.
 */
using System.Collections.Generic;

public class ItemParameters
{
    public UserItem.Type type;

    public ItemConfig itemConfig;

    private readonly List<IOnUseItemHandler> onUseHandlers = new List<IOnUseItemHandler>();

    public ItemParameters(UserItem.Type type, ItemConfig itemConfig)
    {
        this.type = type;
        this.itemConfig = itemConfig;
    }

    public void AddOnUseHandler(IOnUseItemHandler handler)
    {
        handler.SetId(onUseHandlers.Count);
        onUseHandlers.Add(handler);
    }

    public List<IOnUseItemHandler> ListOnUseHandlers()
    {
        return onUseHandlers;
    }
}
