// Stand-in for the object pool the game spawns effects from (ObjectPoolManager, in the global namespace as
// the callers use it). Each prefab has a pool of inactive copies: Spawn reuses one (or instantiates the
// prefab when none is left) and activates it, Unspawn deactivates a copy and returns it to its pool.
using System.Collections.Generic;
using UnityEngine;

public static class ObjectPoolManager
{
    // Inactive copies by prefab, and the prefab each copy was made from.
    private static readonly Dictionary<GameObject, Stack<GameObject>> pools = new Dictionary<GameObject, Stack<GameObject>>();
    private static readonly Dictionary<GameObject, GameObject> prefabOf = new Dictionary<GameObject, GameObject>();

    // Starts a battle with empty pools (the copies of an earlier scene are gone with it).
    public static void Init()
    {
        pools.Clear();
        prefabOf.Clear();
    }

    // Makes count inactive copies of the prefab ready for Spawn.
    public static void New(GameObject prefab, int count)
    {
        Stack<GameObject> pool = PoolOf(prefab);
        for (int i = 0; i < count; i++)
        {
            GameObject copy = Create(prefab, prefab.transform.position, prefab.transform.rotation);
            copy.SetActive(false);
            pool.Push(copy);
        }
    }

    public static GameObject Spawn(GameObject prefab)
    {
        return Spawn(prefab, prefab.transform.position, prefab.transform.rotation);
    }

    public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        Stack<GameObject> pool = PoolOf(prefab);
        while (pool.Count > 0)
        {
            GameObject copy = pool.Pop();
            if (copy == null)
            {
                // destroyed while in the pool
                continue;
            }
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.SetActive(true);
            return copy;
        }
        return Create(prefab, position, rotation);
    }

    public static void Unspawn(Transform obj)
    {
        if (obj != null)
        {
            Unspawn(obj.gameObject);
        }
    }

    // An object the pool did not make is only deactivated.
    public static void Unspawn(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }
        obj.SetActive(false);
        GameObject prefab;
        if (prefabOf.TryGetValue(obj, out prefab))
        {
            Stack<GameObject> pool = PoolOf(prefab);
            if (!pool.Contains(obj))
            {
                pool.Push(obj);
            }
        }
    }

    private static Stack<GameObject> PoolOf(GameObject prefab)
    {
        Stack<GameObject> pool;
        if (!pools.TryGetValue(prefab, out pool))
        {
            pool = new Stack<GameObject>();
            pools[prefab] = pool;
        }
        return pool;
    }

    private static GameObject Create(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        GameObject copy = (GameObject)Object.Instantiate(prefab, position, rotation);
        prefabOf[copy] = prefab;
        return copy;
    }
}
