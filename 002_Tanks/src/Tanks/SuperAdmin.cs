/*
 * Developer tools behind the admin window (development builds): switches for the battle statistics,
 * the debug drawing in battle (showRTM), Photon statistics, the log and the battle results overlay,
 * a device prefix that lets one device sign in as several test players, and shortcuts into the
 * game's modes (practice, tutorial, a campaign map by name, event, death match, tournament) and out
 * of a battle.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tanks
{
    public static class SuperAdmin
    {
        public static bool windowVisible;
        public static bool showStats;
        public static bool x1select;
        public static bool x2select;
        public static bool show_photon_stats;
        public static bool show_log;
        public static bool show_results;
        public static bool showRTM;

        // Appended to the PlayerPrefs keys of the device id and login, so each prefix is another player.
        public static string testDevicePrefix = string.Empty;

        public static void ShowAdminWindow()
        {
            AdminWindow.Show();
        }

        public static void ShowStatsWindow()
        {
            if (showStats)
            {
                AdminWindow.ShowStats();
            }
        }

        public static void ShowPhotonStats()
        {
            show_photon_stats = true;
            AdminWindow.instance.AddPhotonGuiOnStartIfEnabled();
        }

        /// <summary>
        /// Runs every battle frame: keeps the statistics panel shown while the switch is on.
        /// </summary>
        public static void UpdateRTM()
        {
            AdminWindow.instance.rtmContainer.SetActive(showStats);
        }

        public static void TestDeviceUse(string prefix)
        {
            testDevicePrefix = prefix;
        }

        public static void PlayPractice()
        {
            Heap.currentBattleType = BattleType.None;
            Heap.LoadLevelSingleMode();
        }

        public static void PlayTutorial()
        {
            Heap.LoadLevelTutorial();
        }

        /// <summary>
        /// Plays the campaign map of that name; the name is kept for the admin window's next use.
        /// </summary>
        public static void PlayCampaign(string mapName)
        {
            PlayerPrefs.SetString("admin_map_name", mapName);
            Heap.GameMode = _GameMode.Single;
            Heap.currentBattleType = BattleType.SingleCampaign;
            Heap.currentMapName = mapName;
            Heap.LoadLevelCampaign(mapName);
        }

        /// <summary>
        /// Attacks on bases are the radar missions of the campaign map.
        /// </summary>
        public static void PlayAttackOnBase()
        {
            MainScreen.instance.ShowCampaignMapWithRadar();
        }

        public static void PlayEvent()
        {
            MainScreen.instance.ShowEventMapMenu();
        }

        public static void PlayPVP3()
        {
            MainScreen.instance.ShowDeathMatchMenu(true);
        }

        public static void StartTournament()
        {
            MainScreen.instance.ShowTournamentMenu();
        }

        /// <summary>
        /// The next multiplayer battle is played against a bot.
        /// </summary>
        public static void ForceBattleWithBot()
        {
            Heap.battleWithBot = true;
        }

        public static void SaveSelectedUnits()
        {
            if (SelectionUnits.instance == null)
            {
                return;
            }
            var ids = new List<int>();
            foreach (HangarUnit unit in Query.instance.GetHangar())
            {
                if (SelectionUnits.instance.TankContainsInSelected(unit.id))
                {
                    ids.Add(unit.id);
                }
            }
            Heap.SaveTankSelectionToDevice(ids.ToArray(), Heap.currentBattleType);
        }

        public static void ShowSetting()
        {
            SettingsMenu.Show();
        }

        public static void ExitMenu()
        {
            Heap.ReturnToMainScreen();
        }

        public static void Restart()
        {
            Heap.LoadLoginMenu();
        }

        public static void PhotonDisconnect()
        {
            PhotonNetwork.Disconnect();
        }

        public static void PauseOff()
        {
            Time.timeScale = 1f;
        }

        /// <summary>
        /// Ends the cooldown of every power-up button in battle.
        /// </summary>
        public static void BreakCooldownAllPowerUps()
        {
            foreach (Object found in Object.FindObjectsOfType(typeof(RTMPowerUpRenderer)))
            {
                ((RTMPowerUpRenderer)found).working = false;
            }
        }

        /// <summary>
        /// Test of the quick popup.
        /// </summary>
        public static void Test1()
        {
            FastPopup.Show("Test 1");
        }

        /// <summary>
        /// Test of the dialog screen.
        /// </summary>
        public static void Test2()
        {
            DialogScreen.ShowInfo("Test 2");
        }

        /// <summary>
        /// Test of the battle results screen with the results held now.
        /// </summary>
        public static void Test3()
        {
            MainScreen.instance.ShowBattleResult();
        }

        public static void HideRTM()
        {
            showRTM = !showRTM;
        }

        /// <summary>
        /// Draws every player's battle result (side, damage and destroyed vehicles) from OnGUI.
        /// </summary>
        public static void TestShowResults()
        {
            foreach (UserBattleResult result in NetworkMenu.BattleResults)
            {
                int damage = 0;
                int destroyed = 0;
                foreach (UnitBattleResult unit in result.units)
                {
                    damage += unit.inflictedDamage;
                    destroyed += unit.destroyedUnits;
                }
                GUILayout.Label(string.Format("{0} ({1}) {2}: damage {3}, destroyed {4}",
                    result.user.Name, result.user.ID, result.user.Side, damage, destroyed));
            }
        }
    }
}
