/*
 * Plays a scene's scenario objects one after another. SetSceneToProcess stores the scene and
 * starts the first scenario, FixedUpdate polls the running behavior tree, and on success the next
 * scenario is dequeued. Scenarios are removed from the scene's queue, so each one runs at most
 * once.
 */
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime;

public class ScenarioManager : MonoBehaviour
{

    [System.NonSerialized]
    private BehaviorTree currentScenario;
    private Scene currentScene;

    void StartNextScenario()
    {
        Queue<GameObject> scenarios = currentScene.GetScenarios;
        // When the queue is empty, nothing is enabled and the chain ends.
        GameObject scenario = scenarios.Count > 0 ? scenarios.Dequeue() : null;
        if (scenario == null)
        {
            return;
        }

        // If the selected scenario doesn't have a BehaviorTree component on it ignore it and select another scenario
        var behavior = scenario.GetComponent<BehaviorTree>();
        if (behavior == null)
        {
            behavior = scenario.GetComponentInChildren<BehaviorTree>();
        }
        if (behavior == null)
        {
            Dbg.LogWarningEditor(string.Format("No behavior tree on {0}.\n Starting next scenario", scenario.name));
            currentScenario = null;
            // Skips to the next queued object; the queue shrinks on each call, so the recursion
            // ends.
            StartNextScenario();
            return;
        }

        currentScenario = behavior;
        behavior.EnableBehavior();
    }

    void FixedUpdate()
    {
        if (currentScenario == null)
        {
            return;
        }
        // If the BehaviorTree has succeeded then it is finished. Select a new scenario
        if (currentScenario.ExecutionStatus == BehaviorDesigner.Runtime.Tasks.TaskStatus.Success)
        {
            currentScenario = null;
            Debug.Log("Start next scenario");
            StartNextScenario();
        }
    }

    public void SetSceneToProcess(Scene scene)
    {
        if (scene == null)
        {
            Debug.LogWarning("Attempt to launch nullable scene. Stop executing");
            // A null scene deactivates this object, which also stops FixedUpdate polling.
            gameObject.SetActive(false);
            return;
        }
        currentScene = scene;
        StartNextScenario();
    }
}
