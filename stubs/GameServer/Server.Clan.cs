/*
 * Stand-in for the game's server: the clans. Clans live in memory across users; a user's clan and rank are
 * his "clan_id" and "clan_position" (1 the owner .. 6 a rookie, as Clan.RankType). A clan is kept as the
 * object the client's ClanConverter reads ("treasury" is the clan's experience). Prices and limits come from
 * the static settings ("def", in Def's order) and the clan tables ("cls"); gold packs for donations from
 * "cldgp"/"cldgpm".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Server
    {
        // Def's indexes of the settings read here.
        private const int DefSendGiftMoney = 18, DefSendGiftParts = 19, DefClanCreatePrice = 27, DefClanCreateMinLevel = 28,
            DefClanChangeFlagPrice = 29, DefClanChangeLogoPrice = 30, DefClanChangeTaxPrice = 31, DefClanChangeOwner = 32;
        private const int Owner = 1, Colonel = 2, Major = 3, Commander = 4, Rookie = 6;
        private const string TagSymbols = "123456789BCDFGHJKLMNPQRSTVWXYZ";

        private readonly Dictionary<int, JObject> clans = new Dictionary<int, JObject>();
        private int lastClanId;

        #region reading

        private string GetClan(UserState user, JObject body)
        {
            JObject clan;
            if (!clans.TryGetValue((int)body["id"], out clan))
                return Error(301, "ERRCLANNOTFOUND");
            return Ok(ClanReply(clan));
        }

        private string GetClanByName(UserState user, JObject body)
        {
            string name = ((string)body["s"] ?? string.Empty).Trim();
            JObject clan = clans.Values.FirstOrDefault(c => string.Equals((string)c["name"], name, StringComparison.OrdinalIgnoreCase));
            if (clan == null)
                return Error(301, "ERRCLANNOTFOUND");
            return Ok(ClanReply(clan));
        }

        // The members as ClanMemberConverter reads them.
        private string GetClanPlayers(UserState user, JObject body)
        {
            JArray members = new JArray(Members((int)body["id"]).Select(Member));
            return Ok(members.ToString(Formatting.None));
        }

        #endregion

        #region the owner's and officers' changes

        // name, flag, logo "s", join price "n" (-1: by invite only) and "b" ("True": the price's shortfall paid in
        // gold, at the ratio of the money offer). The creator is the owner; the price is taken as the client takes it.
        private string CreateClan(UserState user, JObject body)
        {
            string name = ((string)body["name"] ?? string.Empty).Trim();
            int price = Math.Abs(Def(DefClanCreatePrice));
            if (InClan(user))
                return Error(302, "ERRCLANMEMBER");
            if ((int)user.U["l"] < Def(DefClanCreateMinLevel))
                return Error(303, "ERRLEVEL");
            if (name.Length == 0 || clans.Values.Any(c => string.Equals((string)c["name"], name, StringComparison.OrdinalIgnoreCase)))
                return Error(304, "ERRCLANNAMEEXIST");
            double money = (double)user.U["m"];
            if ((string)body["b"] == "True")
            {
                double gold = GoldForMoney(price - money);
                if ((double)user.U["g"] < gold)
                    return Error(103, "ERRINSUFFICIENTRESOURCES");
                user.U["g"] = (double)user.U["g"] - gold;
                user.U["m"] = 0;
            }
            else
            {
                if (money < price)
                    return Error(306, "ERRMONEY");
                user.U["m"] = money - price;
            }

            JObject first = ClanLevels().OrderBy(l => (int)l["level"]).First();
            JObject clan = new JObject
            {
                { "id", ++lastClanId }, { "name", name }, { "flag", (string)body["flag"] ?? string.Empty },
                { "logo", (string)body["s"] ?? string.Empty }, { "treasury", 0 }, { "tax", 0 }, { "places", (int)first["place"] },
                { "join_price", int.Parse((string)body["n"] ?? "0") }, { "leaderName", user.U["n"] }, { "power", 0 },
                { "players", 0 }, { "place", 0 }, { "statement", string.Empty }, { "level", (int)first["level"] }
            };
            clans.Add(lastClanId, clan);
            Join(user, clan, Owner);
            return Ok(ClanReply(clan));
        }

        // "dic": [{ "s": KEY, "i": N, "n": TEXT }...] (RequestParameters) as ClanEditMenu collects them (name, flag,
        // logo, tax, join); flag, logo and tax changes cost their static prices, as the menu takes them.
        private string ChangeClanConfig(UserState user, JObject body)
        {
            JObject clan = OwnClan(user);
            if (clan == null || (int)user.U["clan_position"] > Colonel)
                return Error(307, "ERRCLANRANK");
            int price = 0;
            foreach (JObject p in body["dic"].Cast<JObject>())
            {
                string key = (string)p["s"];
                if (key == "flag")
                    price += Def(DefClanChangeFlagPrice);
                else if (key == "logo")
                    price += Def(DefClanChangeLogoPrice);
                else if (key == "tax")
                    price += Def(DefClanChangeTaxPrice);
            }
            if ((double)user.U["m"] < price)
                return Error(306, "ERRMONEY");
            foreach (JObject p in body["dic"].Cast<JObject>())
            {
                string key = (string)p["s"];
                string text = (string)p["n"];
                int value = (int?)p["i"] ?? 0;
                if (key == "name" && !string.IsNullOrEmpty(text))
                    clan["name"] = text;
                else if (key == "flag" || key == "logo")
                    clan[key] = text;
                else if (key == "tax")
                    clan["tax"] = value;
                else if (key == "join")
                    clan["join_price"] = value;
            }
            user.U["m"] = (double)user.U["m"] - price;
            return Ok("OK");
        }

        private string ChangeClanStatement(UserState user, JObject body)
        {
            JObject clan = OwnClan(user);
            if (clan == null || (int)user.U["clan_position"] > Colonel)
                return Error(307, "ERRCLANRANK");
            clan["statement"] = (string)body["s"] ?? string.Empty;
            return Ok("OK");
        }

        // A commander or better re-ranks a member of lower rank to a rank below his own (ClanMemberContextMenu).
        private string ChangeClanRank(UserState user, JObject body)
        {
            UserState member = UserById((int)body["id"]);
            int rank = int.Parse((string)body["r"]);
            int own = OwnRank(user);
            if (member == null || !SameClan(user, member) || own > Commander || OwnRank(member) <= own || rank <= own || rank > Rookie)
                return Error(307, "ERRCLANRANK");
            member.U["clan_position"] = rank;
            return Ok("OK");
        }

        // The owner hands the clan to a member named by tag for the static price; he becomes a rookie (as
        // ClanChangeLeaderMenu sets him).
        private string ChangeClanOwnerByTag(UserState user, JObject body)
        {
            UserState member = UserByTag((string)body["s"]);
            int price = Def(DefClanChangeOwner);
            if (member == null || member == user || !SameClan(user, member) || OwnRank(user) != Owner)
                return Error(307, "ERRCLANRANK");
            if ((double)user.U["m"] < price)
                return Error(306, "ERRMONEY");
            user.U["m"] = (double)user.U["m"] - price;
            member.U["clan_position"] = Owner;
            user.U["clan_position"] = Rookie;
            clans[(int)user.U["clan_id"]]["leaderName"] = member.U["n"];
            return Ok("OK");
        }

        // A colonel or better sends a member of lower rank away.
        private string FireFromClan(UserState user, JObject body)
        {
            UserState member = UserById((int)body["id"]);
            int own = OwnRank(user);
            if (member == null || !SameClan(user, member) || own > Colonel || OwnRank(member) <= own)
                return Error(307, "ERRCLANRANK");
            Leave(member);
            return Ok("OK");
        }

        // The owner leaves last: while others stay he must hand the clan on first; the last one out ends the clan.
        private string LeaveClan(UserState user, JObject body)
        {
            JObject clan = OwnClan(user);
            if (clan == null)
                return Error(308, "ERRCLANNOTMEMBER");
            if (OwnRank(user) == Owner && Members((int)clan["id"]).Count() > 1)
                return Error(309, "ERRCLANOWNER");
            Leave(user);
            if (!Members((int)clan["id"]).Any())
                clans.Remove((int)clan["id"]);
            return Ok("OK");
        }

        #endregion

        #region joining

        // An invite by the user's tag ("#TAG") goes into his mail, from the inviting officer (major or better).
        private string InviteToClanByTag(UserState user, JObject body)
        {
            JObject clan = OwnClan(user);
            UserState member = UserByTag((string)body["s"]);
            if (clan == null || OwnRank(user) > Major)
                return Error(307, "ERRCLANRANK");
            if (member == null)
                return Error(108, "NOUSER");
            if (InClan(member))
                return Error(302, "ERRCLANMEMBER");
            SendMail(member, user, 3, "mailbox.clanInvite.subject", "mailbox.clanInvite.message", (int)clan["id"], null);
            return Ok("OK");
        }

        // The answer to an invite mail ("id", "b" "True"/"False"): the mail goes; on yes the user joins as a rookie.
        private string RespondClanInvite(UserState user, JObject body)
        {
            JObject mail = MailById(user, (int)body["id"]);
            if (mail == null || (int)mail["t"] != 3)
                return Error(310, "ERRMAILNOTFOUND");
            user.Mail.Remove(mail);
            if ((string)body["b"] != "True")
                return Ok("OK");
            JObject clan;
            if (!clans.TryGetValue((int)mail["d"], out clan))
                return Error(301, "ERRCLANNOTFOUND");
            string refused = CanJoin(user, clan);
            if (refused != null)
                return refused;
            Join(user, clan, Rookie);
            return Ok("OK");
        }

        // Joining an open clan: its join price is taken (as ClanRemoteProfileMenu takes it); a clan by invite only
        // (join price -1) refuses.
        private string JoinClanManual(UserState user, JObject body)
        {
            JObject clan;
            if (!clans.TryGetValue((int)body["id"], out clan))
                return Error(301, "ERRCLANNOTFOUND");
            int price = (int)clan["join_price"];
            if (price < 0)
                return Error(311, "ERRCLANINVITEONLY");
            string refused = CanJoin(user, clan);
            if (refused != null)
                return refused;
            if ((double)user.U["m"] < price)
                return Error(306, "ERRMONEY");
            user.U["m"] = (double)user.U["m"] - price;
            Join(user, clan, Rookie);
            return Ok(ClanReply(clan));
        }

        #endregion

        #region treasury, skills, mail, gifts

        // A gold pack ("id", its index) goes into the treasury times its multiplier; the clan levels up as far as
        // the treasury reaches, each level spending its experience and adding its place (ClanService's loop).
        private string AddClanTreasury(UserState user, JObject body)
        {
            JObject clan = OwnClan(user);
            int index = (int)body["id"];
            JArray packs = (JArray)StaticData["cldgp"];
            if (clan == null)
                return Error(308, "ERRCLANNOTMEMBER");
            if (index < 0 || index >= packs.Count)
                return Error(100, "ERR");
            int gold = (int)packs[index];
            if ((double)user.U["g"] < gold)
                return Error(103, "ERRINSUFFICIENTRESOURCES");
            user.U["g"] = (double)user.U["g"] - gold;
            double treasury = (double)clan["treasury"] + gold * (double)StaticData["cldgpm"][index];
            JObject next;
            while ((next = ClanLevel((int)clan["level"] + 1)) != null && treasury >= (int)next["experience"])
            {
                clan["level"] = (int)clan["level"] + 1;
                clan["place"] = (int)clan["place"] + (int)next["place"];
                treasury -= (int)next["experience"];
            }
            clan["treasury"] = treasury;
            return Ok("OK");
        }

        // The user's next level of a clan skill ("id", Clan.Skills' number): its row's price in money, the clan's
        // level at least the row's.
        private string BuyClanSkill(UserState user, JObject body)
        {
            JObject clan = OwnClan(user);
            int skill = (int)body["id"];
            if (clan == null)
                return Error(308, "ERRCLANNOTMEMBER");
            JArray skills = user.U["skills"] as JArray ?? new JArray(Enumerable.Repeat(0, 7));
            if (skill < 1 || skill > skills.Count)
                return Error(100, "ERR");
            JObject row = ((JArray)StaticData["cls"]["clanSkillConfig"]).Cast<JObject>()
                .FirstOrDefault(r => (int)r["index"] == skill && (int)r["level"] == (int)skills[skill - 1] + 1);
            if (row == null || (int)clan["level"] < (int)row["clanLevel"])
                return Error(312, "ERRCLANLEVEL");
            if ((double)user.U["m"] < (int)row["money"])
                return Error(306, "ERRMONEY");
            user.U["m"] = (double)user.U["m"] - (int)row["money"];
            skills[skill - 1] = (int)skills[skill - 1] + 1;
            user.U["skills"] = skills;
            return Ok("OK");
        }

        // A colonel or better mails every member: subject "p" (ClanMessage's), text "s".
        private string ClanMail(UserState user, JObject body)
        {
            JObject clan = OwnClan(user);
            if (clan == null || OwnRank(user) > Colonel)
                return Error(307, "ERRCLANRANK");
            foreach (UserState member in Members((int)clan["id"]).ToList())
                SendMail(member, user, 2, (string)body["p"] ?? string.Empty, (string)body["s"] ?? string.Empty, (int)clan["id"], null);
            return Ok("OK");
        }

        // A gift to a clan mate: the giver pays the static money and parts (as ClanService takes them); the mate gets
        // them as a mail's reward to claim.
        private string SendDivMateGift(UserState user, JObject body)
        {
            UserState member = UserById((int)body["id"]);
            int money = Def(DefSendGiftMoney), parts = Def(DefSendGiftParts);
            if (member == null || member == user || !SameClan(user, member))
                return Error(308, "ERRCLANNOTMEMBER");
            if ((double)user.U["m"] < money || (int)user.U["pp"] < parts)
                return Error(306, "ERRMONEY");
            user.U["m"] = (double)user.U["m"] - money;
            user.U["pp"] = (int)user.U["pp"] - parts;
            JArray rewards = new JArray(MailBonus(0, money), MailBonus(2, parts));
            SendMail(member, user, 0, "mailbox.gift.subject", "mailbox.gift.message", (int)user.U["clan_id"], rewards);
            return Ok("OK");
        }

        #endregion

        #region helpers

        // The user's clan as Query.GetUserClan reads it from the login reply ("clan"), or null.
        private JObject UserClan(UserState user)
        {
            JObject clan = OwnClan(user);
            return clan == null ? null : JObject.Parse(ClanReply(clan));
        }

        // The clan with its members' count and power.
        private string ClanReply(JObject clan)
        {
            clan["players"] = Members((int)clan["id"]).Count();
            clan["power"] = Members((int)clan["id"]).Sum(Power);
            return clan.ToString(Formatting.None);
        }

        private JObject OwnClan(UserState user)
        {
            JObject clan;
            return InClan(user) && clans.TryGetValue((int)user.U["clan_id"], out clan) ? clan : null;
        }

        private static bool InClan(UserState user)
        {
            return ((int?)user.U["clan_id"] ?? 0) != 0;
        }

        private static int OwnRank(UserState user)
        {
            return InClan(user) ? (int)user.U["clan_position"] : int.MaxValue;
        }

        private static bool SameClan(UserState a, UserState b)
        {
            return InClan(a) && (int)a.U["clan_id"] == (int?)b.U["clan_id"];
        }

        private IEnumerable<UserState> Members(int clanId)
        {
            return users.Values.Where(u => (int?)u.U["clan_id"] == clanId);
        }

        private string CanJoin(UserState user, JObject clan)
        {
            if (InClan(user))
                return Error(302, "ERRCLANMEMBER");
            if (Members((int)clan["id"]).Count() >= (int)clan["places"])
                return Error(313, "ERRCLANFULL");
            return null;
        }

        private static void Join(UserState user, JObject clan, int rank)
        {
            user.U["clan_id"] = clan["id"];
            user.U["clan_position"] = rank;
        }

        private static void Leave(UserState user)
        {
            user.U["clan_id"] = 0;
            user.U["clan_position"] = 0;
        }

        // A member as ClanMemberConverter reads it: his power, online when his last request is within two of the
        // client's minute-long device checks (Query's ServerNotifyFrequency), his victories.
        private static JObject Member(UserState user)
        {
            return new JObject
            {
                { "i", user.U["i"] }, { "n", user.U["n"] }, { "l", user.U["l"] }, { "p", user.U["clan_position"] ?? 0 },
                { "pr", Power(user) }, { "o", Program.Now() - user.LastRequest < 120000 }, { "lg", user.U["gt"] }, { "v", user.U["r2"] }
            };
        }

        // The power of the user's tanks, as Query.TotalPower sums it.
        private static int Power(UserState user)
        {
            return user.Units.Sum(u => (int?)u["p"] ?? 0);
        }

        private UserState UserById(int id)
        {
            return users.Values.FirstOrDefault(u => (int)u.U["i"] == id);
        }

        // "#TAG": the user id in the game's base-30 tag (TriHex).
        private UserState UserByTag(string tag)
        {
            tag = (tag ?? string.Empty).Trim().TrimStart('#').ToUpperInvariant();
            if (tag.Length == 0 || tag.Any(c => TagSymbols.IndexOf(c) < 0))
                return null;
            int id = 0;
            foreach (char c in tag)
                id = id * TagSymbols.Length + TagSymbols.IndexOf(c);
            return UserById(id);
        }

        private IEnumerable<JObject> ClanLevels()
        {
            return ((JArray)StaticData["cls"]["clanLevelConfig"]).Cast<JObject>();
        }

        private JObject ClanLevel(int level)
        {
            return ClanLevels().FirstOrDefault(l => (int)l["level"] == level);
        }

        // Gold for the money a player lacks at the price of the shop's "money_offer_01" (the "so" row named so), as
        // ClanCreateMenu takes it (BuildingActionForGoldPopup.calculateRatio); no such offer: no price.
        private double GoldForMoney(double money)
        {
            JObject offer = StaticData["so"].Cast<JObject>().FirstOrDefault(o => (string)o["l"] == "money_offer_01");
            return offer == null ? double.MaxValue : money * (double)offer["m"];
        }

        #endregion
    }

    public partial class UserState
    {
        public long LastRequest;
    }
}
