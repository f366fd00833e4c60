/*
 * The intro comic window plays a Spine animation once, and its skip button finishes it. When the
 * animation completes, the label changes and the skip collider grows to 2048 so a tap almost
 * anywhere finishes. Finish records the starter step, starts the map music, and behind a loading
 * screen closes and destroys this window. It then makes sure the map exists and starts a coroutine
 * that waits for the config download before entering the map.
 */
using System.Collections;
using GameAnalyticsSDK.Wrapper;
using TDGAPlugin;
using UnityEngine;

public class UIComic : UIWindow
{
	private UILabel m_skipLbl;

	private BoxCollider m_box;

	private SkeletonAnimation m_firstInAnim;

	public override void OnCreate()
	{
		base.OnCreate();
		this.m_firstInAnim = GetChildComponent<SkeletonAnimation>("FirstInAnim");
		this.m_skipLbl = GetChildComponent<UILabel>("SkipLabel");
		this.m_box = GetChildComponent<BoxCollider>("BtSkip");
		AddChildComponentMouseClick("BtSkip", Finish);
	}

	private void Finish()
	{
		GlobalVars.InvokeStarterStep(StarterStep.FinishComic);
		if (GlobalVars.UseMusic)
		{
			AudioController.PlayMusic("MapMusic");
		}
		UILoading.ShowLoading(delegate
		{
			BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
			UIWindowManager.Singleton.DestroyWindow(this, false);
			if (MapController.Instance == null)
			{
				Match3Application.Singleton.EnterLoading();
			}
			Initor.CheckMapInit();
			MapController.Instance.StartMapFtue();
			// The coroutine runs on BaseApplication.BaseSingleton rather than on this window,
			// which was passed to DestroyWindow a few lines above.
			BaseApplication.BaseSingleton.StartCoroutine(WaitConfigLoading("a", "b"));
		});
	}

	private IEnumerator WaitConfigLoading(string id, string url)
	{
		// Polls every 0.5 seconds for at most 5 seconds, about ten checks. On timeout it logs
		// analytics and forces DownloadConfigFinished to true so map entry still goes ahead.
		float waitDownloadConfigStartTime = Time.realtimeSinceStartup;
		while (!GlobalVars.DownloadConfigFinished)
		{
			if (Time.realtimeSinceStartup - waitDownloadConfigStartTime > 5f)
			{
				if (GameEnviroment.Instance.EnableGA)
				{
					GA_Wrapper.AddDesignEvent("LoginTrack:Wait download config timeout");
				}
				if (GameEnviroment.Instance.EnableGA)
				{
					GA_Wrapper.AddDesignEvent("Downloading Config Not Finished");
				}
				
				if(GameEnviroment.Instance.EnableTD)
				{
					TDGAMission.OnBegin("下載配置文件超時");
					TDGAMission.OnCompleted("下載配置文件超時");
				}

				Debug.Log("Waiting DownloadConfig TimeOut!");
				GlobalVars.DownloadConfigFinished = true;
				break;
			}
			Debug.Log("************** wait configdownloading");
			yield return new WaitForSeconds(0.5f);
		}
		GlobalVars.CurAppFlow = TAppFlow.Map;
		GlobalVars.EnterToMapStep1();
		// The window is hidden between the two map entry steps.
		HideWindow(true);
		GlobalVars.EnterToMapStep2();
		// After 0.3 seconds the loading screen hides, with StartMapFtue passed as its completion
		// callback.
		Timer.AddDelayFunc(0.3f, delegate
		{
			UILoading.HideLoading(MapController.Instance.StartMapFtue);
		});
	}

	private void State_Complete(Spine.AnimationState state, int trackIndex, int loopCount)
	{
		if (!Visible)
		{
			return;
		}
		this.m_skipLbl.text = Localization.Get("UIComicComplete");
		// OnShow puts the collider back to 200 for the next showing.
		this.m_box.size = new Vector3(2048f, 2048f);
	}

	public override void OnShow()
	{
		base.OnShow();
		this.m_skipLbl.text = Localization.Get("UISkip");
		this.m_box.size = new Vector3(200f, 200f);
		this.m_firstInAnim.state.Complete += State_Complete;
		PlayFirstInAnim();
	}

	public void PlayFirstInAnim()
	{
		m_firstInAnim.enabled = true;
		this.m_firstInAnim.Skeleton.SetSkin("default");
		this.m_firstInAnim.Skeleton.SetToSetupPose();
		// The track is cleared and the skeleton reset so a replay starts from the first frame.
		// Because the animation does not loop, Complete fires.
		this.m_firstInAnim.state.ClearTrack(0);
		this.m_firstInAnim.state.SetAnimation(0, "animation", false);
		this.m_firstInAnim.Update();
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
	}
}
