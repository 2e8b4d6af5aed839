/*
 * Action that records the named tutorial's status as DONE through TutorialManager and always
 * succeeds, without checking tutorialName.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using System;

	[TaskCategory("Tutorial")]
	public class SetTutorialAsFinished : BehaviorDesigner.Runtime.Tasks.Action
	{	
	
		public string tutorialName;
	
		public override TaskStatus OnUpdate()
		{
			TutorialManager.SaveTutorialStatus(tutorialName, TutorialManager.TutorialStatus.DONE);
			
			return TaskStatus.Success;
		}
	}
