using System;
using UnityEngine;

public class CrewInfoScreen : UIMenu
{
	public UIWidget crewInfoContainer;

	public GameObject crewInfoPrefab;

	private CrewInfo crewInfo;

	public static void Show(Tanks.UserCrew crew)
	{
		GameObject original = Resources.Load("GUI/popups/crewInfoScreen/CrewInfoScreen") as GameObject;
		UIRoot uIRoot = UnityEngine.Object.FindObjectOfType(typeof(UIRoot)) as UIRoot;
		int maxPanelDepth = uIRoot.gameObject.GetMaxPanelDepth();
		GameObject gameObject = NGUITools.AddChild(uIRoot.gameObject, original);
		gameObject.GetComponent<UIWidget>().SetAnchor(uIRoot.gameObject, 0, 0, 0, 0);
		CrewInfoScreen component = gameObject.GetComponent<CrewInfoScreen>();
		UIPanel[] componentsInChildren = component.gameObject.GetComponentsInChildren<UIPanel>();
		Array.Sort(componentsInChildren, UIPanel.CompareFunc);
		int num = 0;
		UIPanel[] array = componentsInChildren;
		foreach (UIPanel uIPanel in array)
		{
			num += 1;
			uIPanel.depth += maxPanelDepth + num;
		}
		component.SetData(crew);
	}

	public void Awake()
	{
		GameObject gameObject = NGUITools.AddChild(crewInfoContainer.gameObject, crewInfoPrefab);
		crewInfo = gameObject.GetComponent<CrewInfo>();
		crewInfo.gameObject.BringForwardInParent(crewInfoContainer.gameObject);
	}

	public void SetData(Tanks.UserCrew crew)
	{
		crewInfo.SetData(crew);
	}
}
