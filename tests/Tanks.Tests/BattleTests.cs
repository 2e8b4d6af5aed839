using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Tanks;
using UnityEngine;
using Xunit;

namespace Tanks.Tests
{
    public class BattleTests
    {
        readonly List<GameObject> made = new List<GameObject>();

        // A campaign mission from the lobby: the map's trigger spawns the enemy at the battle's start, which its
        // AI tree drives at the squad; the squad destroys it, the won episode goes to the server and its reward shows in the results; back on the map the
        // episode is done and the next one is offered, and the base opens (the results are not shown again). Analytics ran (its mission counter).
        [Fact]
        public void CampaignMissionIsWonAndItsEpisodeSent()
        {
            using (GameRun run = GameRun.Lobby())
            {
                run.RunClean("click UI Root/MainMenu(Clone) OnBtnClickMap; wait 5; click UI Root/CampaignMapMenu(Clone) OnBtnClickNextMission; wait 2;"
                    + "click UI Root/CampaignMenu(Clone) OnBtnClickBattle; wait 3; click UI Root/SelectionUnits(Clone) OnBattleClick; wait 60");
                Assert.Equal(GameEndStatus.Win, RTMModel.gameEndStatus);
                Assert.Equal(Query.instance.Units.Count, RTMModel.myTanks.Count);
                Assert.True(RTMModel.enemyTanks.Single().dead);
                // the enemy, run by its AI tree from the tanks bundle, came at the squad from its trigger (z 30) and hit it
                Assert.True(RTMModel.enemyTanks.Single().tower.transform.position.z < 29f);
                Assert.Contains(RTMModel.myTanks, t => t.tower.HPAttribute.HP < t.tower.HPAttribute.fullHP);
                Assert.Contains("light_t1", run.Host.Tree());

                run.RunClean("click AllManagers(Clone)/UI Root/GameEndMenu(Clone) OnBtnClickClaimRewards; wait 20");
                Assert.Contains("Reward: 0 money, 100 experience", Object.FindObjectOfType<BattleResultMenu>().rewardLabel.text);
                Assert.Equal(1, Heap.currentResultUser.units.Sum(u => u.destroyedUnits));

                run.RunClean("click UI Root/BattleResultMenu(Clone) OnBtnClickNext; wait 5; click UI Root/CampaignMapMenu(Clone) OnBtnClickNextMission; wait 2");
                Assert.True(Query.instance.IsCampaignEpisodeCompletedByDifficulty(3, 1, ServerDifficulty.Easy));
                Assert.Equal("c03_m02.objective", Object.FindObjectOfType<CampaignMenu>().labelMissionDescription.text);
                run.RunClean("click UI Root/CampaignMapMenu(Clone) OnBtnClickShowBase; wait 5");
                Assert.Equal(_Menu.MainMenu, Heap.menu);
                Assert.Equal(1, PlayerPrefs.GetInt("missionCounter-Campaign"));
            }
        }

        // A booster the user holds fills the squad's power slot; clicked in the battle it repairs the squad (its panels
        // show the health), is spent (on the server too: the bag's stack the slot shows drops) and kept in the battle's result.
        [Fact]
        public void PowerUpIsUsedInBattle()
        {
            using (GameRun run = GameRun.Lobby("Start.battle.json"))
            {
                run.RunClean("click UI Root/MainMenu(Clone) OnBtnClickMap; wait 5; click UI Root/CampaignMapMenu(Clone) OnBtnClickNextMission; wait 2;"
                    + "click UI Root/CampaignMenu(Clone) OnBtnClickBattle; wait 3; click UI Root/SelectionUnits(Clone) OnBattleClick; wait 3");
                UnitAttribute hp = RTMModel.myTanks[0].tower.HPAttribute;
                hp.HP = 150;
                run.RunClean("click AllManagers(Clone)/UI Root/RTMScreen/powerUpGrid/powerup000; wait 2");
                Assert.InRange(hp.HP, 151, 250); // healed by 100 (an enemy's shot in the wait may take some)
                // the squad's panel of the unit follows its health (the panels rebuilt as each unit spawned)
                Assert.Equal(hp.HP + "/" + hp.fullHP, GameObject.Find("AllManagers(Clone)/UI Root/RTMScreen/tankGrid/tank000/hp").GetComponent<UILabel>().text);
                Assert.Equal(1, RTMModel.powerUps.Single().GetCurrentPowerUp().amount);
                Assert.Equal(1, Heap.selectedPowerUps.Single().amount);
                Assert.Equal(1, Heap.currentResultUser.usedPowerUps.Single().amount);
            }
        }

