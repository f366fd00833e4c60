/*
 * A top-anchored network indicator with four TweenPosition children for connecting, syncing,
 * connected and failed. While visible, it follows CloudLoginManager login changes. m_displayTime
 * records when a final state appeared, and OnUpdate hides the window once more than 2 seconds have
 * passed from it. A zero value keeps the window open, so after a failed login the reconnect button
 * stays until it is pressed.
 */
using UnityEngine;

public class UICloudConnect : UIWindow
{
	private TweenPosition m_connecting;
	private TweenPosition m_sync;
	private TweenPosition m_connected;
	private TweenPosition m_connectFailedBtn;
	private bool m_hasBeenSucceed;
	/// <summary>
	/// Start of the auto-hide countdown, taken from Timer.GetSysTimeSinceStartUp; 0 turns the
	/// countdown off.
	/// </summary>
	private float m_displayTime;

	public override UIWindowManager.Anchor GetDefaultAnchor()
	{
		return UIWindowManager.Anchor.Top;
	}

	public override void OnCreate()
	{
		base.OnCreate();
		CloudLoginManager.Instance.OnLoginStateChange += Instance_OnLoginStateChange;
		this.m_connecting = GetChildComponent<TweenPosition>("Connecting");
		this.m_sync = GetChildComponent<TweenPosition>("Syncing");
		this.m_connected = GetChildComponent<TweenPosition>("Connected");
		this.m_connectFailedBtn = GetChildComponent<TweenPosition>("ConnectFailedBtn");
		AddChildComponentMouseClick("ConnectFailedBtn", OnReconnectBtn);
	}

	private void Instance_OnLoginStateChange(KiiLoginState state)
	{
		if (!Visible)
			return;
		if (state == KiiLoginState.LoginSuccess)
		{
			m_connecting.PlayReverse();
			m_connected.gameObject.SetActive(true);
			m_connected.PlayForward();
			m_displayTime = Timer.GetSysTimeSinceStartUp();
		}
		if (state == KiiLoginState.LoginFailed)
		{
			// The failed button only slides in if the connecting indicator was showing.
			if (m_connecting.gameObject.activeSelf)
			{
				m_connecting.PlayReverse();
				m_connectFailedBtn.gameObject.SetActive(true);
				m_connectFailedBtn.PlayForward();
			}
			m_displayTime = 0;
		}
	}

	private void OnReconnectBtn()
	{
		ShowWifiState();
		CloudLoginManager.Instance.RetryAutoLogin();
	}

	public override void OnShow()
	{
		base.OnShow();
		// All four states start hidden; each Show method turns on the one it needs.
		m_connecting.gameObject.SetActive(false);
		m_sync.gameObject.SetActive(false);
		m_connected.gameObject.SetActive(false);
		m_connectFailedBtn.gameObject.SetActive(false);
	}

	public void ShowWifiState()
	{
		if (m_hasBeenSucceed)
			return;
		ShowWindow();
		m_displayTime = 0;
		m_connecting.gameObject.SetActive(true);
		m_connecting.enabled = true;
		m_connecting.PlayForward();
		m_sync.gameObject.SetActive(false);
		m_connected.gameObject.SetActive(false);
		m_connectFailedBtn.gameObject.SetActive(false);
	}

	public void ShowSyncData()
	{
		ShowWindow();
		m_displayTime = 0;
		m_connecting.gameObject.SetActive(false);
		m_sync.gameObject.SetActive(true);
		// The sprite is reset to the save graphic because SyncFailed may have swapped it.
		m_sync.GetComponent<UISprite>().spriteName = "pic-netindicater-save";
		m_sync.enabled = true;
		m_sync.PlayForward();
		m_connected.gameObject.SetActive(false);
		m_connectFailedBtn.gameObject.SetActive(false);
	}

	public void SyncFailed()
	{
		m_sync.GetComponent<UISprite>().spriteName = "pic-netindicater-savefailed";
		m_displayTime = Timer.GetSysTimeSinceStartUp();
	}

	public void SyncEnd()
	{
		m_displayTime = Timer.GetSysTimeSinceStartUp();
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
		// For example, SyncEnd at time 10.0 hides the window on the first update after 12.0.
		if (m_displayTime > 0 && Timer.GetSysTimeSinceStartUp() - m_displayTime > 2)
		{
			HideWindow(true);
		}
	}
}
