/*
 * Shows a popup for losses that cannot be continued, with a title set from the fail reason and
 * giving up as its only action. Giving up closes the popup, plays the end animation and a failed
 * stage-target banner, then opens the challenge or retry screen after a delay, depending on the
 * app flow.
 */
using DataTable;

using UnityEngine;
using BejeweledLocalization;

public class UIGameEndSpecial : UIWindow
{
    private UILabel m_title;

    public override void OnCreate()
    {
        base.OnCreate();
        
        AddChildComponentMouseClick("GiveUpBtn", OnEndGameClicked);
        m_title = GetChildComponent<UILabel>("Result");
        
    }

    public override void OnShow()
    {
        base.OnShow();

        // Only the cannot-restore and not-enough-score reasons set the title. Any other reason
        // leaves the label's previous text.
        switch (GameLogic.Singleton.GetFailReason())
        {
            case TGameFailReason.CanNotRestore:
                m_title.text = Localization.Get("UICanNotRestore");
                break;
            case TGameFailReason.ScoreNotEnough:
                m_title.text = Localization.Get("UINotEnoughScore");
                break;
        }
        
    }

    void OnEndGameClicked()
    {
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        
        GameLogic.Singleton.PlayEndGameAnim(false);
        GameLogic.Singleton.HideUI();
        UIWindowManager.Singleton.GetUIWindow<UIStageTarget>().Mode = UIStageTarget.TargetMode.GameFailed;
        
        // When sound effects are on, the music is paused while the fail sound plays and is
        // unpaused after two seconds.
        if (GlobalVars.UseSFX)
        {
            AudioController.PauseMusic(1);
            AudioController.Play ("GameFailed");
            Timer.AddDelayFunc(2.0f, () =>
            {
                AudioController.UnpauseMusic(2f);
            });
        }        

        UIWindowManager.Singleton.GetUIWindow<UIStageTarget>().ShowWindow(() =>
        {
            Timer.AddDelayFunc(0.3f, () =>
            {
                UIWindowManager.Singleton.GetUIWindow<UIStageTarget>().HideWindow(true);
            });
        });

        // The next popup opens on a fixed 1.3 second timer that runs separately from the banner's
        // show and hide callbacks.
        Timer.AddDelayFunc(1.3f, () =>
        {
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
            {
                GameState.Instance.PopUpChallengeStageUI(true);
            }
            else
            {
                GameState.Instance.PopUpRetryUI(true);
            }
        });
    }
    
}
