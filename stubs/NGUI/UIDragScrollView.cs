// Stand-in for NGUI's UIDragScrollView: passes the press, drag and scroll-wheel messages an item receives on
// to its scroll view (the assigned one, or the nearest one above the item).
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;

    UIScrollView target
    {
        get
        {
            if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
            return scrollView;
        }
    }

    public void OnPress(bool pressed)
    {
        UIScrollView sv = target;
        if (sv != null && enabled && NGUITools.GetActive(gameObject)) sv.Press(pressed);
    }

    public void OnDrag(Vector2 delta)
    {
        UIScrollView sv = target;
        if (sv != null && NGUITools.GetActive(this)) sv.Drag();
    }

    public void OnScroll(float delta)
    {
        UIScrollView sv = target;
        if (sv != null && NGUITools.GetActive(this)) sv.Scroll(delta);
    }
}
