using System;
using System.Collections.Generic;

/// <summary>
/// The list of words a player name may not contain. Created once during loading; loading waits for
/// isInitFinished.
/// </summary>
public class FilterWord
{
    public static FilterWord Instance { get; private set; }

    public static bool isInitFinished;

    private readonly List<string> m_words = new List<string>();

    public FilterWord()
    {
        Instance = this;
        Init();
    }

    /// <summary>
    /// Loads the word list (Resources/Config/FilterWord.txt, one word a line), then sets
    /// isInitFinished.
    /// </summary>
    private void Init()
    {
        string text = ResourceManager.Singleton.LoadTextFile("FilterWord");
        foreach (string line in text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string word = line.Trim();
            if (word.Length > 0 && !word.StartsWith("#"))
            {
                m_words.Add(word);
            }
        }
        isInitFinished = true;
    }

    /// <summary>
    /// True when the text contains none of the filtered words (the name may be used), false when
    /// it contains one. Callers treat false as "illegal name". Case-insensitive.
    /// </summary>
    public bool IsIllegal(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return true;
        }
        foreach (string word in m_words)
        {
            if (word.Length > 0 && text.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return false;
            }
        }
        return true;
    }
}
