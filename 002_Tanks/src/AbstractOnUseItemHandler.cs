/*
 * Base of the item use handlers: keeps the data a handler parsed from its argument string and the
 * handler's number within its item (its key in the server's reply). A handler that grants nothing
 * listable reports no bonuses.
 */
using System;
using System.Collections.Generic;
using Tanks;

public abstract class AbstractOnUseItemHandler<T> : IOnUseItemHandler
{
    protected T data;

    private int id;

    public abstract void Process(User user, Dictionary<int, string> responseBuffer, Dictionary<Type, object> handlersResult);

    public virtual List<Bonus> ListBonus()
    {
        return new List<Bonus>();
    }

    public int GetId()
    {
        return id;
    }

    public void SetId(int id)
    {
        this.id = id;
    }
}
