/*
 * Sends the player-related server calls and mirrors their results into the locally cached user.
 * Each method puts its arguments in a small dictionary, serializes it with JsonHelper and passes
 * it to NetworkHelper.SendReceiveData with a success lambda. The lambda first runs onComplete,
 * then, only when the server returned data, updates Query.instance.CurrentUser where needed and
 * calls onGet. TryToCorrectBalance lets other code overwrite local money and gold with values
 * taken from elsewhere.
 */
using System;
using UnityEngine;

public class UserService : AbstractService
{
    private static UserService instance;

    protected UserService()
    {
    }

    /// <summary>
    /// Created on first access and kept for the process; the protected constructor routes callers
    /// through this property.
    /// </summary>
    public static UserService Instance
    {
        get
        {
            return instance ?? (instance = new UserService());
        }
    }

    public void NewDayStart(Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
    {
        NetworkHelper.SendReceiveData<RequestResult>(
            "NewDayStart",
            JsonHelper.EmptyParameters,
            (receivedData, serverTime) =>
            {
                // onComplete fires on every successful reply, even when receivedData is null, so a
                // waiting state can end before the payload is checked.
                ProcessAction(onComplete);

                if (receivedData != null)
                {
                    ProcessAction(onGet, receivedData);
                }
            },
            onError,
            onFail);
    }

    public void GetPlayerProfileById(int playerId, Action onComplete = null, Action<UserProfile> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
    {
        var p = new System.Collections.Generic.Dictionary<string, string>();
        // The id is converted because the parameter dictionary holds only strings.
        p.Add("id", playerId.ToString());
        NetworkHelper.SendReceiveData<UserProfile>(
            "GetProfile",
            JsonHelper.ToJson(p),
            (receivedData, serverTime) =>
            {
                ProcessAction(onComplete);

                if (receivedData != null)
                {
                    ProcessAction(onGet, receivedData);
                }
            },
            onError,
            onFail);
    }

    public void SaveTutorial(string tutorialState, Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null)
    {
        var p = new System.Collections.Generic.Dictionary<string, string>();
        // The single value goes under key "s", the same key ChangeLocale and ChangeName use.
        p.Add("s", tutorialState);
        NetworkHelper.SendReceiveData<RequestResult>(
            "SaveTutorial",
            JsonHelper.ToJson(p),
            (receivedData, serverTime) =>
            {
                ProcessAction(onComplete);

                if (receivedData != null)
                {
                    ProcessAction(onGet, receivedData);
                }
            },
            onError);
    }

    public void ChangeLocale(string locale, Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
    {
        var p = new System.Collections.Generic.Dictionary<string, string>();
        p.Add("s", locale);
        NetworkHelper.SendReceiveData<RequestResult>(
            "ChangeLocale",
            JsonHelper.ToJson(p),
            (receivedData, str) =>
            {
                ProcessAction(onComplete);

                if (receivedData != null)
                {
                    Tanks.User user = Query.instance.CurrentUser;
                    // The cached locale is stored upper-cased, so "en" becomes "EN", while the
                    // server received the value as passed.
                    user.locale = locale.ToUpper();

                    ProcessAction(onGet, receivedData);
                }
            },
            onError,
            onFail);
    }

    public void SaveSettings(int[] settings, Action<RequestResult> onGet = null, Action<RequestResult> onError = null)
    {
        // The dictionary holds object values so the int array can be sent under "a"; with no
        // onComplete here, only onGet reports success.
        var p = new System.Collections.Generic.Dictionary<string, object>();
        p.Add("a", settings);
        NetworkHelper.SendReceiveData<RequestResult>(
            "SetPushSettings",
            JsonHelper.ToJson(p),
            (receivedData, serverTime) =>
            {
                if (receivedData != null)
                {
                    ProcessAction(onGet, receivedData);
                }
            },
            onError);
    }

    public void ChangeName(string name, Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
    {
        var p = new System.Collections.Generic.Dictionary<string, string>();
        p.Add("s", name);
        NetworkHelper.SendReceiveData<RequestResult>(
            "ChangeName",
            JsonHelper.ToJson(p),
            (receivedData, str) =>
            {
                ProcessAction(onComplete);

                if (receivedData != null)
                {
                    Tanks.User user = Query.instance.CurrentUser;
                    // The first rename only sets the ChangeName flag and takes no gold locally;
                    // every later rename deducts ChangeNamePrice, so with 100 gold and a price of
                    // 30 the second rename leaves 70.
                    if (user.HasFlag(Tanks.Flags.ChangeName))
                    {
                        user.gold -= Query.instance.ChangeNamePrice;
                    }
                    else
                    {
                        user.AddFlag(Tanks.Flags.ChangeName);
                    }
                    user.name = name;
                    // Also stored in PlayerPrefs so the name is kept on this device across
                    // sessions.
                    PlayerPrefs.SetString("PlayerName", name);
                    // Listeners are notified only after gold and name are both updated, so they
                    // read matching values.
                    Query.instance.MoneyChanged();
                    Query.instance.ProfileNameChanged();
                    ProcessAction(onGet, receivedData);
                }
            },
            onError,
            onFail);
    }

    /// <summary>
    /// -1 means leave that value alone; returns true if at least one value differed and was
    /// overwritten. E.g. gold 50 with local gold 40 sets gold to 50, leaves money untouched and
    /// returns true.
    /// </summary>
    public bool TryToCorrectBalance(int money = -1, int gold = -1)
    {
        bool result = false;
        Tanks.User user = Query.instance.CurrentUser;
        if (money != -1 && user.GetMoney() != money)
        {
            user.SetMoney(money);
            result = true;
        }
        if (gold != -1 && user.gold != gold)
        {
            user.gold = gold;
            result = true;
        }
        return result;
    }
}

/// <summary>
/// Filled from the GetProfile reply and handed to onGet.
/// </summary>
public class UserProfile
{
    public int id;
    public string name;
    public int level;
    public int clan_position;
    public int rating;
    public Clan clan;
    public int[] stats;
    public int[] bestTanks;
    public int vip = 1;
}
