// Stand-in for NGUI (Tasharen Entertainment's UI kit): UITweener and the tweens the game uses (TweenAlpha,
// TweenPosition, TweenScale, TweenRotation). Not the real NGUI: linear, play-once tweens driven by the
// engine stand-in's Update and Time.deltaTime.
using System.Collections.Generic;
using AnimationOrTween;
using UnityEngine;

/// <summary>
/// Moves a factor from 0 to 1 (forward) or 1 to 0 (reverse) over duration seconds, after delay seconds,
/// applying the value each frame. At the end it disables itself and runs onFinished.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
    public float duration = 1f;
    public float delay;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    private float mFactor;
    private bool mForward = true;
    private bool mStarted;
    private float mDelayLeft;

    public Direction direction
    {
        get { return mForward ? Direction.Forward : Direction.Reverse; }
        set { mForward = value == Direction.Forward; }
    }

    /// <summary>Starts (or turns) the tween toward its end (forward) or its start (reverse).</summary>
    public void Play(bool forward)
    {
        mForward = forward;
        if (!enabled)
        {
            enabled = true;
        }
        OnUpdate(mFactor);
    }

    public void PlayForward()
    {
        Play(true);
    }

    public void PlayReverse()
    {
        Play(false);
    }

    /// <summary>Puts the tween back to the start of its direction; the delay counts again.</summary>
    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = mForward ? 0f : 1f;
        OnUpdate(mFactor);
    }

    protected void Update()
    {
        float delta = Time.deltaTime;
        if (!mStarted)
        {
            // The first frame after a start or reset only arms the delay.
            mStarted = true;
            mDelayLeft = delay;
            delta = 0f;
        }
        if (mDelayLeft > 0f)
        {
            mDelayLeft -= delta;
            if (mDelayLeft > 0f)
            {
                return;
            }
            delta = -mDelayLeft;
            mDelayLeft = 0f;
        }
        float step = duration > 0f ? delta / duration : 1f;
        mFactor += mForward ? step : -step;
        if (mFactor > 1f || mFactor < 0f || (duration <= 0f))
        {
            mFactor = mFactor > 1f ? 1f : (mFactor < 0f ? 0f : mFactor);
            OnUpdate(mFactor);
            enabled = false;
            EventDelegate.Execute(onFinished);
        }
        else
        {
            OnUpdate(mFactor);
        }
    }

    /// <summary>Applies the value for factor (0..1) to the target.</summary>
    protected abstract void OnUpdate(float factor);

    protected static float Lerp(float from, float to, float factor)
    {
        return from + (to - from) * factor;
    }

    protected static Vector3 Lerp(Vector3 from, Vector3 to, float factor)
    {
        return new Vector3(Lerp(from.x, to.x, factor), Lerp(from.y, to.y, factor), Lerp(from.z, to.z, factor));
    }
}

/// <summary>Fades the UIWidget or UIPanel (UIRect) on the same object.</summary>
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    protected override void OnUpdate(float factor)
    {
        UIRect rect = GetComponent<UIRect>();
        if (rect != null)
        {
            rect.alpha = Lerp(from, to, factor);
        }
    }
}

/// <summary>Moves transform.localPosition.</summary>
public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor)
    {
        transform.localPosition = Lerp(from, to, factor);
    }
}

/// <summary>Scales transform.localScale.</summary>
public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void OnUpdate(float factor)
    {
        transform.localScale = Lerp(from, to, factor);
    }
}

/// <summary>Turns transform.localEulerAngles (degrees).</summary>
public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor)
    {
        transform.localEulerAngles = Lerp(from, to, factor);
    }
}
