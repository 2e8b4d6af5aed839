/*
 * Three lobby tests drive the game by script strings of clicks, typing and waits, run through
 * run.RunClean or run.Run, and then check live objects (HangarMenu, Query.instance,
 * ResearchService, ItemService) and the printed UI tree from run.Host.Tree(). LogInAgain reloads
 * the user through Query's login and static-data calls. The asserts that follow it therefore read
 * what the reload returned, not what the clicks left in memory. Inside each test, order matters: a
 * click script must open a menu before SelectedTank or a tree check can see it.
 */
using System.Linq;
using System.Reflection;
using Tanks;
using UnityEngine;
using Xunit;

namespace Tanks.Tests
{
    // The hangar, research and the officer school from the lobby, by clicks; then the game's state, the tree and
    // what the server keeps (a second login through Query's own login path).
    public class HangarTests
    {
        /// <summary>
        /// Script commands address an object by its path under UI Root and may name a method to
        /// call on it, so these clone names must match the instantiated menus exactly.
        /// </summary>
        const string MainMenu = "UI Root/MainMenu(Clone)", Hangar = "UI Root/HangarMenu(Clone)",
            Research = "UI Root/ResearchMenu(Clone)", Academy = "UI Root/AcademyPopup(Clone)";

        // Logs in again as the game starts (LogUser, then the static data that turns the user's units into the hangar's).
        static void LogInAgain(GameRun run)
        {
            // The flag turns true only when LoadStatic's callback runs, and that call is itself
            // made inside LogUser's success callback; both fail callbacks are null.
            bool loaded = false;
            Query.instance.LogUser(() => Query.instance.LoadStatic(() => loaded = true, null), null, "{}");
            // At most ten "wait 1" steps are run, ending early once the flag is set; if both calls
            // have not finished by then, the assert fails the test.
            for (int i = 0; i < 10 && !loaded; i++)
                run.Run("wait 1");
            Assert.True(loaded);
        }

        static HangarUnit SelectedTank()
        {
            // This throws a NullReferenceException if no HangarMenu exists, so the hangar must
            // already be open when it is called.
            return Object.FindObjectOfType<HangarMenu>().selectedTank;
        }

        [Fact]
        public void TankRenamedAndSoldAmmunitionKeptUpgradeSetAndDropped()
        {
            using (GameRun run = GameRun.Lobby())
            {
                // the second tank selected by a click on its slot; an empty name refused by the popup's own check
                run.RunClean("click " + MainMenu + " OnBtnClickHangar; wait 2");
                HangarUnit first = SelectedTank();
                // run.Run returns the commands' output, and the rename click on an empty name is
                // expected to report the button as disabled; RunClean is not used here because
                // that report is the point of the check.
                Assert.Contains("disabled", run.Run("click " + Hangar + "/tankGrid/slot001; wait 1; click " + Hangar + " OnTankRenameClick; wait 1;" +
                    "type UI Root/RenameTankPopup(Clone)/inputName; click UI Root/RenameTankPopup(Clone) OnBtnClickRename"));
                run.RunClean("type UI Root/RenameTankPopup(Clone)/inputName Tiger; click UI Root/RenameTankPopup(Clone) OnBtnClickRename; wait 2");
                // The tank renamed and then sold is the one selected after clicking slot001, so it
                // must differ from the tank first selected when the hangar opened.
                HangarUnit sold = SelectedTank();
                Assert.NotEqual(first, sold);
                Assert.Contains("nameLabel [UILabel] \"Tiger\"", run.Host.Tree());
                run.RunClean("click " + Hangar + " OnTankSellClick; wait 1; click UI Root/SellTankPopup(Clone) OnSellClick; wait 2");
                Assert.DoesNotContain(sold, Query.instance.Units);
                Assert.DoesNotContain("\"Tiger\"", run.Host.Tree());

                // One press of the minus button before confirming is expected to leave the stock
                // at ammoSize minus clipsize; for example, ammoSize 40 and clipsize 8 give 32
                // shells.
                run.RunClean("click " + Hangar + " OnAmmoClick; wait 1; click " + Hangar + "/rightAmmoContainer AmmoMinusPressed;" +
                    "click " + Hangar + "/rightAmmoContainer AmmoConfirmPressed; wait 2");
                // This is read after the sale, so it is whichever tank the hangar now has
                // selected.
                HangarUnit tank = SelectedTank();
                int ammo = tank.unit.ammoSize - tank.unit.clipsize;
                Assert.Equal(ammo, tank.shell_num);

                // the first upgrade researched (from the hangar's research button), set, then dropped
                run.RunClean("click " + Hangar + " ShowUpgrades; wait 1; click " + Hangar + " OnResearchClick; wait 2;" +
                    "click " + Research + "/upgradesLayer/researchUpgradeRenderer(Clone); wait 1; click " + Research + " OnBuyUpgradeClick; wait 2;" +
                    "click " + Research + " OnSetUpgradeClick; wait 2; click " + Hangar + " ShowUpgrades; wait 1; click " + Hangar + " BuyUpgradeClick; wait 2");
                Assert.True(tank.IsSetUpgrade(1));
                // The count label reads set upgrades over slots, so "1/3" confirms that the single
                // upgrade just set is shown.
                Assert.Contains("upgradesCountLabel [UILabel] \"1/3\"", run.Host.Tree());
                run.RunClean("click " + Hangar + " DropUpgradeClick; wait 2");
                Assert.False(tank.IsSetUpgrade(1));
                Assert.Equal(0, tank.GetUpgradesSet());

                // After the reload the tank is matched by id, not by the earlier reference, so the
                // checks hold whatever objects the reload builds.
                LogInAgain(run);
                Assert.Equal(ammo, Query.instance.Units.Single(u => u.id == tank.id).shell_num);
                Assert.DoesNotContain(Query.instance.Units, u => u.id == sold.id);
            }
        }

