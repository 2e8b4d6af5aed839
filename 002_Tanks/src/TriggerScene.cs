/*
 * A trigger of the scene as a whole: when the scene event it waits for comes (BuildManager
 * .GenerateSceneEvent), it switches its objects on.
 */
using Assets.Scripts.MapTriggers;
using UnityEngine;

public class TriggerScene : MonoBehaviour
{
    public TriggerClass.EventCondition execute;
    public GameObject[] objects;
    private bool runned;

    public void Execute(TriggerClass.EventCondition type)
    {
        if (runned || type != execute)
        {
            return;
        }
        runned = true;
        if (objects == null)
        {
            return;
        }
        foreach (GameObject go in objects)
        {
            if (go != null)
            {
                go.SetActive(true);
            }
        }
    }
}
