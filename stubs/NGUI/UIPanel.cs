// Stand-in for NGUI's UIPanel: draws the widgets under it in depth order and may clip them to a region.
using UnityEngine;

public class UIPanel : UIRect
{
    int mDepth = 0;
    float mAlpha = 1f;
    Vector4 mClipRange = Vector4.zero;
    Vector2 mClipOffset = Vector2.zero;

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    public override float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }

    /// <summary>
    /// The clipping region: centre (x, y) and size (z, w); a zero size means no clipping.
    /// </summary>
    public Vector4 clipRange
    {
        get { return mClipRange; }
        set { mClipRange = value; }
    }

    /// <summary>
    /// How far a scroll view has moved the clipping region from where it started.
    /// </summary>
    public Vector2 clipOffset
    {
        get { return mClipOffset; }
        set { mClipOffset = value; }
    }

    public bool hasClipping
    {
        get { return mClipRange.z > 0f && mClipRange.w > 0f; }
    }

    /// <summary>
    /// Orders panels by depth (a missing panel first), then by creation.
    /// </summary>
    public static int CompareFunc(UIPanel a, UIPanel b)
    {
        if (ReferenceEquals(a, b)) return 0;
        if (a == null) return -1;
        if (b == null) return 1;
        if (a.mDepth != b.mDepth) return a.mDepth.CompareTo(b.mDepth);
        return a.GetInstanceID().CompareTo(b.GetInstanceID());
    }
}
