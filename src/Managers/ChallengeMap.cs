using System;
using UnityEngine;

/// <summary>
/// The small challenge map in the challenge windows (their MapBoard: the points Start and
/// Stage1..Stage5, and the player's Head): the head stands on the point of the challenge progress
/// and moves to the next one. The move has no animation, so it ends at once.
/// </summary>
public class ChallengeMap
{
    /// <summary>Set when the head has finished a move; the window clears it.</summary>
    public bool HeadHasMoved;

    private Transform m_board;

    private Transform m_head;

    /// <summary>Finds the map board and its head under the window's root.</summary>
    public void OnCreate(Transform root)
    {
        m_board = UIToolkits.FindChild(root, "MapBoard");
        m_head = UIToolkits.FindChild(m_board, "Head");
    }

    /// <summary>Shows or hides the player's head, standing on the current progress.</summary>
    public void ShowHead(bool show)
    {
        m_head.gameObject.SetActive(show);
        if (show)
        {
            m_head.GetComponent<SocialHeadTexture>().TryDisplayHead(CloudLoginManager.Instance.CurrentUser.HeadUrl);
            MoveHead(ChallengeManager.CurrChallengeProgress);
        }
    }

    /// <summary>Moves the head to the progress step, then runs onFinish.</summary>
    public void PlayAnim(int progress, Action onFinish)
    {
        MoveHead(progress);
        HeadHasMoved = true;
        if (onFinish != null)
        {
            onFinish();
        }
    }

    private void MoveHead(int progress)
    {
        Transform point = UIToolkits.FindChild(m_board, progress > 0 ? "Stage" + Math.Min(progress, 5) : "Start");
        m_head.localPosition = point.localPosition;
    }
}