        // A radar scan from the campaign map finds missions (the radar's level plus one, of the rows for the squad's
        // power); the first is played in the same battle and, won, completed on the server, which drops it and gives its
        // reward with the VIP bonus of the user who bought VIP, shown in the results and kept alike on both sides.
        [Fact]
        public void RadarMissionIsScannedPlayedAndCompleted()
        {
            string prefs = GameRun.NewPrefs();
            using (GameRun run = new GameRun("Start.lobby.json", prefs))
            {
                run.RunClean(Login + "; " + BuyVip + "; click UI Root/MainMenu(Clone) OnBtnClickMap; wait 5; click UI Root/CampaignMapMenu(Clone) OnRadarButtonClick; wait 2;"
                    + "click UI Root/RadarScanPopup(Clone) OnBtnClickScan; wait 3");
                Assert.Equal(BuildingHelper.GetRadarMissionsCount(), Query.instance.userNewMissions.Count);
                Assert.All(Query.instance.userNewMissions, m => Assert.Equal("radar_01", m.name)); // the rows for the squad's power (two tanks)

                run.RunClean("click UI Root/CampaignMapMenu(Clone) OnRadarButtonClick; wait 2; click UI Root/CampaignMenu(Clone) OnBtnClickBattle; wait 3;"
                    + "click UI Root/SelectionUnits(Clone) OnBattleClick; wait 60");
                Assert.Equal(BattleType.RadarMissions, Heap.currentBattleType);
                Assert.True(RTMModel.enemyTanks.Single().dead);

                run.RunClean("click AllManagers(Clone)/UI Root/GameEndMenu(Clone) OnBtnClickClaimRewards; wait 20");
                Assert.Equal("Reward: 150 money, 30 experience, 20 parts, 0 gold; VIP: 30 money, 6 experience, 4 parts", Object.FindObjectOfType<BattleResultMenu>().rewardLabel.text);
                Assert.Equal(BuildingHelper.GetRadarMissionsCount() - 1, Query.instance.userNewMissions.Count);
                int money = Query.instance.CurrentUser.GetMoney(), experience = Query.instance.CurrentUser.experience;
                LoginAgain(run, prefs);
                Assert.Equal(money, Query.instance.CurrentUser.GetMoney());
                Assert.Equal(experience, Query.instance.CurrentUser.experience);
            }
        }

        // Radar scans from the map: the first is free, a second within the delay (Def.RadarScanDelay, which runs on the
        // clocks of the client and the server) costs the scan's gold on both sides, and once the delay has run out a scan
        // is free again; the next login shows the client's gold.
        [Fact]
        public void RadarRescanCostsGoldOnlyWithinTheDelay()
        {
            string prefs = GameRun.NewPrefs();
            using (GameRun run = new GameRun("Start.lobby.json", prefs))
            {
                const string Rescan = "click UI Root/CampaignMapMenu(Clone) OnRadarButtonClick; wait 2; click UI Root/CampaignMenu(Clone) OnBtnClickRescan; wait 2;"
                    + "click UI Root/RadarScanPopup(Clone) OnBtnClickScan; wait 3";
                run.RunClean(Login + "; click UI Root/MainMenu(Clone) OnBtnClickMap; wait 5; click UI Root/CampaignMapMenu(Clone) OnRadarButtonClick; wait 2;"
                    + "click UI Root/RadarScanPopup(Clone) OnBtnClickScan; wait 3");
                float gold = Query.instance.CurrentUser.gold;
                run.RunClean(Rescan);
                Assert.Equal(gold - CampaignMapMenu.GetScanCost(), Query.instance.CurrentUser.gold);

                System.Threading.Thread.Sleep((int)Settings.Get<JSONObject>(Def.RadarScanDelay).n);
                run.RunClean(Rescan);
                Assert.Equal(gold - CampaignMapMenu.GetScanCost(), Query.instance.CurrentUser.gold);
                LoginAgain(run, prefs);
                Assert.Equal(gold - CampaignMapMenu.GetScanCost(), Query.instance.CurrentUser.gold);
            }
        }

