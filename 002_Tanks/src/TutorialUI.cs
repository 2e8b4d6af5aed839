/*
 * Sets up the tutorial overlay on Awake. It stores itself as the static instance and keeps its own
 * copy of the DotLine2 material in pathMaterial. It adds the message box and tutor elements
 * prefabs under the scene's UIRoot, each only if it loads, and anchors the elements' container to
 * that root. OnDestroy destroys the copied material and clears the static.
 */
using UnityEngine;

public class TutorialUI : MonoBehaviour
{
	public static TutorialUI instance;

	public static Material pathMaterial;

	private void Awake()
	{
		instance = this;
		pathMaterial = (UnityEngine.Object.Instantiate(Resources.Load("DotLine2")) as Material);
		UIRoot root = UnityEngine.Object.FindObjectOfType(typeof(UIRoot)) as UIRoot;
		GameObject tutorElementsPrefab = Resources.Load("GUI/tutor/TutorElements") as GameObject;
		GameObject messageBoxPrefab = Resources.Load("GUI/tutor/MessageBox") as GameObject;
		if (messageBoxPrefab != null)
		{
			NGUITools.AddChild(root.gameObject, messageBoxPrefab);
		}
		if (tutorElementsPrefab != null)
		{
			GameObject tutorElementsObject = NGUITools.AddChild(root.gameObject, tutorElementsPrefab);
			TutorElements tutorElements = tutorElementsObject.GetComponent<TutorElements>();
			tutorElements.container.SetAnchor(root.gameObject);
		}
	}

	private void OnDestroy()
	{
		if (pathMaterial != null)
		{
			UnityEngine.Object.Destroy(pathMaterial);
		}
		pathMaterial = null;
	}
}
