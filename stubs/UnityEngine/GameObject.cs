// Stand-in for the Unity engine: GameObject (components, name, tag, layer, active state, Find, SendMessage),
// SendMessageOptions and Space.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public enum Space
    {
        World = 0,
        Self = 1
    }

    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> ComponentList = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool inScene;
        internal bool keepOnLoad;
        Transform transformValue;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        GameObject(string name, bool register)
        {
            this.name = name;
            transformValue = new Transform();
            transformValue.attachedTo = this;
            ComponentList.Add(transformValue);
            if (register)
                PlayerLoop.AddToScene(this);
        }

        // A GameObject outside the scene (a prefab or an asset): it gets no life-cycle calls until copied.
        internal static GameObject CreateUnregistered(string name)
        {
            return new GameObject(name, false);
        }

        public Transform transform
        {
            get { return transformValue; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any string can be stored here. Unity throws a UnityException when a tag is assigned that
        /// is not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// Any int is kept here. Unity only accepts layers 0 to 31 and reports an error for other
        /// values.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return activeSelfValue; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transformValue; t != null; t = t.parent)
                {
                    if (!t.gameObject.activeSelfValue)
                        return false;
                }
                return true;
            }
        }

        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value)
                return;
            bool wasActive = activeInHierarchy;
            activeSelfValue = value;
            if (inScene && wasActive != activeInHierarchy)
                PlayerLoop.ActiveChanged(this, !wasActive);
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        // ---- components ----

        internal Component AttachNew(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.attachedTo = this;
            ComponentList.Add(c);
            return c;
        }

        internal Component AddComponent(Type componentType)
        {
            foreach (object a in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                RequireComponent rc = (RequireComponent)a;
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1 })
                {
                    if (req != null && Lookup(req) == null && !req.IsAbstract)
                        AddComponent(req);
                }
            }
            Component c = AttachNew(componentType);
            RaiseComponentAdded(c);
            if (inScene && activeInHierarchy)
                PlayerLoop.Awaken(c);
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(string className)
        {
            Type t = PlayerLoop.FindType(className);
            return t == null ? null : AddComponent(t);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in ComponentList)
            {
                if (c is T && !c.destroyed)
                    return (T)(object)c;
            }
            // Unity returns null when no component matches. This stub first calls
            // RaiseComponentMissing and returns what it gives back if that is a T.
            Component added = RaiseComponentMissing(typeof(T));
            return added is T ? (T)(object)added : default(T);
        }

        public Component GetComponent(Type type)
        {
            return Lookup(type) ?? RaiseComponentMissing(type);
        }

        // The engine's own lookup: the component if the object has it, never answered by the player's hook.
        internal Component Lookup(Type type)
        {
            foreach (Component c in ComponentList)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                    return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in ComponentList)
            {
                if (c is T && !c.destroyed)
                    list.Add((T)(object)c);
            }
            return list.ToArray();
        }

        void Collect(Type type, bool includeInactive, List<Component> into, bool firstOnly)
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            foreach (Component c in ComponentList)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    into.Add(c);
                    if (firstOnly)
                        return;
                }
            }
            for (int i = 0; i < transformValue.childCount; i++)
            {
                transformValue.GetChild(i).gameObject.Collect(type, includeInactive, into, firstOnly);
                if (firstOnly && into.Count > 0)
                    return;
            }
        }

        public T GetComponentInChildren<T>()
        {
            List<Component> list = new List<Component>();
            Collect(typeof(T), false, list, true);
            if (list.Count > 0)
                return (T)(object)list[0];
            // As in GetComponent<T>, a miss goes to RaiseComponentMissing before null is returned,
            // which Unity does not do.
            Component added = RaiseComponentMissing(typeof(T));
            return added is T ? (T)(object)added : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<Component> list = new List<Component>();
            Collect(typeof(T), includeInactive, list, false);
            T[] result = new T[list.Count];
            for (int i = 0; i < list.Count; i++)
                result[i] = (T)(object)list[i];
            return result;
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transformValue; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy)
                    continue;
                Component c = t.gameObject.Lookup(typeof(T));
                if (c != null)
                    return (T)(object)c;
            }
            return default(T);
        }

        // ---- messages ----

        bool SendHere(string methodName, object value, bool hasValue)
        {
            bool received = false;
            foreach (Component c in ComponentList.ToArray())
            {
                if (c is MonoBehaviour && !c.destroyed && MessageTable.Send(c, methodName, value, hasValue))
                    received = true;
            }
            return received;
        }

        static void Deliver(string methodName, SendMessageOptions options, bool received)
        {
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void SendMessage(string methodName)
        {
            Deliver(methodName, SendMessageOptions.RequireReceiver, SendHere(methodName, null, false));
        }

        public void SendMessage(string methodName, object value)
        {
            Deliver(methodName, SendMessageOptions.RequireReceiver, SendHere(methodName, value, true));
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            Deliver(methodName, options, SendHere(methodName, null, false));
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            Deliver(methodName, options, SendHere(methodName, value, true));
        }

        // ---- finding ----

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            bool rooted = name.StartsWith("/");
            string path = rooted ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            foreach (GameObject go in PlayerLoop.SceneObjects())
            {
                if (!go.activeInHierarchy)
                    continue;
                if (slash < 0)
                {
                    if (go.name == path && (!rooted || go.transform.parent == null))
                        return go;
                }
                else if (go.name == path.Substring(0, slash) && (!rooted || go.transform.parent == null))
                {
                    Transform t = go.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy)
                        return t.gameObject;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        /// <summary>
        /// Any tag string is searched here, and a tag with no match gives null. Unity throws a
        /// UnityException when the tag is not defined in the tag list.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in PlayerLoop.SceneObjects())
            {
                if (go.tag == tag && go.activeInHierarchy)
                    return go;
            }
            return null;
        }

        /// <summary>
        /// An undefined tag here just gives an empty array, whereas Unity throws a UnityException
        /// for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in PlayerLoop.SceneObjects())
            {
                if (go.tag == tag && go.activeInHierarchy)
                    list.Add(go);
            }
            return list.ToArray();
        }
    }
}
