// Stand-in for the Unity player: sets the engine up (resources folder, PlayerPrefs folder, scene loader,
// placeholders), runs the frame loop at a fixed virtual frame time and carries out the typed commands:
// tree, click PATH, click PATH METHOD, type PATH TEXT, wait N, pause, resume, quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Player
{
    public partial class PlayerHost : IDisposable
    {
        public const float FrameTime = 1f / 30f;
        const int RequestTimeoutMs = 30000;

        public bool Quit { get; private set; }

        /// <summary>Sets the engine up and loads the first scene. serverUrl, when given, replaces the settings
        /// asset's server addresses (devURL, prodURL, testURL).</summary>
        public void Start(string resourcesDir, string prefsDir, string serverUrl)
        {
            Resources.Root = resourcesDir;
            Directory.CreateDirectory(prefsDir);
            Application.persistentDataPath = prefsDir;
            PlayerPrefs.Path = Path.Combine(prefsDir, "playerprefs.txt");
            if (!string.IsNullOrEmpty(serverUrl))
            {
                foreach (string key in new[] { "devURL", "prodURL", "testURL" })
                    Assets.Overrides[key] = serverUrl;
            }
            Resources.Provider = Placeholders.Provide;
            Resources.Absent = Placeholders.Absent;
            Placeholders.Install();
            // the chat client paces its lines by the game's time, as `wait` runs it
            yIRC.IrcClient.Clock = () => DateTime.MinValue.AddSeconds(Time.realtimeSinceStartup);
            PlayerLoop.SceneNames = Scenes.Names;
            PlayerLoop.SceneLoader = Scenes.Load;
            PlayerLoop.QuitRequested += OnQuit;
            PlayerLoop.LoadScene(Scenes.FirstScene);
        }

        void OnQuit()
        {
            Quit = true;
        }

        /// <summary>Unhooks the player from the engine and destroys every object (for a test run in one process).</summary>
        public void Dispose()
        {
            PlayerLoop.SceneLoader = null;
            PlayerLoop.QuitRequested -= OnQuit;
            Resources.Provider = null;
            Resources.Absent = null;
            Placeholders.Uninstall();
            yIRC.IrcClient.Clock = () => DateTime.UtcNow;
            foreach (GameObject go in PlayerLoop.SceneObjects())
            {
                if (go != null && go.transform.parent == null)
                    UnityEngine.Object.DestroyImmediate(go);
            }
        }

        /// <summary>Carries out one command line; returns what it prints.</summary>
        public string Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0)
                return "";
            string[] parts = line.Split(new[] { ' ' }, 2);
            string arg = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "tree":
                    return Tree();
                case "click":
                {
                    // click PATH METHOD: the last word names a method when the line before it names an object
                    int space = arg.LastIndexOf(' ');
                    if (Find(arg) == null && space > 0 && arg.IndexOf('/', space) < 0 && Find(arg.Substring(0, space)) != null)
                        return ClickWired(arg.Substring(0, space), arg.Substring(space + 1));
                    return Click(arg);
                }
                case "type":
                {
                    // names may hold spaces ("UI Root"): the path is the longest start of the line naming an object
                    int space = arg.LastIndexOf(' ');
                    while (space > 0 && Find(arg.Substring(0, space)) == null)
                        space = arg.LastIndexOf(' ', space - 1);
                    return space <= 0 ? Type(arg, "") : Type(arg.Substring(0, space), arg.Substring(space + 1));
                }
                case "pause":
                    return Pause(true);
                case "resume":
                    return Pause(false);
                case "touch":
                    return Touch(arg);
                case "wait":
                    Wait(float.Parse(arg, CultureInfo.InvariantCulture));
                    return "";
                case "quit":
                    Quit = true;
                    return "";
                default:
                    return "unknown command: " + parts[0] + " (tree, click PATH [METHOD], type PATH TEXT, wait N, pause, resume, quit)\n";
            }
        }

        /// <summary>Runs frames for the given virtual seconds; while a WWW request is running, the next frame
        /// waits for it (as a device would keep drawing frames while the reply comes).</summary>
        public void Wait(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            for (int i = 0; i < frames && !Quit; i++)
            {
                int waited = 0;
                while (WWW.PendingCount > 0 && waited < RequestTimeoutMs)
                {
                    Thread.Sleep(2);
                    waited += 2;
                }
                PlayerLoop.Step(FrameTime);
            }
        }

        /// <summary>The application going to the background (true) or back (false): OnApplicationPause to every
        /// active object of the scene, as the device sends it.</summary>
        public string Pause(bool paused)
        {
            foreach (GameObject go in PlayerLoop.SceneObjects().ToArray())
            {
                if (go != null && go.activeInHierarchy)
                    go.SendMessage("OnApplicationPause", paused, SendMessageOptions.DontRequireReceiver);
            }
            return "";
        }

        // ---- the scene as a tree ----

        static IEnumerable<GameObject> Roots()
        {
            return PlayerLoop.SceneObjects().Where(g => g != null && g.transform.parent == null && g.activeSelf);
        }

        static IEnumerable<GameObject> Children(GameObject go)
        {
            for (int i = 0; i < go.transform.childCount; i++)
            {
                GameObject c = go.transform.GetChild(i).gameObject;
                if (c != null && c.activeSelf)
                    yield return c;
            }
        }

        public string Tree()
        {
            StringBuilder sb = new StringBuilder();
            foreach (GameObject go in Roots())
                Print(go, 0, sb);
            return sb.ToString();
        }

        static void Print(GameObject go, int depth, StringBuilder sb)
        {
            sb.Append(' ', depth * 2).Append(Step(go));
            string[] comps = go.GetComponents<Component>()
                .Where(c => !(c is Transform) && !(c is PlaceholderMark))
                .Select(c => c.GetType().Name).ToArray();
            if (comps.Length > 0)
                sb.Append(" [").Append(string.Join(", ", comps)).Append(']');
            UILabel label = go.GetComponent<UILabel>();
            if (label != null)
                sb.Append(" \"").Append(label.text).Append('"');
            sb.Append('\n');
            foreach (GameObject c in Children(go))
                Print(c, depth + 1, sb);
        }

        // The object's name; where active siblings share it, with its index among them from 0: "name[1]".
        static string Step(GameObject go)
        {
            IEnumerable<GameObject> siblings = go.transform.parent == null ? Roots() : Children(go.transform.parent.gameObject);
            GameObject[] same = siblings.Where(g => g.name == go.name).ToArray();
            return same.Length > 1 ? go.name + "[" + Array.IndexOf(same, go) + "]" : go.name;
        }

        /// <summary>The active object at the path (names joined by '/', from a root; "name[N]" is the Nth of the
        /// active siblings of that name, as the tree prints it).</summary>
        public static GameObject Find(string path)
        {
            string[] names = path.Trim('/').Split('/');
            foreach (GameObject root in Roots())
            {
                GameObject found = Find(root, names, 0);
                if (found != null)
                    return found;
            }
            return null;
        }

        static GameObject Find(GameObject go, string[] names, int i)
        {
            if (go.name != names[i] && !(names[i].StartsWith(go.name + "[") && Step(go) == names[i]))
                return null;
            if (i == names.Length - 1)
                return go;
            foreach (GameObject c in Children(go))
            {
                GameObject found = Find(c, names, i + 1);
                if (found != null)
                    return found;
            }
            return null;
        }

        // ---- input ----

        // An NGUI click: the press, the release, then the click, sent to the object as NGUI's camera sends them.
        public string Click(string path)
        {
            GameObject go = Find(path);
            if (go == null)
                return "no active object " + path + "\n";
            return Click(go, path);
        }

        // The prefab's button wired to the public method of a component of the object at the path: the button
        // under the object whose onClick calls it (none while the game hides every such button), else (the
        // prefab's wiring not being written) a button made as the object's child named after the method, its
        // onClick calling the method; then that button is clicked (none while the game disables it).
        public string ClickWired(string path, string method)
        {
            GameObject go = Find(path);
            if (go == null)
                return "no active object " + path + "\n";
            UIButton[] buttons = go.GetComponentsInChildren<UIButton>(true).Where(b =>
                b.onClick.Any(d => d != null && d.target != null && d.target.gameObject == go && d.methodName == method)).ToArray();
            UIButton shown = buttons.FirstOrDefault(b => b.gameObject.activeInHierarchy);
            if (shown != null)
                return Click(shown.gameObject, path + " " + method);
            if (buttons.Length > 0)
                return "button " + path + " " + method + " is hidden\n";
            MonoBehaviour target = go.GetComponents<MonoBehaviour>().FirstOrDefault(c =>
                !(c is PlaceholderMark) && c.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null, System.Type.EmptyTypes, null) != null);
            if (target == null)
                return "no component of " + path + " has a public method " + method + "()\n";
            GameObject wired = Placeholders.NewObject(method, go.transform);
            wired.AddComponent<UIButton>().onClick.Add(new EventDelegate(target, method));
            return Click(wired, path + " " + method);
        }

        string Click(GameObject go, string path)
        {
            UIButton button = go.GetComponent<UIButton>();
            if (button != null && !button.isEnabled)
                return "button " + path + " is disabled\n";
            UICamera.hoveredObject = go;
            UICamera.currentTouchID = -1;
            UICamera.currentTouch = new UICamera.MouseOrTouch();
            go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
            go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
            go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
            UICamera.hoveredObject = null;
            return "";
        }

        public string Type(string path, string text)
        {
            GameObject go = Find(path);
            UIInput input = go == null ? null : go.GetComponent<UIInput>();
            if (input == null)
                return "no active input " + path + "\n";
            input.value = text;
            input.Submit();
            return "";
        }
    }
}
