/*
 * Action that sets Unity's global Time.timeScale to timeScale and succeeds.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Tutorial")]
public class SetTimeScale : Action
{
	public float timeScale;

	public override TaskStatus OnUpdate()
	{
		Time.timeScale = timeScale;
		return TaskStatus.Success;
	}
}
