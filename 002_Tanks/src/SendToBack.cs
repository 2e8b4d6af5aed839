/*
 * Action that removes the DepthSkipLayer and UIPanel components from the GameObject in the current
 * tutorial tree's TutorialElement variable.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner;

public class SendToBack : Action
{	
	public override TaskStatus OnUpdate()
	{
		var tutorialElement = TutorialService.Instance.CurrentTutorialTree.GetVariable("TutorialElement");
		var sgo = tutorialElement as SharedGameObject;
		if(sgo == null || sgo.Value == null) {
			// With no element set there is nothing to change, so the task still succeeds.
			return TaskStatus.Success;
		}
		
		// depth skip
		var skipDepth = sgo.Value.gameObject.GetComponent<DepthSkipLayer>();
		if(skipDepth != null) {
			NGUITools.DestroyImmediate(skipDepth);
		}
		
		// panel layer
		var panel = sgo.Value.gameObject.GetComponent<UIPanel>();
		if(panel != null) {
			NGUITools.DestroyImmediate(panel);
			return TaskStatus.Success;
		}
		
		// Failure means no UIPanel was found, even if a DepthSkipLayer was removed.
		return TaskStatus.Failure;
	}
}
