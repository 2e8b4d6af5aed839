using System.Linq;
using Tanks;
using UnityEngine;
using Xunit;

namespace Tanks.Tests
{
    // The event from the lobby by clicks and taps, against the server's stand-in (Start.event.json: a user of level 6
    // in event 1; the map of Events/EventMap0, four cells by two of 200 points (EventMapMenu's prefab data) around
    // the screen's middle: the start cell 5, a bonus cell 4, an encounter 6, a fight 1).
    public class EventTests
    {
        const string Map = "UI Root/EventMapMenu(Clone)";
        const string Bonus = Map + "/bonusGrid/bonusPrefab(Clone)"; // [n]: the bonus of type n + 1
        const string Popup = "UI Root/EventStartPopup(Clone)";
        const string Return = "click " + Map + " OnMapButtonClick; wait 3; click UI Root/CampaignMapMenu(Clone) OnBtnClickEvent; wait 2";

        static UserMissionEvent Event
        {
            get { return EventService.Instance.GetFirstAvailableEvent(); }
        }

        static Cell.StateType State(int cell)
        {
            return EventService.Instance.GetCellState(Event.id, cell);
        }

        // A finger's tap in the cell's upper left quarter, off its middle: the map's area takes it (EventMapMenu.OnMapClick).
        static string Tap(int cell)
        {
            return "touch " + (280 + cell % 4 * 200) + " " + (500 - cell / 4 * 200) + " 0.1; wait 2";
        }

        // The event started; fuel bought for gold; an encounter's action gives reputation; a cell opened for fuel
        // collects its bonus, used at once; a bonus bought for an ad; leaving and coming back keeps the reputation,
        // whose reward is claimed from the start popup; the fight cell's battle won and its mission's reward kept;
        // coming back again, the claim button hidden, the reward and the reputation kept; so at the next login, which enters.
        [Fact]
        public void CellsOpenedEncounterActedFightWonRewardClaimed()
        {
            string prefs = GameRun.NewPrefs();
            using (GameRun run = new GameRun("Start.event.json", prefs))
            {
                run.RunClean("wait 5; click UI Root/LoginNew/playButton; wait 15");
                run.RunClean("click UI Root/MainMenu(Clone) OnBtnClickMap; wait 5; click UI Root/CampaignMapMenu(Clone) OnBtnClickEvent; wait 2");
                run.RunClean("click " + Popup + " OnStartEventClick; wait 3");
                Assert.NotNull(GameObject.Find(Map));

                run.RunClean(Tap(6) + "; click UI Root/FillFuelPopup(Clone) OnBtnClickRestoreEventFuel; wait 2");
                Assert.Equal(10, Query.instance.GetFuel(BuildingType.EventTower));
                run.RunClean(Tap(6) + "; click UI Root/EventMapEncounterPopup(Clone)/gridActions/actionPrefab(Clone); wait 2");
                Assert.Equal(Cell.StateType.Open, State(6));
                Assert.Equal(10, Query.instance.CurrentUser.eventReputation);

                run.RunClean(Tap(4));
                Assert.Equal(Cell.StateType.Open, State(4));
                Assert.Equal(9, Query.instance.GetFuel(BuildingType.EventTower));
                Assert.Equal(1, Event.GetBonus(Cell.BonusType.AllyPower));
                run.RunClean("click " + Bonus + "[2] OnUseClick; wait 2");
                Assert.Equal(0, Event.GetBonus(Cell.BonusType.AllyPower));
                Assert.NotNull(GameObject.Find(Map + "/buffBar"));
                run.RunClean("click " + Bonus + "[4] OnBtnClickBuy; wait 1; click UI Root/BuyEventBonusPopup(Clone) OnBuyForAdsClick; wait 2");
                Assert.Equal(1, Event.GetBonus(Cell.BonusType.RepairAll));

                float gold = Query.instance.CurrentUser.gold;
                run.RunClean(Return + "; click " + Popup + " OnClaimClick; wait 2; click " + Popup + " OnStartEventClick; wait 3");
                Assert.Equal(gold + 20, Query.instance.CurrentUser.gold);

                run.RunClean(Tap(1) + "; click UI Root/SelectionUnits(Clone) OnBattleClick; wait 60");
                Assert.Equal(GameEndStatus.Win, RTMModel.gameEndStatus);
                run.RunClean("click AllManagers(Clone)/UI Root/GameEndMenu(Clone) OnBtnClickClaimRewards; wait 20");
                Assert.Contains("Reward: 100 money, 10 experience", Object.FindObjectOfType<BattleResultMenu>().rewardLabel.text);
                run.RunClean("click UI Root/BattleResultMenu(Clone) OnBtnClickNext; wait 5");
                Assert.NotNull(GameObject.Find(Map));
                run.RunClean(Return);
                Assert.Equal("button " + Popup + " OnClaimClick is hidden\n", run.Run("click " + Popup + " OnClaimClick"));
                run.RunClean("click " + Popup + " OnStartEventClick; wait 3");
                Assert.Contains(0, Query.instance.CurrentUser.eventRewards);
                Assert.Equal(10, Query.instance.CurrentUser.eventReputation);

                // the fight's cell done, as the next login shows it
                run.Host.Dispose();
                run.Host.Start(Player.Program.FindResources(), prefs, "http://127.0.0.1:" + run.Port + "/");
                run.RunClean("wait 5; click UI Root/LoginNew/playButton; wait 15");
                Assert.Equal(Cell.StateType.Open, State(1));
                Assert.Equal(Query.instance.Units.Count, Event.squadData.Count(u => u.hp > 0));
                run.RunClean("click UI Root/MainMenu(Clone) OnBtnClickMap; wait 5; click UI Root/CampaignMapMenu(Clone) OnBtnClickEvent; wait 2");
                Assert.Equal("button " + Popup + " OnClaimClick is hidden\n", run.Run("click " + Popup + " OnClaimClick"));
                run.RunClean("click " + Popup + " OnStartEventClick; wait 3");
                Assert.NotNull(GameObject.Find(Map));
            }
        }
    }
}
