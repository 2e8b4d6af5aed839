/*
 * The tutorial's highlight frame laid over a UI element: SetData chooses whether it blinks, and it
 * takes the size of the element it is attached under.
 */
using UnityEngine;

public class ElementHighlightInit : MonoBehaviour
{
    public UIWidget frame;
    public float blinkPeriod = 0.5f;

    private bool blink;

    public void SetData(bool blinking)
    {
        blink = blinking;
        if (frame == null)
        {
            frame = GetComponent<UIWidget>();
        }
        UIWidget target = transform.parent != null ? transform.parent.GetComponent<UIWidget>() : null;
        if (frame != null && target != null)
        {
            frame.width = target.width;
            frame.height = target.height;
            frame.depth = target.depth + 1;
        }
        if (frame != null)
        {
            frame.alpha = 1f;
        }
    }

    void Update()
    {
        if (blink && frame != null)
        {
            frame.alpha = Mathf.PingPong(Time.time / blinkPeriod, 1f);
        }
    }
}
