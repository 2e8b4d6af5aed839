// Stand-in for NGUI's UILocalize: shows the text of its key (Localization.Get) on the label of its object,
// when it starts and whenever the language changes or texts are loaded.
using System.Collections.Generic;
using UnityEngine;

public class UILocalize : MonoBehaviour
{
    static List<UILocalize> mActive = new List<UILocalize>();

    public string key;

    bool mStarted = false;

    /// <summary>
    /// The text shown: setting it writes it to the label of this object.
    /// </summary>
    public string value
    {
        set
        {
            UILabel label = GetComponent<UILabel>();
            if (label != null) label.text = value;
        }
    }

    protected virtual void OnEnable()
    {
        if (!mActive.Contains(this)) mActive.Add(this);
        if (mStarted) OnLocalize();
    }

    protected virtual void OnDisable()
    {
        mActive.Remove(this);
    }

    protected virtual void Start()
    {
        mStarted = true;
        OnLocalize();
    }

    protected virtual void OnLocalize()
    {
        if (string.IsNullOrEmpty(key))
        {
            UILabel label = GetComponent<UILabel>();
            if (label != null) key = label.text;
        }
        if (!string.IsNullOrEmpty(key)) value = Localization.Get(key);
    }

    // Called by Localization after a change of language or texts.
    internal static void LocalizeAll()
    {
        UILocalize[] all = mActive.ToArray();
        for (int i = 0; i < all.Length; ++i)
        {
            if (all[i] != null && all[i].mStarted) all[i].OnLocalize();
        }
    }
}
