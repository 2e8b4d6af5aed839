// Stand-in for NGUI's NGUIMath: the bounds of the widgets under a transform (active objects, enabled widgets),
// in world space or in the transform's own space.
using UnityEngine;

public static class NGUIMath
{
    /// <summary>
    /// World-space bounds of the widgets under the transform (itself included); zero-size at its position
    /// when there are none.
    /// </summary>
    public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
    {
        if (trans == null) return new Bounds(Vector3.zero, Vector3.zero);
        return Enclose(trans, null);
    }

    /// <summary>
    /// Bounds of the widgets under the transform (itself included), in the transform's local space.
    /// </summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform trans)
    {
        return CalculateRelativeWidgetBounds(trans, trans);
    }

    /// <summary>
    /// Bounds of the widgets under content, in the local space of relativeTo.
    /// </summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
    {
        if (relativeTo == null || content == null) return new Bounds(Vector3.zero, Vector3.zero);
        return Enclose(content, relativeTo);
    }

    static Bounds Enclose(Transform content, Transform space)
    {
        UIWidget[] widgets = content.GetComponentsInChildren<UIWidget>();
        bool any = false;
        Vector3 min = Vector3.zero;
        Vector3 max = Vector3.zero;
        Vector3[] corners = new Vector3[4];

        for (int i = 0; i < widgets.Length; ++i)
        {
            UIWidget w = widgets[i];
            if (!w.enabled) continue;
            WorldCorners(w, corners);
            for (int c = 0; c < 4; ++c)
            {
                Vector3 p = (space != null) ? space.InverseTransformPoint(corners[c]) : corners[c];
                if (!any)
                {
                    min = p;
                    max = p;
                    any = true;
                }
                else
                {
                    min = Vector3.Min(min, p);
                    max = Vector3.Max(max, p);
                }
            }
        }

        if (!any)
        {
            Vector3 at = (space != null) ? space.InverseTransformPoint(content.position) : content.position;
            return new Bounds(at, Vector3.zero);
        }
        Bounds b = new Bounds(min, Vector3.zero);
        b.Encapsulate(max);
        return b;
    }

    // The four corners of the widget's rectangle (its size placed around its pivot) in world space.
    static void WorldCorners(UIWidget w, Vector3[] corners)
    {
        Vector2 po = w.pivotOffset;
        float x0 = -po.x * w.width;
        float y0 = -po.y * w.height;
        float x1 = x0 + w.width;
        float y1 = y0 + w.height;
        Transform t = w.transform;
        corners[0] = t.TransformPoint(new Vector3(x0, y0, 0f));
        corners[1] = t.TransformPoint(new Vector3(x0, y1, 0f));
        corners[2] = t.TransformPoint(new Vector3(x1, y1, 0f));
        corners[3] = t.TransformPoint(new Vector3(x1, y0, 0f));
    }

    /// <summary>
    /// Where a pivot lies inside a rectangle (0,0 bottom left to 1,1 top right).
    /// </summary>
    public static Vector2 GetPivotOffset(UIWidget.Pivot p)
    {
        float x = (p == UIWidget.Pivot.TopLeft || p == UIWidget.Pivot.Left || p == UIWidget.Pivot.BottomLeft) ? 0f :
            (p == UIWidget.Pivot.TopRight || p == UIWidget.Pivot.Right || p == UIWidget.Pivot.BottomRight) ? 1f : 0.5f;
        float y = (p == UIWidget.Pivot.BottomLeft || p == UIWidget.Pivot.Bottom || p == UIWidget.Pivot.BottomRight) ? 0f :
            (p == UIWidget.Pivot.TopLeft || p == UIWidget.Pivot.Top || p == UIWidget.Pivot.TopRight) ? 1f : 0.5f;
        return new Vector2(x, y);
    }
}
