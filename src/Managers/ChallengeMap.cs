using System;
using UnityEngine;

/// <summary>
/// The small challenge map in the challenge windows: the player's head moves along it to the
/// current challenge progress. Visual only, so the move ends at once.
/// </summary>
public class ChallengeMap
{
    Transform m_root;
    bool m_headShown;
    int m_progress;

    /// <summary>Set when the head has finished a move; the window clears it.</summary>
    public bool HeadHasMoved;

    /// <summary>Finds the map under the window's root.</summary>
    public void OnCreate(Transform root)
    {
        m_root = root;
    }

    public void ShowHead(bool show)
    {
        m_headShown = show;
    }

    /// <summary>Moves the head to the progress step, then runs onFinish.</summary>
    public void PlayAnim(int progress, Action onFinish)
    {
        m_progress = progress;
        HeadHasMoved = true;
        if (onFinish != null)
        {
            onFinish();
        }
    }
}
