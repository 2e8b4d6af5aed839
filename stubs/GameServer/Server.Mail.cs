/*
 * Stand-in for the game's server: the mail's methods.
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
        private JObject MailData(UserState user)
        {
            return new JObject { { "mm", user.Mail }, { "mcc", new JArray() }, { "mcm", new JArray() } };
        }

        private string GetMail(UserState user, JObject body)
        {
            return Ok(MailData(user).ToString(Formatting.None));
        }
    }
}
