// Stand-in for the Unity engine (UnityEngine.Object): the base of everything the engine holds.
// A destroyed object compares equal to null (operators ==, != and the implicit bool), as in the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextInstanceId = 1;
        int instanceId = nextInstanceId++;
        string objectName = "";

        internal bool destroyed;
        internal bool destroyPending;

        public string name
        {
            get
            {
                Component c = this as Component;
                if (c != null && !ReferenceEquals(c.gameObject, null))
                    return c.gameObject.name;
                return objectName;
            }
            set
            {
                Component c = this as Component;
                if (c != null && !ReferenceEquals(c.gameObject, null))
                    c.gameObject.name = value;
                else
                    objectName = value;
            }
        }

        // A field-by-field copy with its own instance id.
        internal Object CloneObject()
        {
            Object copy = (Object)MemberwiseClone();
            copy.instanceId = nextInstanceId++;
            copy.destroyed = false;
            copy.destroyPending = false;
            return copy;
        }

        public int GetInstanceID()
        {
            return instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        /// <summary>
        /// Unity's Equals, like the == operator here, counts two different destroyed objects as
        /// equal. This Equals instead needs a non-null argument to be the very same reference.
        /// </summary>
        public override bool Equals(object other)
        {
            if (other == null)
                return !Exists(this);
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        internal static bool Exists(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !Exists(a), bNull = !Exists(b);
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return Exists(o);
        }

        // ---- Instantiate ----

        public static Object Instantiate(Object original)
        {
            return ObjectCloner.Clone(original, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return ObjectCloner.Clone(original, position, rotation);
        }

        // ---- Destroy ----

        // The object goes at the end of the frame, as in the engine.
        public static void Destroy(Object obj)
        {
            if (!Exists(obj) || obj.destroyPending)
                return;
            obj.destroyPending = true;
            PlayerLoop.DestroyAtEndOfFrame(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            PlayerLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component)
                go = ((Component)target).gameObject;
            if (go != null)
                go.transform.root.gameObject.keepOnLoad = true;
        }

        // ---- Find ----

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in PlayerLoop.FindObjects(type, false))
                return o;
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        // The array is of the asked type, so that `as T[]` works as in the engine.
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = PlayerLoop.FindObjects(type, false);
            Object[] result = (Object[])Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++)
                result[i] = found[i];
            return result;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<Object> found = PlayerLoop.FindObjects(typeof(T), false);
            T[] result = new T[found.Count];
            for (int i = 0; i < found.Count; i++)
                result[i] = (T)found[i];
            return result;
        }
    }

    // Copies a GameObject with its children and its components' fields; references inside the copied
    // hierarchy are pointed at the copies, as the engine's Instantiate does.
    internal static class ObjectCloner
    {
        public static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (!Object.Exists(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject;
            Component sourceComponent = original as Component;
            if (sourceGo == null && sourceComponent == null)
                return CloneLoose(original);
            if (sourceGo == null)
                sourceGo = sourceComponent.gameObject;

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<Component> created = new List<Component>();
            GameObject copy;
            using (PlayerLoop.DeferAwake())
            {
                copy = CopyTree(sourceGo, map, created);
                copy.name = sourceGo.name + "(Clone)";
                foreach (Component c in created)
                    CopyFields(map, c);
                if (position.HasValue)
                    copy.transform.position = position.Value;
                if (rotation.HasValue)
                    copy.transform.rotation = rotation.Value;
                PlayerLoop.AddToScene(copy);
            }
            if (sourceComponent != null)
                return map[sourceComponent];
            return copy;
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map, List<Component> created)
        {
            GameObject go = GameObject.CreateUnregistered(source.name);
            go.tag = source.tag;
            go.layer = source.layer;
            go.activeSelfValue = source.activeSelf;
            map[source] = go;
            map[source.transform] = go.transform;
            created.Add(go.transform);
            Transform st = source.transform;
            go.transform.CopyLocalFrom(st);
            foreach (Component c in source.ComponentList)
            {
                if (c is Transform)
                    continue;
                Component nc = go.AttachNew(c.GetType());
                nc.cloneSource = c;
                map[c] = nc;
                created.Add(nc);
            }
            for (int i = 0; i < st.childCount; i++)
            {
                GameObject child = CopyTree(st.GetChild(i).gameObject, map, created);
                child.transform.AttachTo(go.transform);
            }
            return go;
        }

        static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        // The fields a copy takes. The game's own scripts follow the engine's serialization rules (public or
        // [SerializeField], not [NonSerialized], of a serializable type); stand-in types copy all their fields.
        // Delegates are never copied.
        internal static List<FieldInfo> CopyableFields(Type type)
        {
            List<FieldInfo> list;
            if (fieldCache.TryGetValue(type, out list))
                return list;
            list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(ScriptableObject))
                    continue;
                // Unity applies its serialization rules to scripts in every assembly. Here only
                // the two named game assemblies get them, so a script from any other assembly has
                // its private, readonly and non-serializable fields copied into a clone as well.
                bool unityRules = IsGameType(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType))
                        continue;
                    if (unityRules)
                    {
                        if (f.IsInitOnly || f.IsNotSerialized)
                            continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
                            continue;
                        if (!IsSerializableType(f.FieldType))
                            continue;
                    }
                    list.Add(f);
                }
            }
            fieldCache[type] = list;
            return list;
        }

        static bool IsGameType(Type t)
        {
            string a = t.Assembly.GetName().Name;
            return a == "Assembly-CSharp" || a == "Assembly-CSharp-firstpass";
        }

        static bool IsSerializableType(Type t)
        {
            // Unity serializes a struct only if it is built in or marked [Serializable], and
            // serializes no array or list whose elements are themselves arrays or lists. This
            // check accepts any value type and such nested collections, so a clone here gets
            // fields that Unity would not copy.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType)
                return true;
            if (typeof(Object).IsAssignableFrom(t))
                return true;
            if (t.IsArray)
                return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializableType(t.GetGenericArguments()[0]);
            return t.IsClass && !t.IsAbstract && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false);
        }

        static void CopyFields(Dictionary<Object, Object> map, Component target)
        {
            if (target is Transform)
                return;
            Component source = target.cloneSource;
            target.cloneSource = null;
            if (source == null)
                return;
            if (source is Behaviour)
                ((Behaviour)target).enabledValue = ((Behaviour)source).enabled;
            foreach (FieldInfo f in CopyableFields(target.GetType()))
                f.SetValue(target, Remap(f.GetValue(source), map, 0));
        }

        static object Remap(object value, Dictionary<Object, Object> map, int depth)
        {
            // Unity's serializer keeps no null in a field of a serializable plain class, so such a
            // field in a Unity clone holds a new default instance. Here a null stays null.
            if (value == null)
                return null;
            Object uo = value as Object;
            if (!ReferenceEquals(uo, null))
            {
                Object mapped;
                return map != null && map.TryGetValue(uo, out mapped) ? mapped : value;
            }
            Type type = value.GetType();
            if (type.IsValueType || value is string)
                return value;
            Array array = value as Array;
            if (array != null && array.Rank == 1)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(Remap(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                    list.Add(Remap(item, map, depth + 1));
                return list;
            }
            if (depth < 7 && type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type))
            {
                // a serializable plain class is copied by value, as the engine does
                object copy = NewInstance(type);
                foreach (FieldInfo f in CopyableFields(type))
                    f.SetValue(copy, Remap(f.GetValue(value), map, depth + 1));
                return copy;
            }
            return value;
        }

        static object NewInstance(Type type)
        {
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }

        static Object CloneLoose(Object original)
        {
            Object copy;
            if (original is ScriptableObject)
            {
                copy = (Object)NewInstance(original.GetType());
                foreach (FieldInfo f in CopyableFields(original.GetType()))
                    f.SetValue(copy, Remap(f.GetValue(original), null, 0));
            }
            else
                copy = original.CloneObject();
            copy.name = original.name + "(Clone)";
            return copy;
        }
    }
}
