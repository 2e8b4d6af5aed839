// Stand-in for the Unity player: blank placeholders for what the scenes and prefabs would hold. An object the
// player makes (a scene object, a missing prefab, a field's child) carries a PlaceholderMark; a component added
// to such an object (by the player or by the game, e.g. UIMenu.Create adding the menu to a blank prefab) gets the
// fields its prefab data gives (PrefabData.cs), then a blank of the type each other serialized field names: a child
// object with that component, an empty list or array, an empty string, or a serializable class's object (as the
// engine deserializes a scene's fields). The game's code asking such an object for a component it lacks gets a
// blank of it (OnComponentMissing).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Player
{
    /// <summary>Marks an object the player made blank; copies of it carry the mark.</summary>
    public class PlaceholderMark : MonoBehaviour
    {
    }

    public static class Placeholders
    {
        const int MaxDepth = 4;
        static readonly List<Type> filling = new List<Type>();
        static readonly MethodInfo addComponent = typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes);
        static readonly MethodInfo createInstance = typeof(ScriptableObject).GetMethod("CreateInstance", Type.EmptyTypes);

        public static void Install()
        {
            GameObject.ComponentAdded += OnComponentAdded;
            GameObject.ComponentMissing = OnComponentMissing;
        }

        public static void Uninstall()
        {
            GameObject.ComponentAdded -= OnComponentAdded;
            GameObject.ComponentMissing = null;
        }

        public static GameObject NewObject(string name, Transform parent)
        {
            GameObject go = new GameObject(name);
            go.AddComponent<PlaceholderMark>();
            if (parent != null)
                go.transform.parent = parent;
            return go;
        }

        public static Component Add(GameObject go, Type type)
        {
            return (Component)addComponent.MakeGenericMethod(type).Invoke(go, null);
        }

        static void OnComponentAdded(Component c)
        {
            if (c is PlaceholderMark || c.GetComponent<PlaceholderMark>() == null)
                return;
            if (filling.Count >= MaxDepth || filling.Contains(c.GetType()))
                return;
            filling.Add(c.GetType());
            try
            {
                using (PlayerLoop.DeferAwake())
                {
                    PrefabData.Apply(c);
                    Fill(c, c.transform);
                }
                // an engine component's material (a projector's, FogOfWar.Init) is a blank one
                PropertyInfo material = c.GetType().Assembly == typeof(GameObject).Assembly ? c.GetType().GetProperty("material") : null;
                if (material != null && material.PropertyType == typeof(Material) && material.CanWrite && material.GetValue(c) == null)
                    material.SetValue(c, NewInstance(typeof(Material)));
            }
            finally
            {
                filling.RemoveAt(filling.Count - 1);
            }
        }

        // The game's calls that only probe whether an object has a component ("Class" for all of a class's
        // methods, "Class.Method"): a blank object answers them with nothing, as a prefab without it would.
        static readonly HashSet<string> probes = new HashSet<string>
        {
            "NGUIToolsExt",                     // panel/widget depths of what is there; DepthSkipLayer marks
            "ChatMenu.UpdateReceivedMessages",  // a chat line is a ChatMessageRenderer or a SystemChatMessageRenderer
            "SoundManager.Awake",               // adds its AudioListener when there is none
            "TriggerUnit",
            "AntiTankMineNetwork",
        };

        // Where the class asked for is abstract and no subclass's name fits the object's, the class its prefabs hold.
        static readonly Dictionary<string, string> concreteOf = new Dictionary<string, string>
        {
            { "UIRect", "UIWidget" },           // ConstructionQueuePanel.colliderLayer: anchored, drawn as a widget
            { "UIBasicSprite", "UISprite" },
        };

        // A battle's units and control points are placed by the game (BuildManager, the map's triggers): a field
        // of their classes stays empty until then, so no blank unit runs its updates.
        static readonly HashSet<string> placedOnly = new HashSet<string> { "UnitTower", "TankVehicle", "VehicleNetwork", "ControlPoint" };

        [ThreadStatic] static bool answering;

        // GameObject.ComponentMissing: the game's code asking a blank object for a component gets a blank of the
        // class (the concrete class where it is abstract or a base), added to the object as its prefab would
        // hold it. The engine's, the libraries' and the player's own lookups and the probes above get nothing.
        static Component OnComponentMissing(GameObject go, Type type)
        {
            if (answering || go == null || !typeof(Component).IsAssignableFrom(type) || Unspecific(type))
                return null;
            bool blank;
            answering = true;
            try
            {
                blank = go.GetComponent<PlaceholderMark>() != null;
            }
            finally
            {
                answering = false;
            }
            if (!blank || !AskedByGame())
                return null;
            Type concrete = Concrete(type, go.name);
            return concrete == null ? null : Add(go, concrete);
        }

        // The first caller outside the engine's and the player's code is the game's, and not a probe.
        static bool AskedByGame()
        {
            foreach (StackFrame frame in new StackTrace(2, false).GetFrames())
            {
                MethodBase m = frame.GetMethod();
                Type t = m == null ? null : m.DeclaringType;
                if (t == null || t.Assembly == typeof(GameObject).Assembly || t.Assembly == typeof(Placeholders).Assembly)
                    continue;
                if (t.Assembly != GameTypes.Game)
                    return false;
                string method = m.Name;
                while (t.DeclaringType != null)
                {
                    // a lambda or iterator is named <Method>b__0 inside a nested class
                    if (t.Name.StartsWith("<"))
                        method = t.Name;
                    t = t.DeclaringType;
                }
                if (method.StartsWith("<"))
                    method = method.Substring(1, method.IndexOf('>') - 1);
                return !probes.Contains(t.Name) && !probes.Contains(t.Name + "." + method);
            }
            return false;
        }

        // Component, Behaviour, MonoBehaviour: any script at all.
        static bool Unspecific(Type type)
        {
            return type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour);
        }

        static readonly Dictionary<Type, Type[]> subclasses = new Dictionary<Type, Type[]>();

        /// <summary>The class a blank object named `name` holds when a component of `type` is asked for: the
        /// concrete subclass whose own part of its name ("Item" of ComponentShopItem beside ComponentShopBase)
        /// the object's name holds, else the class itself, or for an abstract class the one its prefabs hold.</summary>
        public static Type Concrete(Type type, string name)
        {
            if (type.IsInterface)
                return null;
            if (Unspecific(type))
                return type;
            Type[] subs;
            if (!subclasses.TryGetValue(type, out subs))
            {
                subs = GameTypes.All().Where(x => x.IsSubclassOf(type) && !x.IsAbstract && !x.IsGenericTypeDefinition).ToArray();
                subclasses[type] = subs;
            }
            string lower = name.Replace("(Clone)", "").ToLowerInvariant();
            Type best = null;
            int bestLength = 0;
            foreach (Type sub in subs)
            {
                int common = 0, tail = 0;
                while (common < sub.Name.Length && common < type.Name.Length && sub.Name[common] == type.Name[common])
                    common++;
                while (tail < sub.Name.Length - common && tail < type.Name.Length - common
                    && sub.Name[sub.Name.Length - 1 - tail] == type.Name[type.Name.Length - 1 - tail])
                    tail++;
                string own = sub.Name.Substring(common, sub.Name.Length - common - tail).ToLowerInvariant();
                if (own.Length >= 3 && own.Length > bestLength && lower.Contains(own))
                {
                    best = sub;
                    bestLength = own.Length;
                }
            }
            if (best != null)
                return best;
            if (!type.IsAbstract)
                return type;
            string fallback;
            return concreteOf.TryGetValue(type.Name, out fallback) ? GameTypes.Find(fallback) : null;
        }

        // The serialized fields (public or [SerializeField], not static, readonly or [NonSerialized]) of the game's
        // and its libraries' classes (NGUI's UIInput.label...) that are null get a blank of their type; a Unity
        // object field's blank is a child of `owner`.
        static void Fill(object target, Transform owner)
        {
            for (Type t = target.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)))
                        continue;
                    if (f.GetValue(target) != null || placedOnly.Contains(f.FieldType.Name))
                        continue;
                    object blank = Blank(f.FieldType, f.Name, owner);
                    if (blank != null)
                        f.SetValue(target, blank);
                }
            }
        }

        static object Blank(Type type, string name, Transform owner)
        {
            if (type.IsArray)
                return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return Activator.CreateInstance(type);
            if (type == typeof(string))
                return "";
            if (type == typeof(GameObject))
                return owner == null ? null : NewObject(name, owner);
            if (type == typeof(Transform))
                return owner == null ? null : NewObject(name, owner).transform;
            if (typeof(Component).IsAssignableFrom(type))
            {
                // a prefab's reference to the game's component of an object it is made under (a slot's menu,
                // SelectedUnitSlot2.su), not a new one of its own
                for (Transform up = owner == null || type.Assembly != GameTypes.Game ? null : owner.parent; up != null; up = up.parent)
                {
                    foreach (Component c in up.GetComponents<Component>())
                    {
                        if (type.IsInstanceOfType(c))
                            return c;
                    }
                }
                Type concrete = owner == null ? null : Concrete(type, name);
                return concrete == null ? null : Add(NewObject(name, owner), concrete);
            }
            if (type.IsAbstract || typeof(Delegate).IsAssignableFrom(type))
                return null;
            if (typeof(ScriptableObject).IsAssignableFrom(type))
                return createInstance.MakeGenericMethod(type).Invoke(null, null);
            if (typeof(UnityEngine.Object).IsAssignableFrom(type))
                return NewInstance(type);
            if (type.IsClass && !type.IsGenericType && type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly == GameTypes.Game
                && filling.Count < MaxDepth && !filling.Contains(type))
            {
                // a serializable class of the game's is deserialized as an object with its own fields
                object value = NewInstance(type);
                filling.Add(type);
                try
                {
                    Fill(value, null);
                }
                finally
                {
                    filling.RemoveAt(filling.Count - 1);
                }
                return value;
            }
            return null;
        }

        static object NewInstance(Type type)
        {
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        // Resources.Absent: a map's own scenario prefab (ScenesLoader.LoadScenario), which is not there: the code then
        // takes the map's tree from its bundle (the scenarios every battle loads are in the scene table).
        public static bool Absent(string path)
        {
            return path.StartsWith(ScenesLoader.SCENARIOS_LOCATION);
        }

        // Resources.Provider: a prefab of the scene table, a settings asset from <root>/<path>.asset, or a blank
        // prefab where no file is there (none where it is absent).
        public static UnityEngine.Object Provide(string path, Type type)
        {
            GameObject listed = Scenes.Prefab(path);
            if (listed != null)
                return typeof(Component).IsAssignableFrom(type) ? (UnityEngine.Object)listed.GetComponent(type) : listed;
            string file = Path.Combine(Resources.Root, path.Replace('\\', '/').TrimStart('/'));
            if (File.Exists(file + ".asset"))
                return Assets.Load(file + ".asset", type);
            if (!(type == typeof(UnityEngine.Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) || Absent(path))
                return null;
            string dir = Path.GetDirectoryName(file);
            if (File.Exists(file) || (Directory.Exists(dir) && Directory.GetFiles(dir, Path.GetFileName(file) + ".*").Length > 0))
                return null;
            GameObject prefab;
            using (PlayerLoop.DeferAwake())
            {
                prefab = NewObject(Path.GetFileName(file), null);
                Resources.Add(path, prefab);
                Type concrete = typeof(Component).IsAssignableFrom(type) && type != typeof(Transform) ? Concrete(type, prefab.name) : null;
                if (concrete != null)
                    Add(prefab, concrete);
            }
            return type == typeof(Transform) ? prefab.transform : typeof(Component).IsAssignableFrom(type) ? (UnityEngine.Object)prefab.GetComponent(type) : prefab;
        }
    }
}
