/*
 * Base of the encounter handlers: keeps the data a handler parsed from its argument string. By
 * default an action is always usable, asks for nothing and may be taken on a blocked cell; handlers
 * with prices or battles override that. Its number (its position in the action) keys its entry in
 * the server's reply.
 */
using System;
using System.Collections.Generic;
using Tanks;

public abstract class AbstractEncounterHandler<T> : IEncounterHandler
{
    protected T data;

    private int id;

    public abstract void Do(User user, EventParameters eventParameters, Dictionary<int, string> responseBuffer, Dictionary<Type, object> handlersResult);

    public virtual bool CanUse(User user)
    {
        return true;
    }

    public virtual List<Bonus> GetRequirements()
    {
        return new List<Bonus>();
    }

    public virtual bool IsUnblockable()
    {
        return true;
    }

    public void SetId(int id)
    {
        this.id = id;
    }

    /// <summary>
    /// This handler's entry in the server's reply, or null when it has none.
    /// </summary>
    protected string GeResponseData(Dictionary<int, string> responseBuffer)
    {
        string value;
        if (responseBuffer == null || !responseBuffer.TryGetValue(id, out value))
        {
            return null;
        }
        return value;
    }
}
