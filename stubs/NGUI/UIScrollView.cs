// Stand-in for NGUI's UIScrollView: moves its content (the widgets under it) inside the clipping region of
// its panel. Positions are described by a drag amount per axis, 0 (content's left/top edge at the view's
// left/top edge) to 1 (right/bottom edge at the view's right/bottom edge), which the scroll bars show and set.
// Dragging uses UICamera.currentTouch.delta between Press(true) and Press(false); letting go brings the
// content back within bounds.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public enum Movement
    {
        Horizontal,
        Vertical,
        Unrestricted,
        Custom,
    }

    public delegate void OnDragNotification();

    public Movement movement = Movement.Horizontal;
    public float scrollWheelFactor = 0.25f;
    public UIProgressBar horizontalScrollBar;
    public UIProgressBar verticalScrollBar;
    public OnDragNotification onDragStarted;
    public OnDragNotification onDragFinished;

    bool mPressed = false;
    bool mDragStarted = false;
    bool mIgnoreCallbacks = false;

    public UIPanel panel
    {
        get { return GetComponent<UIPanel>(); }
    }

    /// <summary>
    /// Bounds of the content in the scroll view's space.
    /// </summary>
    public Bounds bounds
    {
        get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); }
    }

    bool canMoveHorizontally
    {
        get { return movement == Movement.Horizontal || movement == Movement.Unrestricted || movement == Movement.Custom; }
    }

    bool canMoveVertically
    {
        get { return movement == Movement.Vertical || movement == Movement.Unrestricted || movement == Movement.Custom; }
    }

    /// <summary>
    /// Whether the content is taller than the view and the view scrolls vertically.
    /// </summary>
    public bool shouldMoveVertically
    {
        get
        {
            Rect view;
            return canMoveVertically && GetView(out view) && bounds.size.y > view.height + 0.5f;
        }
    }

    // The visible region in the scroll view's space: the panel's clipping region moved by its clip offset.
    bool GetView(out Rect view)
    {
        UIPanel p = panel;
        if (p == null || !p.hasClipping)
        {
            view = new Rect(0f, 0f, 0f, 0f);
            return false;
        }
        Vector4 cr = p.clipRange;
        Vector2 offset = p.clipOffset;
        view = new Rect(cr.x + offset.x - cr.z * 0.5f, cr.y + offset.y - cr.w * 0.5f, cr.z, cr.w);
        return true;
    }

    protected virtual void Start()
    {
        if (horizontalScrollBar != null) EventDelegate.Add(horizontalScrollBar.onChange, OnScrollBar);
        if (verticalScrollBar != null) EventDelegate.Add(verticalScrollBar.onChange, OnScrollBar);
        UpdateScrollbars();
    }

    /// <summary>
    /// Moves the content and the view apart by the offset (the view stays where it is on screen).
    /// </summary>
    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        UIPanel p = panel;
        if (p != null) p.clipOffset = new Vector2(p.clipOffset.x - relative.x, p.clipOffset.y - relative.y);
        UpdateScrollbars();
    }

    /// <summary>
    /// Brings the content to its start: its top left corner at the view's top left corner.
    /// </summary>
    public void ResetPosition()
    {
        SetDragAmount(0f, 0f);
    }

    /// <summary>
    /// Moves the content to the drag amounts (0 to 1 per axis; see the class comment).
    /// </summary>
    public void SetDragAmount(float x, float y)
    {
        Rect view;
        if (!GetView(out view)) return;
        Bounds b = bounds;
        float left = b.min.x + x * (b.size.x - view.width);
        float top = b.max.y - y * (b.size.y - view.height);
        Vector3 shift = Vector3.zero;
        if (canMoveHorizontally) shift.x = left - view.xMin;
        if (canMoveVertically) shift.y = top - view.yMax;
        if (shift.x != 0f || shift.y != 0f) MoveRelative(-shift);
        else UpdateScrollbars();
    }

    /// <summary>
    /// The scroll bars show the drag amounts, and a scroll bar's size the visible part of the content.
    /// </summary>
    public void UpdateScrollbars()
    {
        if (mIgnoreCallbacks) return;
        Rect view;
        if (!GetView(out view)) return;
        Bounds b = bounds;
        mIgnoreCallbacks = true;
        try
        {
            if (horizontalScrollBar != null)
            {
                float hidden = b.size.x - view.width;
                horizontalScrollBar.value = hidden > 0f ? (view.xMin - b.min.x) / hidden : 0f;
                UIScrollBar sb = horizontalScrollBar as UIScrollBar;
                if (sb != null) sb.barSize = b.size.x > 0f ? view.width / b.size.x : 1f;
            }
            if (verticalScrollBar != null)
            {
                float hidden = b.size.y - view.height;
                verticalScrollBar.value = hidden > 0f ? (b.max.y - view.yMax) / hidden : 0f;
                UIScrollBar sb = verticalScrollBar as UIScrollBar;
                if (sb != null) sb.barSize = b.size.y > 0f ? view.height / b.size.y : 1f;
            }
        }
        finally
        {
            mIgnoreCallbacks = false;
        }
    }

    // A scroll bar was moved: follow it.
    void OnScrollBar()
    {
        if (mIgnoreCallbacks) return;
        float x = horizontalScrollBar != null ? horizontalScrollBar.value : 0f;
        float y = verticalScrollBar != null ? verticalScrollBar.value : 0f;
        Rect view;
        if (!GetView(out view)) return;
        Bounds b = bounds;
        if (horizontalScrollBar == null && b.size.x > view.width) x = (view.xMin - b.min.x) / (b.size.x - view.width);
        if (verticalScrollBar == null && b.size.y > view.height) y = (b.max.y - view.yMax) / (b.size.y - view.height);
        mIgnoreCallbacks = true;
        try
        {
            SetDragAmount(x, y);
        }
        finally
        {
            mIgnoreCallbacks = false;
        }
    }

    /// <summary>
    /// A press on the content starts (true) or ends (false) a drag; the end brings the content back
    /// within bounds and calls onDragFinished when it had moved.
    /// </summary>
    public void Press(bool pressed)
    {
        if (!enabled || !gameObject.activeInHierarchy) return;
        if (pressed)
        {
            mPressed = true;
            mDragStarted = false;
        }
        else if (mPressed)
        {
            mPressed = false;
            RestrictWithinBounds();
            if (mDragStarted)
            {
                mDragStarted = false;
                if (onDragFinished != null) onDragFinished();
            }
        }
    }

    /// <summary>
    /// Moves the content by the current touch's delta along the allowed axes; the first move of a press
    /// calls onDragStarted.
    /// </summary>
    public void Drag()
    {
        if (!mPressed || !enabled || !gameObject.activeInHierarchy) return;
        UICamera.MouseOrTouch touch = UICamera.currentTouch;
        if (touch == null) return;
        if (!mDragStarted)
        {
            mDragStarted = true;
            if (onDragStarted != null) onDragStarted();
        }
        Vector3 move = new Vector3(canMoveHorizontally ? touch.delta.x : 0f, canMoveVertically ? touch.delta.y : 0f, 0f);
        if (move.x != 0f || move.y != 0f) MoveRelative(move);
    }

    /// <summary>
    /// The mouse wheel moves the content by a part of the view (scrollWheelFactor per unit of delta).
    /// </summary>
    public void Scroll(float delta)
    {
        if (!enabled || !gameObject.activeInHierarchy || delta == 0f) return;
        Rect view;
        if (!GetView(out view)) return;
        Vector3 move = Vector3.zero;
        if (canMoveVertically) move.y = -delta * scrollWheelFactor * view.height;
        else if (canMoveHorizontally) move.x = delta * scrollWheelFactor * view.width;
        MoveRelative(move);
        RestrictWithinBounds();
    }

    // Puts the drag amounts back between 0 and 1.
    void RestrictWithinBounds()
    {
        Rect view;
        if (!GetView(out view)) return;
        Bounds b = bounds;
        float x = (b.size.x > view.width) ? Mathf.Clamp01((view.xMin - b.min.x) / (b.size.x - view.width)) : 0f;
        float y = (b.size.y > view.height) ? Mathf.Clamp01((b.max.y - view.yMax) / (b.size.y - view.height)) : 0f;
        SetDragAmount(x, y);
    }
}
