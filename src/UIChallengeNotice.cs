/*
 * Shows the challenge notice pop-up. OK closes it, opens the challenge list and logs an entry
 * event; Close only dismisses it, and each OnShow logs a show event.
 */
using UnityEngine;
using GameAnalyticsSDK.Wrapper;
using GameAnalyticsSDK;

public class UIChallengeNotice : UIWindow {
    public UIChallengeNotice()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("OKBtn", delegate
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
            LoginState.Instance.PopChallengeListUI();

			// The event is sent only when GA is enabled, and the buttons behave the same either
			// way.
			if (GameEnviroment.Instance.EnableGA)
			{
				GA_Wrapper.AddDesignEvent("Challenge:ChallengeNoticeEnter");
			}
        });

        AddChildComponentMouseClick("CloseBtn", delegate
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        });
    }
    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
    }
 
    public override void OnShow()
    {
        base.OnShow();

		if (GameEnviroment.Instance.EnableGA)
		{
			GA_Wrapper.AddDesignEvent("Challenge:ShowChallengeNotice");
		}
	}
}
