/*
 * Behavior tree action that shows or hides the shared blocker object according to its enable flag,
 * then succeeds.
 */
using UnityEngine;
using System;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

using Tanks;

public class Blocker : BehaviorDesigner.Runtime.Tasks.Action {
	public bool enable;
    public SharedGameObject blocker;

	public override TaskStatus OnUpdate() {
        blocker.Value.SetActive(enable);
        return TaskStatus.Success;
	}

}
