// Stand-in for NGUI's UIGrid: lays its children out in cells of cellWidth by cellHeight, maxPerLine to a line
// (0: one line), in the order of its sorting (the children's order, by name, by position, or onCustomSort).
// Reposition runs at Start, when asked, and on the next Update after repositionNow is set; it then calls
// onReposition.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public delegate void OnReposition();

    public enum Arrangement
    {
        Horizontal,
        Vertical,
    }

    public enum Sorting
    {
        None,
        Alphabetic,
        Horizontal,
        Vertical,
        Custom,
    }

    public Arrangement arrangement = Arrangement.Horizontal;
    public Sorting sorting = Sorting.None;
    public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
    public int maxPerLine = 0;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool hideInactive = true;
    public OnReposition onReposition;
    public System.Comparison<Transform> onCustomSort;

    /// <summary>
    /// Set to lay the children out again on the next Update.
    /// </summary>
    public bool repositionNow = false;

    protected virtual void Start()
    {
        Reposition();
    }

    protected virtual void Update()
    {
        if (repositionNow) Reposition();
    }

    /// <summary>
    /// The children the grid lays out (the active ones when hideInactive), in its sorting order.
    /// </summary>
    public List<Transform> GetChildList()
    {
        Transform t = transform;
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < t.childCount; ++i)
        {
            Transform child = t.GetChild(i);
            if (!hideInactive || child.gameObject.activeSelf) list.Add(child);
        }

        if (sorting == Sorting.Alphabetic) Sort(list, (a, b) => string.CompareOrdinal(a.name, b.name));
        else if (sorting == Sorting.Horizontal) Sort(list, (a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
        else if (sorting == Sorting.Vertical) Sort(list, (a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
        else if (sorting == Sorting.Custom && onCustomSort != null) Sort(list, onCustomSort);
        return list;
    }

    /// <summary>
    /// The child at the index of GetChildList, or null.
    /// </summary>
    public Transform GetChild(int index)
    {
        List<Transform> list = GetChildList();
        return (index >= 0 && index < list.Count) ? list[index] : null;
    }

    // A stable sort: children that compare equal keep their order.
    static void Sort(List<Transform> list, System.Comparison<Transform> comparison)
    {
        List<Transform> copy = new List<Transform>(list);
        list.Sort((a, b) =>
        {
            int c = comparison(a, b);
            return c != 0 ? c : copy.IndexOf(a).CompareTo(copy.IndexOf(b));
        });
    }

    public void Reposition()
    {
        repositionNow = false;
        List<Transform> list = GetChildList();
        int count = list.Count;
        int perLine = (maxPerLine > 0) ? maxPerLine : int.MaxValue;

        int lastX = 0;
        int lastY = 0;
        for (int i = 0; i < count; ++i)
        {
            int along = i % perLine;
            int across = i / perLine;
            int x = (arrangement == Arrangement.Horizontal) ? along : across;
            int y = (arrangement == Arrangement.Horizontal) ? across : along;
            if (x > lastX) lastX = x;
            if (y > lastY) lastY = y;
        }

        // The pivot says which point of the block of cells sits at the grid's origin.
        Vector2 po = NGUIMath.GetPivotOffset(pivot);
        float shiftX = -po.x * lastX * cellWidth;
        float shiftY = (1f - po.y) * lastY * cellHeight;

        for (int i = 0; i < count; ++i)
        {
            int along = i % perLine;
            int across = i / perLine;
            int x = (arrangement == Arrangement.Horizontal) ? along : across;
            int y = (arrangement == Arrangement.Horizontal) ? across : along;
            Transform child = list[i];
            float z = child.localPosition.z;
            child.localPosition = new Vector3(x * cellWidth + shiftX, -y * cellHeight + shiftY, z);
        }

        if (onReposition != null) onReposition();
    }
}