        // A campaign episode's reward with the bonus of the user's VIP level (level 1 has one, VIP bought or not): the
        // experience and money the client adds are the server's, as the next login shows; so is the money after the
        // next battle's start has repaired the damaged squad.
        [Fact]
        public void EpisodeRewardWithTheVipBonusIsTheServers()
        {
            string prefs = GameRun.NewPrefs();
            using (GameRun run = new GameRun("Start.lobby.json", prefs))
            {
                run.RunClean(Login + "; click UI Root/MainMenu(Clone) OnBtnClickMap; wait 5; click UI Root/CampaignMapMenu(Clone) OnBtnClickNextMission; wait 2;"
                    + "click UI Root/CampaignMenu(Clone) OnBtnClickBattle; wait 3; click UI Root/SelectionUnits(Clone) OnBattleClick; wait 60;"
                    + "click AllManagers(Clone)/UI Root/GameEndMenu(Clone) OnBtnClickClaimRewards; wait 20; click UI Root/BattleResultMenu(Clone) OnBtnClickNext; wait 5");
                Assert.Equal(20, Heap.currentResultUser.reward.VIPexp);
                int experience = Query.instance.CurrentUser.experience, money = Query.instance.CurrentUser.GetMoney();
                LoginAgain(run, prefs);
                Assert.Equal(experience, Query.instance.CurrentUser.experience);
                Assert.Equal(money, Query.instance.CurrentUser.GetMoney());
                run.RunClean("click UI Root/MainMenu(Clone) OnBtnClickMap; wait 5; click UI Root/CampaignMapMenu(Clone) OnBtnClickNextMission; wait 2;"
                    + "click UI Root/CampaignMenu(Clone) OnBtnClickBattle; wait 3; click UI Root/SelectionUnits(Clone) OnBattleClick; wait 3");
                Assert.True(Query.instance.CurrentUser.GetMoney() < money); // repaired for its price
                money = Query.instance.CurrentUser.GetMoney();
                LoginAgain(run, prefs);
                Assert.Equal(money, Query.instance.CurrentUser.GetMoney());
            }
        }

        const string Login = "wait 5; click UI Root/LoginNew/playButton; wait 15";
        internal const string BuyVip = "click UI Root/MainMenu(Clone) OnVipBtnClick; wait 1; click UI Root/VipPopup(Clone) OnSubscribe7DaysClick; wait 1;"
            + "click UI Root/VipSubscriptionInfoPopup(Clone) OnBuyClick; wait 2; click UI Root/ActiveSubscriptionPopup(Clone) Close; click UI Root/VipPopup(Clone) Close";

        // The same user logs in again, as the player started anew.
        internal static void LoginAgain(GameRun run, string prefs)
        {
            run.Host.Dispose();
            run.Host.Start(Player.Program.FindResources(), prefs, "http://127.0.0.1:" + run.Port + "/");
            run.RunClean(Login);
        }

