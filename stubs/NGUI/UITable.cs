// Stand-in for NGUI's UITable: lays its children out in rows of `columns` (0: all in one row), each cell as
// large as the widgets of the widest child of its column and the tallest of its row, plus padding, going down
// (or up) from the table's origin, in the order of its sorting. Reposition runs at Start, when asked, and on
// the next Update after repositionNow is set; it then calls onReposition.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
    public delegate void OnReposition();

    public enum Direction
    {
        Down,
        Up,
    }

    public enum Sorting
    {
        None,
        Alphabetic,
        Horizontal,
        Vertical,
        Custom,
    }

    public int columns = 0;
    public Direction direction = Direction.Down;
    public Sorting sorting = Sorting.None;
    public bool hideInactive = true;
    public Vector2 padding = Vector2.zero;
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
    /// The children the table lays out (the active ones when hideInactive), in its sorting order.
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

        System.Comparison<Transform> comparison = null;
        if (sorting == Sorting.Alphabetic) comparison = (a, b) => string.CompareOrdinal(a.name, b.name);
        else if (sorting == Sorting.Horizontal) comparison = (a, b) => a.localPosition.x.CompareTo(b.localPosition.x);
        else if (sorting == Sorting.Vertical) comparison = (a, b) => b.localPosition.y.CompareTo(a.localPosition.y);
        else if (sorting == Sorting.Custom) comparison = onCustomSort;

        if (comparison != null)
        {
            List<Transform> copy = new List<Transform>(list);
            list.Sort((a, b) =>
            {
                int c = comparison(a, b);
                return c != 0 ? c : copy.IndexOf(a).CompareTo(copy.IndexOf(b));
            });
        }
        return list;
    }

    public void Reposition()
    {
        repositionNow = false;
        List<Transform> list = GetChildList();
        int count = list.Count;
        int perRow = (columns > 0) ? columns : Mathf.Max(1, count);
        int rows = (count + perRow - 1) / perRow;

        Bounds[] bounds = new Bounds[count];
        float[] colWidth = new float[perRow];
        float[] rowHeight = new float[rows];
        for (int i = 0; i < count; ++i)
        {
            Transform child = list[i];
            Bounds b = NGUIMath.CalculateRelativeWidgetBounds(child);
            Vector3 scale = child.localScale;
            b.min = Vector3.Scale(b.min, scale);
            b.max = Vector3.Scale(b.max, scale);
            bounds[i] = b;
            colWidth[i % perRow] = Mathf.Max(colWidth[i % perRow], b.size.x);
            rowHeight[i / perRow] = Mathf.Max(rowHeight[i / perRow], b.size.y);
        }

        float y = 0f;
        for (int r = 0; r < rows; ++r)
        {
            float x = 0f;
            for (int c = 0; c < perRow; ++c)
            {
                int i = r * perRow + c;
                if (i >= count) break;
                Transform child = list[i];
                Bounds b = bounds[i];
                float z = child.localPosition.z;
                float px = x + padding.x - b.min.x;
                float py = (direction == Direction.Down) ? -(y + padding.y) - b.max.y : y + padding.y - b.min.y;
                child.localPosition = new Vector3(px, py, z);
                x += colWidth[c] + padding.x * 2f;
            }
            y += rowHeight[r] + padding.y * 2f;
        }

        if (onReposition != null) onReposition();
    }
}
