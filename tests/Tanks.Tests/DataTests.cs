using System;
using System.Collections.Generic;
using Tanks;
using UnityEngine;
using Xunit;

namespace Tanks.Tests
{
    // The data the services read from the server, through JsonHelper and the converters it registers.
    public class DataTests
    {
        // The mailbox as MailService.GetMail hands it to Query.GetUMM: clans (ClanConverter) and senders
        // (ClanMemberConverter) matched to each mail by id, rewards read as Bonus[] by their JsonName keys.
        [Fact]
        public void MailboxReadsClansSendersAndRewards()
        {
            const string data = "{\"mcc\":[{\"id\":7,\"name\":\"Steel\",\"treasury\":1500.5,\"level\":3,\"players\":12}],"
                + "\"mcm\":[{\"i\":42,\"n\":\"Ivan\",\"p\":1,\"o\":1,\"lg\":1.5e12}],"
                + "\"mm\":[{\"i\":1,\"u\":9,\"t\":3,\"b\":1000,\"e\":2000,\"m\":\"join us\",\"p\":\"Invite\",\"d\":7,\"s\":42,\"x\":false},"
                + "{\"i\":2,\"u\":9,\"t\":4,\"b\":1000,\"e\":2000,\"m\":\"gift\",\"p\":\"Gift\",\"d\":0,\"s\":0,\"x\":true,"
                + "\"r\":[{\"i\":0,\"t\":1,\"n\":50,\"o\":0},{\"i\":3,\"t\":4,\"n\":2,\"o\":11}]}]}";
            GameObject go = new GameObject("_Query");
            try
            {
                List<MailboxItem> mails = go.AddComponent<Query>().GetUMM(new JSONObject(data, false));

                Assert.Equal(2, mails.Count);
                MailboxItem invite = mails[0];
                Assert.Equal(MailType.ClanInvite, invite.type);
                Assert.Equal(new object[] { 7, "Steel", 1500.5, 3, 12 },
                    new object[] { invite.clan.id, invite.clan.name, invite.clan.experience, invite.clan.level, invite.clan.players });
                Assert.Equal(new object[] { 42, "Ivan", 1, true, 1.5e12 },
                    new object[] { invite.sender.id, invite.sender.name, invite.sender.position, invite.sender.isOnline, invite.sender.lastLogin });
                Assert.Null(invite.rewards);
                Assert.False(invite.isRead);

                MailboxItem gift = mails[1];
                Assert.True(gift.isRead);
                Assert.Equal(0, gift.clan.id);
                Assert.Equal(2, gift.rewards.Length);
                Assert.Equal(new object[] { BonusType.Gold, 50 }, new object[] { gift.rewards[0].type, gift.rewards[0].num });
                Assert.Equal(new object[] { 3, BonusType.Item, 11, 2 },
                    new object[] { gift.rewards[1].id, gift.rewards[1].type, gift.rewards[1].item, gift.rewards[1].num });
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(go);
            }
        }

        // A user as the server writes it (UserConverter: lists as text or arrays, the todo state as JSON text,
        // flags as bits), then a claimed reward as MailService.ClaimReward reads it: the reply's RequestResult
        // by its JsonName keys, its Data as Bonus[], each added to the user.
        [Fact]
        public void UserAndClaimedRewardFromServerReplies()
        {
            User user = JsonHelper.JsonTo<User>("{\"i\":9,\"n\":\"tester\",\"m\":100,\"g\":10.5,\"l\":4,\"b\":18,"
                + "\"bu\":\"3,4\",\"tor\":[1,2],\"tos\":\"{\\\"5\\\":2}\",\"dri\":9,\"gt\":1.7e12}");
            Assert.Equal(new object[] { 9, "tester", 100, 10.5f, 4, 7, 1.7e12 },
                new object[] { user.id, user.name, user.GetMoney(), user.gold, user.level, user.dailyRewardIndex, user.gameTime });
            Assert.Equal(new[] { 3, 4 }, user.battleSquad);
            Assert.Equal(new[] { 1, 2 }, user.todoReward);
            Assert.Equal(2, user.todoState[5]);

            // flags: bit n is flag n (18 = ChangeName | MessageShow)
            Assert.True(user.HasFlag(Flags.ChangeName) && user.HasFlag(Flags.MessageShow));
            Assert.False(user.HasFlag(Flags.HireUnit) || user.HasFlag(Flags.Tutorial));
            user.AddFlag(Flags.HireUnit);
            user.AddFlag(Flags.HireUnit);
            user.RemoveFlag(Flags.ChangeName);
            Assert.Equal(20, user.flags);

            RequestResult reply = JsonHelper.JsonTo<RequestResult>(
                "{\"r\":true,\"e\":0,\"d\":\"\",\"o\":\"[{\\\"t\\\":1,\\\"n\\\":5},{\\\"t\\\":3,\\\"n\\\":40,\\\"s\\\":true}]\"}");
            Assert.True(reply.Status);
            Bonus[] bonuses = JsonHelper.JsonTo<Bonus[]>(reply.Data);
            foreach (Bonus bonus in bonuses)
                user.AddNowBonus(bonus);
            Assert.Equal(15.5f, user.gold);
            Assert.Equal(40, user.experience);
            Assert.True(bonuses[1].shown);

            RequestResult error = JsonHelper.JsonTo<RequestResult>("{\"r\":false,\"e\":12,\"d\":\"ERR_NO_MAIL\",\"o\":null}");
            Assert.Equal(new object[] { false, 12, "ERR_NO_MAIL", null }, new object[] { error.Status, error.Id, error.ErrorKey, error.Data });
        }

        // A crew template as the static data's "cs" rows carry it (CrewConverter): the side is its own field, as a
        // hangar unit's crew is written, not the id.
        [Fact]
        public void CrewTemplateReadsItsSide()
        {
            Crew crew = JsonHelper.JsonTo<Crew>("{\"i\":1,\"n\":\"crew_01\",\"s\":3,\"s1\":1}");
            Assert.Equal(new object[] { 1, UnitSide.Allies, 1 }, new object[] { crew.id, crew.side, crew.skillId1 });
        }

        // The daily reset (Query.Update, the arena's daily reward): a new day once the server's day, the local
        // clock less Query.TimeDiff, is past the day of the last reset. Hours from the start of a day.
        [Theory]
        [InlineData(12, -1, true)]   // reset yesterday
        [InlineData(12, 1, false)]   // reset earlier today
        [InlineData(-1, -2, false)]  // the local clock is past midnight, the server's is not
        [InlineData(25, 23, true)]   // the server's clock is past midnight, the local one is not
        public void NewDayFollowsTheServersClock(int serverHour, int resetHour, bool newDay)
        {
            const double hour = 3600000.0;
            double now = Query.GetTimeNow();
            double dayStart = Math.Floor(now / Utility.TimeUtility.MillisecondsInDay) * Utility.TimeUtility.MillisecondsInDay;
            double oldDiff = Query.TimeDiff;
            try
            {
                Query.TimeDiff = now - (dayStart + serverHour * hour);
                Assert.Equal(newDay, Utility.TimeUtility.IsNewDay(dayStart + resetHour * hour));
            }
            finally
            {
                Query.TimeDiff = oldDiff;
            }
        }
    }
}
