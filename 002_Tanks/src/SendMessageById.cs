using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Tutorial")]
public class SendMessageById : Action
{
	public string tutorialElementId;
	public string message;
	public string parameters = string.Empty;
	
	private GameObject _target;

	/// <summary>
	/// Validate only logs an error; a missing field does not stop OnUpdate from running.
	/// </summary>
	public override void OnStart()
	{
		Validate();
	}
	
	/// <summary>
	/// Action that sends message to the element found by tutorialElementId, adding parameters when
	/// they are non-empty.
	/// </summary>
	public override TaskStatus OnUpdate()
	{
		// The lookup result is cached and the tick reports Running. The message goes out on a
		// later tick, and only once the element has been found.
		if(_target == null) {
			_target = TutorialUtils.getTutorialElementById(tutorialElementId);
			return TaskStatus.Running;
		}
		
		if(!string.IsNullOrEmpty(parameters)) {
			_target.SendMessage(message, parameters);
		} else {
			_target.SendMessage(message);
		}
		return TaskStatus.Success;
	}
	
	public override void OnReset()
	{
		_target = null;
		message = string.Empty;
	}
	
	private void Validate()
	{
		if(string.IsNullOrEmpty(tutorialElementId) || string.IsNullOrEmpty(message)) {
			Debug.LogError("Fields not set");
		}
	}
}
