/*
 * Base of the game's client services (arena, clan, crew, mail, ...). A service is a singleton that
 * its subclass creates on first use. ProcessAction runs a caller's callback only when one was given,
 * so services can pass optional callbacks on without checking them. The cache keeps the last reply of
 * each request type (keyed by the reply's type) for later reads.
 */
using System;
using System.Collections.Generic;

public abstract class AbstractService
{
    private readonly Dictionary<Type, object> cache = new Dictionary<Type, object>();

    protected AbstractService()
    {
    }

    protected void ProcessAction(Action action)
    {
        if (action != null)
        {
            action();
        }
    }

    protected void ProcessAction<T>(Action<T> action, T arg)
    {
        if (action != null)
        {
            action(arg);
        }
    }

    protected void ProcessAction<T1, T2>(Action<T1, T2> action, T1 arg1, T2 arg2)
    {
        if (action != null)
        {
            action(arg1, arg2);
        }
    }

    /// <summary>
    /// Replaces the cached value of that type.
    /// </summary>
    protected void AddCache(Type type, object value)
    {
        cache[type] = value;
    }

    /// <summary>
    /// The cached value of type T, or its default when nothing of that type is cached.
    /// </summary>
    public T GetCache<T>()
    {
        object value;
        if (cache.TryGetValue(typeof(T), out value) && value is T)
        {
            return (T)value;
        }
        return default(T);
    }

    public void RemoveCache(Type type)
    {
        cache.Remove(type);
    }
}
