using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Formatting helpers for count-downs and number lists.
/// </summary>
public static class StringHelper
{
    /// <summary>
    /// "hh:mm:ss" for a time span; hours are total hours (may pass 24), negative spans give
    /// "00:00:00".
    /// </summary>
    public static string GetTimeCountDownString(TimeSpan span)
    {
        if (span < TimeSpan.Zero)
        {
            span = TimeSpan.Zero;
        }
        return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)span.TotalHours, span.Minutes, span.Seconds);
    }

    /// <summary>
    /// Count-down to the end of the current day (server time), when the daily activity and the
    /// daily challenge close. seconds is the whole seconds left; inTime is true while any time is
    /// left.
    /// </summary>
    public static string GetTimeCountDownString(out long seconds, out bool inTime)
    {
        DateTime now = GlobalVars.ServerTime;
        TimeSpan left = now.Date.AddDays(1) - now;
        seconds = (long)left.TotalSeconds;
        if (seconds < 0)
        {
            seconds = 0;
        }
        inTime = seconds > 0;
        return GetTimeCountDownString(TimeSpan.FromSeconds(seconds));
    }

    /// <summary>
    /// Comma-joined numbers, e.g. [3,0,2] gives "3,0,2"; null gives an empty string.
    /// </summary>
    public static string TransArrayIntToString(IEnumerable<int> values)
    {
        if (values == null)
        {
            return string.Empty;
        }
        StringBuilder sb = new StringBuilder();
        foreach (int v in values)
        {
            if (sb.Length > 0)
            {
                sb.Append(',');
            }
            sb.Append(v);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Text of the player group label on the login screen (localization key "QQGroup"); server
    /// flags may replace it.
    /// </summary>
    public static string GetQQGroupStr()
    {
        return Localization.Get("QQGroup");
    }
}
