/*
 * One effect of an event map encounter action: whether the user can take the action, what it asks
 * for, whether it can be taken on a blocked cell, and what it does to the user, the squad or the
 * mission event once the server accepted it. Its number is its position in the action's handler
 * list, which keys its entry in the server's reply.
 */
using System;
using System.Collections.Generic;
using Tanks;

public interface IEncounterHandler
{
    void Do(User user, EventParameters eventParameters, Dictionary<int, string> responseBuffer, Dictionary<Type, object> handlersResult);

    bool CanUse(User user);

    List<Bonus> GetRequirements();

    bool IsUnblockable();

    void SetId(int id);
}
