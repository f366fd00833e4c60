using System;
using UnityEngine;

/// <summary>
/// Runs OnPressFunc when its object is pressed. A click that follows a press is the same touch and
/// does not run it again; a click alone (no press before it) runs it.
/// </summary>
public class PressReceiver : MonoBehaviour
{
    public Action OnPressFunc;

    private bool m_pressedSinceClick;

    void OnPress(bool isPressed)
    {
        if (!isPressed)
        {
            return;
        }
        m_pressedSinceClick = true;
        Fire();
    }

    void OnClick()
    {
        if (m_pressedSinceClick)
        {
            m_pressedSinceClick = false;
            return;
        }
        Fire();
    }

    private void Fire()
    {
        if (OnPressFunc != null)
        {
            OnPressFunc();
        }
    }
}
