// Stand-in for Stan's Assets SA.Common.Pattern.Singleton and ISN_Singleton: one component per type,
// found in the scene or created on a new GameObject on first use.
using UnityEngine;

namespace SA.Common.Pattern
{
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;
        private static bool destroyed;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                    if (instance == null)
                    {
                        var go = new GameObject(typeof(T).Name);
                        DontDestroyOnLoad(go);
                        instance = go.AddComponent<T>();
                    }
                    destroyed = false;
                }
                return instance;
            }
        }

        /// <summary>True while an instance exists.</summary>
        public static bool HasInstance
        {
            get { return instance != null; }
        }

        /// <summary>True once the instance has been destroyed (and no new one made since).</summary>
        public static bool IsDestroyed
        {
            get { return destroyed; }
        }

        protected virtual void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
                destroyed = true;
            }
        }
    }
}

public abstract class ISN_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
                if (_instance == null)
                {
                    var go = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<T>();
                }
            }
            return _instance;
        }
    }

    public static T instance
    {
        get { return Instance; }
    }
}
