using Tanks;
using UnityEngine;
using Xunit;

namespace Tanks.Tests
{
    public class TutorialTests
    {
        // The lobby's first tutorial: past the campaigns, the day's message (the user's MessageShow flag) closed,
        // TutorialLauncher starts "go to base" through TutorialService, whose scene object holds its tree; the
        // tutor's speech ends with the player's click and the tutorial is saved, as the next login shows.
        [Fact]
        public void LobbyTutorialRunsByClicksAndIsSaved()
        {
            using (GameRun run = GameRun.Lobby("Start.tutorial.json"))
            {
                run.RunClean("click UI Root/Dialog screen(Clone) OnYesButton; wait 2");
                Assert.Equal(BehaviorDesigner.Runtime.Tasks.TaskStatus.Running, TutorialService.Instance.CurrentTutorialStatus);
                Assert.Equal("tutorial_go_to_base_5_0", Heap.TutorialToPlay);
                Assert.NotNull(Player.PlayerHost.Find("UI Root/TutorScreen"));
                Assert.Equal(0f, Time.timeScale);

                run.RunClean("click UI Root/TutorScreen TextClicked; wait 2");
                Assert.Equal(BehaviorDesigner.Runtime.Tasks.TaskStatus.Success, TutorialService.Instance.CurrentTutorialStatus);
                Assert.Null(Player.PlayerHost.Find("UI Root/TutorScreen"));
                Assert.Equal(1f, Time.timeScale);

                Query.instance.CurrentUser.tutorialState.Clear();
                bool loaded = false;
                Query.instance.LogUser(() => loaded = true, null, "{}");
                run.RunClean("wait 2");
                Assert.True(loaded);
                Assert.True(TutorialManager.IsTutorialFinished("tutorial_go_to_base_5_0"));
            }
        }
    }
}
