/*
 * Stand-in for the game's server: the settings' methods (language, push notifications' settings, feedback),
 * the device's push registration and the admin window's tank purchase.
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
        private const int FlagFirstPush = 11;

        // The user's language, upper-cased as the client keeps it; the login gives it back ("lc").
        private string ChangeLocale(UserState user, JObject body)
        {
            string locale = (string)body["s"];
            if (string.IsNullOrEmpty(locale))
                return Error(100, "ERR");
            user.U["lc"] = locale.ToUpperInvariant();
            return Ok("OK");
        }

        // The push notifications' settings, one flag each from bit 11 of the user's flags, as User reads them
        // from the login.
        private string SetPushSettings(UserState user, JObject body)
        {
            int flags = (int)user.U["b"];
            int[] settings = body["a"].Values<int>().ToArray();
            for (int i = 0; i < settings.Length; i++)
                flags = settings[i] > 0 ? flags | (1 << (FlagFirstPush + i)) : flags & ~(1 << (FlagFirstPush + i));
            user.U["b"] = flags;
            return Ok("OK");
        }

        // Feedback (a title, a text and 1-5 stars) is kept; the first one brings the static data's feedback
        // bonus ("fbb": items), the reply lists the bonuses given (as Bonus: stack id, type, number, item).
        private string AddFeedback(UserState user, JObject body)
        {
            int stars;
            if (!int.TryParse((string)body["r"], out stars) || stars < 1 || stars > 5)
                return Error(100, "ERR");
            feedback.Add(new JObject { { "u", user.U["i"] }, { "nm", body["nm"] }, { "p", body["p"] }, { "r", stars }, { "t", Program.Now() } });
            JArray bonuses = new JArray();
            if (!user.FeedbackRewarded)
            {
                user.FeedbackRewarded = true;
                foreach (JObject bonus in StaticData["fbb"] ?? new JArray())
                {
                    int stack = AddItem(user, (int)bonus["o"], (int)bonus["n"]);
                    bonuses.Add(new JObject { { "i", stack }, { "t", bonus["t"] }, { "n", bonus["n"] }, { "o", bonus["o"] } });
                }
            }
            return Ok(bonuses.ToString(Formatting.None));
        }

        private readonly JArray feedback = new JArray();

        // The device's push token for its platform (0 iOS, 1 Android, 2 Windows), kept with the user.
        private string InitializeForPush(UserState user, JObject body)
        {
            string token = (string)body["s"];
            if (string.IsNullOrEmpty(token))
                return Error(100, "ERR");
            user.PushToken = token;
            user.PushPlatform = (int?)body["d"] ?? 0;
            return Ok("OK");
        }

        // A test push to the user's device: there is no push service to send it, so it is accepted once the device
        // is registered.
        private string PushTest(UserState user, JObject body)
        {
            if (string.IsNullOrEmpty(user.PushToken))
                return Error(100, "ERR");
            return Ok("OK");
        }

        // The admin window's tank purchase: a vehicle of the static data at its price, into a free slot, from the
        // level it asks (the client's checks in Query.BuyTank); the reply holds the new unit's row.
        private string BuyUnit(UserState user, JObject body)
        {
            JObject du = DefaultUnit((int)body["u"]);
            if (du == null)
                return Error(100, "ERR");
            float money = (float)du["m"], gold = (float)du["g"];
            if (Money(user) < money || Gold(user) < gold)
                return Error(103, "ERRINSUFFICIENTRESOURCES");
            if ((int)user.U["sl"] <= user.Units.Count)
                return Error(100, "ERRSLOTEXIST");
            if ((int)user.U["l"] < (int)du["lm"])
                return Error(100, "ERRLEVEL");
            AddMoney(user, -money);
            AddGold(user, -gold);
            JObject unit = NewUnit(du, NextId(user.Units, "i", (int)user.U["i"] * 100 + 1), (int)user.U["i"]);
            user.Units.Add(unit);
            return Ok(new JArray(unit).ToString(Formatting.None));
        }
    }

    public partial class UserState
    {
        public bool FeedbackRewarded;
        public string PushToken;
        public int PushPlatform;
    }
}
