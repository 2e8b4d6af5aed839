// Stand-in for NGUI's NGUIText: text settings shared by the text functions (set by UILabel.UpdateNGUIText),
// word wrapping within the rectangle and stripping of the inline [..] markup. Glyphs are not rendered here:
// a character is taken to be half the font size wide plus the character spacing.
using System.Text;
using UnityEngine;

public static class NGUIText
{
    public static int fontSize = 16;
    public static float spacingX = 0f;
    public static float spacingY = 0f;
    public static int rectWidth = 1000000;
    public static int rectHeight = 1000000;
    public static int maxLines = 0;

    static float CharWidth(char c)
    {
        return fontSize * 0.5f + spacingX;
    }

    static float LineHeight
    {
        get { return fontSize + spacingY; }
    }

    /// <summary>
    /// The width and height the text takes when printed (markup not counted).
    /// </summary>
    public static Vector2 CalculatePrintedSize(string text)
    {
        if (string.IsNullOrEmpty(text)) return Vector2.zero;
        string[] lines = StripSymbols(text).Split('\n');
        float maxWidth = 0f;
        for (int i = 0; i < lines.Length; ++i)
        {
            float w = 0f;
            foreach (char c in lines[i]) w += CharWidth(c);
            if (w > maxWidth) maxWidth = w;
        }
        return new Vector2(maxWidth, lines.Length * LineHeight - spacingY);
    }

    /// <summary>
    /// Breaks the text into lines that fit rectWidth (at spaces where possible) and keeps only the lines
    /// that fit rectHeight (and maxLines, when not 0). Returns false when something was left out.
    /// </summary>
    public static bool WrapText(string text, out string finalText)
    {
        if (string.IsNullOrEmpty(text))
        {
            finalText = "";
            return true;
        }

        int lineLimit = (LineHeight > 0f) ? Mathf.Max(1, Mathf.FloorToInt((rectHeight + spacingY) / LineHeight)) : int.MaxValue;
        if (maxLines > 0 && maxLines < lineLimit) lineLimit = maxLines;
        StringBuilder result = new StringBuilder();
        int lineCount = 0;
        bool fits = true;
        string[] paragraphs = text.Split('\n');

        for (int p = 0; p < paragraphs.Length && fits; ++p)
        {
            string para = paragraphs[p].TrimEnd('\r');
            int start = 0;
            do
            {
                int end = FitLine(para, start);
                if (lineCount == lineLimit)
                {
                    fits = false;
                    break;
                }
                if (lineCount > 0) result.Append('\n');
                result.Append(para, start, end - start);
                ++lineCount;
                start = end;
                while (start < para.Length && para[start] == ' ') ++start;
            }
            while (start < para.Length);
        }
        finalText = result.ToString();
        return fits;
    }

    // End (exclusive) of the line that starts at start: after the last space that still fits, else as
    // many characters as fit (at least one). Markup takes no width.
    static int FitLine(string s, int start)
    {
        float width = 0f;
        int lastSpace = -1;
        int i = start;
        while (i < s.Length)
        {
            int skip = SymbolLength(s, i);
            if (skip > 0)
            {
                i += skip;
                continue;
            }
            char c = s[i];
            float w = CharWidth(c);
            if (width + w > rectWidth && i > start)
            {
                if (c == ' ') return i;
                return (lastSpace > start) ? lastSpace : i;
            }
            if (c == ' ') lastSpace = i;
            width += w;
            ++i;
        }
        return s.Length;
    }

    /// <summary>
    /// The text without its inline markup: colours [rrggbb] [rrggbbaa] [-], styles [b] [i] [u] [s] [c] [sub] [sup]
    /// and their closing forms, and links [url=...] [/url].
    /// </summary>
    public static string StripSymbols(string text)
    {
        if (text == null) return null;
        StringBuilder sb = new StringBuilder(text.Length);
        for (int i = 0; i < text.Length;)
        {
            int skip = SymbolLength(text, i);
            if (skip > 0)
            {
                i += skip;
                continue;
            }
            sb.Append(text[i]);
            ++i;
        }
        return sb.ToString();
    }

    // Length of the markup symbol at index, or 0 when there is none.
    static int SymbolLength(string text, int index)
    {
        if (text[index] != '[') return 0;
        int close = text.IndexOf(']', index + 1);
        if (close < 0) return 0;
        string inner = text.Substring(index + 1, close - index - 1);
        switch (inner)
        {
            case "-":
            case "b": case "/b":
            case "i": case "/i":
            case "u": case "/u":
            case "s": case "/s":
            case "c": case "/c":
            case "sub": case "/sub":
            case "sup": case "/sup":
            case "/url":
                return inner.Length + 2;
        }
        if (inner.StartsWith("url=")) return inner.Length + 2;
        if ((inner.Length == 6 || inner.Length == 8) && IsHex(inner)) return inner.Length + 2;
        return 0;
    }

    static bool IsHex(string s)
    {
        foreach (char c in s)
        {
            if (!((c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F'))) return false;
        }
        return true;
    }
}