        [Fact]
        public void TankResearchedSpedUpAndBought()
        {
            using (GameRun run = GameRun.Lobby())
            {
                run.RunClean("click " + MainMenu + " OnResearchClick; wait 2; click " + Research + "/tanksLayer/researchTankRenderer(Clone); wait 1;" +
                    "click " + Research + " OnBuyUpgradeClick; wait 2");
                // Unit id 200 is the tank the research menu's click started, and it is also the id
                // the later relogin check looks for.
                UserResearch research = ResearchService.Instance.GetOrCreateResearch(200);
                Assert.Equal(ResearchState.Researching, ResearchService.Instance.GetState(research));
                // the menu's research is the started one: its speed-up costs the 10 minutes left at 1 gold each
                float gold = Query.instance.CurrentUser.gold;
                run.RunClean("click " + Research + " OnSpeedUpClick; wait 2");
                Assert.Equal(ResearchState.Researched, ResearchService.Instance.GetState(research));
                Assert.Equal(gold - 10, Query.instance.CurrentUser.gold);

                gold = Query.instance.CurrentUser.gold;
                run.RunClean("click " + Research + " OnBuyClick; wait 1; click UI Root/Dialog screen(Clone) OnYesButton; wait 2;" +
                    "click UI Root/MainScreen/topMenu ShowNavigation; wait 1; click UI Root/NavigationMenu(Clone) OnBtnClickShowHangar; wait 2");
                // The price is the gold lost across the buy confirmation and the navigation back
                // to the hangar.
                float price = gold - Query.instance.CurrentUser.gold;
                Assert.Contains("nameLabel [UILabel] \"light_t1_a\"", run.Host.Tree());
                // the bought tank selected by a click on its slot shows its model from the tanks bundle, then sells for a share of its price
                run.RunClean("click " + Hangar + "/tankGrid/slot002; wait 1");
                // A model clone under the preview placeholder shows that selecting the slot loaded
                // the tank's model.
                Assert.NotNull(GameObject.Find("ModelPreview/modelPlaceholder/light_t1_a(Clone)"));
                LogInAgain(run);
                Assert.Contains(Query.instance.Units, u => u.unit.id == 200);
                gold = Query.instance.CurrentUser.gold;
                run.RunClean("click UI Root/MainScreen/topMenu OnBtnClickBack; wait 2; click " + MainMenu + " OnBtnClickHangar; wait 2; click " + Hangar + "/tankGrid/slot002; wait 1;"
                    + "click " + Hangar + " OnTankSellClick; wait 1; click UI Root/SellTankPopup(Clone) OnSellClick; wait 2");
                // The sale must refund something but less than was paid; for example, a price of
                // 500 allows a gain from 1 to 499.
                Assert.InRange(Query.instance.CurrentUser.gold - gold, 1, price - 1);
                gold = Query.instance.CurrentUser.gold;
                LogInAgain(run);
                // Gold is read after the sale, so the relogin proves the server kept the refund.
                Assert.Equal(gold, Query.instance.CurrentUser.gold);
            }
        }

        [Fact]
        public void CrewSkillUpgradedCrewRenamedAndTrained()
        {
            using (GameRun run = GameRun.Lobby())
            {
                // The trailing space lets each caller append the name as the text to type.
                const string Rename = "click " + Academy + " OnRenameClick; wait 1; type UI Root/RenameCrewPopup(Clone)/inputName ";
                run.RunClean("click " + MainMenu + " OnBtnClickAcademy; wait 2; click " + Academy + " OnUpgradeSkillClick; wait 2");
                Assert.True(Object.FindObjectOfType<AcademyPopup>().nextLevelArrow.gameObject.activeSelf); // the upgraded skill's panel shows its next level
                float gold = Query.instance.CurrentUser.gold;
                run.RunClean(Rename + "Ivan; click UI Root/RenameCrewPopup(Clone) OnBtnClickRename; wait 2");
                Assert.Equal(gold, Query.instance.CurrentUser.gold); // the first rename free, the second for the price
                run.RunClean(Rename + "Petr; click UI Root/RenameCrewPopup(Clone) OnBtnClickRename; wait 2");
                // The second rename is expected to cost 20 gold, measured from the balance read
                // before the first rename.
                Assert.Equal(gold - 20, Query.instance.CurrentUser.gold);
                run.RunClean("click " + Academy + " OnTrainingTabClick; wait 1;" +
                    "click " + Academy + " OnPlusBtnClick; click " + Academy + " OnPlusBtnClick; click " + Academy + " OnTrainClick; wait 2");
                // This is read after training, so the relogin comparison also covers whatever the
                // training cost.
                gold = Query.instance.CurrentUser.gold;
                LogInAgain(run);
                Assert.Equal(gold, Query.instance.CurrentUser.gold);
                // Single fails unless exactly one crew has the second name, which shows the rename
                // reached the server.
                UserCrew crew = Query.instance.userCrews.Single(c => c.name == "Petr");
                Assert.Equal(1, crew.skilllvl2);
                Assert.Equal(2, crew.level);
                // After the two plus clicks and training, the server-side state is expected to
                // hold 3 of item 90.
                Assert.Equal(3, ItemService.Instance.GetUserItemByItemId(90).amount);
            }
        }
    }
}
