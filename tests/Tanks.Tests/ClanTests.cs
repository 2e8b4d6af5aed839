using System.Linq;
using System.Text.RegularExpressions;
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

        internal const string Login = "wait 10; click UI Root/LoginNew/playButton; wait 20";
        internal const string Mail = "click UI Root/MainMenu(Clone) OnMailClick; wait 2; click UI Root/MailPopup(Clone)/mailTable/mailPrefab(Clone); wait 2";
        internal const string MailButton = "UI Root/MailPopup(Clone)/selectedMailTable/mailContentPrefab(Clone)";
        const string Profile = "UI Root/ClanProfileMenu(Clone)";
        // the clan's profile from the lobby, its members asked anew
        const string Clan = "click UI Root/MainScreen/topMenu OnBtnClickBack; wait 2; click UI Root/MainMenu(Clone) OnBtnClickClan; wait 3";

        // Two players against one server: A (this process) creates a clan and invites B, who takes the invite from
        // his mail and shows in the members' list (the second row, below the owner's); A makes him a fighter,
        // donates gold and mails the clan; B reads it and sees his rank in the clan's profile.
        [Fact]
        public void InviteByMailRankDonationAndClanMail()
        {
            using (GameRun run = new GameRun("Start.clan.json"))
            {
                string b = ClanOfTwo(run);
                float gold = Query.instance.CurrentUser.gold;
                string menu = Profile + "/membersContainer/hintSpawnPoint/ClanMemberContextMenu(Clone)";
                Assert.Equal("", run.Run(Clan + "; click " + Profile + "/membersContainer/gridClanPlayers/clanMemberPrefab(Clone)[1];"
                    + "click " + menu + " OnRankClick; click " + menu + " OnCorporalClick; wait 1; click UI Root/ClanChangeRankMenu(Clone) OnBtnClickChange; wait 2"));
                Assert.Equal("clanPosition5", OtherMember().labelRank.text);
                Assert.Equal("", run.Run("click " + Profile + " OnDonationsTabClick; click " + Profile + "/donateContainer/packsGrid/investPackPrefab(Clone); click " + Profile + "/donateContainer OnBtnClickDonate; wait 2;"
                    + "click " + Profile + " OnBtnClickMail; wait 1; type UI Root/ClanMailMenu(Clone)/labelText Meet at eight; click UI Root/ClanMailMenu(Clone) OnBtnClickSend; wait 2"));
                Assert.Equal(gold - 10, Query.instance.CurrentUser.gold);
                Assert.Equal(10, Query.instance.clan.experience);

                string seen = run.RunOther(b, Login + "; " + Mail + "; tree");
                Assert.Contains("text [UILabel] \"Meet at eight\"", seen);
                Assert.Contains("subjectLabel [UILabel] \"Steel\"", seen);
                seen = run.RunOther(b, Login + "; click UI Root/MainMenu(Clone) OnBtnClickClan; wait 3; tree");
                Assert.Contains("labelRank [UILabel] \"clanPosition5\"", seen); // his row, the only fighter
                Assert.Empty(run.Exceptions);
            }
        }

        // The mail between two players: A collects his market's money and sends B a gift (a mail with its reward) and
        // a private mail; B reads the private mail and deletes it, then claims the gift's reward; logged in again, he
        // has it and his mailbox is empty.
        [Fact]
        public void PrivateMailReadAndDeletedGiftRewardClaimed()
        {
            using (GameRun run = new GameRun("Start.clan.json"))
            {
                string b = ClanOfTwo(run);
                Assert.Equal("", run.Run("click UI Root/MainScreen/topMenu OnBtnClickBack; wait 2"));
                Transform market = Object.FindObjectsOfType<BaseBuildingRenderer>().First(r => r.userBuilding != null && r.userBuilding.type == Tanks.BuildingType.Market).transform;
                Assert.Equal("", run.Run("click UI Root/MainScreen/mainBase/" + market.parent.name + "/" + market.name + "; wait 2")); // the gift's money
                Assert.Equal("", run.Run("click UI Root/MainMenu(Clone) OnBtnClickClan; wait 3; click " + Profile + "/membersContainer/gridClanPlayers/clanMemberPrefab(Clone)[1]"));
                int id = OtherMember().GetMember().id;
                Assert.Equal("", run.Run("click " + Profile + "/membersContainer/hintSpawnPoint/ClanMemberContextMenu(Clone) OnGiftClick; wait 1; click UI Root/SendGiftPopup(Clone) OnButtonClick; wait 2; click UI Root/MainScreen/topMenu OnBtnClickBack; wait 2;"
                    + "click UI Root/MainMenu(Clone) OnMailClick; wait 2; click UI Root/MailPopup(Clone) ShowNewMail; type UI Root/MailPopup(Clone)/battleTagLabel " + Tanks.TriHex.GetCode(id) + ";"
                    + "type UI Root/MailPopup(Clone)/subjectLabel Hello; type UI Root/MailPopup(Clone)/contentLabel See you in battle; click UI Root/MailPopup(Clone) SendPrivateMail; wait 2"));

                string seen = run.RunOther(b, Login + "; " + Mail + "; tree; click " + MailButton + " OnGreenButtonClick; wait 2; tree;"
                    + "click UI Root/MailPopup(Clone)/mailTable/mailPrefab(Clone); wait 2; click " + MailButton + " OnGoldButtonClick; wait 2; tree")
                    + run.RunOther(b, Login + "; click UI Root/MainMenu(Clone) OnMailClick; wait 2; tree");
                string[] trees = seen.Split("ApplicationManager [ApplicationManager]");
                Assert.Contains("text [UILabel] \"See you in battle\"", trees[1]);
                Assert.Contains("subjectLabel [UILabel] \"Hello\"", trees[1]);
                string list(string tree) => Regex.Match(tree, "mailTable \\[UITable\\](.*?)selectedMailTable", RegexOptions.Singleline).Groups[1].Value;
                Assert.Contains("subjectLabel [UILabel] \"mailbox.gift.subject\"", list(trees[2]));
                Assert.DoesNotContain("Hello", list(trees[2]));
                int parts(string tree) => int.Parse(Regex.Match(tree, "labelProductionPoints \\[UILabel\\] \"(\\d+)\"").Groups[1].Value);
                Assert.Equal(parts(trees[2]) + 50, parts(trees[3])); // the money, 100, is over the storage's limit
                Assert.Equal(parts(trees[3]), parts(trees[4]));
                Assert.DoesNotContain("mailPrefab", list(trees[4]));
                Assert.Empty(run.Exceptions);
            }
        }

        // A (this process, level 10 from Start.clan.json) creates the clan "Steel" from the lobby, the money he lacks
        // paid in gold, and invites B, a new user in his own process, by tag; B accepts the invite from his mail.
        // Returns B's prefs folder.
        internal static string ClanOfTwo(GameRun run)
        {
            string b = GameRun.NewPrefs();
            string tag = Regex.Match(run.RunOther(b, Login + "; tree"), "labelBattleTag \\[UILabel\\] \"#(\\w+)\"").Groups[1].Value;
            const string C = "UI Root/ClanCreateMenu(Clone)", I = "UI Root/ClanInviteMenu(Clone)";
            Assert.Equal("", run.Run(Login + "; click UI Root/MainMenu(Clone) OnBtnClickClan; wait 2; type " + C + "/inputClanName Steel; click " + C + " OnBtnClickSelectCountry;"
                + "click " + C + "/countryGrid/countryRendererPrefab(Clone) OnBtnClickCountrySelect; click " + C + " OnBtnClickCreate; wait 1;"
                + "click UI Root/BuildingActionForGoldPopup(Clone) OnBtnClickUpgrade; wait 3;"
                + "click " + Profile + " OnBtnClickInvite; type " + I + "/inputTag " + tag + "; click " + I + " OnBtnClickInvite; wait 2"));
            string invite = run.RunOther(b, Login + "; " + Mail + "; tree; click " + MailButton + " OnGoldButtonClick; wait 3; tree");
            Assert.Contains("button1Label [UILabel] \"mailbox.action.accept\"", invite);
            Assert.Matches("mailTable \\[UITable\\]\\s+selectedMailTable", invite.Substring(invite.LastIndexOf("MailPopup(Clone)"))); // the mail list empty
            return b;
        }

        static ClanProfileClanMemberRenderer OtherMember()
        {
            return Object.FindObjectsOfType<ClanProfileClanMemberRenderer>().Single(r => r.labelName.text != Query.instance.CurrentUser.name);
        }

        static T Child<T>(GameObject parent) where T : Component
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.transform.parent = parent.transform;
            return go.AddComponent<T>();
        }
    }
}
