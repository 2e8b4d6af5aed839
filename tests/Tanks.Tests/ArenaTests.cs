using System.Linq;
using UnityEngine;
using Xunit;

namespace Tanks.Tests
{
    // The arena from the lobby by clicks, against the server's stand-in: battles against a defence squad, the
    // rating, the battle logs, the day's attempts bought back and a defenders' bonus.
    public class ArenaTests
    {
        static string Label(string path)
        {
            return GameObject.Find(path).GetComponent<UILabel>().text;
        }

        // The arena building's daily reward (its gold), then the arena (rating 0); the squad filled and set (it also defends),
        // the recommended power for it shown (the screen asks every 10 s; the bot's, no other user defending); an opponent
        // found and fought on the arena's map until the day's attempts are spent: the first win moves the rating and
        // the log lists that battle, its opponent's details shown; the attempts are bought back and a bonus bought.
        [Fact]
        public void ArenaBattleMovesTheRatingAndIsLogged()
        {
            using (GameRun run = GameRun.Lobby("Start.arena.json"))
            {
                const string popup = "UI Root/ArenaPopup(Clone)";
                Transform building = Object.FindObjectsOfType<BattleArenaBuildingRenderer>().First(r => r.userBuilding != null).transform;
                string arena = "UI Root/MainScreen/mainBase/" + building.parent.name + "/" + building.name;
                float gold = Query.instance.CurrentUser.gold;
                run.RunClean("click " + arena + "; wait 3; click UI Root/ShopPurchaseComplete(Clone) OnBtnClickClose; wait 2; click " + arena + "; wait 3");
                Assert.Equal("0", Label(popup + "/placeLabel"));
                Assert.Equal(gold + 10, Query.instance.CurrentUser.gold);

                run.RunClean("click " + popup + " AdjustTanks; wait 11");
                Assert.Equal("400", Object.FindObjectOfType<SelectionUnits>().recommSquadPower.text);
                run.RunClean("click UI Root/SelectionUnits(Clone) OnBattleClick; wait 3");
                for (int battle = 1; battle <= 10; battle++)
                {
                    run.RunClean("click " + popup + " OnBattleClick; wait 5; click UI Root/ArenaSearchOpponentPopup(Clone) OnBtnFightClick; wait 60");
                    Assert.Equal("a01", Heap.currentMapName);
                    bool won = RTMModel.gameEndStatus == GameEndStatus.Win;
                    run.RunClean("click AllManagers(Clone)/UI Root/GameEndMenu(Clone) " + (won ? "OnBtnClickClaimRewards" : "OnBtnClickBack") + "; wait 20");
                    if (Object.FindObjectOfType<LevelUpMenu>() != null) // the battles' experience raises the level
                        run.RunClean("click UI Root/LevelUpMenu(Clone) OnBtnClickLevelUp; wait 2");
                    if (battle == 1) // no VIP bought: the reward's VIP part is none
                        Assert.EndsWith("VIP: 0 money, 0 experience, 0 parts", Object.FindObjectOfType<BattleResultMenu>().rewardLabel.text);
                    run.RunClean("click UI Root/BattleResultMenu(Clone) OnBtnClickNext; wait 5");
                    if (battle > 1)
                        continue;
                    Assert.True(won);
                    Assert.Equal("20", Label(popup + "/placeLabel"));
                    run.RunClean("click " + popup + " OnLogClick; wait 2; click UI Root/LogMenu(Clone)/gridLog/stateRendererPrefab(Clone) OnBtnClickShowInfo; wait 1");
                    Assert.Equal("Bot", Label("UI Root/LogMenu(Clone)/gridLog/stateRendererPrefab(Clone)/labelEnemyName"));
                    Assert.Equal("20", Label("UI Root/LogMenu(Clone)/gridLog/stateRendererPrefab(Clone)/labelDeltaPlaces"));
                    Assert.Equal("400", Label("UI Root/ArenaOpponentInfo(Clone)/totalPowerLabel"));
                    Assert.Equal(4, Object.FindObjectsOfType<LogInfoMenuItemRenderer>().Length);
                    run.RunClean("click UI Root/LogMenu(Clone) OnBtnClickClose; wait 1");
                }

                gold = Query.instance.CurrentUser.gold;
                run.RunClean("click " + popup + " OnBattleClick; wait 2; click UI Root/ArenaRestoreBattlesPopup(Clone) OnButtonClick; wait 2");
                Assert.Equal("10/10", Label(popup + "/buttonValueLabel"));
                Assert.Equal(gold - 5, Query.instance.CurrentUser.gold);

                run.RunClean("click " + popup + " OnAttackBonusClick; wait 2; click UI Root/ArenaDefenceBonusPopup(Clone) OnBuyClick; wait 2");
                Assert.True(Object.FindObjectOfType<ArenaPopup>().activeDamageBonusContainer.gameObject.activeSelf);
                double left = ArenaService.Instance.GetCache<BattleRequestResult>().attackBonusExpirationTime - Query.LocalTimeToServer(Query.GetTimeNow());
                Assert.InRange(left, 23.9 * 3600000, 24 * 3600000);
                Assert.Equal(gold - 25, Query.instance.CurrentUser.gold);
            }
        }
    }
}
