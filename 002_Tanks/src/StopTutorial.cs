/*
 * Click handler that sets the current tutorial tree's StopTutorial variable to true.
 */
using UnityEngine;

public class StopTutorial : MonoBehaviour
{
	private void OnClick()
    {
        var tutorialTree = TutorialService.Instance.CurrentTutorialTree;
        var va = tutorialTree.GetVariable("StopTutorial");
        va.SetValue(true);
    }
}
