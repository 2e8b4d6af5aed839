/*
 * Handles the player's hangar supplies and progression: unit repair, auto-reload and crew
 * auto-heal switches, shell lookups, loading and unloading ammo against a local shell store, crew
 * wounds and healing, level-ups, timed offers, mail and reward grants. Paid actions check the
 * player's resources locally first and show a dialog if they are short. Otherwise they post to the
 * server and, only in the success callback, change the cached Units, Slots, userShells, crews and
 * CurrentUser. Each change is then announced through an event helper such as MoneyChanged or
 * HangarChanged. Ammo changes run AssignAmmo, then the server post, then onAssignAmmo, then
 * UnassignAmmo, which applies the change locally.
 */
using Pathfinding.Serialization.JsonFx;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Tanks;
using UnityEngine;
using Debug = UnityEngine.Debug;

public partial class Query : MonoBehaviour
{
    /// <summary>
    /// Builds a JSON array of the unit ids (ids 5 and 9 give "[5,9]") and sums their repair prices.
    /// If money is below the total, a dialog offers the gold screen, and its other button reports
    /// "ERRINSUFFICIENTRESOURCES" to onErrorRepair. Otherwise onStartRepair fires before the
    /// request is sent.
    /// </summary>
    public void RepairUnit(List<HangarUnit> units, Action onStartRepair = null, Action onRepair = null, Action<string> onErrorRepair = null)
    {
        float repairCost = 0;
        var data = new StringBuilder();
        data.Append('[');

        for (int i = 0; i < units.Count; i++)
        {
            data.Append(units[i].id.ToString());
            // A comma goes only between ids, so the array has no trailing comma.
            if (i < units.Count - 1)
            {
                data.Append(',');
            }
            repairCost += units[i].GetRepairPrice();
        }
        data.Append(']');
        // The check is against the total for the whole batch, so a shortfall blocks every unit,
        // even ones the player could afford alone.
        if (CurrentUser.GetMoney() < repairCost)
        {
            // The first price argument is the gold part (see AssignAmmo), so a repair is shown as
            // money only.
            string message = string.Format(Localization.Get("ERRINSUFFICIENTRESOURCES_PARAM"), PreparePriceDataStringParameters(0, (int)repairCost));
            string yesText = Localization.Get("ACTION");
            DialogScreen.Show(message, yesText, () => { MainScreen.instance.ShowGold();}, () =>
            {
                if (onErrorRepair != null)
                {
                    onErrorRepair("ERRINSUFFICIENTRESOURCES");
                }
            }, Localization.Get("YES"), Localization.Get("NO"));
        }
        else
        {
            if (onStartRepair != null)
            {
                onStartRepair();
            }
            // The request body is {"a":[ids]}.
            SendPost("RepairUnit", "{\"a\":" + data.ToString() + "}", delegate(JSONObject j, string s)
            {
                // Local state is updated before onRepair, so the caller already sees the new HP
                // and balance.
                OnRepairUnit(units);
                if (onRepair != null)
                {
                    onRepair();
                }
            }, delegate(string s)
            {
                ErrorRepairUnit(s);
                if (onErrorRepair != null)
                {
                    onErrorRepair(s);
                }
            });
        }
    }

    /// <summary>
    /// Charges each repaired unit again on the client. It looks the unit up in Units by id and
    /// re-reads its price. A unit whose price is above the current balance is skipped and costs
    /// nothing; otherwise its HP is set to 0 and Changed() is raised. MoneyChanged fires once,
    /// after the whole list.
    /// </summary>
    private void OnRepairUnit(List<HangarUnit> units)
    {
        for (int i = 0; i < units.Count; i++)
        {
            // Reset for each unit, so an id missing from Units spends 0.
            float repairCost = 0;
            for (int j = 0; j < Units.Count; j++)
            {
                HangarUnit unit = Units[j];
                if (unit.id == units[i].id)
                {
                    repairCost = unit.GetRepairPrice();
                    if (repairCost > CurrentUser.GetMoney())
                    {
                        repairCost = 0;
                        break;
                    }
                    unit.HP = 0;
                    unit.Changed();
                    break;
                }
            }

            // The cast truncates the float price, so 12.7 spends 12.
            CurrentUser.SpendMoney((int)repairCost);
        }

        MoneyChanged();
    }

    /// <summary>
    /// Wraps the server message in an exception only so it is logged with a searchable prefix;
    /// nothing is thrown.
    /// </summary>
    private void ErrorRepairUnit(string s)
    {
        Debug.LogException(new Exception("Query.ErrorRepairUnit.E1 " + s));
    }

    /// <summary>
    /// Posts {"t":id,"b":"True"} or "False" (bool.ToString capitalises and the value is quoted as a
    /// string). No failure handler is passed, so callback runs only after a successful reply.
    /// </summary>
    public void SetAutoReload(int unitId, bool flag, Action callback)
    {
        SendPost("SetReload", "{\"t\":" + unitId + ",\"b\":\"" + flag + "\"}", delegate(JSONObject j, string s)
        {
            OnSetReload(unitId, flag, callback);
        });
    }

