/*
 * Loading overlay driven by static calls. ShowLoading and ShowLoadingWaitServer show it, set
 * GlobalVars.IsLoading, arm an optional timeout and pick which tip to show. HideLoading hides the
 * overlay and clears IsLoading once the hiding ends. Each frame, OnUpdate polls the wait condition
 * set by ShowLoadingWaitServer and checks the timeout, running the stored callback at most once on
 * failure or timeout.
 */
using UnityEngine;
using System;

public class UILoading : UIWindow {
	/// <summary>
	/// Returned by the wait condition: Waiting keeps the overlay up, Suc hides it, and Failed hides
	/// it and runs the timeout callback.
	/// </summary>
	public enum LoadingResult { Waiting = 0, Suc = 1, Failed = 2 }
	/// <summary>
	/// Absolute time, on Timer.GetSysTimeSinceStartUp, at which the wait times out; a value of 0.1
	/// or less means no timeout.
	/// </summary>
	public float m_timeOutTime;
	public Action m_timeOutCallBack;
	public Transform m_helpLoading;
    public Func<LoadingResult> m_loadingCondition;
	
	#region APIs
	
	public static void ShowLoading(Action finishEffectFunc = null, float timeOutTime = 0f, Action callback = null)
	{
		GlobalVars.IsLoading = true;
		UIWindowManager.Singleton.GetUIWindow<UILoading>().ShowWindow(finishEffectFunc);
        // A timeout of 0.1 or less arms nothing; a timeout of 5 given at time 12.0 sets the
        // deadline to 17.0.
        if(timeOutTime > 0.1f)
		{
			UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutTime = Timer.GetSysTimeSinceStartUp() + timeOutTime;
			UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutCallBack = callback;
			// With a timeout, a text tip shows unless RankManager has cached data.
			if(!RankManager.Singleton.IsCachedDataAvailable())
			{
				UIWindowManager.Singleton.GetUIWindow<UILoading>().RandChallengeTip();
				UIWindowManager.Singleton.GetUIWindow<UILoading>().ShowTips();
			}
			else
			{
				UIWindowManager.Singleton.GetUIWindow<UILoading>().HideTips();
			}
		
		}
		else
		{
			UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutTime = 0f;
			// Without a timeout, a help picture shows only while the map or the game logic is
			// missing.
			if(MapController.Instance == null || GameLogic.Singleton == null)
			{
				UIWindowManager.Singleton.GetUIWindow<UILoading>().RandSingleTip();
				UIWindowManager.Singleton.GetUIWindow<UILoading>().ShowTips();
			}			
			else
			{
				UIWindowManager.Singleton.GetUIWindow<UILoading>().HideTips();
			}
		}
			

	}
	
	public void HideTips()
	{	
	}
	
	public void ShowTips()
	{
		m_helpLoading.gameObject.SetActive(true);	
	}
    /// <summary>
    /// 显示加载界面。等待服务器返回请求，可以有个超时的处理
    /// </summary>
    public static void ShowLoadingWaitServer(Func<LoadingResult>condition,float timeOutTime, Action loadingFunc, Action timeOutFunc)
    {
        GlobalVars.IsLoading = true;
        UIWindowManager.Singleton.GetUIWindow<UILoading>().ShowWindow(loadingFunc);
        // OnUpdate polls this every frame while the window shows.
        UIWindowManager.Singleton.GetUIWindow<UILoading>().m_loadingCondition = condition;
        if (timeOutTime > 0.1f)
        {
            UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutTime = Timer.GetSysTimeSinceStartUp() + timeOutTime;
            UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutCallBack = timeOutFunc;
            if (!RankManager.Singleton.IsCachedDataAvailable())
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().RandChallengeTip();
                UIWindowManager.Singleton.GetUIWindow<UILoading>().ShowTips();
            }
            else
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().HideTips();
            }

        }
        else
        {
            UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutTime = 0f;
            // timeOutFunc is kept even when there is no timeout, so a Failed result from the
            // condition still runs it.
            UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutCallBack = timeOutFunc;
            if (MapController.Instance == null || GameLogic.Singleton == null)
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().RandSingleTip();
                UIWindowManager.Singleton.GetUIWindow<UILoading>().ShowTips();
            }
            else
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().HideTips();
            }
        }
    }
    

	
	public static void HideLoading(Action finishEffectFunc = null)
	{
		UIWindowManager.Singleton.GetUIWindow<UILoading>().HideWindow(delegate() 
		{
			// IsLoading stays true until the hide finishes, and only then does the caller's
			// callback run.
			GlobalVars.IsLoading = false;			
            if(finishEffectFunc != null)
			{
                finishEffectFunc();				
			}	
		});
		// Disarmed at once so that OnUpdate cannot fire the timeout during the hide.
		UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutTime = 0f;
		GlobalVars.Ads.HideNativeAD();
	}
	
	#endregion
	
	public override void OnCreate ()
	{
		base.OnCreate ();
		m_helpLoading = GetChildComponent<Transform>("LoadingHelp");
	}
	
	public void RandSingleTip()
	{
		Transform tipText = GetChildComponent<Transform>("TipText");
		m_helpLoading.gameObject.SetActive(true);
		tipText.gameObject.SetActive(false);
		// Random.Range with ints excludes the max, giving 1..5, one value per Help1..Help5 child;
		// only the picked child stays active.
		int i = UnityEngine.Random.Range(1,6);
		for(int j = 1;j<= 5;j++)
		{
			Transform child = GetChildComponent<Transform>("Help" + j);
			if(j == i)
			{
				child.gameObject.SetActive(true);
			}
			else
			{
				child.gameObject.SetActive(false);
			}
		}
	}

    public void RandChallengeTip()
    {       
        UILabel tipText = GetChildComponent<UILabel>("TipText");
        if(tipText != null)
        {
            // Range(1, 12) picks a key from LoadingTip1 to LoadingTip11.
            tipText.text = Localization.Get("TipsTxt") + Localization.Get("LoadingTip" + UnityEngine.Random.Range(1, 12));
            tipText.gameObject.SetActive(true);
        }

		m_helpLoading.gameObject.SetActive(true);
		for(int j = 1;j<= 5;j++)
		{
            Transform child = GetChildComponent<Transform>("Help" + j);
            child.gameObject.SetActive(false);
		}
    }

	public override void OnUpdate ()
	{
		base.OnUpdate ();
        if (uiWindowState == UIWindowStateEnum.Show && m_loadingCondition != null)
        {
            LoadingResult result = m_loadingCondition();
            if (result == LoadingResult.Suc)
            {
                HideLoading();
                // Cleared after success or failure so that it is not polled again.
                m_loadingCondition = null;
            }
            else if (result == LoadingResult.Failed)
            {
                HideLoading();
                m_loadingCondition = null;
                if (m_timeOutCallBack != null)
                {
                    m_timeOutCallBack();
                    // Callbacks are cleared after they run, so each runs at most once.
                    m_timeOutCallBack = null;
                }
            }
        }
		// On timeout, this closes the popup, hides the overlay, shows the ServerTimeOut message
		// and then runs the callback.
		if(m_timeOutTime > 0.1f && Timer.GetSysTimeSinceStartUp() > m_timeOutTime)
		{
		    LoginState.Instance.ClosePopUpWindow(true, false);
			HideLoading();
			UIMessageBox.Show(Localization.Get("ServerTimeOut"),true);
			m_timeOutTime = 0f;
            if (m_timeOutCallBack != null)
            {
                m_timeOutCallBack();
                m_timeOutCallBack = null;
            }
		}
	}
	
	public override void OnHide ()
	{
		base.OnHide ();
	}
}
