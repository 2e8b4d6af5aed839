using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tanks.Tests
{
    public class SettingsTests
    {
        const string Settings = "click UI Root/MainScreen/topMenu OnBtnClickSettings; wait 1; click UI Root/SettingsMenu(Clone) ";
        const string AdminWindow = "touch 50 50 2; click UI Root/AdminWindow(Clone) ";

        public SettingsTests()
        {
            // the push registration runs once a process, as PaymentManager.Init guards it: each run is a new process
            typeof(PaymentManager).GetField("IsInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        }

        // Russian picked in the language list is the game's language, the user's locale on the server and, kept on
        // the device, the language of the next start.
        [Fact]
        public void LanguageIsKeptForTheNextStart()
        {
            string prefs = GameRun.NewPrefs();
            using (GameRun run = new GameRun("Start.lobby.json", prefs))
            {
                run.RunClean("wait 5; click UI Root/LoginNew/playButton; wait 15;" + Settings + "OnBtnClickLanguage; wait 1;"
                    + "click UI Root/LanguageSettingsPopup(Clone)/grid/languagePrefab(Clone)[1]; wait 2"); // the second row, RU
                Assert.Equal("RU", Localization.language);
                Assert.Equal("RU", Query.instance.CurrentUser.locale);
            }
            // the next start is a new process's: the language is not yet set when GamePreload reads the device's
            typeof(Localization).GetField("mLanguage", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            using (GameRun run = new GameRun("Start.lobby.json", prefs))
            {
                run.RunClean("wait 5");
                Assert.Equal("RU", Localization.language);
            }
        }

        // Sound toggles off and on again; the notifications' settings, changed and closed, come back with the next
        // login (the admin window's restart), which reaches the lobby.
        [Fact]
        public void SoundTogglesAndNotificationSettingsAreKept()
        {
            using (GameRun run = GameRun.Lobby())
            {
                User before = Query.instance.CurrentUser;
                run.RunClean(Settings + "OnBtnClickSound; wait 1");
                Assert.Contains("soundLabel [UILabel, UILocalizeExt] \"settingsMenu.btnSoundOff\"", run.Host.Tree());
                run.RunClean("click UI Root/SettingsMenu(Clone) OnBtnClickSound; wait 1; click UI Root/SettingsMenu(Clone) OnBtnClickNotification; wait 1;" +
                    "click UI Root/NotificationSettingsPopup(Clone)/grid/notificationPrefab(Clone); click UI Root/NotificationSettingsPopup(Clone) OnBtnClickClose; wait 2;" +
                    AdminWindow + "RestartClick; wait 5; click UI Root/LoginNew/playButton; wait 15");
                Assert.NotSame(before, Query.instance.CurrentUser);
                Assert.NotNull(Object.FindObjectOfType<MainMenu>());
                Assert.True(SoundManager.SoundsEnabled);
                Assert.Equal(new[] { 1, 0, 0, 0, 0 }, Heap.pushSettings);
            }
        }

        // Rating the game and sending feedback brings the feedback's bonus item into the bag.
        [Fact]
        public void FeedbackGivesItsBonus()
        {
            using (GameRun run = GameRun.Lobby())
            {
                run.RunClean(Settings + "OnBtnClickRate; wait 1; click UI Root/RateGamePopup(Clone) OnButtonClick; wait 1;" +
                    "type UI Root/SendFeedbackPopup(Clone)/title Fine; type UI Root/SendFeedbackPopup(Clone)/content Good game;" +
                    "click UI Root/SendFeedbackPopup(Clone) OnButtonClick; wait 2");
                Assert.Equal(1, Query.instance.userItems.Values.Single(i => i.itemId == 80).amount);
            }
        }

        // The admin window, opened by a touch held in the screen's corner, buys a tank of its list (the second, one for money).
        [Fact]
        public void AdminWindowBuysATank()
        {
            using (GameRun run = GameRun.Lobby())
            {
                int tanks = Query.instance.Units.Count;
                run.RunClean(AdminWindow + "OnBuyTankClick; wait 1; click UI Root/AdminWindow(Clone)/tankGrid/tank001; wait 2;" +
                    "click UI Root/MainMenu(Clone) OnBtnClickHangar; wait 2");
                Assert.Equal(tanks + 1, Query.instance.Units.Count);
                HangarUnit bought = Query.instance.Units.Last();
                Assert.Contains(Object.FindObjectOfType<HangarMenu>().tankGrid.GetComponentsInChildren<HangarTankRenderer>(), r => r.tank == bought);
            }
        }

        // Going to the background schedules the game's notifications (the retention one always, the others as the
        // settings ask), which the notification manager keeps and the player shows.
        [Fact]
        public void PauseSchedulesNotifications()
        {
            using (GameRun run = GameRun.Lobby())
            {
                run.RunClean("pause; wait 1; resume");
                Assert.Contains("TANK TACTICS: PUSH_RETENTION (in ", run.Host.Tree());
            }
        }

        // The device's push token, given at the store's start, is held by the server: its test push is accepted.
        [Fact]
        public void PushRegistrationReachesTheServer()
        {
            using (GameRun run = GameRun.Lobby())
            {
                string result = "none";
                Query.instance.PushTest(r => result = r);
                run.RunClean("wait 2");
                Assert.Null(result);
            }
        }
    }
}
