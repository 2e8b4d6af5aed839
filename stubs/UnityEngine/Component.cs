// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour (life cycle, coroutines, Invoke,
// SendMessage). The frame loop that calls them is PlayerLoop (PlayerLoop.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject attachedTo;
        internal Component cloneSource;

        public GameObject gameObject
        {
            get { return attachedTo; }
        }

        public Transform transform
        {
            get { return ReferenceEquals(attachedTo, null) ? null : attachedTo.transform; }
        }

        public string tag
        {
            get { return gameObject.tag; }
            set { gameObject.tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return gameObject.CompareTag(tag);
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return gameObject.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return gameObject.GetComponentInParent<T>();
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value)
                    return;
                enabledValue = value;
                PlayerLoop.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledValue && Exists(attachedTo) && attachedTo.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        // life-cycle state kept by PlayerLoop
        internal bool awoken;
        internal bool started;
        internal bool onEnableCalled;
        internal bool startPending;

        // ---- coroutines ----

        public static void print(object message)
        {
            Debug.Log(message);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
                throw new NullReferenceException("routine is null");
            return PlayerLoop.StartCoroutine(this, routine, null);
        }

        // The method is found by name (public or not) and may take no argument; StopCoroutine(name) stops it.
        public Coroutine StartCoroutine(string methodName)
        {
            // Only a method with no parameters can be started by name here. Unity also has
            // StartCoroutine(string, object) for a method that takes one argument, and this stub
            // has no such overload.
            MethodInfo method = MessageTable.Find(GetType(), methodName);
            IEnumerator routine = method == null || method.GetParameters().Length != 0 ? null : method.Invoke(this, null) as IEnumerator;
            if (routine == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return PlayerLoop.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            PlayerLoop.StopCoroutines(this, c => c.root == routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            PlayerLoop.StopCoroutines(this, c => c == routine);
        }

        public void StopCoroutine(string methodName)
        {
            PlayerLoop.StopCoroutines(this, c => c.methodName == methodName);
        }

        public void StopAllCoroutines()
        {
            PlayerLoop.StopCoroutines(this, c => true);
        }

        // ---- Invoke ----

        public void Invoke(string methodName, float time)
        {
            PlayerLoop.AddInvoke(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            PlayerLoop.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            PlayerLoop.CancelInvokes(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            PlayerLoop.CancelInvokes(this, methodName);
        }

    }

    // Finds the engine's message methods (Awake, Update, SendMessage targets ...) by name, public or not,
    // declared on the type or on one of its bases.
    internal static class MessageTable
    {
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> cache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        public static MethodInfo Find(Type type, string name)
        {
            Dictionary<string, MethodInfo> table;
            if (!cache.TryGetValue(type, out table))
            {
                table = new Dictionary<string, MethodInfo>();
                cache[type] = table;
            }
            MethodInfo found;
            if (table.TryGetValue(name, out found))
                return found;
            found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition || m.GetParameters().Length > 1)
                        continue;
                    if (found == null || m.GetParameters().Length == 0)
                        found = m;
                }
                if (found != null)
                    break;
            }
            table[name] = found;
            return found;
        }

        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> noArgsCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        // The message method without parameters (the life-cycle calls), or null.
        public static MethodInfo FindNoArgs(Type type, string name)
        {
            Dictionary<string, MethodInfo> table;
            if (!noArgsCache.TryGetValue(type, out table))
            {
                table = new Dictionary<string, MethodInfo>();
                noArgsCache[type] = table;
            }
            MethodInfo found;
            if (!table.TryGetValue(name, out found))
            {
                found = Find(type, name);
                if (found != null && found.GetParameters().Length != 0)
                    found = null;
                table[name] = found;
            }
            return found;
        }

        // Calls the message on the target; true when the target has it.
        public static bool Send(object target, string name, object value, bool hasValue)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null)
                return false;
            ParameterInfo[] ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new object[] { hasValue ? value : (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
            try
            {
                m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (ArgumentException)
            {
                Debug.LogError("Failed to call function " + name + " of class " + target.GetType().Name + ": wrong argument");
            }
            return true;
        }
    }
}
