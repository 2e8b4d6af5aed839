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

        // Presses the button the prefab wires to public method `method` of a component at `path`, as the player clicks.
        static string Press(GameRun run, string path, string method)
        {
            GameObject go = PlayerHost.Find(path);
            if (go == null)
                return "no active object " + path + "\n";
            MonoBehaviour target = go.GetComponents<MonoBehaviour>().FirstOrDefault(c => c.GetType().GetMethod(method) != null);
            if (target == null)
                return "no method " + method + " at " + path + "\n";
            GameObject button = new GameObject(method);
            button.transform.parent = go.transform;
            button.AddComponent<UIButton>().onClick.Add(new EventDelegate(target, method));
            return run.Host.Click(path + "/" + method);
        }

        string Call(string path, string method)
        {
            GameObject go = PlayerHost.Find(path);
            if (go == null)
                return "no active object " + path;
            MonoBehaviour target = go.GetComponents<MonoBehaviour>().FirstOrDefault(c => c.GetType().GetMethod(method) != null);
            try { target.GetType().GetMethod(method).Invoke(target, null); }
            catch (Exception e) { return e.InnerException.ToString(); }
            return "";
        }

        [Fact]
        public void Explore()
        {
            using (GameRun run = GameRun.Lobby())
            {
                run.Exceptions.Clear();
                output.WriteLine(Call("UI Root/MainMenu(Clone)", "OnBtnClickHangar"));
                output.WriteLine(run.Run("wait 2"));
                output.WriteLine(string.Join("\n", run.Exceptions));
                output.WriteLine(run.Host.Tree());
            }
        }
    }
}
