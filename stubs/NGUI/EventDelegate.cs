// Stand-in for NGUI (Tasharen Entertainment's UI kit): EventDelegate, the callback lists that buttons,
// inputs, toggles and tweens run. Not the real NGUI.
using System.Collections.Generic;

namespace AnimationOrTween
{
    // Stand-in for NGUI: play direction of a tween.
    public enum Direction
    {
        Reverse = -1,
        Forward = 1,
    }
}

/// <summary>
/// One entry of a callback list (List&lt;EventDelegate&gt;) held by NGUI components.
/// </summary>
public class EventDelegate
{
    public delegate void Callback();

    private readonly Callback mCallback;

    public EventDelegate(Callback call)
    {
        mCallback = call;
    }

    /// <summary>
    /// Runs every entry in order. An entry may change the list while it runs (Set/Clear); the loop
    /// goes on from the same place, as NGUI's does.
    /// </summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
        {
            return;
        }
        for (int i = 0; i < list.Count;)
        {
            EventDelegate del = list[i];
            if (del != null && del.mCallback != null)
            {
                del.mCallback();
                if (i >= list.Count)
                {
                    break;
                }
                if (list[i] != del)
                {
                    continue;
                }
            }
            ++i;
        }
    }

    /// <summary>Replaces the whole list with this one callback.</summary>
    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null)
        {
            return null;
        }
        EventDelegate del = new EventDelegate(callback);
        list.Clear();
        list.Add(del);
        return del;
    }

    /// <summary>Adds the callback unless the list already holds it.</summary>
    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        if (list == null)
        {
            return null;
        }
        for (int i = 0; i < list.Count; ++i)
        {
            EventDelegate existing = list[i];
            if (existing != null && Equals(existing.mCallback, callback))
            {
                return existing;
            }
        }
        EventDelegate del = new EventDelegate(callback);
        list.Add(del);
        return del;
    }
}
