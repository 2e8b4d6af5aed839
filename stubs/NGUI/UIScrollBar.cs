// Stand-in for NGUI's UIScrollBar: a progress bar whose thumb covers barSize (0 to 1) of its length.
using UnityEngine;

public class UIScrollBar : UIProgressBar
{
    float mSize = 1f;

    public float barSize
    {
        get { return mSize; }
        set { mSize = Mathf.Clamp01(value); }
    }
}
