using System;
using UnityEngine;

/// <summary>
/// A board that pops in and out: ShowEffect turns it on and plays its tweens forward; HideEffect
/// turns it off and then runs the callback.
/// </summary>
public class ShowSimpleUIEffect : MonoBehaviour
{
    public void ShowEffect()
    {
        gameObject.SetActive(true);
        foreach (UITweener tween in GetComponents<UITweener>())
        {
            tween.ResetToBeginning();
            tween.PlayForward();
        }
    }

    public void HideEffect(Action onHidden)
    {
        gameObject.SetActive(false);
        if (onHidden != null)
        {
            onHidden();
        }
    }
}
