/*
 * Tags a GameObject with an id; when the object is clicked, it sets the current tutorial tree's
 * IsClicked variable to true.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

public class TutorialElement : MonoBehaviour {

	public string id;

	private void OnClick()
	{
		if(TutorialService.Instance == null || TutorialService.Instance.CurrentTutorialTree == null) {
			return;
		}
		var tutorialTree = TutorialService.Instance.CurrentTutorialTree;
		var variable = tutorialTree.GetVariable("IsClicked");
		// The flag is set only when the variable exists and already holds a value.
		if(variable != null && variable.GetValue() != null) {
			variable.SetValue(true);
		}
	}
}
