using UnityEngine;
using Xunit;

namespace Tanks.Tests
{
    public class ClanTests
    {
        // ClanService.GetClanById, as the clan profile menu refreshes its clan: the GetClan reply becomes a Clan
        // (ClanConverter) with the fields the menus show.
        [Fact]
        public void GetClanReplyBecomesTheClan()
        {
            using (SignedServer server = new SignedServer())
            {
                server.Reply = m => "{\"r\":true,\"o\":{\"id\":12,\"name\":\"Steel\",\"flag\":\"flag-ru\",\"logo\":\"07\",\"treasury\":1500," +
                    "\"tax\":0.5,\"places\":30,\"join_price\":500,\"leaderName\":\"Boss\",\"power\":9000,\"players\":12,\"place\":3," +
                    "\"statement\":\"Hi\",\"level\":4}}";
                Clan clan = null;
                string failed = null;
                ClanService.Instance.GetClanById(12, null, c => clan = c, null, f => failed = f);
                server.Run(() => clan != null || failed != null);

                Assert.Null(failed);
                Assert.Equal("GetClan", server.Headers["Method"]);
                Assert.Equal("{\"id\":\"12\"}", server.Body);
                Assert.Equal(new object[] { 12, "Steel", "flag-ru", "07", 1500.0, 0.5, 30, 500, "Boss", 9000, 12, 3, "Hi", 4 },
                    new object[] { clan.id, clan.name, clan.flag, clan.logo, clan.experience, clan.tax, clan.places, clan.join_price,
                        clan.leaderName, clan.power, clan.players, clan.place, clan.statement, clan.level });
            }
        }

        // Rank permissions of the clan member menu: a member of lower rank (higher number) may be re-ranked by a
        // commander or better and kicked by a colonel or better; the owner sees every button.
        [Theory]
        [InlineData(1, 2, true, true)]
        [InlineData(2, 4, true, true)]
        [InlineData(3, 5, true, false)]
        [InlineData(4, 3, false, false)]
        [InlineData(5, 6, false, false)]
        public void MemberMenuFollowsRanks(int myRank, int memberRank, bool canRank, bool canKick)
        {
            GameObject root = new GameObject("UI Root");
            root.AddComponent<UIRoot>();
            new GameObject("Camera").AddComponent<Camera>().transform.parent = root.transform;
            GameObject go = new GameObject("ClanMemberContextMenu");
            go.transform.parent = root.transform;
            go.AddComponent<UISprite>();
            ClanMemberContextMenu menu = go.AddComponent<ClanMemberContextMenu>();
            menu.arrow = Child<UISprite>(go);
            menu.profileButton = Child<UIButton>(go);
            menu.rankButton = Child<UIButton>(go);
            menu.giftButton = Child<UIButton>(go);
            menu.kickButton = Child<UIButton>(go);
            menu.leaveButton = Child<UIButton>(go);
            menu.giftAmountLabel = Child<UILabel>(go);
            menu.grid = Child<UIGrid>(go);
            Query.instance.CurrentUser = JsonHelper.JsonTo<User>("{\"i\":1}");
            Query.instance.CurrentUser.clan_position = myRank;
            try
            {
                menu.SetData(new ClanMember { id = 2, position = memberRank }, null, null, null, null);

                Assert.Equal(canRank, menu.rankButton.gameObject.activeSelf);
                Assert.Equal(canKick, menu.kickButton.gameObject.activeSelf);
            }
            finally
            {
                Object.DestroyImmediate(root);
                Object.DestroyImmediate(Query.instance.gameObject);
            }
        }

        static T Child<T>(GameObject parent) where T : Component
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.transform.parent = parent.transform;
            return go.AddComponent<T>();
        }
    }
}
