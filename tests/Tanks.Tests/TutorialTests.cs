using System.Text.RegularExpressions;
using Tanks;
using UnityEngine;
using Xunit;

namespace Tanks.Tests
{
    public class TutorialTests
    {
        // The lobby's tutorials: past the campaigns, the day's message (the user's MessageShow flag) closed,
        // TutorialLauncher starts the next one through TutorialService, whose scene object holds their trees. A new
        // user is shown "go to base", which the click ends; the next login, with it saved, "go to PvP" (the base has a
        // market): its text shows whole on the click, which ends it, and it is saved.
        [Fact]
        public void LobbyTutorialsRunByClicksAndAreSaved()
        {
            const string Close = "click UI Root/Dialog screen(Clone) OnYesButton; wait 2";
            string prefs = GameRun.NewPrefs();
            using (GameRun run = new GameRun("Start.tutorial.json", prefs))
            {
                string first = run.RunOther(prefs, ClanTests.Login + "; " + Close + "; tree; click UI Root/TutorScreen TextClicked; wait 2; tree");
                Assert.Single(Regex.Matches(first, @"TutorScreen \[TutorScreen\]"));

                run.RunClean(ClanTests.Login + "; " + Close);
                Assert.Equal(BehaviorDesigner.Runtime.Tasks.TaskStatus.Running, TutorialService.Instance.CurrentTutorialStatus);
                Assert.Equal("tutorial_go_to_pvp_9_1", Heap.TutorialToPlay);
                TutorScreen screen = Player.PlayerHost.Find("UI Root/TutorScreen").GetComponent<TutorScreen>();
                Assert.Equal(0f, Time.timeScale);

                run.RunClean("click UI Root/TutorScreen TextClicked; wait 2");
                Assert.Equal(BehaviorDesigner.Runtime.Tasks.TaskStatus.Success, TutorialService.Instance.CurrentTutorialStatus);
                Assert.Equal("tutorial_go_to_pvp_9_1", screen.message.text);
                Assert.Null(Player.PlayerHost.Find("UI Root/TutorScreen"));
                Assert.Equal(1f, Time.timeScale);
                Assert.True(TutorialManager.IsTutorialFinished("tutorial_go_to_pvp_9_1"));
            }
        }
    }
}
