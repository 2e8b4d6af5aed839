/*
 * What an item does when used. The item settings name handler classes with an argument string;
 * ItemParameters creates them in that order and numbers them from 0. When the item is used, each
 * handler changes the user and may read its own entry of the server's reply (keyed by its number)
 * and record its outcome for the menus, keyed by its own type. ListBonus tells what the item gives.
 */
using System;
using System.Collections.Generic;
using Tanks;

public interface IOnUseItemHandler
{
    void Process(User user, Dictionary<int, string> responseBuffer, Dictionary<Type, object> handlersResult);

    List<Bonus> ListBonus();

    int GetId();

    void SetId(int id);
}
