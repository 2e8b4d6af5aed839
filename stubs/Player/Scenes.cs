// Stand-in for the Unity player: the scenes. Engine scenes are not written; this table names, for each scene
// the game loads by name, the game's own classes the code shows living in it from the start (found by
// FindObjectOfType, or a static instance set in Awake and never created by code), the button wiring the scene
// holds (a UIButton field of a class, with the handler the class has for it), and the one prefab of such
// objects the game loads (a campaign map's managers). Each object gets placeholders for its serialized fields.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Player
{
    public static class Scenes
    {
        sealed class SceneSpec
        {
            // "Class" or "Class+Other": an object with the class (and the other components its code reads)
            public string[] roots = new string[0];   // objects at the scene's root (managers)
            public string[] ui = new string[0];      // objects under the scene's "UI Root" (menus)
            public string[] wiring = new string[0];  // "Class.buttonField>Handler"
            public string self;                      // "Class+Other": the components of a prefab's own object
        }

        // The first scene comes first (its build index is 0).
        static readonly Dictionary<string, SceneSpec> table = new Dictionary<string, SceneSpec>
        {
            // GamePreload's Start begins the game; ApplicationManager (read by MainScreen, LoginNew), ChatManager
            // (read by MainScreen.Start), AdManager and SoundManager (its music list, SoundManager.PlayRandom) keep
            // themselves with DontDestroyOnLoad.
            { "GamePreload", new SceneSpec { ui = new[] { "GamePreload" }, roots = new[] { "ApplicationManager", "ChatManager", "AdManager", "SoundManager" } } },
            // Heap.DefaultLoadLoginMenu / LoadLoginMenu: the login menu (found by FindObjectOfType<LoginNew>).
            { "LoginScene", new SceneSpec { ui = new[] { "LoginNew" }, wiring = new[] { "LoginNew.playButton>OnBtnClickLogin" } } },
            // Heap.LoadStartMenu: the lobby (MainScreen.instance; MainScreen.Start reads NetworkMenu.instance and
            // TutorialLauncher.Instance()).
            // World2D holds the base's map (found by MainBase.Init, CampaignMapMenu), ModelPreview the hangar's
            // tank model (HangarMenu.SetData), TutorialService the tutorials (MainScreen, TutorialLauncher) and
            // TutorScreen their speech (the lobby's tutorial tasks, ShowText, find it hidden).
            { "MainScene", new SceneSpec { ui = new[] { "MainScreen", "TutorScreen" }, roots = new[] { "NetworkMenu+PhotonView", "TutorialLauncher", "World2D", "ModelPreview", "TutorialService" } } },
            // ProxyScene.TransitionLoadMap: shows a hint, then ScenesLoader loads the map into EmptyScene.
            { "ProxyScene", new SceneSpec { ui = new[] { "ProxyScene" } } },
            // ScenesLoader.EMPTY_SCENE: the map's prefabs are instantiated into it by ScenesLoader.
            { "EmptyScene", new SceneSpec() },
        };

        // A map loaded by its name from the data (PhotonNetwork.LoadLevel(Heap.currentMapName)), and the prefab
        // of a campaign map's managers (ScenesLoader: Scenes/Managers/AllManagers; ScenesManager.BaseManagers names
        // them): the battle's controllers, each with a static instance set in Awake; the map's camera
        // (Camera.main), the pathfinder (AstarPath.active), the fog (FOWInit), the damage texts (Tanks.UI.ui), the
        // tutor's speech (TutorScreen.instance) and the map's gestures (TileMap, after GameControl; EnableMap).
        static readonly SceneSpec mapScene = new SceneSpec
        {
            ui = new[] { "RTMScreen", "TutorScreen" },
            roots = new[] { "Camera#MainCamera", "Effects", "GameControl", "BuildManager", "AI", "NetworkMenu+PhotonView", "NetworkInterface+PhotonView",
                "AstarPath", "FogOfWar", "Tanks.UI", "TileMap+PanGesture+TapGesture+ScaleGesture" }
        };

        const string Tank = "UnitTower+TankVehicle+PhotonView+VehicleNetwork+AIPath+Seeker+BoxCollider+Rigidbody";

        static readonly Dictionary<string, SceneSpec> prefabs = new Dictionary<string, SceneSpec>
        {
            { "Scenes/Managers/AllManagers", mapScene },
            // TankBuilder.GetTank: a unit's skeleton, which the tank's view and data complete (UnitTower.Awake finds
            // its vehicle, its network part and path follower; InitTankData sets the collider and the body's mass).
            { "Prefabs/TankSkeleton", new SceneSpec { self = Tank } },
            // PhotonNetwork.Instantiate(the unit's name) (BuildManager.BuildTowerNew, SpawnNetBotUnits: a multiplayer
            // battle): a tank of the start files' free units, with the skeleton's parts and its network view.
            { "light_t1", new SceneSpec { self = Tank } },
            { "medium_t1", new SceneSpec { self = Tank } },
            // ScenesLoader: the scenarios' runner and the two scenarios every battle loads (the start's speech, the
            // holder of a map's tree from the bundle); a map's own scenario prefab is absent (Placeholders.Provide).
            { "Scenes/Scenarios/ScenarioManager", new SceneSpec { self = "ScenarioManager" } },
            { "Scenes/Scenarios/OnMatchStartSpeech", new SceneSpec { self = "BehaviorDesigner.Runtime.BehaviorTree" } },
            { "Scenes/Scenarios/RunExternalScenario", new SceneSpec { self = "BehaviorDesigner.Runtime.BehaviorTree" } },
        };

        public static string FirstScene
        {
            get { return "GamePreload"; }
        }

        public static string[] Names
        {
            get { return table.Keys.ToArray(); }
        }

        // PlayerLoop.SceneLoader: creates the scene's objects (inside the loop's DeferAwake).
        public static void Load(string name)
        {
            SceneSpec spec;
            if (!table.TryGetValue(name, out spec))
                spec = mapScene;
            Console.WriteLine("[player] scene " + name);
            Build(spec, null);
        }

        /// <summary>A prefab of the table (made once, kept by Resources), or null.</summary>
        public static GameObject Prefab(string path)
        {
            SceneSpec spec;
            if (!prefabs.TryGetValue(path, out spec))
                return null;
            using (PlayerLoop.DeferAwake())
            {
                GameObject prefab = Placeholders.NewObject(System.IO.Path.GetFileName(path), null);
                Resources.Add(path, prefab);
                foreach (string cls in spec.self == null ? new string[0] : spec.self.Split('+'))
                    Placeholders.Add(prefab, GameTypes.Find(cls));
                Build(spec, prefab.transform);
                return prefab;
            }
        }

        static void Build(SceneSpec spec, Transform parent)
        {
            Dictionary<string, Component> made = new Dictionary<string, Component>();
            foreach (string cls in spec.roots)
                Create(cls, parent, made);
            if (spec.ui.Length > 0)
            {
                GameObject root = new GameObject("UI Root");
                root.transform.parent = parent;
                root.AddComponent<UIRoot>();
                root.AddComponent<UICamera>();
                // the menus' camera, under UI Root as NGUI makes it (ClanMemberContextMenu.Layout)
                GameObject camera = new GameObject("Camera");
                camera.transform.parent = root.transform;
                // pixels as its units (a UI Root of scale 1), its near plane before the menus
                Camera cam = camera.AddComponent<Camera>();
                cam.orthographicSize = Screen.height / 2f;
                cam.nearClipPlane = -10f;
                foreach (string cls in spec.ui)
                    Create(cls, root.transform, made);
            }
            foreach (string w in spec.wiring)
                Wire(w, made);
        }

        // "Class+Other#Tag": the object is named after the class (without its namespace) and tagged.
        static void Create(string entry, Transform parent, Dictionary<string, Component> made)
        {
            string[] tagged = entry.Split('#');
            string[] names = tagged[0].Split('+');
            Type[] types = names.Select(GameTypes.Find).ToArray();
            int missing = Array.IndexOf(types, null);
            if (missing >= 0)
            {
                Console.WriteLine("[player] no class " + names[missing] + " in the game's assemblies; " + names[0] + " left out");
                return;
            }
            GameObject go = Placeholders.NewObject(types[0].Name, parent);
            if (tagged.Length > 1)
                go.tag = tagged[1];
            for (int i = 1; i < types.Length; i++)
                Placeholders.Add(go, types[i]);
            made[names[0]] = Placeholders.Add(go, types[0]);
        }

        // Sets the button's onClick to call the handler, as the scene's wiring does.
        static void Wire(string wiring, Dictionary<string, Component> made)
        {
            string[] parts = wiring.Split('.', '>');
            Component owner;
            if (!made.TryGetValue(parts[0], out owner))
                return;
            FieldInfo f = owner.GetType().GetField(parts[1], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            UIButton button = f == null ? null : f.GetValue(owner) as UIButton;
            if (button != null)
                button.onClick.Add(new EventDelegate((MonoBehaviour)owner, parts[2]));
        }
    }

    // The game's classes, found by name in the game's assembly (as the engine finds a scene's scripts), or in
    // the libraries it references.
    public static class GameTypes
    {
        static Assembly game;

        public static Assembly Game
        {
            get
            {
                if (game == null)
                    game = Assembly.Load(new AssemblyName("Assembly-CSharp"));
                return game;
            }
        }

        static Type[] all;

        /// <summary>Every class of the game's assembly and of the libraries it references.</summary>
        public static Type[] All()
        {
            if (all == null)
            {
                List<Type> list = new List<Type>(Loadable(Game));
                foreach (AssemblyName reference in Game.GetReferencedAssemblies())
                    list.AddRange(Loadable(Assembly.Load(reference)));
                all = list.ToArray();
            }
            return all;
        }

        static Type[] Loadable(Assembly a)
        {
            try
            {
                return a.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(x => x != null).ToArray();
            }
        }

        public static Type Find(string name)
        {
            Type t = Game.GetType(name, false);
            if (t != null)
                return t;
            foreach (AssemblyName reference in Game.GetReferencedAssemblies())
            {
                t = Assembly.Load(reference).GetType(name, false);
                if (t != null)
                    return t;
            }
            return Loadable(Game).FirstOrDefault(x => x.Name == name) ?? All().FirstOrDefault(x => x.Name == name);
        }
    }
}
