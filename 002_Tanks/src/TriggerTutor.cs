/*
 * The tutorial of a training battle: its steps are task objects, one active at a time. NextTask
 * ends the running step and starts the one given, or, for 0 (a finished dialog), the one after it;
 * the player's units and the enemy stand still while a step's dialog is open.
 */
using UnityEngine;

public class TriggerTutor : MonoBehaviour
{
    public static TriggerTutor instance;

    public GameObject[] tasks;
    public int currentTask = -1;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        if (currentTask < 0)
        {
            NextTask(0);
        }
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public void NextTask(int taskId)
    {
        SetTaskActive(currentTask, false);
        currentTask = taskId > 0 ? taskId : currentTask + 1;
        SetTaskActive(currentTask, true);
    }

    private void SetTaskActive(int taskId, bool active)
    {
        if (tasks != null && taskId >= 0 && taskId < tasks.Length && tasks[taskId] != null)
        {
            tasks[taskId].SetActive(active);
        }
    }
}
