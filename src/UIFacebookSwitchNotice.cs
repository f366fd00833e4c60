/*
 * Yes/no notice driven by static state. ShowNotice stores an OK callback and a cancel callback,
 * then pops up the instance captured in OnCreate. Each button closes the popup and then runs its
 * own callback once.
 */
using System;
using UnityEngine;

public class UIFacebookSwitchNotice : UIWindow
{
    private static System.Action m_finishedFunc;
    private static System.Action m_cancelback;
    private static UIFacebookSwitchNotice m_this; 
    
    public override void OnCreate()
    {
        base.OnCreate();
        m_this = this;

        AddChildComponentMouseClick("OKBtn", delegate
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            // The callback is cleared after it runs, so a second OK click does nothing; the cancel
            // callback stays stored until the next ShowNotice replaces it.
            if (m_finishedFunc != null)
            {
                m_finishedFunc();
                m_finishedFunc = null;
            }
        });

        AddChildComponentMouseClick("CancelBtn", delegate
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            if (m_cancelback != null)
            {
                m_cancelback();
                m_cancelback = null;
            }
        });
    }

    public static void ShowNotice(System.Action okcallback,System.Action cancelcallback)
    {
        m_finishedFunc = okcallback;
        m_cancelback = cancelcallback;
        BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(m_this);
    }

    public override void OnShow()
    {
        base.OnShow();
    }

    public override void OnHide()
    {
        base.OnHide();
    }
}
