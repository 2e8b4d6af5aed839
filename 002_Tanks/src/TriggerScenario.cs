/*
 * The scenario of a mission map: a list of task objects, one active at a time. Execute starts the
 * task with the given number; NextTask ends the running task and starts the one given, or, for 0,
 * the one after it.
 */
using UnityEngine;

public class TriggerScenario : MonoBehaviour
{
    public static TriggerScenario instance;

    public GameObject[] tasks;
    public int currentTask = -1;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public void Execute(int taskId)
    {
        SetTaskActive(currentTask, false);
        currentTask = taskId;
        SetTaskActive(currentTask, true);
    }

    public void NextTask(int taskId)
    {
        Execute(taskId > 0 ? taskId : currentTask + 1);
    }

    private void SetTaskActive(int taskId, bool active)
    {
        if (tasks != null && taskId >= 0 && taskId < tasks.Length && tasks[taskId] != null)
        {
            tasks[taskId].SetActive(active);
        }
    }
}
