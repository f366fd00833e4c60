/*
 * A star rating popup. The player taps one of five stars, and OK then records the rating, stores
 * HasComment in DB and plays a short loading-then-complete sequence before closing. A five-star
 * rating also opens a confirm box whose OK button opens the store page. OnUpdate drives the
 * sequence from m_startTime, which the delayed callback set up by OK fills in.
 */
using System;
using System.Collections.Generic;
using GameAnalyticsSDK.Wrapper;
using UnityEngine;

public class UIComment : UIWindow
{
	private UISprite m_loading;
	private UISprite m_complete;
	private Transform m_starsTran;
	private List<UIButton> m_stars;
	/// <summary>
	/// A star index from 0 to 4, or -1 while no star is chosen.
	/// </summary>
	private int m_selectedStar = -1;
	private float m_startTime;
	private bool m_click;

	public override void OnCreate()
	{
		base.OnCreate();
		m_loading = GetChildComponent<UISprite>("Loading");
		m_complete = GetChildComponent<UISprite>("Complete");
		m_starsTran = GetChildComponent<Transform>("Comment");
		m_stars = new List<UIButton>();
		for (int i = 0; i < 5; i++)
		{
			m_stars.Add(GetChildComponent<UIButton>("Star" + (i + 1)));
			AddChildComponentMouseClick("Star" + (i + 1), OnStarClick);
		}
		AddChildComponentMouseClick("OKBtn", delegate
		{
			// OK is ignored until a star is chosen and once the closing sequence has started.
			if (this.m_selectedStar == -1)
			{
				return;
			}
			if (this.m_click)
			{
				return;
			}
			GetChildComponent<UIButton>("OKBtn").isEnabled = false;
			// Index 4 is the fifth star.
			if (this.m_selectedStar == 4)
			{
				UIMessageBox.ShowConfirm(Localization.Get("MsgRateUs"), false, delegate
				{
					BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
				}, delegate
				{
					GameEnviroment.Instance.OpenMarket();
				}, Localization.Get("RateUSNo"), Localization.Get("RateUSOK"), "UIMessageTitle");
			}
			if (GameEnviroment.Instance.EnableGA)
			{
				// The event name uses the 1-based star count; for example, index 2 logs "Rate
				// Stars3".
				GA_Wrapper.AddDesignEvent("Social:Rate Stars" + (m_selectedStar + 1), 1f);
			}
			GlobalVars.HasComment = 1;
			DB.SetInt("HasComment", GlobalVars.HasComment);
			// After 0.5 seconds the stars hide and the timed sequence starts.
			Timer.AddDelayFunc(0.5f, delegate
			{
				this.m_startTime = Timer.GetSysTimeSinceStartUp();
				this.m_click = true;
				this.m_starsTran.gameObject.SetActive(false);
			});
		});
		AddChildComponentMouseClick("CancelBtn", delegate
		{
			LoginState.Instance.ClosePopUpWindow(true);
		});
	}

	private void OnStarClick()
	{
		// Stars up to and including the clicked one light up; for example, Star3 gives index 2 and
		// lights indices 0 to 2.
		m_selectedStar = m_stars.IndexOf(UIButton.current);
		for (int i = 0; i < 5; i++)
		{
			if (i <= m_selectedStar)
			{
				m_stars[i].normalSprite = "Star2";
			}
			else
			{
				m_stars[i].normalSprite = "StarDark2";
			}
		}
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
		if (m_click)
		{
			// Under 1 second shows loading, 1 to 2 seconds shows complete, and between 2 and 3
			// seconds nothing changes. After 3 seconds the popup closes and m_startTime is set to
			// -1, so it closes only once.
			if (Timer.GetSysTimeSinceStartUp() - m_startTime < 1 && m_startTime > 0)
			{
				this.m_loading.gameObject.SetActive(true);
			}
			else if (Timer.GetSysTimeSinceStartUp() - m_startTime < 2 && m_startTime > 0)
			{
				this.m_loading.gameObject.SetActive(false);
				this.m_complete.gameObject.SetActive(true);
			}
			else if (Timer.GetSysTimeSinceStartUp() - m_startTime > 3 && m_startTime > 0)
			{
				BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
				m_startTime = -1;
			}
		}
	}

	public override void OnShow()
	{
		base.OnShow();
		if (GlobalVars.UseSFX)
		{
			AudioController.Play("BoardIn");
		}
		// Clearing m_click and the star choice on every show lets the popup be reused from a clean
		// state.
		m_click = false;
		this.m_loading.gameObject.SetActive(false);
		this.m_complete.gameObject.SetActive(false);
		this.m_starsTran.gameObject.SetActive(true);
		for (int i = 0; i < 5; i++)
		{
			m_stars[i].isEnabled = true;
		}
		m_selectedStar = -1;
		GetChildComponent<UIButton>("OKBtn").isEnabled = true;
	}
}
