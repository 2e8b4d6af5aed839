/*
 * Routes touch input to a horizontal and a vertical UIScrollView. Presses go to both views, while
 * each drag goes to the view matching its dominant axis. Once one view has taken a drag, the other
 * is locked out until release. Wheel scrolling goes only to the vertical view.
 */
using System;
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/2Way Drag Scroll View")]
public class UI2WayDragScrollView : MonoBehaviour
{
	public UIScrollView hScrollView;

	public UIScrollView vScrollView;

	private bool hLock;

	private bool vLock;

	private Transform mTrans;

	private bool mStarted;

	private void OnPress(bool pressed)
	{
		if (hScrollView && base.enabled && NGUITools.GetActive(base.gameObject))
		{
			hScrollView.Press(pressed);
		}
		if (vScrollView && base.enabled && NGUITools.GetActive(base.gameObject))
		{
			vScrollView.Press(pressed);
		}
		if (vLock && !pressed)
		{
			vLock = false;
		}
		if (hLock && !pressed)
		{
			hLock = false;
		}
	}

	private void OnDrag(Vector2 delta)
	{
		// Equal movement on both axes counts as horizontal.
		if (Math.Abs(delta.x) >= Math.Abs(delta.y))
		{
			if (!vLock && (bool)hScrollView && NGUITools.GetActive(this))
			{
				hScrollView.Drag();
				hLock = true;
			}
		}
		else if (!hLock && (bool)vScrollView && NGUITools.GetActive(this))
		{
			vScrollView.Drag();
			vLock = true;
		}
	}

	private void OnScroll(float delta)
	{
		if ((bool)vScrollView && NGUITools.GetActive(this))
		{
			vScrollView.Scroll(delta);
		}
	}
}