        // A new user with the server's default start goes from the login into the tutorial's first mission with the
        // hangar's tanks, wins it and, claiming the reward, lands in the lobby with the tutorial saved.
        [Fact]
        public void NewUserPlaysTheFirstMissionIntoTheLobby()
        {
            using (GameRun run = new GameRun("Start.json"))
            {
                run.RunClean("wait 5; click UI Root/LoginNew/playButton; wait 60");
                Assert.Equal(System.Math.Min(Query.instance.Units.Count, Heap.currentCampaign.maxUnits), RTMModel.myTanks.Count);
                Assert.Equal(GameEndStatus.Win, RTMModel.gameEndStatus);

                run.RunClean("click AllManagers(Clone)/UI Root/GameEndMenu(Clone) OnBtnClickClaimRewards; wait 20");
                Assert.True(TutorialManager.IsTutorialFinished("tutorial_first_mission"));
                Assert.Equal("MainScene", Application.loadedLevelName);
                Assert.Contains("Reward: 100 money", Object.FindObjectOfType<BattleResultMenu>().rewardLabel.text);
                Assert.Contains("VIP: 20 money", Object.FindObjectOfType<BattleResultMenu>().rewardLabel.text);
            }
        }

        // A mission's scenarios as the scenes loader queues them: the ScenarioManager skips an object
        // without a tree, runs the mission's tree of the game's tasks (Prepare, Pause, WinScenario) to
        // its end, which wins the battle (the mission's OnWin runs, the result is kept), and then starts
        // the next scenario.
        [Fact]
        public void MissionScenarioRunsToWin()
        {
            _GameMode oldMode = Heap.GameMode;
            BattleType oldType = Heap.currentBattleType;
            bool won = false;
            try
            {
                CleanUp(); // a battle an earlier test played may have ended
                Heap.GameMode = _GameMode.Single;
                Heap.currentBattleType = BattleType.SingleTutorial;
                Heap.currentResultUser = new UserBattleResult();
                Heap.MissionActions = new MissionActions { OnWin = () => won = true, OnLose = () => Assert.Fail("lost") };
                Scene scene = new Scene("mission");
                GameObject after = Tree(new Pause { time = 100 });
                scene.GetScenarios.Enqueue(Make("no tree"));
                scene.GetScenarios.Enqueue(Tree(new Prepare(), new Pause { time = 1 }, new WinScenario()));
                scene.GetScenarios.Enqueue(after);
                Make("ScenarioManager").AddComponent<ScenarioManager>().SetSceneToProcess(scene);
                PlayerLoop.Step(0.25f);
                Assert.Equal(GameEndStatus.None, RTMModel.gameEndStatus);
                for (int i = 0; i < 8; i++)
                    PlayerLoop.Step(0.25f);
                Assert.Equal(GameEndStatus.Win, RTMModel.gameEndStatus);
                Assert.Equal(GameEndStatus.Win, Heap.gameEndStatus);
                Assert.True(won);
                Assert.Equal(_GameState.Ended, GameControl.gameState);
                Assert.Equal(TaskStatus.Running, after.GetComponent<BehaviorTree>().ExecutionStatus);
                Assert.Empty(scene.GetScenarios);
            }
            finally
            {
                Heap.GameMode = oldMode;
                Heap.currentBattleType = oldType;
                Heap.MissionActions = null;
                Object.DestroyImmediate(Query.instance.gameObject);
                CleanUp();
            }
        }

        // A shot pierces when its piercing reaches the armour of the side it hits (front within 45
        // degrees, back beyond 135, side between); a piercing shot that takes the last health destroys
        // the unit, counts for the shooter and, the last enemy gone, wins.
        [Theory]
        [InlineData(0f, false)]
        [InlineData(90f, true)]
        [InlineData(180f, true)]
        public void ShotPiercesTheArmourOfTheSideHit(float angle, bool pierced)
        {
            try
            {
                Make("UI").AddComponent<UI>();
                UnitTower target = Unit(Side.Enemy);
                target.Init();
                target.baseStat.frontArmor = 50f;
                target.baseStat.sideArmor = 30f;
                target.baseStat.backArmor = 20f;
                target.SetFullHP(40);
                UnitTower shooter = Unit(Side.Self);
                shooter.transform.position = Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward * 10f;
                shooter.baseStat.armorPiercing = 30f;
                shooter.baseStat.koefPiercing = 1f;
                shooter.baseStat.minDamage = shooter.baseStat.damage = 40f;

                // Ended already: only the decision runs, not the exchange of results.
                GameControl.gameState = _GameState.Ended;
                shooter.HitTarget(target.transform.position, target, Vector3.zero, null, null);

                Assert.Equal(pierced ? 0f : 40f, target.HPAttribute.HP);
                Assert.Equal(pierced, target.IsDead());
                Assert.Equal(pierced, RTMModel.enemyTanks[0].dead);
                Assert.Equal(pierced ? 1 : 0, shooter.destroyedUnits);
                Assert.Equal(pierced ? GameEndStatus.Win : GameEndStatus.None, RTMModel.gameEndStatus);
            }
            finally
            {
                UI.ui = null;
                CleanUp();
            }
        }

