/*
 * A popup where the player edits a display name and picks a head, either one of eight preset heads
 * or an uploaded picture on the second tab. ShowChangeNameUI seeds the name and head from
 * LocalUser, validates the name and picks the starting tab. Each edit revalidates through
 * RefreshOKBtnState, the only place here that enables OK. OK sends the name and head to
 * CloudLoginManager, refreshes other open windows that show them, runs the stored callback once
 * and closes the popup. If the window is shown while not logged in, it waits on UIConnectWaitting
 * and reopens after login succeeds.
 */
using System;
using System.Collections.Generic;
using GameAnalyticsSDK.Wrapper;
using UnityEngine;

public class UIChangeName : UIWindow
{
	private UIInput m_nameTxt;
	private UIButton m_okBt;
	private UIButton m_socialLoginBtn;
	private UILabel m_alert;
	private UILabel m_title;
	private SocialHeadTexture m_socialHead;
	private UISprite m_gold;
	private UIButton m_tab1;
	private UIButton m_tab2;
	private UIButton m_currentTap;
	/// <summary>
	/// The head id saved on OK. It is either a preset number cut from a button name or the uploaded
	/// head URL set in RefreshHead.
	/// </summary>
	private string m_selectHead = string.Empty;
	private List<UIButton> m_tabs = new List<UIButton>();
	private int m_selectTabIndex = -1;
	/// <summary>
	/// Run after a successful OK and then cleared. It is also cleared on hide.
	/// </summary>
	private Action m_callback;

	public override void OnCreate()
	{
		base.OnCreate();
		this.m_nameTxt = GetChildComponent<UIInput>("NameTxt");
		this.m_okBt = GetChildComponent<UIButton>("OKBtn");
		this.m_socialLoginBtn = GetChildComponent<UIButton>("SocialLoginBtn");
		this.m_alert = GetChildComponent<UILabel>("Alert");
		this.m_title = GetChildComponent<UILabel>("EnterNameLabel");
		this.m_socialHead = GetChildComponent<SocialHeadTexture>("SocialHead");
		this.m_tab1 = GetChildComponent<UIButton>("TabBtn1");
		this.m_tab2 = GetChildComponent<UIButton>("TabBtn2");
		this.m_tabs.Add(this.m_tab1);
		this.m_tabs.Add(this.m_tab2);
		// The gold badge on the second tab that marks the upload reward. It is hidden once the
		// reward is paid or a head was already uploaded.
		this.m_gold = UIToolkits.FindComponent<UISprite>(this.m_tab2.transform, "Gold");
		AddChildComponentMouseClick("SelfHeadBtn", delegate
		{
			UIWindowManager.Singleton.GetUIWindow<UIChangeHead>().ShowWindow();
		});
		this.m_socialLoginBtn.gameObject.SetActive(false);
		// Revalidates the name on every edit so the OK button's state always matches the current
		// text.
		EventDelegate.Set(this.m_nameTxt.onChange, RefreshOKBtnState);
		AddChildComponentMouseClick("OKBtn", delegate
		{
			// The name and head are sent before UploadUserData. Friend nominations refresh only
			// after that upload's callback runs.
			CloudLoginManager.Instance.ChangeName(this.m_nameTxt.value);
			LocalUser.Current.LocalHead = this.m_selectHead;
			DB.SetString("LocalHead", LocalUser.Current.LocalHead);
			CloudLoginManager.Instance.ChangeHead(LocalUser.Current.LocalHead.ToString());
			CloudLoginManager.Instance.UploadUserData(delegate
			{
				CloudLoginManager.Instance.RefreshFriendsNomination();
			});
			if (UIWindowManager.Singleton.GetUIWindow<UIChallengeList>() != null && UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().Visible)
			{
				UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().RefreshList();
			}
			if (UIWindowManager.Singleton.GetUIWindow<UIUserInfo>() != null && UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().Visible)
			{
				UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(string.Empty);
			}
			MapController.Instance.RefreshMySocialHead();
			// The callback is cleared after it runs, so a later OK on the same show cannot run it
			// again.
			if (this.m_callback != null)
			{
				this.m_callback();
			}
			this.m_callback = null;
			BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
		});
		AddChildComponentMouseClick("CancelBtn", delegate
		{
			BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
		});
		// Buttons Head1 to Head8 share one handler, which finds the clicked button through
		// UIButton.current.
		for (int i = 0; i < 8; i++)
		{
			AddChildComponentMouseClick("Head" + (i + 1), OnSelectedHead);
		}
		AddChildComponentMouseClick("TabBtn1", delegate
		{
			ChangeTab(0);
		});
		AddChildComponentMouseClick("TabBtn2", delegate
		{
			ChangeTab(1);
		});
	}

