/*
 * Popup shown while a social login is in progress. A static handle lets outside code show or
 * refresh it, and its cancel button is held back for a short time after each showing. OnShow
 * stamps the time and hides the cancel button, and OnUpdate reveals it once the delay has passed.
 * Both buttons just close the current popup.
 */
using UnityEngine;

public class UIFacebookLoginConnect : UIWindow
{
    /// <summary>
    /// Set in OnCreate, so RefreshLoginingState relies on the window having been created before it
    /// is called.
    /// </summary>
    private static UIFacebookLoginConnect m_this;
    private TweenRotation m_loadingAmi;
    private UISprite m_loadingImg;
    private UISprite m_Fbstate;
    private UIButton m_okbtn;
    private UIButton m_cancelBtn;
    private UILabel m_loadingTxt;
    private UILabel m_title;
    private float m_canceltime;

    public override void OnCreate()
    {
        m_this = this;
        base.OnCreate();
        this.m_loadingImg = base.GetChildComponent<UISprite>("Loading");
        this.m_loadingAmi = base.GetChildComponent<TweenRotation>("Loading");
        this.m_Fbstate = base.GetChildComponent<UISprite>("FBState");
        this.m_okbtn = base.GetChildComponent<UIButton>("OKBtn");
        this.m_loadingTxt = base.GetChildComponent<UILabel>("IntroduceLabel");
        this.m_title = base.GetChildComponent<UILabel>("Title");
        this.m_cancelBtn = base.GetChildComponent<UIButton>("CancelBtn");
        AddChildComponentMouseClick("CancelBtn", delegate
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });

        AddChildComponentMouseClick("OKBtn", delegate
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });
    }

    public static void RefreshLoginingState()
    {
        if (!m_this.Visible)
            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(m_this);
        else
            m_this.RefreshState();
    }

    void RefreshState()
    {
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // The cancel button appears once more than 5 has passed on Timer.GetSysTimeSinceStartUp
        // since OnShow stored m_canceltime; the activeSelf check stops SetActive from being called
        // again on every later frame.
        if ((Timer.GetSysTimeSinceStartUp() - m_canceltime > 5f))
            if (!m_cancelBtn.gameObject.activeSelf)
                m_cancelBtn.gameObject.SetActive(true);
    }

    public override void OnHide()
    {
        base.OnHide();
    }

    public override void OnShow()
    {
        base.OnShow();
        m_canceltime = Timer.GetSysTimeSinceStartUp();
        m_cancelBtn.gameObject.SetActive(false);
        // Cleared on each showing, before the refresh runs.
        GlobalVars.ShutDownSocialConnecting = false;
        RefreshState();
    }
}
