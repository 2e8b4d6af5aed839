/*
 * Tweens a UIGrid's cellWidth between from and to, rounding each step to a whole number. It also
 * asks the grid to reposition its children, so the changed spacing shows on every frame. Begin
 * starts from the grid's current cell width; a duration of zero or less jumps straight to the end
 * value and disables the tween.
 */
using UnityEngine;

[RequireComponent(typeof(UIGrid))]
public class GapTween : UITweener
{
	public bool updateTable;

	public float from = 100f;

	public float to = 100f;

	private UIGrid mGrid;

	public UIGrid cachedGrid
	{
		get
		{
			if (mGrid == null)
			{
				mGrid = GetComponent<UIGrid>();
			}
			return mGrid;
		}
	}

	public float value
	{
		get
		{
			return cachedGrid.cellWidth;
		}
		set
		{
			cachedGrid.cellWidth = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		// Example: from 100, to 200, factor 0.25 gives 100*0.75 + 200*0.25 = 125.
		value = Mathf.RoundToInt(from * (1f - factor) + to * factor);
		if (cachedGrid != null)
		{
			cachedGrid.repositionNow = true;
		}
	}

	public static GapTween Begin(UIGrid widget, float duration, float width)
	{
		GapTween gapTween = UITweener.Begin<GapTween>(widget.gameObject, duration);
		gapTween.from = widget.cellWidth;
		gapTween.to = width;
		if (duration <= 0f)
		{
			gapTween.Sample(1f, true);
			gapTween.enabled = false;
		}
		return gapTween;
	}

	[ContextMenu("Set 'From' to current value")]
	public override void SetStartToCurrentValue()
	{
		from = value;
	}

	[ContextMenu("Set 'To' to current value")]
	public override void SetEndToCurrentValue()
	{
		to = value;
	}

	[ContextMenu("Assume value of 'From'")]
	private void SetCurrentValueToStart()
	{
		value = from;
	}

	[ContextMenu("Assume value of 'To'")]
	private void SetCurrentValueToEnd()
	{
		value = to;
	}
}
