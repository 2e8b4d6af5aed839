using System.Linq;
using Tanks;
using UnityEngine;
using Xunit;

namespace Tanks.Tests
{
    // The base from the lobby by clicks, against the server's stand-in: buildings, fuel, the daily reward,
    // level up and the to-do rewards.
    public class BaseTests
    {
        static User Me
        {
            get { return Query.instance.CurrentUser; }
        }

        static BaseBuildingRenderer Building(BuildingType type)
        {
            return Object.FindObjectsOfType<BaseBuildingRenderer>().First(r => r.userBuilding != null && r.userBuilding.type == type);
        }

        // The path of the base's renderer of a building type, for click.
        static string Renderer(BuildingType type)
        {
            Transform t = Building(type).transform;
            string path = t.name;
            for (t = t.parent; t != null; t = t.parent)
                path = t.name + "/" + path;
            return path;
        }

        static string Label(string path)
        {
            return GameObject.Find(path).GetComponent<UILabel>().text;
        }

        // Frames after the client's allowance for a reply's latency (ReqLatency) has passed, so that its
        // clock reads the server's time of the last reply as past.
        static void Later(GameRun run)
        {
            System.Threading.Thread.Sleep(200);
            run.RunClean("wait 2");
        }

        // The market's money is collected; the radar is upgraded for money and its construction finished
        // for gold: the popup then shows level 2.
        [Fact]
        public void BuildingUpgradedSpedUpAndCollected()
        {
            using (GameRun run = GameRun.Lobby())
            {
                run.RunClean("click " + Renderer(BuildingType.Market) + "; wait 2");
                int money = Me.GetMoney();
                Assert.True(money > 500);
                string radar = Renderer(BuildingType.Radar);
                run.RunClean("click " + radar + "; wait 1; click UI Root/BuildingPopup(Clone) OnUpgradeClick; wait 2");
                Assert.Equal(money - 300, Me.GetMoney());
                Assert.Equal("1", Building(BuildingType.Radar).levelLabel.text);
                run.RunClean("click " + radar + "; wait 1; click UI Root/BuildingPopup(Clone) OnGoldButtonClick; wait 2");
                Assert.True(Me.gold < 2000);
                Later(run);
                run.RunClean("click " + radar + "; wait 1");
                Assert.Equal("2", Label("UI Root/BuildingPopup(Clone)/levelLabel"));
            }
        }

        // Fuel spent on a mission is bought back for gold, and a third of the tank refilled for an ad.
        [Fact]
        public void FuelBoughtAndRefilledForAd()
        {
            using (GameRun run = GameRun.Lobby())
            {
                const string fuel = "UI Root/MainScreen/topMenu/fuelMenu";
                RadarService.Instance.SpendFuel(10, null, r => { });
                run.RunClean("wait 2; click " + fuel + " OnFuelClick; wait 1; click UI Root/FillFuelPopup(Clone) OnBtnClickRestoreNormalFuel; wait 2");
                Later(run);
                Assert.Equal("15/15", Label(fuel + "/labelFuelCurrent"));
                Assert.Equal(1990, Me.gold);
                RadarService.Instance.SpendFuel(10, null, r => { });
                run.RunClean("wait 2; click " + fuel + " OnFuelClick; wait 1; click UI Root/FillFuelPopup(Clone) OnBtnClickRestoreNormalFuelForAds; wait 2");
                Later(run);
                Assert.Equal("10/15", Label(fuel + "/labelFuelCurrent"));
            }
        }

        // The airfield's daily chest is claimed and its gold shown in the reward popup.
        [Fact]
        public void DailyRewardClaimedAndShown()
        {
            using (GameRun run = GameRun.Lobby())
            {
                run.RunClean("click " + Renderer(BuildingType.Airfield) + "; wait 2");
                Assert.Equal("10", Label("UI Root/AirfieldRewardPopup(Clone)/itemGrid/itemPrefab(Clone)/labelCount"));
                Assert.Equal(2010, Me.gold);
                Assert.Equal(1, Me.dailyRewardIndex);
            }
        }

        // The market's 400 money gives the to-do points of the first keystone, whose reward is claimed.
        [Fact]
        public void TodoRewardClaimed()
        {
            using (GameRun run = GameRun.Lobby())
            {
                ClaimFirstTodoReward(run);
                Assert.Equal(2010, Me.gold);
                Assert.Contains(0, Me.todoReward);
            }
        }

        static void ClaimFirstTodoReward(GameRun run)
        {
            run.RunClean("click " + Renderer(BuildingType.Market) + "; wait 2; click UI Root/MainMenu(Clone) OnTodoListClick; wait 1");
            run.RunClean("click UI Root/TodoPopup(Clone)/keystoneContainers0/keystonePrefab(Clone); wait 2; click UI Root/TodoPopup(Clone) OnHintTabClick");
        }

        // The to-do reward's experience raises the level when the lobby shows after a battle: LevelUpMenu
        // shows the level's reward, and its button sends NewLevel.
        [Fact]
        public void LevelUpShowsMenuAndReward()
        {
            using (GameRun run = GameRun.Lobby())
            {
                ClaimFirstTodoReward(run);
                Heap.showBattleResult = true; // as a battle leaves it
                // the first objective (tos) is the upgrade, which leads to the main screen
                run.RunClean("click UI Root/TodoPopup(Clone)/todoGrid/todoItemPrefab(Clone); wait 1");
                Assert.Equal("2", Label("UI Root/LevelUpMenu(Clone)/labelLevel"));
                Assert.Equal("1000", Label("UI Root/LevelUpMenu(Clone)/rewardGrid/levelUpRewardPrefab(Clone)/labelAmount"));
                Heap.showBattleResult = false;
                run.RunClean("click UI Root/LevelUpMenu(Clone) OnBtnClickLevelUp; wait 2");
                Assert.Equal(2, Me.level);
                Assert.Equal(3010, Me.gold);
            }
        }

        // Gold for ads, three a day, as much as the popup shows: the fourth ad is refused by the count AdManager keeps
        // and the popup reads, until the server's clock, started before midnight, passes into the next day in the session.
        [Fact]
        public void FreeGoldThreeADayAndAgainAfterMidnight()
        {
            using (GameRun run = GameRun.Lobby(clock: "23:59:30"))
            {
                const string ad = "; click UI Root/CommercialPopup(Clone) OnButtonClick; wait 2";
                run.RunClean("click UI Root/MainMenu(Clone) OnCommercialClick; wait 1" + ad + ad + ad + ad);
                Assert.Equal("5", Label("UI Root/CommercialPopup(Clone)/rewardContainer/rewardPrefab(Clone)/labelCount"));
                Assert.Equal(2015, Me.gold);
                Assert.Equal("ERRFREEGOLDAMOUNT", Label("UI Root/Dialog screen(Clone)/textLabel"));

                // the client's reading of the server's clock passes midnight; the next frames start the new day
                double now = Query.LocalTimeToServer(Query.GetTimeNow());
                System.Threading.Thread.Sleep((int)(Utility.TimeUtility.MillisecondsInDay - now % Utility.TimeUtility.MillisecondsInDay) + 1000);
                run.RunClean("wait 2" + ad);
                Assert.Equal(2020, Me.gold);
            }
        }
    }
}
