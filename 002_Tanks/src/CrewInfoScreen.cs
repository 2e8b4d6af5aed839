/*
 * Opens a crew details screen above whatever is already on screen. Show attaches the prefab to the
 * UIRoot and raises its panel depths; Awake creates the inner CrewInfo that SetData fills.
 */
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
		UIRoot root = UnityEngine.Object.FindObjectOfType(typeof(UIRoot)) as UIRoot;
		// This is read before the screen is added, so its own panels do not count. After sorting,
		// each panel is raised by this max plus 1, 2 and so on, so with a max of 10, depths 0 and
		// 1 become 11 and 13.
		int maxPanelDepth = root.gameObject.GetMaxPanelDepth();
		GameObject screenObject = NGUITools.AddChild(root.gameObject, original);
		screenObject.GetComponent<UIWidget>().SetAnchor(root.gameObject, 0, 0, 0, 0);
		CrewInfoScreen screen = screenObject.GetComponent<CrewInfoScreen>();
		UIPanel[] panels = screen.gameObject.GetComponentsInChildren<UIPanel>();
		Array.Sort(panels, UIPanel.CompareFunc);
		int depthOffset = 0;
		foreach (UIPanel panel in panels)
		{
			depthOffset += 1;
			panel.depth += maxPanelDepth + depthOffset;
		}
		screen.SetData(crew);
	}

	public void Awake()
	{
		GameObject crewInfoObject = NGUITools.AddChild(crewInfoContainer.gameObject, crewInfoPrefab);
		crewInfo = crewInfoObject.GetComponent<CrewInfo>();
		crewInfo.gameObject.BringForwardInParent(crewInfoContainer.gameObject);
	}

	public void SetData(Tanks.UserCrew crew)
	{
		crewInfo.SetData(crew);
	}
}