        // The end of a battle: a side with no unit standing loses (in a mission as in a network battle),
        // and when the time is up the points decide.
        [Theory]
        [InlineData(_GameMode.Single, _PlayerSide.SideA, true, false, false, 0, 0, GameEndStatus.Lose)]
        [InlineData(_GameMode.Multi, _PlayerSide.SideA, false, true, false, 0, 0, GameEndStatus.Win)]
        [InlineData(_GameMode.Single, _PlayerSide.SideA, false, true, false, 0, 0, GameEndStatus.Win)]
        [InlineData(_GameMode.Single, _PlayerSide.SideA, false, false, false, 0, 0, GameEndStatus.None)]
        [InlineData(_GameMode.Multi, _PlayerSide.SideA, false, false, true, 3, 1, GameEndStatus.Win)]
        [InlineData(_GameMode.Multi, _PlayerSide.SideB, false, false, true, 3, 1, GameEndStatus.Lose)]
        [InlineData(_GameMode.Multi, _PlayerSide.SideB, false, false, true, 2, 2, GameEndStatus.Tie)]
        public void BattleEndsByUnitsLeftOrPoints(_GameMode mode, _PlayerSide side, bool myDead, bool enemyDead, bool timeIsUp,
            int pointsA, int pointsB, GameEndStatus expected)
        {
            _GameMode oldMode = Heap.GameMode;
            _PlayerSide oldSide = Heap.side;
            try
            {
                Heap.GameMode = mode;
                Heap.side = side;
                RTMModel.sideAPoints = pointsA;
                RTMModel.sideBPoints = pointsB;
                UnitTower mine = Unit(Side.Self);
                UnitTower enemy = Unit(Side.Enemy);
                if (myDead)
                    mine.SetDead();
                if (enemyDead)
                    enemy.SetDead();
                // Ended already: only the decision runs, not the exchange of results.
                GameControl.gameState = _GameState.Ended;

                RTMModel.CheckEndGame(timeIsUp);

                Assert.Equal(expected, RTMModel.gameEndStatus);
            }
            finally
            {
                Heap.GameMode = oldMode;
                Heap.side = oldSide;
                CleanUp();
            }
        }

        // A mission's trigger that loses the battle stands even with the enemy destroyed.
        [Fact]
        public void ScenarioLossStandsOverTheEnemysFall()
        {
            try
            {
                RTMModel.Clean();
                Unit(Side.Self);
                Unit(Side.Enemy).SetDead();
                GameControl.gameState = _GameState.Ended;

                EventExecutor.WinLoseScenario(false);

                Assert.Equal(GameEndStatus.Lose, RTMModel.gameEndStatus);
            }
            finally
            {
                CleanUp();
            }
        }

        GameObject Make(string name)
        {
            GameObject go = new GameObject(name);
            made.Add(go);
            return go;
        }

        GameObject Tree(params Task[] tasks)
        {
            GameObject go = Make("scenario");
            go.AddComponent<BehaviorTree>().GetBehaviorSource().rootTasks.AddRange(tasks);
            return go;
        }

        UnitTower Unit(Side side)
        {
            UnitTower tower = Make("unit").AddComponent<UnitTower>();
            RTMModel.AddTank(new Tank(tower, null, side));
            return tower;
        }

        void CleanUp()
        {
            foreach (GameObject go in made)
                Object.DestroyImmediate(go);
            RTMModel.Clean();
            GameControl.gameState = _GameState.Idle;
        }
    }
}
