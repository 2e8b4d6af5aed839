using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tanks.Tests
{
    public class PvpTests
    {
        const string Login = "wait 10; click UI Root/LoginNew/playButton; wait 20";
        const string Map = "click UI Root/MainMenu(Clone) OnBtnClickMap; wait 5";
        const string Tournament = "click UI Root/CampaignMapMenu(Clone) OnBtnTournamentClick; wait 3";

        const string DM = "UI Root/DeathMatchPopup(Clone)";
        const string Search = Map + "; click UI Root/CampaignMapMenu(Clone) OnDeathMatchButtonClick; wait 3; click " + DM + " AdjustTanks; wait 2;"
            + "click UI Root/SelectionUnits(Clone) OnBattleClick; wait 3; click " + DM + " OnBattleClick; wait 5";

        // A tier-3 user searches a death match: nobody joins his room (1 of 4); after the wait he ends the search
        // (CancelWait(true)): the room is left and killed, the death match's state shows again from its cache.
        [Fact]
        public void DeathMatchSearchedUntilTheWaitEnds()
        {
            using (GameRun run = GameRun.Lobby("Start.pvp.json"))
            {
                run.RunClean(Search);
                Assert.Equal(4, NetworkMenu.receivedRoom.maxPlayers);
                Assert.Single(NetworkMenu.receivedRoom.players);
                Assert.NotNull(PhotonNetwork.room);
                run.RunClean("wait 50; click UI Root/Dialog screen(Clone) OnCloseButton; wait 3");
                Assert.Null(PhotonNetwork.room);
                Assert.NotNull(UnityEngine.GameObject.Find(DM));
                Assert.Equal(0, FightService.Instance.GetCache<DeathMatchEvent>().battles);
            }
        }

        // After the wait the user, who bought VIP, plays on with the bot (CancelWait(false)): the bot, his squad's twin, fights
        // it on the death match's map to the end; EndGame gives the map's reward for the win or the loss with the VIP bonus,
        // kept alike on both sides, and back from the results the death match's state, fetched anew, counts the battle, and
        // its top list names the user.
        [Fact]
        public void DeathMatchPlayedWithTheBotAfterTheWait()
        {
            string prefs = GameRun.NewPrefs();
            using (GameRun run = new GameRun("Start.pvp.json", prefs))
            {
                run.RunClean(Login + "; " + BattleTests.BuyVip + "; " + Search + "; wait 50; click UI Root/Dialog screen(Clone) OnYesButton; wait 70");
                Assert.True(Heap.bots.Single().user.IsBot);
                Assert.Equal(RTMModel.myTanks.Count, RTMModel.enemyTanks.Count);
                bool won = RTMModel.gameEndStatus == GameEndStatus.Win;
                Assert.True(won || RTMModel.gameEndStatus == GameEndStatus.Lose);
                Assert.True((won ? RTMModel.enemyTanks : RTMModel.myTanks).All(t => t.dead));

                run.RunClean("click AllManagers(Clone)/UI Root/GameEndMenu(Clone) OnBtnClickClaimRewards; wait 20");
                Assert.Equal(won ? "Reward: 300 money, 60 experience, 20 parts, 0 gold; VIP: 60 money, 12 experience, 4 parts"
                    : "Reward: 100 money, 20 experience, 0 parts, 0 gold; VIP: 20 money, 4 experience, 0 parts", UnityEngine.Object.FindObjectOfType<BattleResultMenu>().rewardLabel.text);
                User user = Query.instance.CurrentUser;
                int[] kept = { user.GetMoney(), user.GetDetails(), user.experience };
                run.RunClean("click UI Root/BattleResultMenu(Clone) OnBtnClickNext; wait 5");
                Assert.Equal("1", UnityEngine.GameObject.Find(DM + "/pointsLabel").GetComponent<UILabel>().text);
                run.RunClean("click " + DM + " OnTopClick; wait 2");
                Assert.Equal(Query.instance.CurrentUser.name, UnityEngine.GameObject.Find("UI Root/TopPopup(Clone)/deathMatchTable/playerItemPrefab(Clone)/nameLabel").GetComponent<UILabel>().text);
                BattleTests.LoginAgain(run, prefs);
                user = Query.instance.CurrentUser;
                Assert.Equal(kept, new[] { user.GetMoney(), user.GetDetails(), user.experience });
            }
        }

        // A clan's owner (the clan made from the lobby) sets his tournament squad, searches for an opponent: nobody
        // comes, the search ends by its timeout (the room killed); logged in again, his squad is kept.
        [Fact]
        public void TournamentSquadSavedAndSearchTimesOut()
        {
            string prefs = GameRun.NewPrefs();
            using (GameRun run = new GameRun("Start.pvp.json", prefs))
            {
                const string C = "UI Root/ClanCreateMenu(Clone)", S = "UI Root/SelectionUnits(Clone)/tanksGrid";
                run.RunClean(Login + "; click UI Root/MainMenu(Clone) OnBtnClickClan; wait 2; type " + C + "/inputClanName Steel; click " + C + " OnBtnClickSelectCountry;"
                    + "click " + C + "/countryGrid/countryRendererPrefab(Clone) OnBtnClickCountrySelect; click " + C + " OnBtnClickCreate; wait 1;"
                    + "click UI Root/BuildingActionForGoldPopup(Clone) OnBtnClickUpgrade; wait 3;"
                    + "click UI Root/MainScreen/topMenu OnBtnClickBack; wait 2; " + Map + "; " + Tournament + "; click UI Root/TournamentPopup(Clone) AdjustTanks; wait 2");
                // the squad empty, the battle button is disabled
                Assert.Equal("button UI Root/SelectionUnits(Clone) OnBattleClick is disabled\n", run.Run("click UI Root/SelectionUnits(Clone) OnBattleClick"));
                run.RunClean("click " + S + "/item_0 OnClickTank; click " + S + "/item_1 OnClickTank; click " + S + "/item_2 OnClickTank; wait 1;"
                    + "click UI Root/SelectionUnits(Clone) OnBattleClick; wait 3; click UI Root/TournamentPopup(Clone) OnBattleClick; wait 5");
                Assert.Equal(1, NetworkMenu.roomID);
                Assert.NotNull(PhotonNetwork.room);
                run.RunClean("wait 65");
                Assert.Null(PhotonNetwork.room);
                Assert.Equal("networkAwaiting.upperTextAwaitingConfirm", UnityEngine.GameObject.Find("UI Root/Dialog screen(Clone)/textLabel").GetComponent<UILabel>().text);

                string again = run.RunOther(prefs, Login + "; " + Map + "; " + Tournament + "; tree");
                string squad = Regex.Match(again, "tankGrid \\[UIGrid\\](.*?)powerLabel \\[UILabel\\] \"(\\d+)/\"", RegexOptions.Singleline).Groups[1].Value;
                Assert.Equal(3, Regex.Matches(squad, "normalContainer").Count);
                Assert.Empty(run.Exceptions);
            }
        }
    }
}
