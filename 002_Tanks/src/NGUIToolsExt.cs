/*
 * Reorders NGUI panels and widgets by changing their depth values. One BringForwardInParent pushes
 * an object's panels or widgets up by 1000 through AdjustDepth, then renumbers everything under
 * its parent into a compact sequence. The other lifts an object above the highest depth found
 * under a given parent, ignoring subtrees marked with DepthSkipLayer. The normalizers sort with
 * NGUI's comparers and renumber so that equal depths stay equal and distinct ones become
 * consecutive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal static class NGUIToolsExt
{
	public static void BringForwardInParent(this GameObject go)
	{
		// AdjustDepth reports 1 when it moved panels and 2 when it moved widgets, and the matching
		// set under the parent is then renumbered; go must have a parent here.
		int typeUnknown = AdjustDepth(go, 1000);
		if (typeUnknown == 1)
		{
			NormalizePanelDepths(go.transform.parent.gameObject);
		}
		else if (typeUnknown == 2)
		{
			NormalizeWidgetDepths(go.transform.parent.gameObject);
		}
	}

	public static void BringForwardInParent(this GameObject parent, GameObject go)
	{
		// Example: if the highest widget depth under parent is 7, go's widgets at 0 and 2 become 8
		// and 10.
		var parentMaxPanelDepth = GetMaxPanelDepth(parent);
		var parentMaxWidgetDepth = GetMaxWidgetDepth(parent);
		AdjustPanelsDepth(go, parentMaxPanelDepth + 1);
		AdjustWidgetsDepth(go, parentMaxWidgetDepth + 1);
	}
	
	public static void NormalizeWidgetDepths(GameObject go)
	{
		// A null go means every active widget in the scene; otherwise it means the widgets under
		// go, including go's own and those on inactive children.
		UIWidget[] widgets = (!(go == null)) ? FindActiveInObject<UIWidget>(go) : NGUITools.FindActive<UIWidget>();
		int count = widgets.Length;
		if (count > 0)
		{
			Array.Sort(widgets, UIWidget.FullCompareFunc);
			int newDepth = 0;
			// Example: sorted depths 5, 5, 9, 12 become 0, 0, 1, 2.
			int depth = widgets[0].depth;
			for (int i = 0; i < count; i++)
			{
				UIWidget widget = widgets[i];
				if (widget.depth == depth)
				{
					widget.depth = newDepth;
				}
				else
				{
					depth = widget.depth;
					widget.depth = ++newDepth;
				}
			}
		}
	}
	
	public static void NormalizePanelDepths(GameObject go)
	{
		UIPanel[] panels = (!(go == null)) ? FindActiveInObject<UIPanel>(go) : NGUITools.FindActive<UIPanel>();
		int count = panels.Length;
		if (count > 0)
		{
			Array.Sort(panels, UIPanel.CompareFunc);
			int newDepth = 0;
			int depth = panels[0].depth;
			for (int i = 0; i < count; i++)
			{
				UIPanel panel = panels[i];
				if (panel.depth == depth)
				{
					panel.depth = newDepth;
				}
				else
				{
					depth = panel.depth;
					panel.depth = ++newDepth;
				}
			}
		}
	}
	
	public static T[] FindActiveInObject<T>(GameObject go) where T : Component
	{
		// Includes inactive objects and go itself.
		return go.GetComponentsInChildren<T>(true).ToArray();
	}
	
	public static void SetLayer(GameObject go, int layer, List<int> skipLayers)
	{
		// The root always gets the layer; a child whose current layer is in skipLayers is skipped
		// along with its whole subtree. skipLayers must not be null.
		go.layer = layer;
		Transform transform = go.transform;
		for (int i = 0, imax = transform.childCount; i < imax; ++i)
		{
			Transform child = transform.GetChild(i);
			if (skipLayers.Contains(child.gameObject.layer)) continue;
			SetLayer(child.gameObject, layer, skipLayers);
		}
	}
	
	public static void AdjustPanelsDepth(GameObject go, int adjustment)
	{
		UIPanel[] ups = go.GetComponentsInChildren<UIPanel>(true);
		foreach (UIPanel up in ups)
		{
			up.depth += adjustment;
		}
	}
	public static void AdjustWidgetsDepth(GameObject go, int adjustment)
	{
		UIWidget[] uws = go.GetComponentsInChildren<UIWidget>(true);
		foreach (UIWidget uw in uws)
		{
			uw.depth += adjustment;
		}
	}
	 
	public static int GetMaxPanelDepth(this GameObject parent)
	{
		var maxDepthObjects = new List<UIPanel>();
		var parentPanel = parent.GetComponent<UIPanel>();
		// Starts with the parent's own panel, then adds the panels under each child whose root
		// lacks DepthSkipLayer.
		if (parentPanel != null)
		{
			maxDepthObjects.Add(parentPanel);
		}
		for (int i = 0; i < parent.transform.childCount; i++)
		{
			Transform item = parent.transform.GetChild(i);
			if (item.GetComponent<DepthSkipLayer>() != null)
			{
				continue;
			}
			maxDepthObjects.AddRange(item.GetComponentsInChildren<UIPanel>(true));
		}
		
		// Also drops marked panels deeper inside the kept subtrees, then returns the highest
		// depth, or 0 when none remain.
		maxDepthObjects.RemoveAll(panel => panel.GetComponent<DepthSkipLayer>() != null);
		maxDepthObjects.Sort(((w1, w2) => w1.depth.CompareTo(w2.depth)));
		return (maxDepthObjects.Count == 0 ? 0 : maxDepthObjects[maxDepthObjects.Count -1].depth);
	}

	public static int GetMaxWidgetDepth(GameObject parent)
	{
		// Follows the same rule as GetMaxPanelDepth, applied to widgets.
		var maxDepthObjects = new List<UIWidget>();
		var parentPanel = parent.GetComponent<UIWidget>();
		if (parentPanel != null)
		{
			maxDepthObjects.Add(parentPanel);
		}
		for (int i = 0; i < parent.transform.childCount; i++)
		{
			Transform item = parent.transform.GetChild(i);
			if (item.GetComponent<DepthSkipLayer>() != null)
			{
				continue;
			}
			maxDepthObjects.AddRange(item.GetComponentsInChildren<UIWidget>(true));
		}
		
		maxDepthObjects.RemoveAll(widget => widget.GetComponent<DepthSkipLayer>() != null);
		maxDepthObjects.Sort(((w1, w2) => w1.depth.CompareTo(w2.depth)));
		return (maxDepthObjects.Count == 0 ? 0 : maxDepthObjects[maxDepthObjects.Count -1].depth);
	}
	
	
	public static int AdjustDepth(GameObject go, int adjustment)
	{
		if (go != null)
		{
			UIPanel panel = go.GetComponent<UIPanel>();
			// A panel on the root means the object moves as panels: every panel under it is
			// shifted and 1 is returned.
			if (panel != null)
			{
				UIPanel[] panels = go.GetComponentsInChildren<UIPanel>(true);
				foreach (UIPanel panelItem in panels)
				{
					panelItem.depth += adjustment;
				}
				return 1;
			}
			// Otherwise only widgets drawn by go's nearest enclosing panel are shifted, leaving
			// those owned by nested panels alone; 2 is returned, and 0 for a null go.
			panel = NGUITools.FindInParents<UIPanel>(go);
			UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>(true);
			for (int i = 0, imax = widgets.Length; i < imax; ++i)
			{
				UIWidget widget = widgets[i];
				if (widget.panel != panel)
				{
					continue;
				}
				widget.depth += adjustment;
			}
			return 2;
		}
		return 0;
	}

	// The extension form of UIUtility.ClearUIGridOrTable that the menus also call.
	public static void ClearUIGridOrTable(this Transform tr)
	{
		UIUtility.ClearUIGridOrTable(tr);
	}
}
