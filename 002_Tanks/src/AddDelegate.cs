using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using System;

[TaskCategory("Tutorial")]
public class AddDelegate : BehaviorDesigner.Runtime.Tasks.Action
{
	public string sharedObjectName;
	public GameObject translator;
	public string methodName;
	
	public override TaskStatus OnUpdate()
	{
		if(sharedObjectName == null) {
			return TaskStatus.FAILURE;
		}
		var variable = Owner.GetVariable(sharedObjectName);
		if(variable ==  null) {
			return TaskStatus.FAILURE;
		}
		if(variable.GetValue() == null) {
			return TaskStatus.FAILURE;
		}
		var go = variable.GetValue() as GameObject;
		if(go == null) {
			return TaskStatus.FAILURE;
		}
		
		UIEventListener.Get(go).onClick += delegate (GameObject goo) {
			translator.SendMessage(methodName);
		};
		
		return TaskStatus.SUCCESS;
	}
}
