using System.Linq;
using UnityEngine;
using Xunit;

namespace Tanks.Tests
{
    // The downloaded bundles and the campaign map, through the player and the server's stand-in.
    public class CampaignTests
    {
        // A mission's bundle is not loaded at login (the login bundles are: a tank's model); LoadForMap downloads it
        // and its map config is read through DLCManager.
        [Fact]
        public void MissionBundleIsDownloadedForItsMap()
        {
            using (GameRun run = GameRun.Lobby())
            {
                string maps = Query.instance.BundleInfo.Single(b => b.name == "assetbundle_maps").url;
                Assert.NotNull(DLCManager.GetData<GameObject>("light_t1").transform.Find("Origin/Base/Tower/tShoot"));
                Assert.False(DLCManager.IsCachedAssetBundle(maps));

                bool finished = false;
                DLCManager.instance.LoadForMap("c03_m01", null, () => finished = true);
                run.Run("wait 1");

                Assert.True(finished);
                Assert.True(DLCManager.IsCachedAssetBundle(maps));
                Assert.Contains("mapInfo", DLCManager.GetData<TextAsset>("c03_m01_mapConfig").text);
            }
        }

        // From the lobby: the map shows the static zones, the next mission's zone its missions, and its battle
        // button the tank selection with the user's tanks (each has a crew, so each is taken).
        [Fact]
        public void LobbyReachesTheTankSelectionOfAMission()
        {
            using (GameRun run = GameRun.Lobby())
            {
                run.RunClean("click UI Root/MainMenu(Clone) OnBtnClickMap; wait 5");
                Assert.Equal(new[] { 1, 2, 3, 4 }, Object.FindObjectOfType<CampaignMap>().zones.Keys);

                run.RunClean("click UI Root/CampaignMapMenu(Clone) OnBtnClickNextMission; wait 2");
                Assert.Equal("c03_m01.objective", Object.FindObjectOfType<CampaignMenu>().labelMissionDescription.text);

                run.RunClean("click UI Root/CampaignMenu(Clone) OnBtnClickBattle; wait 3");
                Assert.IsType<CampaignContext>(SelectionUnits.instance.context);
                Assert.NotEmpty(Query.instance.Units);
                Assert.All(Query.instance.Units, u => Assert.True(SelectionUnits.instance.TankContainsInSelected(u.id)));
            }
        }
    }
}