	private void OnSelectedHead()
	{
		// Clears every Selected mark under HeadTrans first, so only the clicked head stays marked.
		foreach (Transform item in GetChildComponent<Transform>("HeadTrans"))
		{
			UIToolkits.FindComponent<UISprite>(item, "Selected").gameObject.SetActive(false);
		}
		// For example, "Head5" becomes "5".
		m_selectHead = UIButton.current.name.Replace("Head", string.Empty);
		UIToolkits.FindComponent<UISprite>(UIButton.current.transform, "Selected").gameObject.SetActive(true);
	}

	private void RefreshOKBtnState()
	{
		string value = this.m_nameTxt.value;
		// OK starts disabled; only the branch where every check passes turns it back on.
		this.m_okBt.isEnabled = false;
		// The checks run in order and the first failure sets the alert: blank text, then
		// RegexHelper.IsChineseCh, then a GetCount from 4 to 10 inclusive, then
		// FilterWord.IsIllegal returning true.
		if (value.IsNullOrWhiteSpace())
		{
			this.m_alert.text = Localization.Get("UINameInvalid");
		}
		else if (!RegexHelper.IsChineseCh(value))
		{
			this.m_alert.text = Localization.Get("UINameInvalid1");
		}
		else
		{
			int count = RegexHelper.GetCount(value);
			// With a count of 3 or 11 the name is rejected; with 4 or 10 it goes on to the word
			// filter.
			if (count < 4 || count > 10)
			{
				this.m_alert.text = Localization.Get("UINameInvalid2");
			}
			else if (!FilterWord.Instance.IsIllegal(value))
			{
				this.m_alert.text = Localization.Get("UINameInvalid5");
			}
			else
			{
				this.m_alert.text = Localization.Get("UINameInvalid3");
				this.m_okBt.isEnabled = true;
			}
		}
	}

	public void OnBack()
	{
		BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
	}

	public override void OnHide()
	{
		base.OnHide();
		this.m_callback = null;
	}

	public override void OnShow()
	{
		base.OnShow();
		if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
		{
			// Closes this popup and reopens it once login succeeds. The reopen passes an empty
			// title and a null callback, so any earlier callback is not kept.
			LoginState.Instance.ClosePopUpWindow(true);
			UIWindowManager.Singleton.GetUIWindow<UIConnectWaitting>().ShowConnecting(delegate
			{
				ShowChangeNameUI(string.Empty, null);
			});
			CloudLoginManager.Instance.RetryAutoLogin();
		}
	}

