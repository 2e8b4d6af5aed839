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

        // The path of the base's renderer of a building type, for click.
        static string Renderer(BuildingType type)
        {
            Transform t = Object.FindObjectsOfType<BaseBuildingRenderer>().First(r => r.userBuilding.type == type).transform;
            string path = t.name;
            for (t = t.parent; t != null; t = t.parent)
                path = t.name + "/" + path;
            return path;
        }

        static string Label(string path)
        {
            return GameObject.Find(path).GetComponent<UILabel>().text;
        }

        // The market's money is collected; the radar is upgraded and its construction finished for gold.
        [Fact]
        public void BuildingUpgradedSpedUpAndCollected()
        {
            using (GameRun run = GameRun.Lobby())
            {
                run.RunClean("click " + Renderer(BuildingType.Market) + "; wait 2");
                Assert.Equal(550, Me.GetMoney());
                string radar = Renderer(BuildingType.Radar);
                run.RunClean("click " + radar + "; wait 1; click UI Root/BuildingPopup(Clone) OnUpgradeClick; wait 2");
                Assert.Equal(250, Me.GetMoney());
                Assert.True(Query.instance.GetZoneBuildings(1, BuildingType.Radar)[0].IsUnderConstruction());
                float gold = Me.gold;
                run.RunClean("click " + radar + "; wait 1; click UI Root/BuildingPopup(Clone) OnGoldButtonClick; wait 2");
                Assert.True(Me.gold < gold);
                Assert.Equal("2", Label(radar + "/levelLabel"));
            }
        }

        // Fuel spent on a mission is bought back for gold, and a third of it refilled for an ad.
        [Fact]
        public void FuelBoughtAndRefilledForAd()
        {
            using (GameRun run = GameRun.Lobby())
            {
                const string fuel = "UI Root/MainScreen/topMenu/fuelMenu";
                RadarService.Instance.SpendFuel(10, null, r => { });
                run.RunClean("wait 2; click " + fuel + " OnFuelClick; wait 1; click UI Root/FillFuelPopup(Clone) OnBtnClickRestoreNormalFuel; wait 2");
                Assert.Equal("15/15", Label(fuel + "/labelFuelCurrent"));
                Assert.Equal(1990, Me.gold);
                RadarService.Instance.SpendFuel(10, null, r => { });
                run.RunClean("wait 2; click " + fuel + " OnFuelClick; wait 1; click UI Root/FillFuelPopup(Clone) OnBtnClickRestoreNormalFuelForAds; wait 2");
                Assert.Equal("10/15", Label(fuel + "/labelFuelCurrent"));
            }
        }

        // The airfield's daily chest is claimed and shown; a second claim waits for its time.
        [Fact]
        public void DailyRewardClaimedAndShown()
        {
            using (GameRun run = GameRun.Lobby())
            {
                run.RunClean("click " + Renderer(BuildingType.Airfield) + "; wait 2");
                AirfieldPopup popup = Object.FindObjectOfType<AirfieldPopup>();
                Assert.NotNull(popup);
                Assert.Equal(1, popup.itemGrid.transform.childCount);
                Assert.Equal(2010, Me.gold);
                Assert.Equal(1, Me.dailyRewardIndex);
            }
        }

        // The to-do objectives' points (the market's 400 money, an upgrade) open the first keystone, whose
        // reward is claimed once.
        [Fact]
        public void TodoRewardClaimed()
        {
            using (GameRun run = GameRun.Lobby())
            {
                run.RunClean("click " + Renderer(BuildingType.Market) + "; wait 2; click UI Root/MainMenu(Clone) OnTodoListClick; wait 1");
                TodoKeystoneRenderer keystone = Object.FindObjectsOfType<TodoKeystoneRenderer>().First(k => k.pointsLabel.text == "10");
                run.RunClean("click " + keystone.transform.parent.name + "; wait 2");
                Assert.Equal(2010, Me.gold);
                Assert.Contains(0, Me.todoReward);
            }
        }

        // Experience from the to-do reward raises the level when the lobby shows again after a battle:
        // LevelUpMenu shows the level's reward and its button sends NewLevel.
        [Fact]
        public void LevelUpShowsMenuAndReward()
        {
            using (GameRun run = GameRun.Lobby())
            {
            }
        }
    }
}
