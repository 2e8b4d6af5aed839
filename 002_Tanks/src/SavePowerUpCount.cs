/*
 * Action that finds a tutorial element by id and reads the current power-up from an
 * RTMPowerUpRenderer on the element or one of its children. It stores that power-up's amount as a
 * SharedInt under saveAs. ComparePowerUpsCount can read the value later to notice a change. Any
 * missing piece makes the task fail.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;

[TaskCategory("Tutorial")]
public class SavePowerUpCount : Action
{
	public string tutorialElementId;
	public string saveAs;

	public override TaskStatus OnUpdate()
	{
		if(string.IsNullOrEmpty(saveAs)) {
			return TaskStatus.Failure;
		}

		if(tutorialElementId == null) {
			return TaskStatus.Failure;
		}

		var go = TutorialUtils.getTutorialElementById(tutorialElementId);
		
		if(go == null) {
			return TaskStatus.Failure;
		}

		var powerUpRenderer = go.GetComponent<RTMPowerUpRenderer>();
		if(powerUpRenderer == null) {
			powerUpRenderer = go.GetComponentInChildren<RTMPowerUpRenderer>();
		}
		if(powerUpRenderer == null) {
			return TaskStatus.Failure;
		}
		var currentPowerUp = powerUpRenderer.GetCurrentPowerUp();
		if(currentPowerUp == null) {
			return TaskStatus.Failure;
		}

		SharedInt value = new SharedInt();
		value.Value = currentPowerUp.amount;
		Owner.SetVariable(saveAs, value);
		return TaskStatus.Success;
	}
}
