// Stand-in for NGUI's UIProgressBar: a value from 0 to 1; a change runs
// onChange with UIProgressBar.current set.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only stores value and runs onChange; unlike NGUI, foregroundWidget is never resized.
/// </summary>
public class UIProgressBar : MonoBehaviour
{
    public static UIProgressBar current;

    public UIWidget foregroundWidget;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    protected float mValue = 1f;

    public float value
    {
        get
        {
            return mValue;
        }
        set
        {
            float val = Mathf.Clamp01(value);
            if (val == mValue) return;
            mValue = val;

            UIProgressBar prev = current;
            current = this;
            try
            {
                EventDelegate.Execute(onChange);
            }
            finally
            {
                current = prev;
            }
        }
    }
}
