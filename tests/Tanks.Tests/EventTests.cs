using System.Linq;
using Tanks;
using UnityEngine;
using Xunit;

namespace Tanks.Tests
{
    // The event from the lobby by clicks, against the server's stand-in (Start.event.json: a user of level 6 in
    // event 1; the map of Events/EventMap0: the start cell 1, a bonus cell 0, an encounter 2, a fight 4).
    public class EventTests
    {
        const string Map = "UI Root/EventMapMenu(Clone)";

        static UserMissionEvent Event
        {
            get { return EventService.Instance.GetFirstAvailableEvent(); }
        }

        static Cell.StateType State(int cell)
        {
            return EventService.Instance.GetCellState(Event.id, cell);
        }

        // A cell tapped: the map hands the tile its index (EventMapMenu.OnMapClick); tiles share one name.
        static void Tap(GameRun run, int cell)
        {
            Object.FindObjectsOfType<EventMapTileRenderer>().First(t => t.index == cell).OnClick(cell);
            run.RunClean("wait 2");
        }

        static EventMapBonusRenderer Bonus(Cell.BonusType type)
        {
            return GameObject.Find(Map + "/bonusGrid").transform.GetChild((int)type).GetComponent<EventMapBonusRenderer>();
        }

        // The event started; fuel bought for gold; a cell opened for fuel collects its bonus, used at once; a bonus
        // bought for an ad; an encounter's action gives reputation; the fight cell's battle won and its mission's
        // reward kept; the reward claimed from the start popup.
        [Fact]
        public void CellsOpenedEncounterActedFightWonRewardClaimed()
        {
            string prefs = GameRun.NewPrefs();
            using (GameRun run = new GameRun("Start.event.json", prefs))
            {
                run.RunClean("wait 5; click UI Root/LoginNew/playButton; wait 15");
                run.RunClean("click UI Root/MainMenu(Clone) OnBtnClickMap; wait 5; click UI Root/CampaignMapMenu(Clone) OnBtnClickEvent; wait 2");
                run.RunClean("click UI Root/EventStartPopup(Clone) OnStartEventClick; wait 3");
                Assert.NotNull(GameObject.Find(Map));

                Tap(run, 0);
                run.RunClean("click UI Root/FillFuelPopup(Clone) OnBtnClickRestoreEventFuel; wait 2");
                Assert.Equal(10, Query.instance.GetFuel(BuildingType.EventTower));
                Tap(run, 0);
                Assert.Equal(Cell.StateType.Open, State(0));
                Assert.Equal(9, Query.instance.GetFuel(BuildingType.EventTower));
                Assert.Equal(1, Event.GetBonus(Cell.BonusType.AllyPower));

                Bonus(Cell.BonusType.AllyPower).OnUseClick();
                run.RunClean("wait 2");
                Assert.Equal(0, Event.GetBonus(Cell.BonusType.AllyPower));
                Assert.NotNull(GameObject.Find(Map + "/buffBar"));

                Bonus(Cell.BonusType.RepairAll).OnBtnClickBuy();
                run.RunClean("wait 1; click UI Root/BuyEventBonusPopup(Clone) OnBuyForAdsClick; wait 2");
                Assert.Equal(1, Event.GetBonus(Cell.BonusType.RepairAll));

                Tap(run, 2);
                run.RunClean("click UI Root/EventMapEncounterPopup(Clone)/gridActions/actionPrefab(Clone); wait 2");
                Assert.Equal(Cell.StateType.Open, State(2));
                Assert.Equal(10, Query.instance.CurrentUser.eventReputation);

                Tap(run, 4);
                run.RunClean("click UI Root/SelectionUnits(Clone) OnBattleClick; wait 60");
                Assert.Equal(GameEndStatus.Win, RTMModel.gameEndStatus);
                run.RunClean("click AllManagers(Clone)/UI Root/GameEndMenu(Clone) OnBtnClickClaimRewards; wait 20");
                Assert.Contains("Reward: 100 money, 10 experience", Object.FindObjectOfType<BattleResultMenu>().rewardLabel.text);
                run.RunClean("click UI Root/BattleResultMenu(Clone) OnBtnClickNext; wait 5");
                Assert.NotNull(GameObject.Find(Map));
                float gold = Query.instance.CurrentUser.gold;
                run.RunClean("click " + Map + " OnMapButtonClick; wait 3; click UI Root/CampaignMapMenu(Clone) OnBtnClickEvent; wait 2");
                run.RunClean("click UI Root/EventStartPopup(Clone) OnClaimClick; wait 2");
                Assert.Equal(gold + 20, Query.instance.CurrentUser.gold);
                Assert.Contains(0, Query.instance.CurrentUser.eventRewards);

                // the fight's cell done, as the next login shows it
                run.Host.Dispose();
                run.Host.Start(Player.Program.FindResources(), prefs, "http://127.0.0.1:" + run.Port + "/");
                run.RunClean("wait 5; click UI Root/LoginNew/playButton; wait 15");
                Assert.Equal(Cell.StateType.Open, State(4));
                Assert.Equal(Query.instance.Units.Count, Event.squadData.Count(u => u.hp > 0));
            }
        }
    }
}
