using System;
using System.IO;
using Xunit;

namespace Tanks.Tests
{
    public class ProfileTests
    {
        public ProfileTests()
        {
            // the social state and VK's sign-in are the process's, as the app's run's: each run starts them anew
            SocialManager.Instance.Disappear();
            typeof(com.playGenesis.VkUnityPlugin.VkApi).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        }

        const string Friends = "UI Root/FriendsPopup(Clone)";

        // Linking VK (vk-signin.json) makes the network's friends the ones to invite; an invited friend is listed
        // on the next opening and removed from the list by its menu.
        [Fact]
        public void FriendsAfterLinking()
        {
            using (GameRun run = GameRun.Lobby())
            {
                run.RunClean("click UI Root/MainScreen/topMenu ShowProfile; wait 1; click UI Root/ProfilePopup(Clone) OnBtnClickVkLink; wait 5;" +
                    "click UI Root/MainMenu(Clone) OnFriendsClick; wait 3; click " + Friends + " InviteFriendsClick; wait 2;" +
                    "type " + Friends + "/input Ann; click " + Friends + " OnSearchClick;" +
                    "click " + Friends + "/searchGrid/searchRenderer(Clone); click " + Friends + " OnSendInviteClick; wait 2;" +
                    "click " + Friends + " Close; wait 1; click UI Root/MainMenu(Clone) OnFriendsClick; wait 3");
                Assert.Contains("nameLabel [UILabel] \"Anna Friend\"", run.Host.Tree());

                run.RunClean("click " + Friends + "/friendsGrid/friendRenderer(Clone);" +
                    "click " + Friends + "/hintSpawnPoint/FriendsPopupContextMenu(Clone) OnRemoveClick; wait 2");
                Assert.Contains("friendsCount [UILabel] \"0/20\"", run.Host.Tree());
            }
        }

        // A friend in the game today (another device signed in to VK as Anna) gives the friends' reward: claimed, it shows
        // and the gold rises by the settings' reward; in a later start of the same user VK is still signed in (the SDK keeps
        // its sign-in on the device) and the friends list opens.
        [Fact]
        public void FriendsRewardClaimedAndFriendsOpenInALaterStart()
        {
            string prefs = GameRun.NewPrefs(), anna = Path.Combine(prefs, "vk-anna.json");
            using (GameRun run = new GameRun("Start.lobby.json", prefs))
            {
                File.WriteAllText(anna, "{\"user\": {\"id\": 200002, \"first_name\": \"Anna\", \"last_name\": \"Friend\"}}");
                Environment.SetEnvironmentVariable("VK_SIGNIN_FILE", anna); // the other device's sign-in
                run.RunOther(GameRun.NewPrefs(), "wait 5; click UI Root/LoginNew/playButton; wait 15; " + LinkVk);
                Environment.SetEnvironmentVariable("VK_SIGNIN_FILE", null);
                run.RunClean("wait 5; click UI Root/LoginNew/playButton; wait 15; " + LinkVk + "; click UI Root/MainMenu(Clone) OnFriendsClick; wait 3;" +
                    "click " + Friends + " InviteFriendsClick; wait 2; type " + Friends + "/input Ann; click " + Friends + " OnSearchClick;" +
                    "click " + Friends + "/searchGrid/searchRenderer(Clone); click " + Friends + " OnSendInviteClick; wait 2;" +
                    "click " + Friends + " Close; wait 1; click UI Root/MainMenu(Clone) OnFriendsClick; wait 3");
                float gold = Query.instance.CurrentUser.gold;
                run.RunClean("click " + Friends + " OnClaimButtonClick; wait 2");
                Assert.Equal(gold + 10, Query.instance.CurrentUser.gold);
                Assert.NotNull(UnityEngine.GameObject.Find("UI Root/ShopPurchaseComplete(Clone)"));

                string again = run.RunOther(prefs, "wait 5; click UI Root/LoginNew/playButton; wait 15; click UI Root/MainMenu(Clone) OnFriendsClick; wait 3; tree");
                Assert.Contains("friendsCount [UILabel] \"1/20\"", again);
                Assert.Empty(run.Exceptions);
            }
        }

        const string LinkVk = "click UI Root/MainScreen/topMenu ShowProfile; wait 1; click UI Root/ProfilePopup(Clone) OnBtnClickVkLink; wait 5";

        // The first player renamed; another, new on this device, finds him by his tag and sees the new name.
        [Fact]
        public void RenamedPlayerIsSeenByAnother()
        {
            using (GameRun run = GameRun.Lobby())
            {
                run.RunClean("click UI Root/MainScreen/topMenu ShowProfile; wait 1; click UI Root/ProfilePopup(Clone) OnBtnClickChangeName;" +
                    "type UI Root/RenamePopup(Clone)/inputName Alice; click UI Root/RenamePopup(Clone) OnBtnClickRename; wait 2");
                NextPlayer(run);
                run.RunClean("click UI Root/MainMenu(Clone) OnBtnClickTop; wait 2; click UI Root/TopPopup(Clone) OnPlayerSearchClick;" +
                    "type UI Root/TopSearchPopup(Clone)/input #2; click UI Root/TopSearchPopup(Clone) OnSearchClick; wait 2");
                Assert.Contains("labelPlayerName [UILabel] \"Alice\"", run.Host.Tree());
            }
        }

        // The first player's clan on the clans' tab, its power that of its member's tanks; two players on the server, listed
        // on the players' tab by rating, then by who came first.
        [Fact]
        public void TopsListClansAndPlayersInOrder()
        {
            using (GameRun run = GameRun.Lobby("Start.clan.json"))
            {
                const string C = "UI Root/ClanCreateMenu(Clone)";
                run.RunClean("click UI Root/MainMenu(Clone) OnBtnClickClan; wait 2; type " + C + "/inputClanName Steel; click " + C + " OnBtnClickSelectCountry;" +
                    "click " + C + "/countryGrid/countryRendererPrefab(Clone) OnBtnClickCountrySelect; click " + C + " OnBtnClickCreate; wait 1;" +
                    "click UI Root/BuildingActionForGoldPopup(Clone) OnBtnClickUpgrade; wait 3");
                NextPlayer(run);
                run.RunClean("click UI Root/MainMenu(Clone) OnBtnClickTop; wait 2");
                Assert.Matches("clanNameLabel \\[UILabel\\] \"Steel\"\\s+powerLabel \\[UILabel\\] \"[1-9]\\d*\"\\s+placeLabel \\[UILabel\\] \"1\"", run.Host.Tree());
                run.RunClean("click UI Root/TopPopup(Clone) OnPlayersTabClick; wait 1");
                string tree = run.Host.Tree();
                int first = tree.IndexOf("nameLabel [UILabel] \"Guest1\""), second = tree.IndexOf("nameLabel [UILabel] \"Guest2\"");
                Assert.True(first > 0 && second > first, tree);
            }
        }

        // The player links VK and unlinks it, which leaves the device without a login: the next play is a new player's.
        static void NextPlayer(GameRun run)
        {
            run.RunClean("click UI Root/MainScreen/topMenu ShowProfile; wait 1; click UI Root/ProfilePopup(Clone) OnBtnClickVkLink; wait 5;" +
                "click UI Root/MainScreen/topMenu ShowProfile; wait 1; click UI Root/ProfilePopup(Clone) OnBtnClickVkLink; wait 1;" +
                "click UI Root/ProfileLinkPopup(Clone) OnYesClick; wait 5; click UI Root/LoginNew/playButton; wait 15");
        }
    }
}
