/*
 * Serializable settings for a tutorial arrow: whether it shows, which way it points, and which
 * object it anchors to.
 */
using System;
using UnityEngine;

[Serializable]
public class ArrowPointer
{
	public enum ArrowDirect
	{
		Right,
		Left,
		Up,
		Down
	}

	public bool showArrow;

	public ArrowDirect direction;

	public GameObject arrowPointer;
}
