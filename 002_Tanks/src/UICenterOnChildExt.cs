/*
 * Pages a grid inside a scroll view one child at a time: the child at the current index is the
 * centred one. ScrollLeft and ScrollRight move to the neighbouring child (not past leftConstraint
 * children at the start or rightConstraint children at the end), Recenter brings the current child
 * back after the grid's content changed. The scroll view is moved by the distance between the
 * children, measured from the position where the first child was centred. Every move reports the
 * index and the number of children through onIndexUpdate.
 */
using System.Collections.Generic;
using UnityEngine;

public class UICenterOnChildExt : MonoBehaviour
{
    public delegate void OnIndexUpdate(int index, int count);

    public OnIndexUpdate onIndexUpdate;

    public int leftConstraint;

    public int rightConstraint;

    public int currentIndex;

    public GameObject centeredObject;

    private UIScrollView scrollView;

    // How far the content has been moved along x since the first child was centred.
    private float shift;

    public void Recenter()
    {
        CenterOn(currentIndex);
    }

    public void ScrollLeft()
    {
        CenterOn(currentIndex - 1);
    }

    public void ScrollRight()
    {
        CenterOn(currentIndex + 1);
    }

    private List<Transform> GetChildren()
    {
        UIGrid grid = GetComponent<UIGrid>();
        if (grid != null)
        {
            return grid.GetChildList();
        }
        var children = new List<Transform>();
        foreach (Transform child in transform)
        {
            if (child.gameObject.activeSelf)
            {
                children.Add(child);
            }
        }
        return children;
    }

    private void CenterOn(int index)
    {
        List<Transform> children = GetChildren();
        int count = children.Count;
        if (count == 0)
        {
            currentIndex = 0;
            centeredObject = null;
            return;
        }

        int lastIndex = Mathf.Max(leftConstraint, count - 1 - rightConstraint);
        currentIndex = Mathf.Clamp(index, Mathf.Min(leftConstraint, count - 1), Mathf.Min(lastIndex, count - 1));
        Transform target = children[currentIndex];
        centeredObject = target.gameObject;

        if (scrollView == null)
        {
            scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
        }
        if (scrollView != null)
        {
            float targetShift = children[0].localPosition.x - target.localPosition.x;
            scrollView.MoveRelative(new Vector3(targetShift - shift, 0f, 0f));
            shift = targetShift;
        }

        if (onIndexUpdate != null)
        {
            onIndexUpdate(currentIndex, count);
        }
    }
}
