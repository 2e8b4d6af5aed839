// Stand-in for NGUI's Localization: the texts of the current language, loaded from a text asset either as
// a table ("KEY,Lang1,Lang2..." on the first line, one key per line after it) or as "key = value" lines.
// Get returns the text of a key, or the key itself where none is loaded.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
    public delegate void OnLocalizeNotification();

    /// <summary>
    /// Called after the language changed or new texts were loaded.
    /// </summary>
    public static OnLocalizeNotification onLocalize;

    /// <summary>
    /// The texts of the current language, by key.
    /// </summary>
    public static Dictionary<string, string> mOldDictionary = new Dictionary<string, string>();

    // Table form: the language names of the header and every key's texts, one per language.
    static string[] mLanguages;
    static Dictionary<string, string[]> mTable = new Dictionary<string, string[]>();

    static string mLanguage;

    /// <summary>
    /// Name of the current language. Setting it picks that column of a loaded table, or else loads the
    /// text asset of that name from the resources (keeping the texts there are when there is none); the name is
    /// kept in PlayerPrefs under "Language" for the next start.
    /// </summary>
    public static string language
    {
        get
        {
            return mLanguage;
        }
        set
        {
            if (mLanguage == value) return;
            mLanguage = value;
            if (string.IsNullOrEmpty(value)) return;
            PlayerPrefs.SetString("Language", value);
            if (IndexOfLanguage(value) >= 0)
            {
                SelectColumn(IndexOfLanguage(value));
                Notify();
            }
            else
            {
                TextAsset asset = Resources.Load<TextAsset>(value);
                if (asset != null) Load(asset);
                else Notify();
            }
        }
    }

    /// <summary>
    /// Loads the texts of a text asset.
    /// </summary>
    public static void Load(TextAsset asset)
    {
        if (asset == null) return;
        string text = asset.text ?? "";
        if (text.Length > 0 && text[0] == '\uFEFF') text = text.Substring(1);

        List<List<string>> rows = ReadCsv(text);
        if (rows.Count > 0 && rows[0].Count > 1 && rows[0][0].Trim().ToUpperInvariant() == "KEY")
        {
            LoadTable(rows);
        }
        else
        {
            LoadPairs(text);
            if (string.IsNullOrEmpty(mLanguage)) mLanguage = asset.name;
        }
        Notify();
    }

    /// <summary>
    /// The text of the key in the current language, or the key itself when there is none.
    /// </summary>
    public static string Get(string key)
    {
        if (key == null) return null;
        string val;
        if (mOldDictionary.TryGetValue(key, out val)) return val;
        return key;
    }

    public static bool Exists(string key)
    {
        return key != null && mOldDictionary.ContainsKey(key);
    }

    static void Notify()
    {
        UILocalize.LocalizeAll();
        if (onLocalize != null) onLocalize();
    }

    static int IndexOfLanguage(string lang)
    {
        if (mLanguages == null || lang == null) return -1;
        for (int i = 0; i < mLanguages.Length; ++i)
        {
            if (string.Equals(mLanguages[i], lang, System.StringComparison.OrdinalIgnoreCase)) return i;
        }
        return -1;
    }

    static void LoadTable(List<List<string>> rows)
    {
        List<string> header = rows[0];
        mLanguages = new string[header.Count - 1];
        for (int i = 1; i < header.Count; ++i) mLanguages[i - 1] = header[i].Trim();

        mTable = new Dictionary<string, string[]>();
        for (int r = 1; r < rows.Count; ++r)
        {
            List<string> row = rows[r];
            if (row.Count == 0) continue;
            string key = row[0].Trim();
            if (key.Length == 0) continue;
            string[] values = new string[mLanguages.Length];
            for (int i = 0; i < values.Length; ++i)
            {
                values[i] = (i + 1 < row.Count) ? Unescape(row[i + 1]) : null;
            }
            mTable[key] = values;
        }

        // A language the table lacks reads the first column.
        int index = IndexOfLanguage(mLanguage);
        if (index < 0)
        {
            index = 0;
            if (string.IsNullOrEmpty(mLanguage) && mLanguages.Length > 0) mLanguage = mLanguages[0];
        }
        SelectColumn(index);
    }

    static void SelectColumn(int index)
    {
        mOldDictionary = new Dictionary<string, string>();
        foreach (KeyValuePair<string, string[]> pair in mTable)
        {
            string val = index < pair.Value.Length ? pair.Value[index] : null;
            if (!string.IsNullOrEmpty(val)) mOldDictionary[pair.Key] = val;
        }
    }

    static void LoadPairs(string text)
    {
        mLanguages = null;
        mTable = new Dictionary<string, string[]>();
        mOldDictionary = new Dictionary<string, string>();
        string[] lines = text.Split('\n');
        for (int i = 0; i < lines.Length; ++i)
        {
            string line = lines[i].TrimEnd('\r');
            if (line.Length == 0 || line.StartsWith("//")) continue;
            int eq = line.IndexOf('=');
            if (eq <= 0) continue;
            string key = line.Substring(0, eq).Trim();
            string val = line.Substring(eq + 1).Trim();
            if (key.Length > 0) mOldDictionary[key] = Unescape(val);
        }
    }

    static string Unescape(string s)
    {
        return s.Replace("\\n", "\n");
    }

    // Comma-separated rows; a field in double quotes may hold commas, line breaks and doubled quotes.
    static List<List<string>> ReadCsv(string text)
    {
        List<List<string>> rows = new List<List<string>>();
        List<string> row = new List<string>();
        StringBuilder field = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < text.Length; ++i)
        {
            char c = text[i];
            if (quoted)
            {
                if (c == '"')
                {
                    if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        ++i;
                    }
                    else quoted = false;
                }
                else field.Append(c);
            }
            else if (c == '"' && field.Length == 0) quoted = true;
            else if (c == ',')
            {
                row.Add(field.ToString());
                field.Length = 0;
            }
            else if (c == '\n' || c == '\r')
            {
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') ++i;
                row.Add(field.ToString());
                field.Length = 0;
                if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
                row = new List<string>();
            }
            else field.Append(c);
        }
        if (field.Length > 0 || row.Count > 0)
        {
            row.Add(field.ToString());
            rows.Add(row);
        }
        return rows;
    }
}
