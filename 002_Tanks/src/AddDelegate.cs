/*
 * Behavior Designer action that reads a GameObject from the tree variable named sharedObjectName
 * and adds a click handler to it, which sends methodName to translator. It fails if the variable
 * is missing, null or not a GameObject.
 */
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
			return TaskStatus.Failure;
		}
		var variable = Owner.GetVariable(sharedObjectName);
		if(variable ==  null) {
			return TaskStatus.Failure;
		}
		if(variable.GetValue() == null) {
			return TaskStatus.Failure;
		}
		var go = variable.GetValue() as GameObject;
		if(go == null) {
			return TaskStatus.Failure;
		}
		
		// Each successful run adds one more handler, so if the task runs twice, one click sends
		// the message twice.
		UIEventListener.Get(go).onClick += delegate (GameObject goo) {
			translator.SendMessage(methodName);
		};
		
		return TaskStatus.Success;
	}
}
