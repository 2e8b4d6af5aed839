/*
 * Pools inactive prefab copies: Start pre-creates numToCreate copies of each listed prefab over
 * several frames, Take hands one out (creating a new copy if the pool is empty), and Release
 * deactivates it and returns it to its pool under this object. The pools sit in static
 * dictionaries keyed by prefab and by handed-out copy. Create parents copies to the instance
 * stored in Awake, so an instance must exist before Take or Release is used.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CachingFactory : MonoBehaviour
{
    public int numToCreate;
    /// <summary>
    /// Список префабов для кэширования 
    /// </summary>
    public GameObject[] prefabs;
    /// <summary>
    /// Idle copies per prefab; Take returns null for any prefab that never got a list here during
    /// Start.
    /// </summary>
    static Dictionary<GameObject, List<GameObject>> map = new Dictionary<GameObject, List<GameObject>>();
    /// <summary>
    /// Maps each handed-out copy back to its source prefab so Release can find the right pool.
    /// </summary>
    static Dictionary<GameObject, GameObject> taken = new Dictionary<GameObject, GameObject>();

    public UIRoot root;

    static CachingFactory cfInstance;

    void Awake()
    {
        cfInstance = this;   
    }

    void OnDestroy()
    {
        cfInstance = null;
        CachingFactory.map.Clear();
        CachingFactory.taken.Clear();
    }
	// Use this for initialization
	IEnumerator Start() {
        if (prefabs == null || numToCreate == 0)
        {
            yield break;
        }

        for (int i = 0; i < numToCreate; i++)
        {
            foreach (GameObject prefab in prefabs)
            {
                List<GameObject> lst = CachingFactory.map.ContainsKey(prefab) ? CachingFactory.map[prefab] : new List<GameObject>();
                lst.Add(CachingFactory.Create(prefab));
                CachingFactory.map[prefab] = lst;
            }
            // One copy of every prefab is made per frame, so numToCreate 3 spreads creation over
            // three frames.
            yield return new WaitForEndOfFrame();
        }
	}
	
    public static GameObject Take(GameObject prefab)
    {
        if (!CachingFactory.map.ContainsKey(prefab))
        {
            return null;
        }
        List<GameObject> copies = CachingFactory.map[prefab];

        GameObject copy = null;
        if (copies.Count > 0)
        {
            copy = copies[0];
            copies.RemoveAt(0);
        }
        else
        {
            copy = CachingFactory.Create(prefab);
        }

        CachingFactory.taken[copy] = prefab;
        copy.SetActive(true);
        return copy;
    }

    public static void Release(GameObject instance)
    {
        if (!CachingFactory.taken.ContainsKey(instance))
        {
            return;
        }
        var prefab = CachingFactory.taken[instance];
        CachingFactory.taken.Remove(instance);

        // A copy whose prefab has no pool is dropped from taken but keeps its parent and active
        // state.
        if (!CachingFactory.map.ContainsKey(prefab))
        {
            return;
        }
        List<GameObject> copies = CachingFactory.map[prefab];
        instance.transform.parent = cfInstance.transform;
        instance.SetActive(false);
        copies.Add(instance);
    }

    static GameObject Create(GameObject prefab)
    {
        GameObject copy = NGUITools.AddChild(cfInstance.gameObject, prefab);
        copy.SetActive(false);
        return copy;
    }
}
