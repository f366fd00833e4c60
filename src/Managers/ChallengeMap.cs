using System;
using UnityEngine;

/// <summary>
/// The small challenge map in the challenge windows: the player's head moves along it to the
/// current challenge progress. Visual only, so the move ends at once.
/// </summary>
public class ChallengeMap
{
    /// <summary>Set when the head has finished a move; the window clears it.</summary>
    public bool HeadHasMoved;

    /// <summary>Gets the window's root; the map is visual only, so nothing is kept.</summary>
    public void OnCreate(Transform root)
    {
    }

    public void ShowHead(bool show)
    {
    }

    /// <summary>Moves the head to the progress step, then runs onFinish.</summary>
    public void PlayAnim(int progress, Action onFinish)
    {
        HeadHasMoved = true;
        if (onFinish != null)
        {
            onFinish();
        }
    }
}
