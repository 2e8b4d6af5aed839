/*
 * On click, sets the IsClicked variable of the current tutorial tree to true.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

public class BlockerNextButton : MonoBehaviour {

  public void OnClick() {
    BehaviorTree activeTutorialTree = TutorialService.Instance.CurrentTutorialTree;
    activeTutorialTree.GetVariable("IsClicked").SetValue(true);
  }
}
