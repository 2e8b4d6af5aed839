/*
 * Scene helpers for tutorials: finding a marked element by id and placing a highlight prefab under
 * a given object.
 */
using UnityEngine;

public class TutorialUtils : ScriptableObject {

	public static GameObject getTutorialElementById(string id) {
		// Scans the active TutorialElement objects and returns the first whose id matches, or
		// null.
		TutorialElement[] elements = GameObject.FindObjectsOfType<TutorialElement>();
		foreach (TutorialElement tutorialElement in elements) {
			if (tutorialElement.id.Equals(id)) {
				return tutorialElement.gameObject;
			}
		}
		return null;
	}

	public static void AddHighlight(GameObject go) {
		// Loaded again on each call; if the prefab is absent, nothing is added.
		Object highlightPrefab = Resources.Load("GUI/Tutorial/Highlight");
		if (highlightPrefab == null) {
			return;
		}
		GameObject newGO = Instantiate(highlightPrefab) as GameObject;
		if (newGO != null) {
			newGO.transform.parent = go.transform;
			newGO.transform.localPosition = Vector3.zero;
			newGO.transform.localRotation = Quaternion.identity;
			// An identity local transform makes the highlight follow the target's position,
			// rotation and scale.
			newGO.transform.localScale = Vector3.one;
			ElementHighlightInit highlightInit = newGO.GetComponent<ElementHighlightInit>();
			highlightInit.SetData(false);
		} else {
			Debug.LogWarning("Can not create Backlight GameObject");
		}
	}
}
