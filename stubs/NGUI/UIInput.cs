// Stand-in for NGUI's UIInput: an editable text field. Its value (kept within characterLimit and the
// validation rule) shows on its label, or defaultText when empty; a change runs onChange, and Submit runs
// onSubmit, each with UIInput.current set. The player types by setting value and submits with Submit().
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public enum Validation
    {
        None,
        Alphanumeric,
        Name,
    }

    public static UIInput current;

    public UILabel label;
    public int characterLimit = 0;
    public Validation validation = Validation.None;
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    string mValue = "";
    string mDefaultText;
    bool mSelected = false;

    public string value
    {
        get { return mValue; }
        set
        {
            string val = Validate(value ?? "");
            if (characterLimit > 0 && val.Length > characterLimit) val = val.Substring(0, characterLimit);
            if (val == mValue)
            {
                UpdateLabel();
                return;
            }
            mValue = val;
            UpdateLabel();
            Notify(onChange);
        }
    }

    public string text
    {
        get { return value; }
        set { this.value = value; }
    }

    /// <summary>
    /// The text the label shows while the value is empty; at first the label's own text.
    /// </summary>
    public string defaultText
    {
        get
        {
            if (mDefaultText == null && label != null) mDefaultText = label.text;
            return mDefaultText;
        }
        set
        {
            mDefaultText = value;
            UpdateLabel();
        }
    }

    public bool isSelected
    {
        get { return mSelected; }
        set { mSelected = value; }
    }

    /// <summary>
    /// Sends the value: runs onSubmit.
    /// </summary>
    public void Submit()
    {
        Notify(onSubmit);
    }

    void Notify(List<EventDelegate> list)
    {
        UIInput prev = current;
        current = this;
        try
        {
            EventDelegate.Execute(list);
        }
        finally
        {
            current = prev;
        }
    }

    void UpdateLabel()
    {
        if (label == null) return;
        string def = defaultText;
        label.text = string.IsNullOrEmpty(mValue) ? (def ?? "") : mValue;
    }

    // Keeps the characters the validation rule allows: letters and digits (Alphanumeric), or letters,
    // single spaces and apostrophes (Name).
    string Validate(string text)
    {
        if (validation == Validation.None) return text;
        StringBuilder sb = new StringBuilder(text.Length);
        for (int i = 0; i < text.Length; ++i)
        {
            char c = text[i];
            if (validation == Validation.Alphanumeric)
            {
                if (char.IsLetterOrDigit(c)) sb.Append(c);
            }
            else if (char.IsLetter(c) || c == '\'')
            {
                sb.Append(c);
            }
            else if (c == ' ' && sb.Length > 0 && sb[sb.Length - 1] != ' ')
            {
                sb.Append(c);
            }
        }
        return sb.ToString();
    }
}