    /// <summary>
    /// Writes the flag to the first matching unit in Units and to the first hangar slot holding a
    /// tank with that id, since the slot's tank is reached separately from Units. Then callback
    /// runs.
    /// </summary>
    private void OnSetReload(int unitId, bool flag, Action callback)
    {
        foreach (HangarUnit unit in Units)
        {
            if (unit.id == unitId)
            {
                unit.autoReload = flag;
                break;
            }
        }
        foreach (HangarSlot slot in Slots)
        {
            if (slot.tank != null && slot.tank.id == unitId)
            {
                slot.tank.autoReload = flag;
                break;
            }
        }
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Same flow as SetAutoReload, posted as "SetRepair". The body is built from a string
    /// dictionary, so both the id and the flag go out as strings.
    /// </summary>
    public void SetCrewAutoHeal(int unitId, bool flag, Action callback)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("t", string.Empty + unitId);
        data.Add("b", "" + flag);
        SendPost("SetRepair", JsonHelper.ToJson(data), delegate(JSONObject j, string s)
        {
            OnSetCrewAutoHeal(unitId, flag, callback);
        });
    }

    /// <summary>
    /// Mirrors OnSetReload for the crew auto-heal flag, in both Units and Slots.
    /// </summary>
    private void OnSetCrewAutoHeal(int unitId, bool flag, Action callback)
    {
        foreach (HangarUnit unit in Units)
        {
            if (unit.id == unitId)
            {
                unit.crewAutoHeal = flag;
                break;
            }
        }
        foreach (HangarSlot slot in Slots)
        {
            if (slot.tank != null && slot.tank.id == unitId)
            {
                slot.tank.crewAutoHeal = flag;
                break;
            }
        }
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Linear search of the player's shell stock by shell id. Returns the first entry, or null if
    /// the player holds none of that shell.
    /// </summary>
    public UserShell GetUserShell(int id)
    {
        foreach (UserShell item in userShells)
        {
            if (item.shell.Equals(id))
            {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// Catalog lookup by id; returns null if the id is not in shopShells.
    /// </summary>
    public ShellShop GetShellShop(int id)
    {
        foreach (ShellShop shell in shopShells)
        {
            if (shell.id == id)
            {
                return shell;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first catalog shell of that caliber, so catalog order decides which one counts
    /// as the default.
    /// </summary>
    public ShellShop GetDefaultShellByCaliber(int caliber)
    {
        foreach (ShellShop shell in shopShells)
        {
            if (shell.caliber == caliber)
            {
                return shell;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first catalog shell matching the unit's tank type and tier whose type is 1 or 3,
    /// or null if there is none.
    /// </summary>
    public ShellShop GetDefaultShell(DefaultUnit unit)
    {
        foreach (ShellShop shell in shopShells)
        {
            if (shell.tankType == unit.type && shell.tier == unit.tier && (shell.type == 1 || shell.type == 3))
            {
                return shell;
            }
        }
        return null;
    }

    /// <summary>
    /// Collects catalog shells matching the unit's tier and tank type and sorts them by ascending
    /// type. OrderBy is stable, so ties keep catalog order. The second slot gets the second entry
    /// when there are at least two; otherwise both slots get the first. For types 3 and 1 the
    /// sorted list is [1,3], so secondSlot returns the type-3 shell.
    /// </summary>
    public ShellShop GetCorrectShellForDefaultUnit(DefaultUnit du, bool secondSlot)
    {
        List<ShellShop> filteredShell = new List<ShellShop>();
        for (int k = 0; k < shopShells.Length; k++)
        {
            ShellShop shell = shopShells[k];
            if (shell.tier == du.tier && shell.tankType == du.type)
            {
                filteredShell.Add(shell);
            }
        }
        List<ShellShop> shells = new List<ShellShop>(filteredShell);
        List<ShellShop> shellsFiltered = shells.OrderBy(o => o.type).ToList();
        if (shellsFiltered.Count > 1)
        {
            if (secondSlot)
            {
                return shellsFiltered[1];
            }
        }
        // With no match it logs and falls back to catalog shell id 1, which is null if that id is
        // absent.
        if (shellsFiltered.Count == 0)
        {
            Debug.LogError("NEED shell for " + du.name + " with " + du.tier + " tier and " + du.type + " type");
            return GetShellShop(1);
        }
        return shellsFiltered[0];
    }

    /// <summary>
    /// Returns {money, gold} needed to refill both ammo slots. The missing count is the loaded
    /// count minus the remaining count, reduced by stored shells. It is clamped at 0 and rounded up
    /// to a whole clip. Example: shell_num 30, remShell 12, stock 5, clipsize 4 gives 18, then 13,
    /// then 16 bought. clipsize must be nonzero, or the modulo throws DivideByZeroException.
    /// </summary>
    private double[] GetShellPriceOnAutoReload(HangarUnit HUnit, int remShell, int remExtraShell, bool fromStorage = false)
    {
        double[] autoReloadPrice = new double[2];
        autoReloadPrice[0] = 0.0;
        autoReloadPrice[1] = 0.0;
        int shell_num = HUnit.shell_num - remShell;
        int extra_shell_num = HUnit.extra_shell_num - remExtraShell;
        if (HUnit.shell_type != null)
        {
            UserShell userShell = GetUserShell(HUnit.shell_type.id);
            if (userShell != null)
            {
                if (fromStorage)
                {
                    // With fromStorage the stock is actually consumed and RemShell returns the
                    // uncovered part. The >0 guard matters because RemShell with num 0 empties the
                    // whole stack.
                    shell_num = shell_num > 0 ? RemShell(userShell.shell, shell_num) : shell_num;
                }
                else
                {
                    // Without fromStorage, stock is only subtracted arithmetically and userShells
                    // is left unchanged.
                    shell_num -= userShell.num;
                }
            }
            if (shell_num <= 0)
            {
                shell_num = 0;
            }
            int addNum = shell_num % HUnit.unit.clipsize <= 0 ? 0 : HUnit.unit.clipsize - shell_num % HUnit.unit.clipsize;
            shell_num += addNum;
            if (fromStorage)
            {
                // Shells bought only to round up to a clip go back into storage.
                AddShell(HUnit.shell_type.id, addNum);
            }
            autoReloadPrice[0] += HUnit.shell_type.money * shell_num;
            autoReloadPrice[1] += HUnit.shell_type.gold * shell_num;
        }
        // The extra slot repeats the same steps with its own shell type, using the same unit
        // clipsize.
        if (HUnit.extra_shell_type != null)
        {
            UserShell userShell2 = GetUserShell(HUnit.extra_shell_type.id);
            if (userShell2 != null)
            {
                if (fromStorage)
                {
                    extra_shell_num = extra_shell_num > 0 ? RemShell(userShell2.shell, extra_shell_num) : extra_shell_num;
                }
                else
                {
                    extra_shell_num -= userShell2.num;
                }
            }
            if (extra_shell_num <= 0)
            {
                extra_shell_num = 0;
            }
            int addNum2 = extra_shell_num % HUnit.unit.clipsize <= 0 ? 0 : HUnit.unit.clipsize - extra_shell_num % HUnit.unit.clipsize;
            extra_shell_num += addNum2;
            if (fromStorage)
            {
                AddShell(HUnit.extra_shell_type.id, addNum2);
            }
            autoReloadPrice[0] += HUnit.extra_shell_type.money * extra_shell_num;
            autoReloadPrice[1] += HUnit.extra_shell_type.gold * extra_shell_num;
        }
        return autoReloadPrice;
    }

    /// <summary>
    /// Sets the count of shellId in slot 0 (main) or 1 (extra). count arrives as the target total
    /// and becomes a delta when the slot already holds that shell. A positive delta is a purchase,
    /// checked against fullCostMoney and fullCostGold, then posted as "AddShell". A negative delta
    /// is posted as "RemShell". Success runs onAssignAmmo to apply the change locally.
    /// </summary>
    public void AssignAmmo(ShellShop shellShop, int fullCostGold, int fullCostMoney, int tankId, int shellId, int count, int slotNumber, Action<string> callback)
    {
        // A null-safe wrapper, so the error paths can report without checking callback each time.
        Action<string> callbackWrap = (messageKey) =>
        {
            if (callback != null)
            {
                callback(messageKey);
            }
        };

        for (int i = 0; i < Units.Count; i++)
        {
            HangarUnit unit = Units[i];
            if (unit.id == tankId)
            {
                // An unchanged request returns at once, and callback is never called.
                if (slotNumber == 0 && unit.shell_num == count && unit.shell_type != null && unit.shell_type.id == shellId)
                {
                    return;
                }
                if (slotNumber == 1 && unit.extra_shell_num == count && unit.extra_shell_type != null && unit.extra_shell_type.id == shellId)
                {
                    return;
                }
                // Turns the target into a delta. If the slot holds 10 of this shell, a target of
                // 25 gives 15 and a target of 4 gives -6.
                if (slotNumber == 0 && unit.shell_type != null && unit.shell_type.id == shellId)
                {
                    count -= unit.shell_num;
                }
                if (slotNumber == 1 && unit.extra_shell_type != null && unit.extra_shell_type.id == shellId)
                {
                    count -= unit.extra_shell_num;
                }
            }
        }
        // A zero delta also returns without calling callback.
        if (count == 0)
        {
            return;
        }
        float totalMoneyRequired = (float)fullCostMoney;
        float totalGoldRequired = (float)fullCostGold;

        // Resources are checked only when adding. A cost of 0 in a currency skips that currency's
        // check.
        if ((count > 0 && CurrentUser.GetMoney() < totalMoneyRequired && totalMoneyRequired != 0f) || (count > 0 && CurrentUser.gold < totalGoldRequired && totalGoldRequired != 0f))
        {
            string message = string.Format(Localization.Get("ERRINSUFFICIENTRESOURCES_PARAM"), PreparePriceDataStringParameters((int)totalGoldRequired, (int)totalMoneyRequired));
            string yesText = Localization.Get("ACTION");
            DialogScreen.Show(message, yesText, delegate  { MainScreen.instance.ShowGold(); }, delegate()
            {
                callbackWrap("ERRINSUFFICIENTRESOURCES");
            }, Localization.Get("YES"), Localization.Get("NO"));
        }
        else
        {
            if (count > 0)
            {
                int tier = Query.instance.CurrentUser.Tier;
                // Analytics records the money cost if there is one, otherwise the gold cost.
                int sum = (int)(totalMoneyRequired > 0 ? totalMoneyRequired : totalGoldRequired);
                BonusType currency = totalMoneyRequired > 0 ? BonusType.Money : BonusType.Gold;
                AnaliticsManager.BuyShells(tier, sum, currency);
                // Body fields: t tank id, j shell id, n count, d slot number.
                SendPost("AddShell", "{\"t\":" + tankId + ",\"j\":" + shellId + ",\"n\":" + count + ",\"d\":" + slotNumber + "}", delegate(JSONObject j, string s)
                {
                    onAssignAmmo(tankId, shellId, count, slotNumber, callback);
                }, delegate(string s)
                {
                    ErrorAssignAmmo(s);
                    callbackWrap(s);
                });
            }
            else
            {
                // The server gets the positive amount -count, while the local step keeps the
                // negative count so UnassignAmmo takes its unload branch.
                SendPost("RemShell", "{\"t\":" + tankId + ",\"j\":" + shellId + ",\"n\":" + -count + ",\"d\":" + slotNumber + "}", delegate(JSONObject j, string s)
                {
                    onAssignAmmo(tankId, shellId, count, slotNumber, callback);
                }, delegate(string s)
                {
                    ErrorAssignAmmo(s);
                    callbackWrap(s);
                });
            }
        }
    }

    /// <summary>
    /// Applies a confirmed ammo change to the cached unit. A positive ShellNum loads shells: a
    /// different shell type already in the slot goes back to storage first. The load is capped at
    /// ammoSize minus the current count, and the other slot is trimmed so both fit in ammoSize.
    /// Shells come from storage, and any shortfall is bought in whole clips. A negative ShellNum
    /// unloads into storage.
    /// </summary>
    public void UnassignAmmo(int tankId, int ShellId, int ShellNum, int ShellSlot, Action<string> callback = null)
    {
        for (int i = 0; i < Units.Count; i++)
        {
            HangarUnit HUnit = Units[i];
            if (HUnit.id == tankId)
            {
                switch (ShellSlot)
                {
                    case 0:
                        if (ShellNum > 0)
                        {
                            if (HUnit.shell_type != null && HUnit.shell_type.id != ShellId)
                            {
                                AddShell(HUnit.shell_type.id, HUnit.shell_num);
                                HUnit.shell_type = null;
                                HUnit.shell_num = 0;
                            }

                            // Example: ammoSize 40, shell_num 10, ShellNum 50 gives temp 30. With
                            // 15 extra shells, temp2 = 15 - (40-30-10) = 15, so the whole extra
                            // slot returns to storage.
                            int temp = Math.Min(ShellNum, HUnit.unit.ammoSize - HUnit.shell_num);
                            int temp2 = Math.Max(0, HUnit.extra_shell_num - (HUnit.unit.ammoSize - temp - HUnit.shell_num));
                            if (temp2 > 0)
                            {
                                // Assumes extra_shell_type is set whenever extra_shell_num is
                                // above zero.
                                AddShell(HUnit.extra_shell_type.id, temp2);
                                HUnit.extra_shell_num -= temp2;
                                if (HUnit.extra_shell_num == 0)
                                {
                                    HUnit.extra_shell_type = null;
                                }
                            }

                            if (temp > 0)
                            {
                                HUnit.shell_num += temp;
                                HUnit.shell_type = GetShellShop(ShellId);
                                // RemShell returns how many shells storage could not supply; that
                                // shortfall is paid for.
                                int temp3 = RemShell(HUnit.shell_type.id, temp);
                                if (temp3 > 0)
                                {
                                    // Rounds the purchase up to a clip. A shortfall of 7 with
                                    // clipsize 5 pays for 10 and stores the 3 spare shells.
                                    int temp4 = temp3 % HUnit.unit.clipsize <= 0 ? 0 : HUnit.unit.clipsize - temp3 % HUnit.unit.clipsize;
                                    // The int cast applies to the unit price only, before
                                    // multiplying.
                                    CurrentUser.SpendMoney((int)HUnit.shell_type.money * (temp3 + temp4));
                                    CurrentUser.gold -= HUnit.shell_type.gold * (temp3 + temp4);
                                    if (temp4 > 0)
                                    {
                                        AddShell(ShellId, temp4);
                                    }

                                    MoneyChanged();
                                }
                            }
                        }
                        else
                        {
                            if (ShellNum == 0)
                            {
                                // A zero change skips to the next unit; HangarChanged and the
                                // callback still run afterwards.
                                continue;
                            }
                            if (HUnit.shell_type != null)
                            {
                                if (HUnit.shell_type.id != ShellId)
                                {
                                    // Unloading a shell type the slot does not hold returns early,
                                    // so HangarChanged and the callback are not run.
                                    return;
                                }
                                ShellNum = -ShellNum;
                                // ShellNum is now positive and capped at the loaded count, so a
                                // request for 10 with 6 loaded unloads 6.
                                int temp = Math.Min(ShellNum, HUnit.shell_num);
                                HUnit.shell_num -= temp;
                                AddShell(HUnit.shell_type.id, temp);
                                if (HUnit.shell_num == 0)
                                {
                                    HUnit.shell_type = null;
                                }
                            }
                        }
                        break;
                    // Same steps as slot 0 with the two slots swapped.
                    case 1:
                        if (ShellNum > 0)
                        {
                            if (HUnit.extra_shell_type != null && HUnit.extra_shell_type.id != ShellId)
                            {
                                AddShell(HUnit.extra_shell_type.id, HUnit.extra_shell_num);
                                HUnit.extra_shell_type = null;
                                HUnit.extra_shell_num = 0;
                            }
                            int temp = Math.Min(ShellNum, HUnit.unit.ammoSize - HUnit.extra_shell_num);
                            int temp2 = Math.Max(0, HUnit.shell_num - (HUnit.unit.ammoSize - temp - HUnit.extra_shell_num));
                            if (temp2 > 0)
                            {
                                AddShell(HUnit.shell_type.id, temp2);
                                HUnit.shell_num -= temp2;
                                if (HUnit.shell_num == 0)
                                {
                                    HUnit.shell_type = null;
                                }
                            }
                            if (temp > 0)
                            {
                                HUnit.extra_shell_num += temp;
                                HUnit.extra_shell_type = GetShellShop(ShellId);
                                int temp3 = RemShell(HUnit.extra_shell_type.id, temp);
                                if (temp3 > 0)
                                {
                                    int temp4 = temp3 % HUnit.unit.clipsize <= 0 ? 0 : HUnit.unit.clipsize - temp3 % HUnit.unit.clipsize;
                                    CurrentUser.SpendMoney((int)HUnit.extra_shell_type.money * (temp3 + temp4));
                                    CurrentUser.gold -= HUnit.extra_shell_type.gold * (temp3 + temp4);
                                    if (temp4 > 0)
                                    {
                                        AddShell(ShellId, temp4);
                                    }

                                    MoneyChanged();
                                }
                            }
                        }
                        else
                        {
                            if (ShellNum == 0)
                            {
                                continue;
                            }
                            if (HUnit.extra_shell_type != null)
                            {
                                if (HUnit.extra_shell_type.id != ShellId)
                                {
                                    return;
                                }
                                ShellNum = -ShellNum;
                                int temp = Math.Min(ShellNum, HUnit.extra_shell_num);
                                HUnit.extra_shell_num -= temp;
                                AddShell(HUnit.extra_shell_type.id, temp);
                                if (HUnit.extra_shell_num == 0)
                                {
                                    HUnit.extra_shell_type = null;
                                }
                            }
                        }
                        break;
                }
            }
        }
        // Reached after every unit is checked (except the early return), then callback gets null
        // to signal success.
        HangarChanged();
        if (callback != null)
        {
            callback(null);
        }
    }

    /// <summary>
    /// Forwards the server-confirmed delta to the local update.
    /// </summary>
    private void onAssignAmmo(int tankId, int ShellId, int ShellNum, int ShellSlot, Action<string> callback = null)
    {
        UnassignAmmo(tankId, ShellId, ShellNum, ShellSlot, callback);
    }

    /// <summary>
    /// Adds num to the stock entry for shellId. num is zeroed after the first match, so any later
    /// duplicate entries gain nothing. With no entry and a positive num, a new entry is created; a
    /// non-positive num with no entry adds nothing.
    /// </summary>
    private void AddShell(int shellId, int num)
    {
        foreach (UserShell item in userShells)
        {
            if (item.shell == shellId)
            {
                item.num += num;
                num = 0;
            }
        }
        if (num > 0)
        {
            userShells.Add(new UserShell(0, shellId, num));
        }
    }

    /// <summary>
    /// Takes up to num shells from matching stock entries and returns how many could not be
    /// supplied. Stock 5 with num 8 takes 5 and returns 3; stock 10 with num 8 leaves 2 and returns
    /// 0. With num 0 the whole stack is taken and minus that amount is returned.
    /// </summary>
    private int RemShell(int shellId, int num = 0)
    {
        foreach (UserShell item in userShells)
        {
            if (item.shell == shellId)
            {
                int rem = ((num != 0) ? Math.Min(item.num, num) : item.num);
                item.num -= rem;
                num -= rem;
                if (item.num == 0)
                {
                    // An emptied entry is removed, then the loop must break, because going on
                    // iterating a modified List throws InvalidOperationException.
                    userShells.Remove(item);
                    break;
                }
            }
        }
        return num;
    }

    private void ErrorAssignAmmo(string s)
    {
        Debug.Log("ERROR ASSIGNING: " + s);
    }

    /// <summary>
    /// Copies a stored wound into the battle model; the wound field becomes type.
    /// </summary>
    private BattleWound WoundConvert(UserWound uu)
    {
        BattleWound ww = new BattleWound();
        ww.id = uu.id;
        ww.crew = uu.crew;
        ww.type = uu.wound;
        ww.timeStart = uu.timeStart;
        ww.timeEnd = uu.timeEnd;
        ww.skillsDisabled = uu.skillsDisabled;
        return ww;
    }

    /// <summary>
    /// Moves pending wounds onto their crews. A crew's list is replaced when it is null or when
    /// this is its first wound in the batch (FindIndex equals i), so earlier wounds are dropped
    /// rather than kept alongside. userWounds is then emptied, so calling again adds nothing twice.
    /// </summary>
    private void ConvertUW()
    {
        for (int i = 0; i < userWounds.Count; i++)
        {
            for (int j = 0; j < userCrews.Count; j++)
            {
                if (userCrews[j].id == userWounds[i].crew)
                {
                    if (userCrews[j].wounds == null || userWounds.FindIndex(w => w.crew == userWounds[i].crew) == i)
                    {
                        userCrews[j].wounds = new List<BattleWound>();
                    }
                    userCrews[j].wounds.Add(WoundConvert(userWounds[i]));
                }
            }
        }
        userWounds = new List<UserWound>();
    }

    /// <summary>
    /// Heals every wound for crew.GetHealCost() money, but only the first wound's id is sent. A
    /// crew with no wounds returns without a request; crew.wounds must not be null. On success the
    /// whole list is cleared and the money is spent locally.
    /// </summary>
    public void HealCrew(UserCrew crew, Action onSuccess = null)
    {
        int totalMoneyRequired = crew.GetHealCost();
        BattleWound wound = null;
        if (crew.wounds.Count > 0)
        {
            wound = crew.wounds[0];
        }
        if (wound == null)
        {
            return;
        }
        if (CurrentUser.GetMoney() < totalMoneyRequired)
        {
            string message = string.Format(Localization.Get("ERRINSUFFICIENTRESOURCES_PARAM"), PreparePriceDataStringParameters(0, totalMoneyRequired));
            string yesText = Localization.Get("ACTION");
            DialogScreen.Show(message, yesText, () => {MainScreen.instance.ShowGold();}, delegate
            {
                ShowError("ERRINSUFFICIENTRESOURCES");
            }, Localization.Get("YES"), Localization.Get("NO"));
        }
        else
        {
            // Body: f is the wound id, n the cost the client expects to pay.
            SendPost("HealCrew", "{\"f\":" + wound.id + ",\"n\":" + totalMoneyRequired + "}", delegate
            {
                crew.wounds = new List<BattleWound>();
                crew.Changed();
                CurrentUser.SpendMoney(totalMoneyRequired);
                AnaliticsManager.ResHealCrew(totalMoneyRequired, wound.type);
                MoneyChanged();
                if (onSuccess != null)
                {
                    onSuccess();
                }
            }, ShowError);
        }
    }

    /// <summary>
    /// Uses MainScreen.onCompleteLevelUp instead of onComplete when it is set, and clears it so it
    /// fires only once. The reply string s is read as the headquarters fuel for the level, so a
    /// headquarters building must exist. Field "o" has single quotes turned into double quotes; its
    /// field "a" has '#' turned into quotes and is wrapped as {"ua":...} before GetUA parses it.
    /// </summary>
    public void NewLevelActions(int level, Action onComplete)
    {
        Action Complete = MainScreen.onCompleteLevelUp != null ? MainScreen.onCompleteLevelUp : onComplete;
        MainScreen.onCompleteLevelUp = null;
        List<Actions> levelActions = GetLevelActions(CurrentUser.level);
        SendPost("NewLevel", "{\"n\":" + level + "}", delegate(JSONObject j, string s)
        {
            double fuelForLvl = Convert.ToDouble(s);
            UserBuilding userBuilding = userBuildings.Find((UserBuilding c) => c.type == BuildingType.HeadQuarters);
            userBuilding.SetFuelForLvl(fuelForLvl);
            JSONObject output = new JSONObject(j.GetField("o").str.Replace("'", "\""));
            userActions = GetUA(new JSONObject("{\"ua\":" + output.GetField("a").str.Replace("#", "\"") + "}"));
            ActionsChanged();
            Complete();
        });

        // Runs right after sending, not in the reply handler, so the rating popup appears whether
        // or not the request succeeds.
        if (level == MaxTier)
        {
            RateGamePopup.Show();
        }
    }

    /// <summary>
    /// Returns the matching action with the highest priority whose time window holds the current
    /// server time (both ends exclusive). A single offer matches item type and id; a group offer
    /// matches item type and currency (gold or money). Once one is found, later actions need
    /// strictly higher priority, so ties keep the earlier one.
    /// </summary>
    public UserAction GetUserActionByItem(ItemType item, int itemId, bool forGold)
    {
        if (userActions == null)
        {
            return null;
        }
        UserAction action = null;
        foreach (UserAction actionItem in userActions)
        {
            if ((action != null && action.priority >= actionItem.priority) || (actionItem.endTime <= LocalTimeToServer(GetTimeNow())) || (actionItem.startTime >= LocalTimeToServer(GetTimeNow())))
            {
                continue;
            }
            if (actionItem.shopOfferType == Actions.ShopOfferType.Single && actionItem.itemTypes[0] == item && actionItem.itemIds[0] == itemId 
                || (actionItem.shopOfferType == Actions.ShopOfferType.GroupGold && actionItem.itemTypes[0] == item && forGold) 
                || (actionItem.shopOfferType == Actions.ShopOfferType.GroupMoney && actionItem.itemTypes[0] == item && !forGold))
            {
                action = actionItem;
            }
        }
        return action;
    }

    /// <summary>
    /// Lists all unpurchased actions for the item's first type and id, whatever their time window.
    /// Unlike GetUserActionByItem, it assumes userActions is not null.
    /// </summary>
    public List<UserAction> GetUserActionsByItem(ItemType item, int itemId)
    {
        List<UserAction> actions = new List<UserAction>();
        foreach (UserAction actionItem in userActions)
        {
            if (item == actionItem.itemTypes[0] && itemId == actionItem.itemIds[0] && !actionItem.isPurchase)
            {
                actions.Add(actionItem);
            }
        }
        return actions;
    }

    /// <summary>
    /// Returns the first action with that name, or null.
    /// </summary>
    public UserAction GetUserActionByName(string name)
    {
        UserAction action = null;
        foreach (UserAction actionItem in userActions)
        {
            if (actionItem.name == name)
            {
                return actionItem;
            }
        }
        return action;
    }

    /// <summary>
    /// Filters the level-action catalog to entries triggered at this level and not marked as
    /// purchases.
    /// </summary>
    private List<Actions> GetLevelActions(int level)
    {
        List<Actions> actions = new List<Actions>();
        foreach (Actions item in LevelActions)
        {
            if (item.levelTrigger == level && !item.isPurchase)
            {
                actions.Add(item);
            }
        }
        return actions;
    }

    /// <summary>
    /// An action is active when startTime &lt; now &lt; endTime in server time; a start exactly at
    /// now does not count yet.
    /// </summary>
    public List<UserAction> GetActiveActions()
    {
        List<UserAction> actions = new List<UserAction>();
        double now = LocalTimeToServer(GetTimeNow());
        foreach (UserAction item in userActions)
        {
            if (!(item.endTime <= now) && !(item.startTime >= now))
            {
                actions.Add(item);
            }
        }
        return actions;
    }

    /// <summary>
    /// Removes the first mail with the id; the break avoids modifying the list while iterating it.
    /// onMailChanged fires even if no mail matched.
    /// </summary>
    public void onDeleteMail(int mailId)
    {
        foreach (MailboxItem mail in mailboxItems)
        {
            if (mail.id == mailId)
            {
                mailboxItems.Remove(mail);
                break;
            }
        }
        if (onMailChanged != null)
        {
            onMailChanged();
        }
    }

    /// <summary>
    /// Marks the first matching mail read and raises its own change before the mailbox-wide event.
    /// </summary>
    public void onReadMail(int mailId)
    {
        foreach (MailboxItem mail in mailboxItems)
        {
            if (mail.id == mailId)
            {
                mail.isRead = true;
                mail.OnChange();
                break;
            }
        }
        if (onMailChanged != null)
        {
            onMailChanged();
        }
    }

    /// <summary>
    /// Adds the VIP data entry at index 7 to LimitFuel and truncates the sum to int.
    /// </summary>
    public int GetLimitFuel()
    {
        return (int)(CurrentUser.GetVIPData()[7] + LimitFuel);
    }

    /// <summary>
    /// This helper and the three after it invoke their event only when it has subscribers, so
    /// callers need no null check.
    /// </summary>
    public void MoneyChanged()
    {
        if (onMoneyChanged != null)
        {
            onMoneyChanged();
        }
    }

    public void ItemsBagChanged()
    {
        if (onItemsBagChanged != null)
        {
            onItemsBagChanged();
        }
    }

    public void ProfileNameChanged()
    {
        if (onProfileNameChanged != null)
        {
            onProfileNameChanged();
        }
    }

    public void BuildingQueueChanged()
    {
        if (onBuildingQueueChanged != null)
        {
            onBuildingQueueChanged();
        }
    }

    /// <summary>
    /// Raises Tier by exactly one, only when the headquarters level equals Tier + 1 and Tier is
    /// below MaxTier. Tier 2 with headquarters level 3 becomes 3; headquarters level 4 leaves it at
    /// 2.
    /// </summary>
    private void TierChange()
    {
        UserBuilding hq = BuildingHelper.GetUserBuildingByType(BuildingType.HeadQuarters);
        int needLevel = CurrentUser.Tier + 1;
        if (hq != null && hq.GetLevel() == needLevel && CurrentUser.Tier < MaxTier)
        {
            CurrentUser.Tier++;
        }
    }

    /// <summary>
    /// Advances at most one level per call. It finds the entry for level + 1 whose experience has
    /// been reached, grants its gold and money, saves the level in PlayerPrefs and fires the level
    /// events. The level-up menu's close callback then runs NewLevelActions. It returns true on a
    /// level-up, so a big experience gain needs repeated calls.
    /// </summary>
    public bool LevelChanged(Action onComplete)
    {
        bool result = false;
        foreach (LevelExp level in Levels)
        {
            if (CurrentUser.level + 1 == level.level && CurrentUser.experience >= level.experience)
            {
                result = true;
                CurrentUser.level++;
                CurrentUser.gold += level.gold;
                CurrentUser.AddMoney((int)level.money);
                MoneyChanged();
                int prevTier = CurrentUser.Tier;
                PlayerPrefs.SetString("PlayerLevel", CurrentUser.level.ToString());
                if (onLevelChanged != null)
                {
                    onLevelChanged();
                }
                TodoService.Instance.ProcessTodoStep(TodoService.TodoStepType.LevelUp);
                ChatManager.Instance.ChangeName();
                LevelUpMenu.Show(level, CurrentUser.Tier > prevTier, delegate
                {
                    NewLevelActions(CurrentUser.level, onComplete);
                });
                AnaliticsManager.LevelUpEvent(CurrentUser.level, (int)level.gold, (int)level.money);
                return result;
            }
        }
        return result;
    }

    /// <summary>
    /// On first success, grants the experience of the level-2 entry, sets the tutorial flag and
    /// reports the gain. The server error "ERRTUTORIAL" is treated as already done and reports 0,
    /// but does not set the flag locally. Without onComplete, that error goes to onError. An
    /// already-flagged user gets onComplete(0) with no request.
    /// </summary>
    public void TutorialPassed(Action<int> onComplete, Action<string> onError = null)
    {
        if (!CurrentUser.HasFlag(Flags.Tutorial))
        {
            SendPost("Tutorial", "{}", delegate
            {
                int exp = GetLevelExp(2);
                CurrentUser.experience += exp;
                CurrentUser.AddFlag(Flags.Tutorial);
                if (onComplete != null)
                {
                    onComplete(exp);
                }
            }, delegate(string s)
            {
                if (s == "ERRTUTORIAL" && onComplete != null)
                {
                    onComplete(0);
                }
                else if (onError != null)
                {
                    onError(s);
                }
            });
        }
        else if (onComplete != null)
        {
            onComplete(0);
        }
    }

    /// <summary>
    /// Fraction of the way from the current level's threshold to the next. Thresholds 100 and 300
    /// with experience 250 give 0.75. At the last listed level, or an unknown one, it returns 0.
    /// Levels must be ordered with consecutive levels.
    /// </summary>
    public float GetLevelProgress()
    {
        for (int i = 0; i < Levels.Length - 1; i++)
        {
            if (Levels[i].level == CurrentUser.level)
            {
                return (float)(CurrentUser.experience - Levels[i].experience) / (float)(Levels[i + 1].experience - Levels[i].experience);
            }
        }
        return 0f;
    }

    /// <summary>
    /// Returns the next level's experience threshold, or 0 at the last listed level.
    /// </summary>
    public float GetNextUserLevel()
    {
        for (int i = 0; i < Levels.Length - 1; i++)
        {
            if (Levels[i].level == CurrentUser.level)
            {
                return Levels[i + 1].experience;
            }
        }
        return 0f;
    }

    /// <summary>
    /// The loop stops before the final entry, so that entry's level returns 0, just like an unknown
    /// level.
    /// </summary>
    public int GetLevelExp(int level)
    {
        for (int i = 0; i < Levels.Length - 1; i++)
        {
            if (Levels[i].level == level)
            {
                return Levels[i].experience;
            }
        }
        return 0;
    }

    /// <summary>
    /// Applies a reward locally. Money, gold, parts and items fire MoneyChanged. Experience only
    /// increases the counter and does not check for a level-up. Items go to ItemService for the
    /// current user id, and unlisted types are ignored.
    /// </summary>
    private void AddBonus(BonusType type, int num, int shopId = 0, int id = 0, int itemId = 0)
    {
        switch (type)
        {
            case BonusType.Money:
                CurrentUser.AddMoney(num);
                MoneyChanged();
                break;
            case BonusType.Gold:
                CurrentUser.gold += num;
                MoneyChanged();
                break;
            case BonusType.Experience:
                CurrentUser.experience += num;
                break;
            case BonusType.Parts:
                CurrentUser.AddDetails(num);
                MoneyChanged();
                break;
            case BonusType.Item:
                ItemService.Instance.AddItem(CurrentUser.id, id, itemId, num);
                MoneyChanged();
                break;
        }
    }
}
