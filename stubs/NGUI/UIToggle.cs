// Stand-in for NGUI's UIToggle: an on/off switch. An "OnClick" message flips it; toggles sharing a non-zero
// group are exclusive (switching one on switches the others off, and a click cannot switch the active one off).
// A change runs onChange with UIToggle.current set, and shows or hides activeSprite.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
    static List<UIToggle> mList = new List<UIToggle>();

    public static UIToggle current;

    public int group = 0;
    public UIWidget activeSprite;
    public bool startsActive = false;
    public bool optionCanBeNone = false;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    bool mIsActive = false;
    bool mStarted = false;

    /// <summary>
    /// The state; before Start it is the state the toggle starts with.
    /// </summary>
    public bool value
    {
        get { return mStarted ? mIsActive : startsActive; }
        set
        {
            if (!mStarted) startsActive = value;
            else Set(value);
        }
    }

    void OnEnable()
    {
        if (!mList.Contains(this)) mList.Add(this);
    }

    void OnDisable()
    {
        mList.Remove(this);
    }

    void Start()
    {
        if (mStarted) return;
        mStarted = true;
        mIsActive = startsActive;
        ShowState();
    }

    public void OnClick()
    {
        if (!enabled) return;
        if (group != 0 && value && !optionCanBeNone) return;
        value = !value;
    }

    /// <summary>
    /// Sets the state, switching the rest of the group off first and running onChange when it changed.
    /// </summary>
    public void Set(bool state)
    {
        if (!mStarted)
        {
            mStarted = true;
            startsActive = state;
            mIsActive = state;
            ShowState();
            return;
        }
        if (mIsActive == state) return;

        if (group != 0 && state)
        {
            UIToggle[] others = mList.ToArray();
            for (int i = 0; i < others.Length; ++i)
            {
                UIToggle other = others[i];
                if (other != this && other != null && other.group == group) other.Set(false);
            }
        }

        mIsActive = state;
        ShowState();

        UIToggle prev = current;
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

    void ShowState()
    {
        if (activeSprite != null) activeSprite.alpha = mIsActive ? 1f : 0f;
    }
}
