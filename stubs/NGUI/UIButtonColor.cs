// Stand-in for NGUI's UIButtonColor: the colour a button gives its target widget (defaultColor when usable,
// disabledColor when not).
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
    public GameObject tweenTarget;
    public Color disabledColor = Color.grey;

    protected Color mDefaultColor = Color.white;
    protected bool mInitDone = false;

    /// <summary>
    /// The colour of the target widget in the normal state; at first the colour the widget had.
    /// </summary>
    public Color defaultColor
    {
        get
        {
            Init();
            return mDefaultColor;
        }
        set
        {
            Init();
            mDefaultColor = value;
            UpdateColor();
        }
    }

    protected UIWidget targetWidget
    {
        get
        {
            GameObject go = tweenTarget != null ? tweenTarget : gameObject;
            return go.GetComponent<UIWidget>();
        }
    }

    protected void Init()
    {
        if (mInitDone) return;
        mInitDone = true;
        UIWidget w = targetWidget;
        if (w != null) mDefaultColor = w.color;
    }

    protected virtual bool usable
    {
        get { return true; }
    }

    protected virtual void UpdateColor()
    {
        UIWidget w = targetWidget;
        if (w != null) w.color = usable ? mDefaultColor : disabledColor;
    }
}
