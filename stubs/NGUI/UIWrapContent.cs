// Stand-in for NGUI's UIWrapContent: lines up its active children itemSize apart along its scroll view's axis
// (in the order of their names) and finds the scroll view (on the nearest panel above it) for subclasses.
using System.Collections.Generic;
using UnityEngine;

public class UIWrapContent : MonoBehaviour
{
    public int itemSize = 100;

    protected Transform mTrans;
    protected UIPanel mPanel;
    protected UIScrollView mScroll;
    protected bool mHorizontal = false;

    protected virtual void Start()
    {
        SortBasedOnScrollMovement();
    }

    /// <summary>
    /// Finds the panel and scroll view above this object; false when there is no scroll view.
    /// </summary>
    protected bool CacheScrollView()
    {
        mTrans = transform;
        mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
        mScroll = (mPanel != null) ? mPanel.GetComponent<UIScrollView>() : null;
        if (mScroll == null) return false;
        mHorizontal = mScroll.movement == UIScrollView.Movement.Horizontal;
        return true;
    }

    /// <summary>
    /// Sorts the active children by name and places them itemSize apart: rightwards for a horizontal
    /// scroll view, downwards otherwise.
    /// </summary>
    public void SortBasedOnScrollMovement()
    {
        if (!CacheScrollView()) return;
        List<Transform> children = new List<Transform>();
        for (int i = 0; i < mTrans.childCount; ++i)
        {
            Transform t = mTrans.GetChild(i);
            if (t.gameObject.activeInHierarchy) children.Add(t);
        }
        children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        for (int i = 0; i < children.Count; ++i)
        {
            Transform t = children[i];
            t.localPosition = mHorizontal ? new Vector3(i * itemSize, 0f, 0f) : new Vector3(0f, -i * itemSize, 0f);
        }
    }
}
