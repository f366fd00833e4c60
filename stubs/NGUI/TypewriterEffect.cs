// Stand-in for NGUI (Tasharen Entertainment's UI kit): TypewriterEffect, which reveals a UILabel's text a
// few characters at a time. Not the real NGUI: no fading, time from Time.deltaTime.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reveals the text of the UILabel on the same object at charsPerSecond, then runs onFinished.
/// It starts over on enable and on ResetToBeginning, taking the label's text at that time.
/// </summary>
public class TypewriterEffect : MonoBehaviour
{
    public int charsPerSecond = 20;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    private UILabel mLabel;
    private string mFullText = "";
    private int mCurrentOffset;
    private float mElapsed;
    private float mNextChar;
    private bool mReset = true;
    private bool mActive;

    protected void OnEnable()
    {
        mReset = true;
        mActive = true;
    }

    /// <summary>Starts revealing the label's current text from its first character.</summary>
    public void ResetToBeginning()
    {
        mReset = true;
        mActive = true;
        Advance(0f);
    }

    protected void Update()
    {
        Advance(Time.deltaTime);
    }

    private void Advance(float delta)
    {
        if (!mActive)
        {
            return;
        }
        if (mReset)
        {
            mReset = false;
            mLabel = GetComponent<UILabel>();
            mFullText = mLabel != null ? mLabel.text : "";
            mCurrentOffset = 0;
            mElapsed = 0f;
            mNextChar = 0f;
        }
        if (mLabel == null)
        {
            mActive = false;
            return;
        }
        mElapsed += delta;
        float perChar = charsPerSecond > 0 ? 1f / charsPerSecond : 0f;
        while (mCurrentOffset < mFullText.Length && mNextChar <= mElapsed)
        {
            mCurrentOffset = NextOffset(mFullText, mCurrentOffset);
            mNextChar += perChar;
        }
        if (mCurrentOffset >= mFullText.Length)
        {
            mLabel.text = mFullText;
            mActive = false;
            EventDelegate.Execute(onFinished);
        }
        else
        {
            mLabel.text = mFullText.Substring(0, mCurrentOffset);
        }
    }

    /// <summary>One character further; an NGUI colour/style tag such as [ff0000], [-] or [b] counts as none.</summary>
    private static int NextOffset(string text, int offset)
    {
        int i = offset;
        while (i < text.Length && text[i] == '[')
        {
            int close = text.IndexOf(']', i);
            if (close < 0 || close - i > 9)
            {
                break;
            }
            i = close + 1;
        }
        return i < text.Length ? i + 1 : i;
    }
}
