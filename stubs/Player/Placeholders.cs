// Stand-in for the Unity player: blank placeholders for what the scenes and prefabs would hold. An object the
// player makes (a scene object, a missing prefab, a field's child) carries a PlaceholderMark; a component added
// to such an object (by the player or by the game, e.g. UIMenu.Create adding the menu to a blank prefab) gets a
// blank of the type each serialized field names: a child object with that component, an empty list or array,
// an empty string, or a serializable class's object (as the engine deserializes a scene's fields).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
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
        }

        public static void Uninstall()
        {
            GameObject.ComponentAdded -= OnComponentAdded;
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
                    Fill(c, c.transform);
            }
            finally
            {
                filling.RemoveAt(filling.Count - 1);
            }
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
                    if (f.GetValue(target) != null)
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
            if (type.IsAbstract || typeof(Delegate).IsAssignableFrom(type))
                return null;
            if (type == typeof(GameObject))
                return owner == null ? null : NewObject(name, owner);
            if (type == typeof(Transform))
                return owner == null ? null : NewObject(name, owner).transform;
            if (typeof(Component).IsAssignableFrom(type))
                return owner == null ? null : Add(NewObject(name, owner), type);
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

        // Resources.Provider: a prefab of the scene table, a settings asset from <root>/<path>.asset, or a blank
        // prefab where no file is there.
        public static UnityEngine.Object Provide(string path, Type type)
        {
            GameObject listed = Scenes.Prefab(path);
            if (listed != null)
                return typeof(Component).IsAssignableFrom(type) ? (UnityEngine.Object)listed.GetComponent(type) : listed;
            string file = Path.Combine(Resources.Root, path.Replace('\\', '/').TrimStart('/'));
            if (File.Exists(file + ".asset"))
                return Assets.Load(file + ".asset", type);
            if (!(type == typeof(UnityEngine.Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
                return null;
            string dir = Path.GetDirectoryName(file);
            if (File.Exists(file) || (Directory.Exists(dir) && Directory.GetFiles(dir, Path.GetFileName(file) + ".*").Length > 0))
                return null;
            GameObject prefab;
            using (PlayerLoop.DeferAwake())
            {
                prefab = NewObject(Path.GetFileName(file), null);
                Resources.Add(path, prefab);
                if (typeof(Component).IsAssignableFrom(type) && type != typeof(Transform) && !type.IsAbstract)
                    Add(prefab, type);
            }
            return type == typeof(Transform) ? prefab.transform : typeof(Component).IsAssignableFrom(type) ? (UnityEngine.Object)prefab.GetComponent(type) : prefab;
        }
    }
}
