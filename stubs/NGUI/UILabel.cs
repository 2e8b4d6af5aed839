// Stand-in for NGUI's UILabel: a widget showing text, with its font size, spacing, effect colour and
// overflow rule (labels that resize do so by the estimated size of their text, see NGUIText).
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Overflow
    {
        ShrinkContent,
        ClampContent,
        ResizeFreely,
        ResizeHeight,
    }

    // Stands for the font a label is drawn with; fonts are not rendered here.
    class LabelFont : Object
    {
    }

    static readonly Object mDefaultFont = new LabelFont { name = "NGUI label font" };

    string mText = "";
    int mFontSize = 16;
    int mSpacingX = 0;
    int mSpacingY = 0;
    int mMaxLineCount = 0;
    Color mEffectColor = Color.black;
    Overflow mOverflow = Overflow.ShrinkContent;

    public string text
    {
        get { return mText; }
        set
        {
            mText = value ?? "";
            ResizeToText();
        }
    }

    public int fontSize
    {
        get { return mFontSize; }
        set { mFontSize = Mathf.Max(0, value); ResizeToText(); }
    }

    public int spacingX
    {
        get { return mSpacingX; }
        set { mSpacingX = value; ResizeToText(); }
    }

    public int spacingY
    {
        get { return mSpacingY; }
        set { mSpacingY = value; ResizeToText(); }
    }

    /// <summary>
    /// The most lines the label shows (0: no limit).
    /// </summary>
    public int maxLineCount
    {
        get { return mMaxLineCount; }
        set { mMaxLineCount = Mathf.Max(0, value); ResizeToText(); }
    }

    public Color effectColor
    {
        get { return mEffectColor; }
        set { mEffectColor = value; }
    }

    public Overflow overflowMethod
    {
        get { return mOverflow; }
        set { mOverflow = value; ResizeToText(); }
    }

    /// <summary>
    /// The font the label draws with (always present here).
    /// </summary>
    public Object ambigiousFont
    {
        get { return mDefaultFont; }
    }

    /// <summary>
    /// Copies the label's text settings into NGUIText for its wrapping and measuring functions.
    /// </summary>
    public void UpdateNGUIText()
    {
        NGUIText.fontSize = mFontSize;
        NGUIText.spacingX = mSpacingX;
        NGUIText.spacingY = mSpacingY;
        NGUIText.maxLines = mMaxLineCount;
        NGUIText.rectWidth = (mOverflow == Overflow.ResizeFreely) ? 1000000 : mWidth;
        NGUIText.rectHeight = (mOverflow == Overflow.ResizeFreely || mOverflow == Overflow.ResizeHeight) ? 1000000 : mHeight;
    }

    // Labels that resize take the size of their text.
    void ResizeToText()
    {
        if (mOverflow != Overflow.ResizeFreely && mOverflow != Overflow.ResizeHeight) return;
        UpdateNGUIText();
        string wrapped;
        NGUIText.WrapText(mText, out wrapped);
        Vector2 size = NGUIText.CalculatePrintedSize(wrapped);
        if (mOverflow == Overflow.ResizeFreely) mWidth = Mathf.CeilToInt(size.x);
        mHeight = Mathf.CeilToInt(size.y);
    }
}
