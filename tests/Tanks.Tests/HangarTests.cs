using System;
using System.Linq;
using Player;
using Tanks;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Tanks.Tests
{
    public class HangarTests
    {
        readonly ITestOutputHelper output;

        public HangarTests(ITestOutputHelper output)
        {
            this.output = output;
        }

        static void Bridge(Component c)
        {
            HangarMenu m = c as HangarMenu;
            if (m != null && m.upgradesGrid != null)
                for (int i = 0; i < 6; i++)
                    Placeholders.NewObject("upgrade" + i, m.upgradesGrid.transform).AddComponent<HangarUpgradeRenderer>();
            TankStats ts = c as TankStats;
            if (ts != null && ts.grid != null)
                for (int i = 0; i < 14; i++)
                    Placeholders.NewObject("stat" + i, ts.grid.transform);
        }

        [Fact]
        public void Explore()
        {
            using (GameRun run = GameRun.Lobby())
            {
                for (int i = 0; i < 20 && MainScreen.instance == null; i++)
                    run.Run("wait 1");
                output.WriteLine("lobby: " + (MainScreen.instance != null));
                run.Exceptions.Clear();
                GameObject.ComponentAdded += Bridge;
                Placeholders.NewObject("ModelPreview", null).AddComponent<ModelPreview>();
                foreach (string cmd in System.IO.File.ReadAllLines("/tmp/hangar/cmds.txt"))
                {
                    output.WriteLine("> " + cmd + "\n" + run.Run(cmd));
                    if (run.Exceptions.Count > 0)
                    {
                        output.WriteLine(string.Join("\n", run.Exceptions));
                        break;
                    }
                }
                Query q = Query.instance;
                output.WriteLine("researches: " + string.Join(";", q.userResearches.Select(r => r.unitId + "/" + r.upgradeId + "@" + r.time)));
                output.WriteLine("units: " + string.Join(";", q.Units.Select(u => u.id + ":" + u.unit.id + " " + u.name + " set=" + u.GetUpgradesSet() + " su=" + u.setUpgrades + " sn=" + u.shell_num + " rd=" + u.autoReload + " mask=" + u.mask)));
                output.WriteLine("money " + q.CurrentUser.GetMoney() + " gold " + q.CurrentUser.gold + " parts " + q.CurrentUser.GetDetails());
                HangarMenu hm = UnityEngine.Object.FindObjectOfType<HangarMenu>();
                if (hm != null)
                {
                    Transform t = hm.upgradesLayer.transform;
                    output.WriteLine("upgradesLayer children: " + t.childCount);
                    for (int i = 0; i < t.childCount; i++)
                        output.WriteLine(t.GetChild(i).name + ": " + string.Join(",", t.GetChild(i).gameObject.GetComponents<Component>().Select(c => c.GetType().Name)));
                }
                output.WriteLine(run.Host.Tree());
            }
        }
    }
}
