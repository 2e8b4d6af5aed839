/*
 * Action that sets GameControl's camTarget to the target's position, failing when target is unset.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

public class MoveCameraTo : Action
{
	public GameObject target;

	public override TaskStatus OnUpdate()
	{
		if(target != null) {
			GameControl.gameControl.camTarget = target.transform.position;
			return TaskStatus.Success;
		}
		return TaskStatus.Failure;
	}
}
