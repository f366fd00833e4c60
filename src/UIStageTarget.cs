/*
 * Plays a banner on the game camera whose board is chosen by Mode, which is set before the window
 * is shown. In StageTarget mode, OnShow shows the stage's collect targets and OnShowEffectPlayOver
 * stamps a start time. One second later, OnUpdate flies the targets to the matching slots of the
 * game head window; hiding earlier starts the flight at once. The last flight hides this window
 * and hands GameLogic its end callback.
 */
using UnityEngine;

public class UIStageTarget:UIWindow {
	public enum TargetMode
	{
		StageTarget,
		AutoResort,
		GameFailed,
		SugarCrush
	}
	
	public UIStageTarget.TargetMode Mode;

	public override UIWindow.WindowCamera GetDefaultCamera ()
	{
		return UIWindow.WindowCamera.GameCamera;
	}

	public override void OnCreate ()
	{
		base.OnCreate ();
		m_gameFailedBoard = UIToolkits.FindComponent<Transform> (mUIObject.transform, "FailedBoard");
		m_autoResortBoard = UIToolkits.FindComponent<Transform> (mUIObject.transform, "AutoResortBoard");
		m_sugarCrushBoard = UIToolkits.FindComponent<Transform> (mUIObject.transform, "SugarCrushBoard");
		m_collectTargetBoard = UIToolkits.FindComponent<Transform> (mUIObject.transform, "TargetBoard");
		m_collectTrans = UIToolkits.FindComponent<Transform> (mUIObject.transform, "CollectTrans");
		for (int i = 0; i < 4; i ++) {
			m_collectTargets [i] = GetChildComponent<Transform> ("Collect" + i);
			m_collectTargets [i].gameObject.SetActive (false);
		}

		// 适配摄像机
		GetChildComponent<UIAnchor> ("Center").uiCamera = this.CurCamera;
	}

	public override void OnShowEffectPlayOver ()
	{
		base.OnShowEffectPlayOver ();
		m_startFlyTime = Timer.GetSysTimeSinceStartUp();
	}

