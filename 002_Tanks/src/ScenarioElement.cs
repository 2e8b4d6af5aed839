/*
 * Tags a scene object with a string id so it can be looked up by id.
 */
using UnityEngine;

public class ScenarioElement : MonoBehaviour
{
    public string id;
}
