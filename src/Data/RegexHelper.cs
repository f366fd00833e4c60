using System.Text.RegularExpressions;

/// <summary>
/// Input checks for names and numeric ids.
/// </summary>
public static class RegexHelper
{
    /// <summary>
    /// True when the text holds only Chinese characters, ASCII letters, digits and underscores
    /// (the characters a player name may use).
    /// </summary>
    public static bool IsChineseCh(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }
        return Regex.IsMatch(text, @"^[\u4e00-\u9fa5A-Za-z0-9_]+$");
    }

    /// <summary>
    /// Display width of a name: a Chinese character counts 2, any other character 1.
    /// </summary>
    public static int GetCount(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return 0;
        }
        int count = 0;
        foreach (char c in text)
        {
            count += (c >= '\u4e00' && c <= '\u9fa5') ? 2 : 1;
        }
        return count;
    }

    /// <summary>
    /// True for a non-negative whole number written in digits only, e.g. "0" or "1024".
    /// </summary>
    public static bool IsNotNagtive(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }
        return Regex.IsMatch(text, @"^[0-9]+$");
    }
}
