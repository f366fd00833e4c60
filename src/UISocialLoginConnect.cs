/*
 * Shows a popup that tracks the progress of a social-account login and updates itself from the
 * login manager's current state. Other code calls the static RefreshLoginingState: if the window
 * is hidden it is popped up, and OnShow runs RefreshState; if it is already visible it is
 * refreshed in place. RefreshState uses the adapter login type to pick the loading icon, the title
 * and the suffix of each localization key. It then toggles the buttons, spinner, avatar and text
 * for the current state. While the state is Success, OnUpdate retries loading the avatar every
 * half second.
 */
using UnityEngine;

public class UISocialLoginConnect : UIWindow {

	/// <summary>
	/// Set in OnCreate, so RefreshLoginingState does nothing until the window has been created.
	/// </summary>
	static UISocialLoginConnect m_this;
	UISprite m_Fbstate;
	UIButton m_okbtn;
	UIButton m_cancelBtn;
	UILabel m_loadingTxt;
	SocialHeadTexture m_socialHead;
	UITweener m_tweenLoadingIcon;
	FramedSprite m_loadingImg;
	/// <summary>
	/// Time of the last avatar retry; it starts at zero, so the first Success frame after half a
	/// second of runtime retries at once.
	/// </summary>
	float m_updatetime;

	public override void OnCreate()
	{
		m_this = this;
		base.OnCreate ();
		m_loadingImg = GetChildComponent<FramedSprite> ("LoadingImg");
		m_okbtn = GetChildComponent<UIButton>("OKBtn");
		m_loadingTxt = GetChildComponent<UILabel>("IntroduceLabel");
		m_cancelBtn = GetChildComponent<UIButton>("CancelBtn");
        m_socialHead = GetChildComponent<SocialHeadTexture>("SocialHead");
        m_socialHead.gameObject.SetActive(false);

		// The popup closes first, and OnLoginSuccess runs only when AdapterLoginResult is true.
		AddChildComponentMouseClick ("OKBtn", () => {
			BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true);
			if (SocialLoginManager.Instance.AdapterLoginResult) {
				SocialLoginManager.Instance.OnLoginSuccess();
			}
		});
	}

	public static void RefreshLoginingState()
	{
		if (m_this == null)
			return;
		if (!m_this.Visible)
			BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(m_this);
		else
			m_this.RefreshState ();
	}

	void RefreshState()
	{
		// The type is also appended to every localization key, so type 2 in the Success state
		// reads "LoginSuccess2". Any type other than 1 or 2 keeps both icons hidden and leaves the
		// title unchanged.
		int type = SocialLoginManager.Instance.AdapterLoginingType;
		// Both icons are hidden first so that at most one stays visible.
		GetChildComponent<UITweener> ("SocialLoadingQQ").gameObject.SetActive (false);
		GetChildComponent<UITweener> ("SocialLoadingWechat").gameObject.SetActive (false);
		switch(type) {
			case 1:
				m_tweenLoadingIcon = GetChildComponent<UITweener> ("SocialLoadingQQ");
				m_tweenLoadingIcon.gameObject.SetActive (true);
				GetChildComponent<UILabel> ("Title").text = "登陆QQ";
    			break;
			case 2:
				m_tweenLoadingIcon = GetChildComponent<UITweener> ("SocialLoadingWechat");
				m_tweenLoadingIcon.gameObject.SetActive (true);
				GetChildComponent<UILabel> ("Title").text = "登陆微信";
				break;
			default:
				m_tweenLoadingIcon = GetChildComponent<UITweener> ("SocialLoadingQQ");
				break;
		}
		Debug.Log ("[social] loginType = " + type);
        //通过判断NewProgress是否为TRUE，来判断是否要显示进度下载完成
        if (SocialLoginManager.Instance.CurrentLoginState == SocialLoginState.Success)
        {
			m_loadingImg.gameObject.SetActive(false);
			m_cancelBtn.gameObject.SetActive(false);
			m_okbtn.gameObject.SetActive(true);
        	m_socialHead.gameObject.SetActive(true);
			m_socialHead.TryDisplayHead (CloudLoginManager.Instance.GetUserHeadStr(null));
			Debug.Log("url = " + CloudLoginManager.Instance.GetUserHeadStr(null));
			m_tweenLoadingIcon.PlayForward ();
			if (CloudLoginManager.Instance.GetNewProgress) {
				m_loadingTxt.text = string.Format (Localization.Get ("LoginSuccessProgressDownloaded" + type), LocalUser.Current.StageAvailableCount);
			} else {
				m_loadingTxt.text = string.Format (Localization.Get ("LoginSuccess" + type), LocalUser.Current.GetDisplayName ());
			}

        }
        else
        {
			// Rewinding the tween here makes a later Success play the icon animation from its
			// start.
			m_tweenLoadingIcon.ResetToBeginning();
			m_socialHead.gameObject.SetActive (false);
        }

		// This chain is separate from the one above, and Success matches none of its branches.
		if (SocialLoginManager.Instance.CurrentLoginState == SocialLoginState.Failed) {
			m_loadingImg.gameObject.SetActive(false);
			m_okbtn.gameObject.SetActive(true);
			m_cancelBtn.gameObject.SetActive(false);
			m_loadingTxt.text = Localization.Get ("WaitConnectSocialFaile" + type);
		} else if (SocialLoginManager.Instance.CurrentLoginState == SocialLoginState.LoginingToKii) {
			m_okbtn.gameObject.SetActive(false);
			m_loadingImg.gameObject.SetActive(true);
			m_loadingTxt.text = Localization.Get ("WaitDownloadSocialData" + type);
		} else if (SocialLoginManager.Instance.CurrentLoginState == SocialLoginState.LoginingToSDK) {
			m_okbtn.gameObject.SetActive(false);
			m_cancelBtn.gameObject.SetActive(false);
			m_loadingImg.gameObject.SetActive(true);
			m_loadingTxt.text = Localization.Get ("WaitConnectSocial" + type);
		}
	}

    public override void OnShow()
    {
        base.OnShow();
		m_cancelBtn.gameObject.SetActive(false);
		// The shutdown flag is cleared each time the popup is shown.
		GlobalVars.ShutDownSocialConnecting = false;
        RefreshState();
    }
	public override void OnUpdate ()
	{
		base.OnUpdate ();
        //需要交互界面每0.5秒更新一次头像，来判断SDK是否拉取到完整的社区账号信息
		if (SocialLoginManager.Instance.CurrentLoginState == SocialLoginState.Success && Timer.GetSysTimeSinceStartUp () - m_updatetime > 0.5f) {
			m_socialHead.gameObject.SetActive(true);
			m_socialHead.TryDisplayHead (CloudLoginManager.Instance.GetUserHeadStr(null));
			m_updatetime = Timer.GetSysTimeSinceStartUp ();
		}
	}

}