	public void RefreshHead()
	{
		this.m_socialHead.TryDisplayHead(CloudLoginManager.Instance.CurrentUser.HeadUrl);
		// The uploaded head is now the selection that OK keeps.
		this.m_selectHead = CloudLoginManager.Instance.CurrentUser.HeadUrl;
		// The upload reward is paid once: 0 means it has not been paid, and the delayed step
		// stores 1.
		if (DB.GetInt("UploadHeadGold") == 0)
		{
			HudManager.Instance.SetShowItem(true, false, false, false, false, false, false);
			// The HUD coin display is shown first, so after 0.3 seconds the 20 gold can fly from
			// the tab's badge and be credited.
			Timer.AddDelayFunc(0.3f, delegate
			{
				DB.SetInt("UploadHeadGold", 1);
				HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, this.m_gold.transform, 20);
				PaymentManager.GetInstance().AddCoins(20, true);
				this.m_gold.gameObject.SetActive(false);
				UIToolkits.FindComponent<UILabel>(this.m_tab2.transform, "TabText").text = "自定义头像";
			});
		}
	}

	/// <summary>
	/// 改变选项卡
	/// </summary>
	public void ChangeTab(int tabindex = 0)
	{
		// Every tab is reset to the "Tab2" sprite before the chosen one gets "Tab1", so only one
		// tab looks active.
		foreach (UIButton tab in this.m_tabs)
		{
			tab.pixelSnap = true;
			tab.normalSprite = "Tab2";
		}
		UIButton currentTab = null;
		// Any index other than 0 selects the second tab and shows the HeadTrans1 panel instead of
		// HeadTrans.
		if (tabindex == 0)
		{
			currentTab = this.m_tab1;
			this.GetChildComponent<Transform>("HeadTrans").gameObject.SetActive(true);
			this.GetChildComponent<Transform>("HeadTrans1").gameObject.SetActive(false);
		}
		else
		{
			currentTab = this.m_tab2;
			this.GetChildComponent<Transform>("HeadTrans").gameObject.SetActive(false);
			this.GetChildComponent<Transform>("HeadTrans1").gameObject.SetActive(true);
		}
		this.m_currentTap = currentTab;
		this.m_selectTabIndex = tabindex;
		this.m_currentTap.normalSprite = "Tab1";
	}

	public void ShowChangeNameUI(string title = "", Action callback = null)
	{
		this.m_callback = callback;
		// An empty head or "0" falls back to preset "1", so the "Head" + m_selectHead lookup below
		// finds a button.
		if (LocalUser.Current.LocalHead == string.Empty || LocalUser.Current.LocalHead == "0")
		{
			LocalUser.Current.LocalHead = "1";
		}
		this.m_selectHead = LocalUser.Current.LocalHead;
		this.m_nameTxt.value = LocalUser.Current.GetDisplayName();
		LoginState.Instance.PopUpSubWindow(this);
		// The validation message is replaced by the title two lines down, but the OK state it set
		// is kept.
		RefreshOKBtnState();
		this.m_socialHead.TryDisplayHead(CloudLoginManager.Instance.CurrentUser.HeadUrl);
		this.m_alert.text = title;
		// Under the "ysdk" SDK only the preset tab is offered, and the upload tab is hidden.
		if (GameEnviroment.Instance.GetSDKName() == "ysdk")
		{
			ChangeTab(0);
			this.m_tab2.gameObject.SetActive(false);
		}
		else if (CloudLoginManager.Instance.CurrentUser.HeadUrl.Contains("http") || DB.GetInt("UploadHeadGold") == 1)
		{
			// A head URL containing "http" or an already paid reward counts as uploaded, so the
			// second tab opens without the gold badge.
			UIToolkits.FindComponent<UILabel>(this.m_tab2.transform, "TabText").text = "自定义头像";
			this.m_gold.gameObject.SetActive(false);
			ChangeTab(1);
		}
		else
		{
			UIToolkits.FindComponent<UILabel>(this.m_tab2.transform, "TabText").text = "上传头像送20";
			this.m_gold.gameObject.SetActive(true);
			// Sets UIButton.current by hand so OnSelectedHead marks the saved preset as if it were
			// clicked; for example, head "3" marks Head3.
			UIButton.current = GetChildComponent<UIButton>("Head" + m_selectHead);
			OnSelectedHead();
			ChangeTab(0);
		}
	}

	public void ShowChangeNameUI(Action callback)
	{
		// Unlike the other overload, this one only stores the callback and pops the window up,
		// without seeding the name, head or tab.
		this.m_callback = callback;
		BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(this);
	}
}
