// Stand-in for the Unity engine: Resources, loading from a folder of the game's resources.
// The root is Resources.Root ($UNITY_RESOURCES, or "Resources" beside the program). A text asset is a file:
// Load("Elements/tree5") reads <root>/Elements/tree5.txt (or .json, .bytes, .xml, .csv, or the bare name);
// a material, texture or sound file (.mat, .png, .wav ...) is a blank asset of its kind.
// The player may add assets it builds (Resources.Add), answer loads itself (Resources.Provider) or name paths
// that hold nothing (Resources.Absent).
// A missing asset of another type is a blank placeholder (a GameObject for an untyped load).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public sealed class Resources
    {
        static string root;
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml" };

        /// <summary>Answers a load before the folder is looked at (path, requested type); null to go on.</summary>
        public static Func<string, Type, Object> Provider;

        /// <summary>Whether a path is known to hold nothing (a load finds null there, no blank placeholder).</summary>
        public static Predicate<string> Absent;

        public static string Root
        {
            get
            {
                if (root == null)
                {
                    root = Environment.GetEnvironmentVariable("UNITY_RESOURCES");
                    if (string.IsNullOrEmpty(root))
                        root = Path.Combine(AppContext.BaseDirectory, "Resources");
                }
                return root;
            }
            set
            {
                root = value;
                cache.Clear();
            }
        }

        /// <summary>Registers an asset under a resources path. A GameObject (a prefab the player builds, best inside
        /// PlayerLoop.DeferAwake) leaves the scene with its children and gets no life-cycle calls; Instantiate copies it.</summary>
        public static void Add(string path, Object asset)
        {
            GameObject go = asset as GameObject;
            if (go != null && go.inScene)
                PlayerLoop.RemoveFromScene(go);
            cache[Key(path, null)] = asset;
        }

        static string Key(string path, Type type)
        {
            return path.Replace('\\', '/').TrimStart('/') + "|" + (type == null ? "" : type.FullName);
        }

        internal static string FindTextFile(string folder, string path)
        {
            string basePath = Path.Combine(folder, path.Replace('\\', '/').TrimStart('/'));
            foreach (string ext in textExtensions)
            {
                if (File.Exists(basePath + ext))
                    return basePath + ext;
            }
            return File.Exists(basePath) ? basePath : null;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance ?? typeof(Object);
            Object found;
            if (cache.TryGetValue(Key(path, null), out found) && Object.Exists(found) && Fits(found, type) != null)
                return Fits(found, type);
            if (cache.TryGetValue(Key(path, type), out found) && Object.Exists(found))
                return found;
            if (Provider != null)
            {
                found = Provider(path, type);
                if (Object.Exists(found))
                {
                    cache[Key(path, type)] = found;
                    return found;
                }
            }
            found = LoadFromFolder(Root, path, type);
            if (found == null && (Absent == null || !Absent(path)))
                found = Placeholder(path, type);
            if (found != null)
                cache[Key(path, type)] = found;
            return found;
        }

        // The asset itself, or the component of the requested type on a prefab.
        static Object Fits(Object asset, Type type)
        {
            if (type.IsInstanceOfType(asset))
                return asset;
            GameObject go = asset as GameObject;
            if (go != null && typeof(Component).IsAssignableFrom(type))
                return go.GetComponent(type);
            return null;
        }

        // Asset files whose contents are art, by extension: a blank asset of the kind (the file may be empty).
        static readonly Dictionary<string, Type> artKinds = new Dictionary<string, Type>
        {
            { ".mat", typeof(Material) },
            { ".png", typeof(Texture2D) }, { ".jpg", typeof(Texture2D) }, { ".tga", typeof(Texture2D) },
            { ".wav", typeof(AudioClip) }, { ".ogg", typeof(AudioClip) }, { ".mp3", typeof(AudioClip) },
        };

        // What the file at the path holds, if the type asked for takes it: a text file is a TextAsset, a material,
        // texture or sound file a blank asset of its kind.
        internal static Object LoadFromFolder(string folder, string path, Type type)
        {
            string file = FindTextFile(folder, path);
            if (file != null && type.IsAssignableFrom(typeof(TextAsset)))
            {
                TextAsset asset = new TextAsset(File.ReadAllBytes(file));
                asset.name = Path.GetFileName(path);
                return asset;
            }
            foreach (KeyValuePair<string, Type> kind in artKinds)
            {
                if (type.IsAssignableFrom(kind.Value) && File.Exists(Path.Combine(folder, path.Replace('\\', '/').TrimStart('/')) + kind.Key))
                    return kind.Value == typeof(Texture2D) ? new Texture2D(1, 1) { name = Path.GetFileName(path) } : Placeholder(path, kind.Value);
            }
            return null;
        }

        // A blank object standing for an asset that is not there (null for a missing text asset).
        internal static Object Placeholder(string path, Type type)
        {
            string name = Path.GetFileName(path);
            if (type == typeof(TextAsset))
                return null;
            if (type == typeof(Object) || type == typeof(GameObject))
                return GameObject.CreateUnregistered(name);
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract)
                    return null;
                GameObject go = GameObject.CreateUnregistered(name);
                return type == typeof(Transform) ? go.transform : go.AttachNew(type);
            }
            if (type.IsAbstract)
                return null;
            Object o;
            try
            {
                o = (Object)Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                o = (Object)RuntimeHelpers.GetUninitializedObject(type);
            }
            o.name = name;
            return o;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            Object[] all = FindObjectsOfTypeAll(typeof(T));
            T[] result = new T[all.Length];
            for (int i = 0; i < all.Length; i++)
                result[i] = (T)all[i];
            return result;
        }

        static Object[] FindObjectsOfTypeAll(Type type)
        {
            List<Object> list = PlayerLoop.FindObjects(type, true);
            foreach (Object o in cache.Values)
            {
                Object f = Object.Exists(o) ? Fits(o, type) : null;
                if (f != null && !list.Contains(f))
                    list.Add(f);
            }
            return list.ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.done = true;
            return op;
        }
    }
}
