using UnityEngine;

public class TutorialUI : MonoBehaviour
{
	public static TutorialUI instance;

	public static Material pathMaterial;

	private void Awake()
	{
		instance = this;
		pathMaterial = (UnityEngine.Object.Instantiate(Resources.Load("DotLine2")) as Material);
		UIRoot uIRoot = UnityEngine.Object.FindObjectOfType(typeof(UIRoot)) as UIRoot;
		GameObject original = Resources.Load("GUI/tutor/TutorElements") as GameObject;
		GameObject original2 = Resources.Load("GUI/tutor/MessageBox") as GameObject;
		if (original2 != null)
		{
			NGUITools.AddChild(uIRoot.gameObject, original2);
		}
		if (original != null)
		{
			GameObject gameObject = NGUITools.AddChild(uIRoot.gameObject, original);
			TutorElements component = gameObject.GetComponent<TutorElements>();
			component.container.SetAnchor(uIRoot.gameObject);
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
