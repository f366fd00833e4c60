/*
 * A waiting popup for login. ShowConnecting stores a callback and shows a loading state. On login
 * success while visible, it runs the callback, clears it and hides. Hiding, including through the
 * close button, drops the callback.
 */
using System;

public class UIConnectWaitting : UIWindow
{
	private Action m_callback;

	public override void OnCreate()
	{
		base.OnCreate();
		CloudLoginManager.Instance.OnLoginStateChange += Instance_OnLoginStateChange;
		AddChildComponentMouseClick("CloseBtn", delegate
		{
			HideWindow(true);
		});
	}

	private void Instance_OnLoginStateChange(KiiLoginState state)
	{
		if (!Visible)
		{
			return;
		}
		if (state == KiiLoginState.LoginSuccess)
		{
			WindowHelper.LoadingData(this, false);
			if (m_callback != null)
			{
				m_callback();
			}
			m_callback = null;
			HideWindow(true);
		}
	}

	public void ShowConnecting(Action callback)
	{
		this.m_callback = callback;
		ShowWindow();
		WindowHelper.LoadingData(this, true);
	}

	public override void OnHide()
	{
		base.OnHide();
		this.m_callback = null;
	}
}
