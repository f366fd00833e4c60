using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// The game's saved values, kept in PlayerPrefs. Arrays and longs are stored as text.
/// </summary>
public static class DB
{
    // Keys listed by InitEncryptionField. Their values are stored in plain form like every other
    // key, next to a checksum under "<key>_chk"; a value whose checksum no longer matches (edited
    // by hand in the prefs file) reads as the default. This only catches casual edits: it is not
    // encryption and not a protection against a determined user.
    private static readonly HashSet<string> s_protectedKeys = new HashSet<string>();
    private const string ChecksumSuffix = "_chk";
    private const string ChecksumSalt = "db-checksum";

    /// <summary>
    /// Marks keys whose stored values get a checksum. A key that already holds a value without a
    /// checksum is adopted as it is.
    /// </summary>
    public static void InitEncryptionField(params string[] keys)
    {
        foreach (string key in keys)
        {
            if (string.IsNullOrEmpty(key) || !s_protectedKeys.Add(key))
            {
                continue;
            }
            if (PlayerPrefs.HasKey(key) && !PlayerPrefs.HasKey(key + ChecksumSuffix))
            {
                WriteChecksum(key, ReadRaw(key));
            }
        }
    }

    public static bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(key);
    }

    public static void DeleteKey(string key)
    {
        PlayerPrefs.DeleteKey(key);
        PlayerPrefs.DeleteKey(key + ChecksumSuffix);
    }

    public static void DeleteAll()
    {
        PlayerPrefs.DeleteAll();
    }

    public static int GetInt(string key)
    {
        return GetInt(key, 0);
    }

    public static int GetInt(string key, int defaultValue)
    {
        if (!PlayerPrefs.HasKey(key) || !IsIntact(key))
        {
            return defaultValue;
        }
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public static void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
        Protect(key, value.ToString(CultureInfo.InvariantCulture));
    }

    public static float GetFloat(string key)
    {
        return GetFloat(key, 0f);
    }

    public static float GetFloat(string key, float defaultValue)
    {
        if (!PlayerPrefs.HasKey(key) || !IsIntact(key))
        {
            return defaultValue;
        }
        return PlayerPrefs.GetFloat(key, defaultValue);
    }

    public static void SetFloat(string key, float value)
    {
        PlayerPrefs.SetFloat(key, value);
        Protect(key, value.ToString("R", CultureInfo.InvariantCulture));
    }

    public static string GetString(string key)
    {
        return GetString(key, string.Empty);
    }

    public static string GetString(string key, string defaultValue)
    {
        if (!PlayerPrefs.HasKey(key) || !IsIntact(key))
        {
            return defaultValue;
        }
        return PlayerPrefs.GetString(key, defaultValue);
    }

    public static void SetString(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
        Protect(key, value);
    }

    public static long GetLong(string key, long defaultValue)
    {
        long value;
        string text = GetString(key, null);
        if (text != null && long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
        {
            return value;
        }
        return defaultValue;
    }

    /// <summary>
    /// Reads an int array stored as comma-separated text, always of the given length: missing or
    /// unreadable entries hold defaultValue, extra stored entries are dropped.
    /// </summary>
    public static int[] GetIntArray(string key, int defaultValue, int length)
    {
        int[] result = new int[Math.Max(0, length)];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = defaultValue;
        }
        string text = GetString(key, null);
        if (string.IsNullOrEmpty(text))
        {
            return result;
        }
        string[] parts = text.Split(',');
        for (int i = 0; i < parts.Length && i < result.Length; i++)
        {
            int value;
            if (int.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                result[i] = value;
            }
        }
        return result;
    }

    public static void SetIntArray(string key, IEnumerable<int> values)
    {
        List<string> parts = new List<string>();
        if (values != null)
        {
            foreach (int value in values)
            {
                parts.Add(value.ToString(CultureInfo.InvariantCulture));
            }
        }
        SetString(key, string.Join(",", parts.ToArray()));
    }

    private static void Protect(string key, string value)
    {
        if (s_protectedKeys.Contains(key))
        {
            WriteChecksum(key, value);
        }
    }

    private static bool IsIntact(string key)
    {
        if (!s_protectedKeys.Contains(key))
        {
            return true;
        }
        return PlayerPrefs.GetString(key + ChecksumSuffix, string.Empty) == Checksum(key, ReadRaw(key));
    }

    // The stored value as text, whichever of int, float or string it was written as.
    private static string ReadRaw(string key)
    {
        string text = PlayerPrefs.GetString(key, null);
        if (text != null)
        {
            return text;
        }
        const int probe = int.MinValue + 7;
        int intValue = PlayerPrefs.GetInt(key, probe);
        if (intValue != probe)
        {
            return intValue.ToString(CultureInfo.InvariantCulture);
        }
        return PlayerPrefs.GetFloat(key, 0f).ToString("R", CultureInfo.InvariantCulture);
    }

    private static void WriteChecksum(string key, string value)
    {
        PlayerPrefs.SetString(key + ChecksumSuffix, Checksum(key, value));
    }

    private static string Checksum(string key, string value)
    {
        using (SHA256 sha = SHA256.Create())
        {
            byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(ChecksumSalt + "|" + key + "|" + value));
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < 8; i++)
            {
                text.Append(hash[i].ToString("x2", CultureInfo.InvariantCulture));
            }
            return text.ToString();
        }
    }
}
