// Stand-in for NGUI (Tasharen Entertainment's UI kit): Localization, the key -> text table. Not the real
// NGUI. The table is Resources/Localization.txt in CSV form: a header `KEY,<language>,<language>...`, then
// `key,text,text...`; values may be double-quoted (with commas, line breaks and "" inside), and a written
// \n becomes a line break.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
    private const string LanguagePrefKey = "Language";

    private static bool mLoaded;
    private static string[] mLanguages = new string[0];
    private static readonly Dictionary<string, string[]> mDictionary = new Dictionary<string, string[]>();
    // Tables given as `key = value` lines to Set, for a language missing from the CSV table.
    private static readonly Dictionary<string, string> mOldDictionary = new Dictionary<string, string>();
    private static string mLanguage;
    private static int mLanguageIndex = -1;

    /// <summary>
    /// The selected language (a column of the table). It defaults to the saved choice, else to the first
    /// column; setting it saves the choice in PlayerPrefs.
    /// </summary>
    public static string language
    {
        get
        {
            EnsureSelected();
            return mLanguage;
        }
        set
        {
            if (mLanguage == value)
            {
                return;
            }
            LoadTable();
            Select(value);
            PlayerPrefs.SetString(LanguagePrefKey, value);
        }
    }

    /// <summary>
    /// The text for key in the selected language; an empty cell falls back to the first language, and an
    /// unknown key gives the key itself.
    /// </summary>
    public static string Get(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return key;
        }
        EnsureSelected();
        string[] values;
        if (mLanguageIndex != -1 && mDictionary.TryGetValue(key, out values))
        {
            if (mLanguageIndex < values.Length && !string.IsNullOrEmpty(values[mLanguageIndex]))
            {
                return values[mLanguageIndex];
            }
            return values.Length > 0 ? values[0] : key;
        }
        string value;
        if (mOldDictionary.TryGetValue(key, out value))
        {
            return value;
        }
        return key;
    }

    /// <summary>
    /// Loads a table for languageName from bytes (UTF-8) and selects that language. A CSV table (header
    /// starting with KEY) is merged into the loaded one, replacing rows with the same key; otherwise the bytes
    /// are read as `key = value` lines, NGUI's older single-language form.
    /// </summary>
    public static void Set(string languageName, byte[] asset)
    {
        LoadTable();
        string text = asset != null ? Encoding.UTF8.GetString(asset) : "";
        if (text.Length > 0 && text[0] == '\uFEFF')
        {
            text = text.Substring(1);
        }
        if (text.StartsWith("KEY,", StringComparison.Ordinal))
        {
            MergeCsv(text);
        }
        else
        {
            mOldDictionary.Clear();
            foreach (string rawLine in text.Split('\n'))
            {
                string line = rawLine.TrimEnd('\r');
                if (line.Length == 0 || line.StartsWith("//", StringComparison.Ordinal))
                {
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq <= 0)
                {
                    continue;
                }
                string key = line.Substring(0, eq).Trim();
                mOldDictionary[key] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
            }
        }
        Select(languageName);
        PlayerPrefs.SetString(LanguagePrefKey, languageName);
    }

    private static void EnsureSelected()
    {
        if (string.IsNullOrEmpty(mLanguage))
        {
            LoadTable();
            string first = mLanguages.Length > 0 ? mLanguages[0] : "";
            Select(PlayerPrefs.GetString(LanguagePrefKey, first));
        }
    }

    private static void Select(string languageName)
    {
        mLanguage = languageName;
        mLanguageIndex = Array.IndexOf(mLanguages, languageName);
    }

    private static void LoadTable()
    {
        if (mLoaded)
        {
            return;
        }
        mLoaded = true;
        TextAsset asset = Resources.Load("Localization") as TextAsset;
        if (asset != null)
        {
            string text = asset.text ?? "";
            if (text.Length > 0 && text[0] == '\uFEFF')
            {
                text = text.Substring(1);
            }
            MergeCsv(text);
        }
    }

    private static void MergeCsv(string text)
    {
        List<List<string>> rows = ReadCsv(text);
        if (rows.Count == 0 || rows[0].Count < 2 || rows[0][0] != "KEY")
        {
            return;
        }
        // Map each column of this table to a column of the merged table, adding new languages.
        List<string> header = rows[0];
        List<string> languages = new List<string>(mLanguages);
        int[] columnToIndex = new int[header.Count];
        for (int c = 1; c < header.Count; ++c)
        {
            int index = languages.IndexOf(header[c]);
            if (index < 0)
            {
                index = languages.Count;
                languages.Add(header[c]);
            }
            columnToIndex[c] = index;
        }
        if (languages.Count != mLanguages.Length)
        {
            List<string> keys = new List<string>(mDictionary.Keys);
            foreach (string key in keys)
            {
                string[] grown = new string[languages.Count];
                Array.Copy(mDictionary[key], grown, mDictionary[key].Length);
                mDictionary[key] = grown;
            }
            mLanguages = languages.ToArray();
        }
        for (int r = 1; r < rows.Count; ++r)
        {
            List<string> row = rows[r];
            if (row.Count == 0 || string.IsNullOrEmpty(row[0]))
            {
                continue;
            }
            string[] values;
            if (!mDictionary.TryGetValue(row[0], out values))
            {
                values = new string[mLanguages.Length];
                mDictionary[row[0]] = values;
            }
            for (int c = 1; c < row.Count && c < header.Count; ++c)
            {
                values[columnToIndex[c]] = row[c];
            }
        }
        if (mLanguage != null)
        {
            mLanguageIndex = Array.IndexOf(mLanguages, mLanguage);
        }
    }

    /// <summary>Splits CSV text into rows of cells; quoted cells may hold commas, line breaks and "".</summary>
    private static List<List<string>> ReadCsv(string text)
    {
        List<List<string>> rows = new List<List<string>>();
        List<string> row = new List<string>();
        StringBuilder cell = new StringBuilder();
        bool inQuotes = false;
        bool rowHasContent = false;
        for (int i = 0; i < text.Length; ++i)
        {
            char ch = text[i];
            if (inQuotes)
            {
                if (ch == '"')
                {
                    if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        cell.Append('"');
                        ++i;
                    }
                    else
                    {
                        inQuotes = false;
                    }
                }
                else
                {
                    cell.Append(ch);
                }
                continue;
            }
            if (ch == '"')
            {
                inQuotes = true;
                rowHasContent = true;
            }
            else if (ch == ',')
            {
                row.Add(Unescape(cell));
                cell.Length = 0;
                rowHasContent = true;
            }
            else if (ch == '\n' || ch == '\r')
            {
                if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                {
                    ++i;
                }
                if (rowHasContent || cell.Length > 0)
                {
                    row.Add(Unescape(cell));
                    rows.Add(row);
                }
                row = new List<string>();
                cell.Length = 0;
                rowHasContent = false;
            }
            else
            {
                cell.Append(ch);
                rowHasContent = true;
            }
        }
        if (rowHasContent || cell.Length > 0)
        {
            row.Add(Unescape(cell));
            rows.Add(row);
        }
        return rows;
    }

    private static string Unescape(StringBuilder cell)
    {
        return cell.ToString().Replace("\\n", "\n");
    }
}
