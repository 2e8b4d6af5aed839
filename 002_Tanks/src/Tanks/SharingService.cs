/*
 * Runs client calls for clan vehicle sharing: sharing and unsharing one's own unit, hiring a clan
 * member's shared unit, renewing the hire allowance and loading the clan's shared units. Each
 * request goes through NetworkHelper.SendReceiveData with a command name and a JSON parameter map.
 * The callback receives the result and a server time string. onComplete runs for every response
 * first; local state changes only when the result is non-null, and onGet runs after that.
 * Durations from Settings are given in hours and multiplied by 3,600,000 before being added to the
 * server time.
 */
using System;
using System.Collections.Generic;

namespace Tanks
{
    public class SharingService : AbstractService
    {
        /// <summary>
        /// Single shared instance, created on first access through Instance; the protected
        /// constructor keeps outside code from making more.
        /// </summary>
        private static SharingService instance;

        protected SharingService()
        {
        }

        public static SharingService Instance
        {
            get { return instance ?? (instance = new SharingService()); }
        }

        /// <summary>
        /// Marks the unit as shared with the current user's clan until the server time plus
        /// UnitSharingTimeH hours. For example, 24 hours adds 86,400,000 to strTime.
        /// </summary>
        public void ShareUnit(HangarUnit unit, Action onComplete = null, Action<RequestResult> onGet = null, 
                                Action<RequestResult> onError = null, Action<string> onFail = null) 
        {
            var dictionary = new Dictionary<string, string> { { "u", "" + unit.id } };
            NetworkHelper.SendReceiveData<RequestResult>("UnitShare", JsonHelper.ToJson(dictionary),
                (result, strTime) =>
                {
                    ProcessAction(onComplete);
                    if (result != null)
                    {
                        double longTime = System.Convert.ToDouble(strTime);
                        unit.sharingClanUnit = Query.instance.CurrentUser.clan_id;
                        unit.sharingTime = longTime + Settings.Get<JSONObject>(Def.UnitSharingTimeH).n * 3600000.0;
                        unit.Changed();
                        ProcessAction(onGet, result);
                    }
                },
                onError, onFail);
        }

        public void UnShareUnit(HangarUnit unit, bool isUserLeavingClan, Action onComplete = null, Action<RequestResult> onGet = null,
                                Action<RequestResult> onError = null, Action<string> onFail = null) 
        {
            var dictionary = new Dictionary<string, string> { { "u", "" + unit.id } };
            NetworkHelper.SendReceiveData<RequestResult>("UnitUnshare", JsonHelper.ToJson(dictionary),
                (result, strTime) =>
                {
                    ProcessAction(onComplete);
                    if (result != null)
                    {
                        // result.Data carries the refund, which is added to the user's money. All
                        // four sharing fields are then reset to 0, so the unit reads as unshared.
                        int refundValue = Convert.ToInt32(result.Data);
                        Query.instance.CurrentUser.AddMoney(refundValue);
                        unit.sharingClanUnit = 0;
                        unit.sharingTime = 0;
                        unit.sharingData = 0;
                        unit.sharingUser = 0;
                        unit.Changed();
                        Query.instance.MoneyChanged();
                        ProcessAction(onGet, result);
                    }
                },
                onError, onFail);
        }

        /// <summary>
        /// Sends no parameters. The gold price is read from Settings before sending and subtracted
        /// locally on success. Then the HireUnit flag is cleared and hiredTanks is reset,
        /// restarting the count at which HireUnit raises that flag.
        /// </summary>
        public void HireAgain(Action onComplete = null, Action<RequestResult> onGet = null,
                                Action<RequestResult> onError = null, Action<string> onFail = null) 
        {
            User user = Query.instance.CurrentUser;
            int gold = (int) Settings.Get<JSONObject>(Def.UnitHirePriceG).n;
            var dictionary = new Dictionary<string, string>
            {
            };
            NetworkHelper.SendReceiveData<RequestResult>("HireAgain", JsonHelper.ToJson(dictionary),
                (result, strTime) =>
                {
                    ProcessAction(onComplete);
                    if (result != null)
                    {
                        user.gold -= gold;
                        user.RemoveFlag(Flags.HireUnit);
                        Query.instance.MoneyChanged();
                        user.hiredTanks = 0;
                        ProcessAction(onGet, result);
                    }
                },
                onError, onFail);
        }

        /// <summary>
        /// Hires a clan member's shared unit as a separate local copy that is added to HiredUnits.
        /// </summary>
        public void HireUnit(HangarUnit unitS, Action onComplete = null, Action<RequestResult> onGet = null, 
                                Action<RequestResult> onError = null, Action<string> onFail = null) 
        {
            User user = Query.instance.CurrentUser;

            // Returns with no request and no callback when the unit is not shared with a clan or
            // the user's money is below GetHirePriceM.
            if (unitS.sharingClanUnit <= 0) return;
            int money = GetHirePriceM(unitS);
            if (user.GetMoney() < money) return;

            var dictionary = new Dictionary<string, string> { { "u", "" + unitS.id } };
            NetworkHelper.SendReceiveData<RequestResult>("UnitHire", JsonHelper.ToJson(dictionary),
                delegate(RequestResult result, string strTime)
                {
                    ProcessAction(onComplete);
                    if (result != null)
                    {
                        double longTime = System.Convert.ToDouble(strTime);
                        // The response is an int array. Index 0 is the money charged, index 1 is
                        // passed to the HangarUnit constructor, and index 2 becomes the id of the
                        // copied crew record.
                        int[] hireData = JsonHelper.JsonTo<int[]>(result.Data);
                        UserCrew crewCopy = new UserCrew(unitS.crew, user.id, hireData[2]);
                        // The hired copy expires at the server time plus UnitHireTimeH hours and
                        // carries a copy of the source crew owned by this user.
                        HangarUnit hiredUnit = new HangarUnit(unitS, longTime + Settings.Get<JSONObject>(Def.UnitHireTimeH).n * 3600000.0, crewCopy, hireData[1]);     
                        if (Query.instance.HiredUnits == null)                            
                            Query.instance.HiredUnits = new List<HangarUnit>();                        
                        Query.instance.HiredUnits.Add(hiredUnit);

                        // Money is spent by the amount the server reports, not by the local
                        // estimate checked before sending.
                        user.SpendMoney(hireData[0]);
                        user.hiredTanks += 1;
                        // The hire that brings the count to 5 raises the HireUnit flag; HireAgain
                        // clears the flag and resets the count.
                        if (user.hiredTanks >= 5)
                            user.AddFlag(Flags.HireUnit);
                        Query.instance.MoneyChanged();
                        Query.instance.HangarChanged();
                        // The source unit adds up the money paid for it and records this user as
                        // its latest hirer.
                        unitS.sharingData += hireData[0];
                        unitS.sharingUser = user.id;
                        ProcessAction(onGet, result);
                    }
                },
                onError, onFail);
        }

