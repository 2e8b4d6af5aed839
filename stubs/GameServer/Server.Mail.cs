/*
 * Stand-in for the game's server: the mail. Each user's mailbox lives in memory (UserState.Mail), so one
 * user's message, clan mail, invite or gift reaches another. A mail is kept as Query.GetUMM reads it: id "i",
 * owner "u", type "t" (Tanks.MailType: 0 news, 1 a user's message, 2 clan mail, 3 clan invite, 4 multi), sent
 * "b" and deleted "e" (server ms), text "m", subject "p", clan "d", sender "s", read "x", rewards "r" (Bonus[]).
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
        private int lastMailId;

        // The mailbox with the clans ("mcc", as ClanConverter reads them) and the senders ("mcm", as
        // ClanMemberConverter reads them) its mails name.
        private JObject MailData(UserState user)
        {
            JArray mailClans = new JArray();
            foreach (int id in user.Mail.Select(m => (int)m["d"]).Distinct())
            {
                JObject clan;
                if (clans.TryGetValue(id, out clan))
                    mailClans.Add(JObject.Parse(ClanReply(clan)));
            }
            JArray senders = new JArray();
            foreach (int id in user.Mail.Select(m => (int)m["s"]).Distinct())
            {
                UserState sender = UserById(id);
                if (sender != null)
                    senders.Add(Member(sender));
            }
            return new JObject { { "mm", user.Mail }, { "mcc", mailClans }, { "mcm", senders } };
        }

        private string GetMail(UserState user, JObject body)
        {
            return Ok(MailData(user).ToString(Formatting.None));
        }

        private string ReadMail(UserState user, JObject body)
        {
            JObject mail = MailById(user, (int)body["n"]);
            if (mail == null)
                return Error(310, "ERRMAILNOTFOUND");
            mail["x"] = true;
            return Ok("OK");
        }

        private string DeleteMail(UserState user, JObject body)
        {
            JObject mail = MailById(user, (int)body["n"]);
            if (mail == null)
                return Error(310, "ERRMAILNOTFOUND");
            user.Mail.Remove(mail);
            return Ok("OK");
        }

        // The mail's rewards go to the user (money and parts up to the storages' limits, gold, as User.AddNowBonus
        // adds them) and come back as Bonus[]; the mail goes, a multi mail stays without its rewards (as MailService.ClaimReward keeps it).
        private string ClaimMailReward(UserState user, JObject body)
        {
            JObject mail = MailById(user, (int)body["id"]);
            JArray rewards = mail == null ? null : mail["r"] as JArray;
            if (rewards == null || rewards.Count == 0)
                return Error(314, "ERRNOREWARD");
            foreach (JObject bonus in rewards)
            {
                int num = (int)bonus["n"];
                switch ((int)bonus["t"])
                {
                    case 0: user.U["m"] = (double)user.U["m"] + Math.Min(num, Math.Max(0, Limit(user, 5, 13) - (double)user.U["m"])); break;
                    case 1: user.U["g"] = (double)user.U["g"] + num; break;
                    case 2: user.U["pp"] = (int)user.U["pp"] + Math.Min(num, Math.Max(0, Limit(user, 6, 14) - (int)user.U["pp"])); break;
                }
            }
            if ((int)mail["t"] == 4)
                mail.Remove("r");
            else
                user.Mail.Remove(mail);
            return Ok(rewards.ToString(Formatting.None));
        }

        // A message to the user by id "u": subject "p", text "s".
        private string UserMessage(UserState user, JObject body)
        {
            UserState to = UserById((int)body["u"]);
            if (to == null)
                return Error(108, "NOUSER");
            SendMail(to, user, 1, (string)body["p"] ?? string.Empty, (string)body["s"] ?? string.Empty, 0, null);
            return Ok("OK");
        }

        private void SendMail(UserState to, UserState from, int type, string subject, string text, int clanId, JArray rewards)
        {
            JObject mail = new JObject
            {
                { "i", ++lastMailId }, { "u", to.U["i"] }, { "t", type }, { "b", Program.Now() }, { "e", 0 },
                { "m", text }, { "p", subject }, { "d", clanId }, { "s", from == null ? 0 : from.U["i"] }, { "x", false }
            };
            if (rewards != null)
                mail.Add("r", rewards);
            to.Mail.Add(mail);
        }

        private static JObject MailById(UserState user, int id)
        {
            return user.Mail.Cast<JObject>().FirstOrDefault(m => (int)m["i"] == id);
        }

        private static JObject MailBonus(int type, int num)
        {
            return new JObject { { "i", 0 }, { "t", type }, { "n", num }, { "s", false }, { "o", 0 } };
        }
    }
}
