/*
 * Moves wrapped scroll-view content by exactly one item along x through the base class's cached
 * scroll view: ScrollLeft adds itemSize to x and ScrollRight subtracts it.
 */
using UnityEngine;

/// <summary>
/// Wrap content that can be scrolled by one item to the left or right.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Wrap Content Ext")]
public class UIWrapContentExt : UIWrapContent
{
	/// <summary>
	/// Move all items left, no check already in position.
	/// </summary>
	public void ScrollLeft()
	{
		// Nothing moves when the scroll view cannot be cached.
		if (!CacheScrollView()) return;
		mScroll.MoveRelative(new Vector3(itemSize, 0f, 0f));
	}
	
	/// <summary>
	/// Move all items right, no check already in position.
	/// </summary>	
	public void ScrollRight()
	{
		if (!CacheScrollView()) return;
		mScroll.MoveRelative(new Vector3(-itemSize, 0f, 0f));
	}
}