        /// <summary>
        /// Rebuilds Query.instance.ClanUnits from the response. Units and crews are parsed by
        /// Query.GetUU and GetUF, clan members come from the mcm field, and then each unit is
        /// linked to its crew and its owner.
        /// </summary>
        public void GetClanUnits(Action onComplete = null, Action<RequestResult> onGet = null,
                                 Action<RequestResult> onError = null, Action<string> onFail = null) 
        {
            var dictionary = new Dictionary<string, string>();
            NetworkHelper.SendReceiveData<RequestResult>("ClanUnits", JsonHelper.ToJson(dictionary),
                (result, strTime) =>
                {
                    ProcessAction(onComplete);
                    if (result != null)
                    {
                        double longTime = System.Convert.ToDouble(strTime);
                        // Single quotes in the payload are replaced with double quotes so that it
                        // parses as JSON.
                        JSONObject usersFromJson = new JSONObject(result.Data.Replace("'", "\""), false);
                        List<HangarUnit> Units = new List<HangarUnit>();

                        List<UserUnit> userUnits = Query.instance.GetUU(usersFromJson);
                        List<UserCrew> userCrews = Query.instance.GetUF(usersFromJson);

                        /* ClanMembers */
                        List<ClanMember> clanMembers = new List<ClanMember>();
                        JSONObject membersJson = usersFromJson.GetField("mcm");

                        int i = 0;
                        JSONObject memberJson;

                        // When mcm is not an array, the member list stays empty and each unit
                        // keeps the clanMember that UnitConvert gave it.
                        if (membersJson.type == JSONObject.Type.ARRAY) {
                            for (; i < membersJson.list.Count; i++) {
                                memberJson = membersJson.list[i];
                                clanMembers.Add(JsonHelper.JsonTo<ClanMember>(memberJson.ToString()));
                            }
                        }

                        // The old list is replaced, not merged, so units absent from this response
                        // disappear.
                        Query.instance.ClanUnits = new List<HangarUnit>();
                        foreach (UserUnit userUnit in userUnits)
                        {
                            HangarUnit unit = Query.instance.UnitConvert(userUnit);
                            // Every match is assigned without breaking out of the loop, so if ids
                            // repeat, the last match wins; with no match the field keeps its
                            // converted value.
                            foreach (UserCrew crew in userCrews)
                            {
                                if (crew.id == userUnit.crew) unit.crew = crew;
                            }
                            foreach (ClanMember member in clanMembers)
                            {
                                if (member.id == userUnit.user) unit.clanMember = member;
                            }
                            Query.instance.ClanUnits.Add(unit);
                        }
                        ProcessAction(onGet, result);
                        
                    }
                },
                onError, onFail);
        }

        /// <summary>
        /// Removes a hired unit from HiredUnits once either its battle allowance or its time has
        /// run out. Units that are not hired, or whose sharingTime is 0, are left alone.
        /// </summary>
        public void ReturnUnit(HangarUnit unit)
        {
            if (unit.IsHired() && unit.sharingTime != 0)
            {
                // Expiry compares the stored server-time deadline with the current time converted
                // to server time. Example: with UnitHireBattles = 10, a sharingData of 10 removes
                // the unit even before the deadline.
                if (unit.sharingData >= (int)Settings.Get<JSONObject>(Def.UnitHireBattles).n ||
                    unit.sharingTime <= Query.LocalTimeToServer(Query.GetTimeNow()))
                {
                    Query.instance.HiredUnits.Remove(unit);
                    Query.instance.HangarChanged();
                }
            }
        }

        /// <summary>
        /// The hire price in money is a percentage of the unit's money price, rounded up: 9,999 at
        /// 15 percent gives ceil(1,499.85) = 1,500.
        /// </summary>
        public static int GetHirePriceM(HangarUnit unit)
        {
            return Convert.ToInt32(Math.Ceiling(unit.unit.GetPriceInMoney() * (double)Settings.Get<JSONObject>(Def.UnitHirePriceMPercent).n / 100.0));
        }

        /// <summary>
        /// Users at VIP level 5 or higher may always share. Others may share only if none of the
        /// clan units from the last GetClanUnits belongs to them.
        /// </summary>
        public bool CanShareUnit(User user)
        {
            if (user.GetUserVIP() >= 5)
                return true;
            foreach (HangarUnit unit in Query.instance.ClanUnits)
            {
                if (unit.clanMember.id == user.id) return false;       
            }
            return true;
        }
    }
}