	private void FlyCollectTarget ()
	{
		// The reset comes first, so OnUpdate and OnHide, which both need a positive start time,
		// start the flight only once.
		m_startFlyTime = -1;
		Camera gameCamera = UIWindowManager.Singleton.GetUIWindow<UIGameHead> ().CurCamera;
		// 一个闪烁缩小的效果
		for (int i = 0; i < m_collectCount; i++) {
			int tmpIndex = i;
			// Targets blink 0.15 s apart; with three targets they blink at 0, 0.15 and 0.3 s, and
			// the flight starts at 3 × 0.3 = 0.9 s.
			Timer.AddDelayFunc (i * 0.15f, delegate() {
				Animation anim = m_collectTargets [tmpIndex].GetComponent<Animation> ();	
				anim.enabled = true;
				anim.Play ();
			});
		}

		Timer.AddDelayFunc (m_collectCount * 0.3f, delegate() {
			// This works on the first m_collectCount slots. Normal mode aims at UIGameHead's
			// targets and other flows at UIGameChallengeHead's, both in screen space of the head
			// window's camera.
			for (int i = 0; i < m_collectCount; i++) {
				Vector3 pos = UIToolkits.GetUIObjectScreenPos(m_collectTargets[i], this.CurCamera);
				Vector3 targetPos = Vector3.zero;
				if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal) {
					targetPos = UIToolkits.GetUIObjectScreenPos (UIWindowManager.Singleton.GetUIWindow<UIGameHead> ().m_collectTargets [i], gameCamera);
				} else {
					targetPos = UIToolkits.GetUIObjectScreenPos (UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead> ().m_collectTargets [i], gameCamera);
				}

				UISprite sprite = m_collectTargets [i].GetComponent<UISprite> ();
				// The real target is hidden and a sprite copy flies in its place, shrinking from
				// scale 1 to 0.73.
				m_collectTargets [i].gameObject.SetActive (false);

				Vector2 srcScale = new Vector2 (1, 1);
				Vector2 targetScale = new Vector2 (0.73f, 0.73f);

				// Only the last flight carries GameLogic's end callback and hides this window;
				// with zero targets nothing flies and neither happens.
				if (i == m_collectCount - 1) {
					// 最后一个做回调
					HideWindow (true);
					FlyEffectManager.Singleton.AddFlyEffectWithScale (FlyEffectCase.UISingleSpriteOnUI,
					                                                  sprite.spriteName,
					                                                  pos, targetPos,
					                                                  srcScale, targetScale,
					                                                  1.0f, 1.0f, 1.5f, 0, GameLogic.Singleton.OnCollectTargetPlayEnd);
				} else {
					FlyEffectManager.Singleton.AddFlyEffectWithScale (FlyEffectCase.UISingleSpriteOnUI,
					                                                  sprite.spriteName,
					                                                  pos, targetPos,
					                                                  srcScale, targetScale,
					                                                  1.0f, 1.0f, 1.5f, 0, null);
				}
			}
		});
	}

	public override void OnUpdate ()
	{
		base.OnUpdate ();
		// A start time of -1 means no flight is pending; once a second has passed since the show
		// effect ended, the flight starts.
		if (Mode == UIStageTarget.TargetMode.StageTarget && m_startFlyTime > 0 && Timer.GetSysTimeSinceStartUp() - m_startFlyTime >= 1f) {
			FlyCollectTarget ();
		}
	}

	public override void OnHide ()
	{
		base.OnHide ();
		// If the window is hidden within that first second, the flight starts at once so the
		// callback still reaches GameLogic.
		if (Mode == UIStageTarget.TargetMode.StageTarget && m_startFlyTime > 0 && Timer.GetSysTimeSinceStartUp() - m_startFlyTime < 1f) {
			FlyCollectTarget ();
		}
	}

	public override void OnShow ()
	{
		base.OnShow ();
		// Count and timer are reset on each show so a previous StageTarget run cannot carry over.
		m_collectCount = 0;
		m_startFlyTime = -1;
		
		m_gameFailedBoard.gameObject.SetActive (false);
		m_autoResortBoard.gameObject.SetActive (false);
		m_sugarCrushBoard.gameObject.SetActive (false);
		m_collectTargetBoard.gameObject.SetActive (false);

		if (Mode == UIStageTarget.TargetMode.GameFailed) {
			m_gameFailedBoard.gameObject.SetActive(true);
		} else if (Mode == UIStageTarget.TargetMode.AutoResort){
			m_autoResortBoard.gameObject.SetActive(true);
		} else if (Mode == UIStageTarget.TargetMode.SugarCrush){
			m_sugarCrushBoard.gameObject.SetActive(true);
		} else if (Mode == UIStageTarget.TargetMode.StageTarget) {
			m_collectTargetBoard.gameObject.SetActive(true);
			// 设置目标图标
	        for (int i = 0; i < 4; i ++) {
	        	m_collectTargets[i].localScale = Vector3.one;
	        	UISprite sprite = m_collectTargets[i].GetComponent<UISprite>();
	        	sprite.gameObject.SetActive(true);
	        	sprite.spriteName = CapBlock.CollectColorToIcon (GlobalVars.CurStageData.CollectColors [i]);
		        // Targets with a zero count are hidden; m_collectCount counts the shown ones.
		        if (GlobalVars.CurStageData.CollectCount [i] > 0) {
		        	m_collectCount++;
		        } else {
		        	sprite.gameObject.SetActive(false);
		        }
	        }
			// The row is centered by target count as in the stage popup, with larger offsets: 4
			// gives 0, 3 gives 58, 2 gives 108 and 1 gives 160.
			if (m_collectCount == 4) {
				// 调整位置
				m_collectTrans.LocalPositionX(0);
			} else if (m_collectCount == 3) {
				// 调整位置
				m_collectTrans.LocalPositionX(58);
			} else if (m_collectCount == 2) {
				// 调整位置
				m_collectTrans.LocalPositionX(108);
			} else if (m_collectCount == 1) {
				// 调整位置
				m_collectTrans.LocalPositionX (160);
			}
		}
	}

	private Transform m_gameFailedBoard;
	private Transform m_autoResortBoard;
	private Transform m_sugarCrushBoard;
	private Transform m_collectTargetBoard;
	private Transform m_collectTrans;

	private int m_collectCount = 0;
	private Transform[] m_collectTargets = new Transform[4];
	private float m_startFlyTime;
}
