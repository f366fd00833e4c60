using System;
using UnityEngine;

/// <summary>
/// A waiting window with a message. It closes itself when the wait times out (running the timeout
/// callback), or when EndWait is called.
/// </summary>
public class UIWait : UIWindow
{
    private UILabel m_textLabel;
    private float m_timeLeft;
    private bool m_waiting;
    private Action m_onTimeout;
    private Action m_onEnd;
    private Action<RewardState, CloudRewardCode> m_onRewardCode;

    public override void OnCreate()
    {
        base.OnCreate();
        m_textLabel = GetChildComponent<UILabel>("TextLabel");
    }

    /// <summary>
    /// Shows text for at most timeout seconds. onTimeout runs when the time runs out first, onEnd
    /// when EndWait ends the wait.
    /// </summary>
    public void StartWait(float timeout, string text, Action onTimeout = null, Action onEnd = null)
    {
        m_textLabel.text = text;
        m_timeLeft = timeout;
        m_waiting = true;
        m_onTimeout = onTimeout;
        m_onEnd = onEnd;
        m_onRewardCode = null;
        if (!Visible)
        {
            ShowWindow();
        }
    }

    /// <summary>
    /// Waits for a reward code answer: EndWait(state, reward) hides the window and hands the answer
    /// to onResult; onTimeout runs when no answer comes within timeout seconds.
    /// </summary>
    public void StartWaitRewardCode(float timeout, string text, Action<RewardState, CloudRewardCode> onResult,
        Action onTimeout)
    {
        StartWait(timeout, text, onTimeout, null);
        m_onRewardCode = onResult;
    }

    /// <summary>The reward code answer: ends the wait and runs the StartWaitRewardCode callback.</summary>
    public void EndWait(RewardState state, CloudRewardCode reward)
    {
        Action<RewardState, CloudRewardCode> onResult = m_onRewardCode;
        EndWait();
        if (onResult != null)
        {
            onResult(state, reward);
        }
    }

    /// <summary>Ends the wait: hides the window and runs the onEnd callback given to StartWait.</summary>
    public void EndWait()
    {
        Action onEnd = m_onEnd;
        StopWaiting();
        if (onEnd != null)
        {
            onEnd();
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (!m_waiting)
        {
            return;
        }
        m_timeLeft -= Time.deltaTime;
        if (m_timeLeft <= 0f)
        {
            Action onTimeout = m_onTimeout;
            StopWaiting();
            if (onTimeout != null)
            {
                onTimeout();
            }
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        // Hidden from outside (HideWindow): the wait is over, no callback runs later.
        m_waiting = false;
    }

    private void StopWaiting()
    {
        m_waiting = false;
        m_onTimeout = null;
        m_onEnd = null;
        m_onRewardCode = null;
        if (Visible)
        {
            HideWindow();
        }
    }
}
