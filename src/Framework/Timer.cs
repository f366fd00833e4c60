using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Delayed calls and clock readings. BaseApplication ticks the delayed calls once per frame on the
/// main thread; every time here is on the startup clock (Time.realtimeSinceStartup).
/// </summary>
public static class Timer
{
    private class DelayedCall
    {
        public float DueTime;
        public Func<bool> Condition;
        public Action Func;
    }

    private static readonly List<DelayedCall> s_calls = new List<DelayedCall>();

    /// <summary>
    /// Runs func once, on the first frame at least delaySeconds from now (never during this call).
    /// </summary>
    public static void AddDelayFunc(float delaySeconds, Action func)
    {
        if (func == null)
        {
            return;
        }
        s_calls.Add(new DelayedCall { DueTime = GetSysTimeSinceStartUp() + delaySeconds, Func = func });
    }

    /// <summary>
    /// Runs func once, on the first frame in which condition returns true.
    /// </summary>
    public static void AddDelayFunc(Func<bool> condition, Action func)
    {
        if (func == null)
        {
            return;
        }
        s_calls.Add(new DelayedCall { Condition = condition, Func = func });
    }

    public static float GetSysTimeSinceStartUp()
    {
        return Time.realtimeSinceStartup;
    }

    public static long millisecondNow()
    {
        return (long)(Time.realtimeSinceStartup * 1000.0);
    }

    /// <summary>
    /// Runs the calls that are due, in the order they were added. Calls added meanwhile wait for
    /// the next frame.
    /// </summary>
    public static void Update()
    {
        if (s_calls.Count == 0)
        {
            return;
        }
        float now = GetSysTimeSinceStartUp();
        List<DelayedCall> pending = new List<DelayedCall>(s_calls);
        foreach (DelayedCall call in pending)
        {
            bool due = call.Condition != null ? call.Condition() : now >= call.DueTime;
            if (!due)
            {
                continue;
            }
            // Removed before it runs, so a call that throws is not run again.
            s_calls.Remove(call);
            call.Func();
        }
    }

    /// <summary>
    /// Drops every pending call (a fresh start of the application, e.g. between tests).
    /// </summary>
    public static void Clear()
    {
        s_calls.Clear();
    }
}
