using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

/// <summary>
/// Reads the fields of cloud records as typed values. A field holds either a plain value set by
/// the game or a JSON value read from the server; both are read the same way. Number lists are
/// stored comma-joined ("3,0,2"), dates in round-trip form.
/// </summary>
public static class CloudFields
{
    public static string ToStr(object value)
    {
        if (value == null)
        {
            return string.Empty;
        }
        JToken token = value as JToken;
        if (token != null && token.Type == JTokenType.Null)
        {
            return string.Empty;
        }
        return value.ToString();
    }

    public static int ToInt(object value)
    {
        int result;
        return int.TryParse(ToStr(value), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
    }

    public static bool ToBool(object value)
    {
        string text = ToStr(value);
        return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>DateTime.MinValue when the field is missing or unreadable.</summary>
    public static DateTime ToDate(object value)
    {
        if (value is DateTime)
        {
            return (DateTime)value;
        }
        JValue jvalue = value as JValue;
        if (jvalue != null && jvalue.Value is DateTime)
        {
            return (DateTime)jvalue.Value;
        }
        DateTime result;
        return DateTime.TryParse(ToStr(value), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result) ? result : DateTime.MinValue;
    }

    public static string FromDate(DateTime value)
    {
        return value.ToString("o", CultureInfo.InvariantCulture);
    }

    public static int[] ToIntArray(object value)
    {
        List<int> list = new List<int>();
        foreach (string part in ToStr(value).Split(','))
        {
            int number;
            if (int.TryParse(part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                list.Add(number);
            }
        }
        return list.ToArray();
    }

    public static string FromIntList(IEnumerable<int> values)
    {
        return StringHelper.TransArrayIntToString(values);
    }
}

/// <summary>Sum of a number array, for code that sums stars without System.Linq in scope.</summary>
public static class IntArrayExtensions
{
    public static int Sum(this int[] values)
    {
        int sum = 0;
        if (values != null)
        {
            foreach (int v in values)
            {
                sum += v;
            }
        }
        return sum;
    }
}
