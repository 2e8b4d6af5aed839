/*
 * Destroys its GameObject on Awake unless the global high-details flag is set.
 */
using System;
using Tanks;
using UnityEngine;

public class HighDetails : MonoBehaviour
{
	private void Awake()
	{
		if (!Heap.highDetails)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
