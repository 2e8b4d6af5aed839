// Stand-in for NGUI's EventDelegate: a callback (a delegate, or a target component and a method name)
// that widgets keep in lists and run when their event happens. A prefab's copy keeps the target and method (the
// copy's own component), not a plain delegate, as the engine serializes it.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    MonoBehaviour mTarget;
    string mMethodName;
    Callback mCallback;

    /// <summary>The component whose method is called (null for a plain delegate).</summary>
    public MonoBehaviour target
    {
        get { return mTarget; }
    }

    public string methodName
    {
        get { return mMethodName; }
    }

    public EventDelegate(Callback call)
    {
        mCallback = call;
    }

    public EventDelegate(MonoBehaviour target, string methodName)
    {
        mTarget = target;
        mMethodName = methodName;
    }

    /// <summary>
    /// Runs the callback; a named method is looked up on the target's type (public or not, no parameters)
    /// and skipped while the target is destroyed. Returns false when nothing ran.
    /// </summary>
    public bool Execute()
    {
        if (mCallback != null)
        {
            mCallback();
            return true;
        }
        if (mTarget != null && !string.IsNullOrEmpty(mMethodName))
        {
            MethodInfo method = FindMethod(mTarget.GetType(), mMethodName);
            if (method == null)
            {
                Debug.LogError("EventDelegate: " + mTarget.GetType() + " has no method " + mMethodName + "()");
                return false;
            }
            try
            {
                method.Invoke(mTarget, null);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                // the handler's own exception, as a direct call would throw it
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return true;
        }
        return false;
    }

    static MethodInfo FindMethod(Type type, string name)
    {
        for (Type t = type; t != null; t = t.BaseType)
        {
            MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                null, Type.EmptyTypes, null);
            if (m != null) return m;
        }
        return null;
    }

    /// <summary>
    /// Runs every delegate of the list in order. The list may change while it runs (a handler may replace
    /// or clear it): the delegates that were in it when it started all run.
    /// </summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        EventDelegate[] copy = list.ToArray();
        for (int i = 0; i < copy.Length; ++i)
        {
            if (copy[i] != null) copy[i].Execute();
        }
    }

    /// <summary>
    /// Adds the callback to the list unless it is already there; returns its entry.
    /// </summary>
    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return null;
        for (int i = 0; i < list.Count; ++i)
        {
            EventDelegate existing = list[i];
            if (existing != null && existing.mCallback != null && existing.mCallback.Equals(callback)) return existing;
        }
        EventDelegate del = new EventDelegate(callback);
        list.Add(del);
        return del;
    }

    /// <summary>
    /// Makes the callback the only entry of the list.
    /// </summary>
    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return null;
        EventDelegate del = new EventDelegate(callback);
        list.Clear();
        list.Add(del);
        return del;
    }
}
