/*
 * Destroys every child of the given transform, such as the rows of a grid or table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIUtility : ScriptableObject
{

	public static void ClearUIGridOrTable(Transform tr)
	{
		var list = new List<Transform>();
		int i;
		// Children are collected first because detaching them changes the child count and indices.
		for (i = 0; i < tr.childCount; i++)
		{
			list.Add(tr.GetChild (i));
		}
		foreach(Transform t in list)
		{
			// Detaching takes them out of the hierarchy at once, since Destroy only takes effect
			// at the end of the frame.
			t.parent = null;
			UnityEngine.Object.Destroy(t.gameObject);
		}
	}


}
