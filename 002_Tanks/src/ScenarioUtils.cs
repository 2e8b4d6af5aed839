/*
 * Looks up a scene object by the string id on its ScenarioElement.
 */
using UnityEngine;

public class ScenarioUtils : ScriptableObject
{
    public static GameObject GetElementById(string id)
    {
        // Scans all active ScenarioElements on every call and returns the first exact id match, or
        // null if none matches.
        ScenarioElement[] elems = FindObjectsOfType<ScenarioElement>();
        foreach (ScenarioElement elem in elems)
        {
            if (elem.id == id)
            {
                return elem.gameObject;
            }
        }
        return null;
    }
}
