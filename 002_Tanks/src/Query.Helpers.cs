/*
 * The rest of Query: request signing, the clock shared with the server, bit flags, look-ups in the
 * static data (skills, power-ups, default units), battle results (the compact string sent to the
 * server and applied to the hangar), price texts, a few purchases and the local copy of the static
 * data file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tanks;
using UnityEngine;

public partial class Query : MonoBehaviour
{
    // Cached delegates of the "show gold offers" lambdas in BuyQueue and BuyTank.
    private static Action bnf;
    private static Action bng;

    // Sign of a request or a reply: MD5 of user, auth, method, body and time with the shared key.
    private string GetSign(string soc, string auth, string method, string data, string timestamp)
    {
        return Crypt.md5hash(soc + auth + method + data + timestamp + skey);
    }

    // The static data file is "json?sign", where sign is the MD5 of the json with the reply key.
    private bool IsDataCorrect(string data, string sign)
    {
        return Crypt.md5hash(data + rkey) == sign;
    }

    // The auth header: MD5 of the login (or the password) with the app secret.
    private void SetAuth(string value)
    {
        auth = Crypt.md5hash(value + Secret);
    }

    // The device's own id; callers hash it before it leaves the device.
    private string DeviceID()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }

    // A typed reply: RequestResult is the whole reply; any other type is read from its "o" field.
    private T ConvertData<T>(JSONObject json, string text)
    {
        if (typeof(T) == typeof(RequestResult))
            return JsonHelper.JsonTo<T>(text);
        JSONObject data = json.GetField("o");
        if (data == null)
            return default(T);
        if (data.type != JSONObject.Type.STRING)
            return JsonHelper.JsonTo<T>(data.ToString());
        if (typeof(T) == typeof(string))
            return (T)(object)data.str;
        return JsonHelper.JsonTo<T>(data.str.Replace("'", "\""));
    }

    #region time

    // The local clock in milliseconds since the Unix epoch.
    public static double GetTimeNow()
    {
        return Utility.TimeUtility.GetMs();
    }

    // TimeDiff is the local time minus the server time, measured on every signed reply.
    public static double LocalTimeToServer(double time)
    {
        return time - TimeDiff;
    }

    public static double ServerTimeToLocal(double time)
    {
        return time + TimeDiff;
    }

    #endregion

    #region flags

    // Flag n is bit n of the integer (zones, campaign episodes, disabled skills, user flags).
    public static bool HasFlag(int flags, int flag)
    {
        return (flags & (1 << flag)) != 0;
    }

    public static int AddFlag(int flags, int flag)
    {
        return flags | (1 << flag);
    }

    public static int RemoveFlag(int flags, int flag)
    {
        return flags & ~(1 << flag);
    }

    #endregion

    #region static data

    // The skill skillId at the given level, or null when the static data has none.
    public Skills GetSkill(int skillId, int level)
    {
        List<Skills> levels;
        if (skills == null || !skills.TryGetValue(skillId, out levels))
            return null;
        return levels.Find(skill => skill.lvl == level);
    }

    public int GetMaxSkillLevel(int skillId)
    {
        List<Skills> levels;
        if (skills == null || !skills.TryGetValue(skillId, out levels) || levels.Count == 0)
            return 0;
        return levels.Max(skill => skill.lvl);
    }

    public PowerUp GetPowerUp(int id)
    {
        foreach (PowerUp powerUp in shopPower)
        {
            if (powerUp.id == id)
                return powerUp;
        }
        return null;
    }

    // One fresh hangar unit for every tank of the shop: full ammunition of its first shell, no
    // damage and no upgrades. Bot units belong to user -1, like the bots' results, and have an
    // opponent's random crew (BuildManager.SpawnNetBotUnits sets its skill level); others no crew.
    public HangarUnit[] GetAllDefaultUnitsToHangar(bool forBots)
    {
        List<HangarUnit> units = new List<HangarUnit>();
        foreach (DefaultUnit defaultUnit in shopTanks)
        {
            HangarUnit unit = new HangarUnit();
            unit.id = defaultUnit.id;
            unit.unit = defaultUnit;
            unit.name = defaultUnit.name;
            unit.power = defaultUnit.power;
            unit.shell_type = GetCorrectShellForDefaultUnit(defaultUnit, false);
            unit.shell_num = defaultUnit.ammoSize;
            unit.upgradesSet = new int[Enum.GetNames(typeof(UpgradeType)).Length];
            unit.user = forBots ? -1 : 0;
            unit.crew = forBots ? FightService.Instance.GetOrGenerateOpponentRandomCrew() : null;
            units.Add(unit);
        }
        return units.ToArray();
    }

    private List<UserResearch> GetUserResearches(string data)
    {
        UserResearch[] researches = JsonHelper.JsonTo<UserResearch[]>(data);
        return researches != null ? new List<UserResearch>(researches) : new List<UserResearch>();
    }

    private List<UpgradeConfig> GetNewUpgrades(string data)
    {
        UpgradeConfig[] upgrades = JsonHelper.JsonTo<UpgradeConfig[]>(data);
        return upgrades != null ? new List<UpgradeConfig>(upgrades) : new List<UpgradeConfig>();
    }

    // "tms": {"t": [[weekday, start hour, minutes, duration in minutes], ...],
    //         "r": [[first place, last place, [bonus, ...]], ...]}
    private TournamentSettings GetTournamentSettings(JSONObject json)
    {
        JSONObject ejc = json.GetField("tms");
        if (ejc == null)
            return null;

        TournamentSettings settings = new TournamentSettings();
        settings.timeTable = new Dictionary<DayOfWeek, List<DataHolder<int, int, int>>>();
        foreach (JSONObject slot in ejc.GetField("t").list)
        {
            DayOfWeek day = (DayOfWeek)Convert.ToInt32(slot[0].n);
            if (!settings.timeTable.ContainsKey(day))
                settings.timeTable.Add(day, new List<DataHolder<int, int, int>>());
            settings.timeTable[day].Add(new DataHolder<int, int, int>(Convert.ToInt32(slot[1].n),
                Convert.ToInt32(slot[2].n), Convert.ToInt32(slot[3].n)));
        }

        List<DataHolder<int, int, List<Bonus>>> rewards = new List<DataHolder<int, int, List<Bonus>>>();
        foreach (JSONObject reward in ejc.GetField("r").list)
        {
            Bonus[] bonuses = JsonHelper.JsonTo<Bonus[]>(reward[2].ToString());
            rewards.Add(new DataHolder<int, int, List<Bonus>>(Convert.ToInt32(reward[0].n),
                Convert.ToInt32(reward[1].n), bonuses != null ? new List<Bonus>(bonuses) : new List<Bonus>()));
        }
        settings.rewards = rewards.ToArray();
        return settings;
    }

    #endregion

    #region battle results

    // The player's result in the current battle, the other players' results, or a bot's.
    public UserBattleResult GetUserResultByID(int id)
    {
        UserBattleResult result = NetworkMenu.BattleResults.Find(r => r.user.ID == id);
        if (result != null)
            return result;
        if (Heap.currentResultUser.user.ID == id)
            return Heap.currentResultUser;
        return Heap.bots.Find(r => r.user.ID == id);
    }

    // The user part of a result: 'u' id, 'e' experience, 'm' money, 'r' rating, 'v' victory status.
    public string AddUserToResult(UserBattleResult result)
    {
        return "'u':" + result.user.ID + ",'e':" + result.reward.Exp + ",'m':" + (int)result.reward.Money +
            ",'r':" + result.reward.Rating + ",'v':" + (int)result.gameStatus.VictoryStatus + ",";
    }

    // The units part: 't' one "hangar id:hp lost:shells:extra shells:experience:damage:destroyed:[wounds]"
    // per unit, 'd' one "type:tier:side:destroyed:damage" per enemy tank type, 'b' gold and parts won.
    public string AddUnitsToResult(UserBattleResult result)
    {
        string units = string.Join(",", result.units.Select(u => "'" + u.hangarId + ":" + (u.HP - u.maxHP) + ":" +
            u.shell_num + ":" + u.extra_shell_num + ":" + u.exp + ":" + u.inflictedDamage + ":" + u.destroyedUnits +
            ":[" + u.battleWounds + "]'").ToArray());
        int enemySide = (int)(result.user.Side == _PlayerSide.SideA ? _PlayerSide.SideB : _PlayerSide.SideA);
        string enemies = string.Join(",", result.enemyDamageTaken.Select(d => "'" + (int)d.du.type + ":" + d.du.tier + ":" +
            enemySide + ":" + d.count + ":" + d.damage + "'").ToArray());
        string bonuses = (int)BonusType.Gold + "," + (int)result.reward.Gold + "," + (int)BonusType.Parts + "," + result.reward.Parts;
        return "'t':[" + units + "],'d':[" + enemies + "],'b':[" + bonuses + "]";
    }

    // The result of one user as one object, quoted with ' so it fits in a JSON string.
    public string CompleteBattleResult(UserBattleResult result)
    {
        return "{" + AddUserToResult(result) + AddUnitsToResult(result) + "}";
    }

    // Carries a battle result into the hangar: lost HP, shells left (units on auto reload are
    // refilled, from storage first, at the shop price), crew experience, and the crews' wounds
    // when the server's reply lists them. exMoney and exDetails are the rewards the storage could
    // not take; serverTime, the reply's time, is not needed for any of this.
    public void ApplyCompleteBattleResult(string result, JSONObject json = null, bool reloadUnits = true,
        double serverTime = 0, int exMoney = 0, int exDetails = 0, bool notify = true)
    {
        ResUser res = JsonHelper.JsonTo<ResUser>(result.Replace("'", "\""));
        if (res == null)
            return;
        if (res.t != null)
        {
            foreach (string line in res.t)
                res.tt.Add(new ResTank(line));
        }

        foreach (ResTank tank in res.tt)
        {
            HangarUnit unit = GetHangarUnitByID(tank.i);
            if (unit == null)
                continue;
            unit.HP = tank.h;
            if (reloadUnits && unit.autoReload)
            {
                double[] price = GetShellPriceOnAutoReload(unit, tank.s, tank.e, true);
                CurrentUser.SpendMoney((int)price[0]);
                CurrentUser.gold -= (float)price[1];
            }
            else
            {
                unit.shell_num = tank.s;
                unit.extra_shell_num = tank.e;
            }
            if (unit.crew != null)
            {
                unit.crew.experience += tank.p;
                unit.crew.Changed();
            }
            unit.Changed();
        }

        if (json != null && json.HasField("uw"))
        {
            userWounds = GetUW(json);
            ConvertUW();
        }

        if (exMoney > 0 || exDetails > 0)
            DialogScreen.ShowInfo(Localization.Get("purchaseMenu.limitResourcesText"), Localization.Get("purchaseMenu.limitResourcesTitle"));

        if (notify)
        {
            HangarChanged();
            MoneyChanged();
        }
    }

    #endregion

    #region prices and purchases

    // The price in an "insufficient resources" text: gold first, then money.
    public string PreparePriceDataStringParameters(int gold, int money = 0)
    {
        List<string> parts = new List<string>();
        if (gold > 0)
            parts.Add(gold + " " + Localization.Get("gold"));
        if (money > 0)
            parts.Add(money + " " + Localization.Get("money"));
        return string.Join(", ", parts.ToArray());
    }

    // The error handler of the requests: hides the wait screen and shows the message of the key.
    private void ShowError(string messageKey)
    {
        ActionScreen.Hide();
        if (!string.IsNullOrEmpty(messageKey))
            DialogScreen.ShowInfo(Localization.Get(messageKey));
    }

    // Asks, then buys one more power-up slot; the server charges the gold and answers with the price.
    public void ConfirmBuyPowerUpUnlockSlot(Action onComplete)
    {
        DialogScreen.Show(Localization.Get("selectPowerUp.unlockSlot"), Localization.Get("ACTION"), () =>
        {
            ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
            SendPost("BuyPowerSlot", "{\"n\":" + (CurrentUser.powerSlots + 1) + "}", (j, s) =>
            {
                int price = Convert.ToInt32(j.GetField("o").str);
                CurrentUser.gold -= price;
                CurrentUser.powerSlots++;
                AnaliticsManager.BuyNewPowerUpSlot(price, CurrentUser.powerSlots);
                MoneyChanged();
                ActionScreen.Hide();
                if (onComplete != null)
                    onComplete();
            }, ShowError);
        }, null, Localization.Get("YES"), Localization.Get("NO"));
    }

    // Buys money or parts for gold; onNoGold runs when the gold does not reach the price.
    public void BuyShopItem(Shop offer, Action onStart, Action<string> onResult, Action onNoGold)
    {
        int price = offer.GetPrice();
        int number = offer.GetNumber();
        if (CurrentUser.gold < price)
        {
            if (onNoGold != null)
                onNoGold();
            return;
        }
        if (onStart != null)
            onStart();
        SendPost("BuyShopItem", "{\"n\":" + offer.id + "}", (j, s) =>
        {
            CurrentUser.gold -= price;
            if (offer.type == ShopType.ProductionPoints)
                CurrentUser.AddDetails(number);
            else
                CurrentUser.AddMoney(number);
            MoneyChanged();
            if (onResult != null)
                onResult(null);
        }, messageKey =>
        {
            if (onResult != null)
                onResult(messageKey);
        });
    }

    #endregion

    #region files

    // The local copy of the static data file, in the application's own data folder (the path, as
    // ApplicationManager.GetFilePath gives it, is within that folder); false when it cannot be written.
    private bool Save(string path, string text)
    {
        try
        {
            File.WriteAllText(Application.persistentDataPath + path, text);
            return true;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return false;
        }
    }

    // An empty string when there is no local copy yet.
    private string Load(string path)
    {
        path = Application.persistentDataPath + path;
        return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
    }

    #endregion
}
