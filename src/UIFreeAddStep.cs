/*
 * Popup that offers five extra moves when a level runs out. Accepting adds the moves to the step
 * limit and to the time bomb countdowns, clears the fail reason and resumes play. Refusing ends
 * the level, after the bomb animation when a time bomb caused the fail.
 */
using UnityEngine;
using GameAnalyticsSDK.Wrapper;

public class UIFreeAddStep : UIWindow
{
    Transform m_dialog;
	public override UIWindowManager.Anchor GetDefaultAnchor()
	{
		return UIWindowManager.Anchor.Center;
	}

	public override UIWindow.WindowCamera GetDefaultCamera()
	{
		return WindowCamera.UICamera;
	}

	public override void OnCreate()
	{
		base.OnCreate();
        m_dialog = GetChildComponent<Transform>("DialogBoard");
        AddChildComponentMouseClick("RefuseBtn", OnRefuse);
        AddChildComponentMouseClick("AceptBtn", OnAcept);
	}

    void OnAcept()
    {
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true);
        GameLogic.Singleton.PlayingStageData.StepLimit += 5;
        GameLogic.Singleton.AddTimeBombCountDownStep(5);
        // Cleared so that the resumed game starts with no fail reason set.
        GameLogic.Singleton.SetGameFailReason(TGameFailReason.None);
        UIWindowManager.Singleton.GetUIWindow<UIGameHead>().OnChangeStep(GameLogic.Singleton.PlayingStageData.StepLimit);
        GameLogic.Singleton.SetGameFlow(TGameFlow.EGameState_Playing);
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, true);
        if(GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("GameLogic:AcceptFreeSteps in Level" + GlobalVars.CurStageNum);
        }  
    }

    void OnRefuse()
    {
        if (TGameFailReason.TimeBombIsBombed == GameLogic.Singleton.GetFailReason() ||
            TGameFailReason.StepLimitAndTimeBombIsBombed == GameLogic.Singleton.GetFailReason())
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true);
            // The value PlayTimeBombBombedAnimation returns is the delay before GameEnd.GiveUp
            // runs.
            Timer.AddDelayFunc(
                GameLogic.Singleton.PlayTimeBombBombedAnimation(), //延迟显示，过场动画
                GameEnd.GiveUp);
        }
        else
        {
            GameEnd.GiveUp();
        }

		if(GameEnviroment.Instance.EnableGA)
		{
			GA_Wrapper.AddDesignEvent("GameLogic:RefuseFreeSteps in Level" + GlobalVars.CurStageNum);
		} 
    }

	public override void OnShow()
	{
		base.OnShow();
		// Runs each time the popup shows, recording NoMoreMove as a hard score.
		LocalUser.Current.ChangeHardScore(HardScores.NoMoreMove);
	}
}
