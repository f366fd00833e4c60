using System;
using System.Globalization;

/// <summary>
/// Small conversions the game calls as extension methods: text to numbers, enums to their values,
/// and the week number of a date.
/// </summary>
public static class TypeExtend
{
    /// <summary>
    /// Parses an integer; text that is not a number throws, as the callers expect.
    /// </summary>
    public static int ToInt(this string value)
    {
        return int.Parse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
    }

    public static float ToSingle(this string value)
    {
        return float.Parse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    public static bool IsNullOrWhiteSpace(this string value)
    {
        return string.IsNullOrWhiteSpace(value);
    }

    /// <summary>
    /// The numeric value of an enum member.
    /// </summary>
    public static int ToInt(this Enum value)
    {
        return Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    public static int ToInt(this int value)
    {
        return value;
    }

    /// <summary>
    /// ISO 8601 week number (weeks start on Monday; week 1 holds the year's first Thursday).
    /// </summary>
    public static int WeekOfYear(this DateTime date)
    {
        return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(date, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
    }
}
