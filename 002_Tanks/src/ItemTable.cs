/*
 * Horizontal carousel of UIItemTableItem children that the user drags or steps through with Left
 * and Right, snapping the container to a cell. SetData must run first: it caches the transform,
 * collects the items and sizes the BoxCollider to cover every cell, while ClearData destroys the
 * items and resets the state. The index is the x distance from mLocalPosition divided by
 * cellWidth, and each index change brings that item forward and raises onIndexUpdate.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemTable : MonoBehaviour
{
	public delegate void OnIndexUpdate(int index);

	public float cellWidth;

	public float cellHeight;

	public int currentIndex;

	public int leftConstraint;

	public int rightConstraint;

	public UIItemTableItem[] items;

	private Transform mTrans;

	private bool mIsDragging;

	private Vector3 mDragStartPosition;

	private Vector3 mDragPosition;

	private Vector3 mStartPosition;

	private Vector3 mLocalPosition = Vector3.zero;

	public int cellTotal;

	public OnIndexUpdate onIndexUpdate;

	public float downScale = 0.6f;

	public float duration = 0.1f;

	public void Press(bool isPressed)
	{
		OnPress(isPressed);
	}

	public void Drag(Vector2 delta)
	{
		OnDrag(delta);
	}

	/// <summary>
	/// Records the touch point and table position for OnDrag. The collider is turned off while
	/// pressed and back on at release, and a release snaps the table through Release.
	/// </summary>
	private void OnPress(bool isPressed)
	{
		mIsDragging = false;
		Collider collider = base.collider;
		if (collider != null)
		{
			Ray ray = UICamera.currentCamera.ScreenPointToRay(UICamera.lastTouchPosition);
			float distance = 0f;
			mDragStartPosition = ray.GetPoint(distance);
			mStartPosition = mTrans.position;
			collider.enabled = !isPressed;
		}
		if (!isPressed)
		{
			Release();
		}
	}

	private void OnDrag(Vector2 delta)
	{
		Ray ray = UICamera.currentCamera.ScreenPointToRay(UICamera.lastTouchPosition);
		float distance = 0f;
		Vector3 point = ray.GetPoint(distance);
		if (UICamera.currentTouchID == -1 || UICamera.currentTouchID == 0)
		{
			if (!mIsDragging)
			{
				mIsDragging = true;
				mDragPosition = point;
			}
			else
			{
				// Moves the table by the pointer's travel since the press, keeping y and z
				// unchanged.
				Vector3 dragged = mStartPosition - (mDragStartPosition - point);
				mTrans.position = new Vector3(dragged.x, mTrans.position.y, mTrans.position.z);
			}
		}
		Vector3 shift = mLocalPosition - mTrans.localPosition;
		// Example: cellWidth 200 with localPosition.x at -450 gives shift.x 450 and index
		// round(2.25) = 2.
		int indexIfOnDrag = (int)Mathf.Round(shift.x / cellWidth);
		if (currentIndex != indexIfOnDrag && currentIndex >= 0 && currentIndex <= items.Length - 1 - rightConstraint)
		{
			SetIndex(shift.x > 0f);
		}
	}

	private void Release()
	{
		if ((mDragPosition - mDragStartPosition).x > 0f)
		{
			SetIndex(true);
		}
		else
		{
			SetIndex(false);
		}
		SetPosition(true);
	}

	public void Left()
	{
		if (currentIndex > leftConstraint)
		{
			int previousIndex = currentIndex;
			currentIndex--;
			OnUpdateIndex(previousIndex);
			SetPosition(true);
		}
	}

	public void Right()
	{
		if (currentIndex < items.Length - 1 - rightConstraint)
		{
			int previousIndex = currentIndex;
			currentIndex++;
			OnUpdateIndex(previousIndex);
			SetPosition(true);
		}
	}

	/// <summary>
	/// Clamps the nearest cell index below cellTotal and to at least leftConstraint;
	/// rightConstraint only applies when isRight is true.
	/// </summary>
	private void SetIndex(bool isRight)
	{
		Vector3 shift = mLocalPosition - mTrans.localPosition;
		float nearestIndex = Mathf.Round(shift.x / cellWidth);
		int previousIndex = currentIndex;
		currentIndex = (int)nearestIndex;
		if (currentIndex >= cellTotal)
		{
			currentIndex = cellTotal - 1;
		}
		if (currentIndex <= leftConstraint)
		{
			currentIndex = leftConstraint;
		}
		if (isRight)
		{
			int maxIndex = cellTotal - 1 - rightConstraint;
			currentIndex = (currentIndex <= maxIndex) ? currentIndex : maxIndex;
		}
		OnUpdateIndex(previousIndex);
	}

	private void SetPosition(bool isMotion)
	{
		Vector3 to = mLocalPosition;
		// Example: index 3 with cellWidth 200 puts the target 600 to the left of mLocalPosition.
		to -= new Vector3((float)currentIndex * cellWidth, 0f, 0f);
		if (isMotion)
		{
			TweenPosition.Begin(mTrans.gameObject, duration, to);
		}
		else
		{
			mTrans.localPosition = to;
		}
	}

	/// <summary>
	/// Exceptions from here, including an index outside items, are caught and ignored, so
	/// onIndexUpdate is then not raised.
	/// </summary>
	public void OnUpdateIndex(int previousIndex)
	{
		try
		{
			NGUIToolsExt.BringForwardInParent(items[currentIndex].gameObject);
			if (onIndexUpdate != null)
			{
				onIndexUpdate(currentIndex);
			}
		}
		catch
		{
		}
	}

	public void ClearData()
	{
		if (items == null)
		{
			return;
		}
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < items.Length; i++)
		{
			list.Add(items[i].transform);
		}
		// Detaching takes the items out of the hierarchy at once, because Destroy only finishes at
		// frame end, so a following SetData does not collect them again.
		foreach (Transform item in list)
		{
			item.parent = null;
			Object.Destroy(item.gameObject);
		}
		mIsDragging = false;
		items = null;
		currentIndex = 0;
		cellTotal = 0;
		mLocalPosition = Vector3.zero;
	}

	public void SetData()
	{
		mTrans = base.transform;
		items = base.gameObject.GetComponentsInChildren<UIItemTableItem>();
		foreach (UIItemTableItem item in items)
		{
			item.downScale = downScale;
		}

        SetPosition(true);
		cellTotal = items.Length;
		BoxCollider boxCollider = base.gameObject.GetComponent<BoxCollider>();
		// The collider spans every cell, centred on the middle cell; example: 4 cells of 100 give
		// size 400 centred at 150.
		boxCollider.size = new Vector3(cellWidth * (float)cellTotal, cellHeight, 1f);
		boxCollider.center = new Vector3(cellWidth * (float)(cellTotal - 1) * 0.5f, 0f, 0f);
	}
}
