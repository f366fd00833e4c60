using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The "loading data" indicator of a window: the child of its view root named "LoadingData" (when
/// it has one; list items' own "LoadingData" markers are not touched) is shown while the window waits for data. A wait that lasts longer than LoadingTimeOut seconds
/// ends: the indicator is hidden and the wait's time-out callback runs (Update, each frame).
/// </summary>
public static class WindowHelper
{
    public const float LoadingTimeOut = 15f;

    private class Waiting
    {
        public UIWindow Window;
        public float StartTime;
        public Action OnTimeOut;
    }

    private static readonly List<Waiting> s_waiting = new List<Waiting>();

    /// <summary>
    /// show: starts (or restarts) the window's wait; false ends it.
    /// </summary>
    public static void LoadingData(UIWindow window, bool show = true, Action onTimeOut = null)
    {
        if (window == null)
        {
            return;
        }
        s_waiting.RemoveAll(w => w.Window == window);
        if (show)
        {
            s_waiting.Add(new Waiting { Window = window, StartTime = Timer.GetSysTimeSinceStartUp(), OnTimeOut = onTimeOut });
        }
        SetIndicator(window, show);
    }

    /// <summary>
    /// Ends waits of windows that were hidden, and waits that timed out (running their callback).
    /// </summary>
    public static void Update()
    {
        if (s_waiting.Count == 0)
        {
            return;
        }
        float now = Timer.GetSysTimeSinceStartUp();
        foreach (Waiting waiting in s_waiting.ToArray())
        {
            if (!waiting.Window.Visible || waiting.Window.mUIObject == null)
            {
                s_waiting.Remove(waiting);
                SetIndicator(waiting.Window, false);
            }
            else if (now - waiting.StartTime > LoadingTimeOut)
            {
                s_waiting.Remove(waiting);
                SetIndicator(waiting.Window, false);
                if (waiting.OnTimeOut != null)
                {
                    waiting.OnTimeOut();
                }
            }
        }
    }

    private static void SetIndicator(UIWindow window, bool show)
    {
        if (window.mUIObject == null)
        {
            return;
        }
        Transform indicator = window.mUIObject.transform.Find("LoadingData");
        if (indicator != null)
        {
            indicator.gameObject.SetActive(show);
        }
    }
}
