/*
 * Conditional that finds an RTMPowerUpRenderer on a shared GameObject or one of its children and
 * reads the power-up it currently shows. It succeeds only when that power-up's custom id equals
 * powerUpId and its amount differs from the int stored under countFromSharedObject. Such an int
 * can be written by SavePowerUpCount. Any missing piece makes it fail.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Tutorial")]
public class ComparePowerUpsCount : Conditional
{
	public int powerUpId;
	public string sharedObjectName;
	public string countFromSharedObject;

	public override TaskStatus OnUpdate()
	{
		if(string.IsNullOrEmpty(sharedObjectName) || string.IsNullOrEmpty(countFromSharedObject)) {
			return TaskStatus.Failure;
		}
		var variable = Owner.GetVariable(sharedObjectName);
		if(variable == null || variable.GetValue() == null) {
			return TaskStatus.Failure;
		}
		var go = variable.GetValue() as GameObject;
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
		var count = Owner.GetVariable(countFromSharedObject);
		if(count == null || count.GetValue() == null) {
			return TaskStatus.Failure;
		}
		// The cast throws if the variable holds anything other than a boxed int.
		var countValue = (int)count.GetValue();
		var customId = ItemService.Instance.GetItemCustomIdByItemId(currentPowerUp.itemId);
		// For example, with powerUpId 3, custom id 3 and saved count 2, an amount of 1 gives
		// Success, while an amount of 2 gives Failure.
		if(powerUpId == customId && countValue != currentPowerUp.amount) {
			return TaskStatus.Success;
		}
		return TaskStatus.Failure;
	}
}
