// Stand-in for NGUI's UIButton: a clickable widget. An "OnClick" message (SendMessage) runs its onClick list
// while the button is enabled, with UIButton.current set to it. A disabled button shows disabledColor.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : UIButtonColor
{
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    string mNormalSprite;

    /// <summary>
    /// Whether the button takes clicks: the component is enabled and its collider (if any) too.
    /// Setting it switches the collider, or the component where there is no collider.
    /// </summary>
    public bool isEnabled
    {
        get
        {
            if (!enabled) return false;
            Collider col = GetComponent<Collider>();
            return col == null || col.enabled;
        }
        set
        {
            Init();
            Collider col = GetComponent<Collider>();
            if (col != null) col.enabled = value;
            else enabled = value;
            UpdateColor();
        }
    }

    protected override bool usable
    {
        get { return isEnabled; }
    }

    /// <summary>
    /// The sprite the target sprite shows in the normal state.
    /// </summary>
    public string normalSprite
    {
        get
        {
            if (mNormalSprite == null)
            {
                UISprite sprite = targetWidget as UISprite;
                if (sprite != null) mNormalSprite = sprite.spriteName;
            }
            return mNormalSprite;
        }
        set
        {
            mNormalSprite = value;
            UISprite sprite = targetWidget as UISprite;
            if (sprite != null) sprite.spriteName = value;
        }
    }

    public void OnClick()
    {
        if (!isEnabled) return;
        UIButton prev = current;
        current = this;
        try
        {
            EventDelegate.Execute(onClick);
        }
        finally
        {
            current = prev;
        }
    }
}
