/*
 * Runs the in-game top bar: the moves counter, a score that climbs toward its target and fills a
 * juice bar with a moving head, three star markers, up to four collect targets and a Spine
 * character. Reset prepares all of these for each stage from GlobalVars.CurStageData, and OnShow
 * subscribes State_Complete to chain the character's animations. During play, OnChangeProgress
 * raises m_targetScore and OnUpdate moves m_currentScore toward it each frame. OnUpdate also
 * places the juice head from m_progressPos and launches a fly-in effect whenever a star threshold
 * is crossed. OnChangeStep drives the moves display and hurry effects, and RefreshTarget compares
 * the stage's collect goals with m_collectCountToShow, which other code fills in.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class UIGameHead : UIWindow
{
	/// <summary>
	/// Amount collected so far for each of the four collect slots; RefreshTarget shows the goal
	/// minus this value.
	/// </summary>
	public int[] m_collectCountToShow = new int[4];

	private NumberDrawer m_moveStep;
	private NumberDrawer m_score;
	private Transform m_scoreBoards;
	private UISprite m_scoreProgress;
	private UILabel m_stageLabel;
	private TweenAlpha m_itemMask;
	private UIButton m_debugBtn;
	private SkeletonAnimation m_eldadexAnim;

	/// <summary>
	/// The three star markers on the juice bar. Reset places them by their share of the top star
	/// score, and OnUpdate swaps their sprite when they are earned.
	/// </summary>
	private UISprite[] m_starsSprites = new UISprite[3];

	private Animation m_stepChangeAnim;
	private Animation m_juiceHeadAnim;
	private GameObject m_hurryStepParticle;

	//当前的分数
	private int m_currentScore = 0;
	//目标分数
	private int m_targetScore = 0;

	/// <summary>
	/// The four collect slots, Collect0 to Collect3. Reset lays out the first N slots by how many
	/// goals are positive.
	/// </summary>
	public UnityEngine.Transform[] m_collectTargets = new UnityEngine.Transform[4];
	/// <summary>
	/// One fly-in effect per star. Slot 0 is found in the scene and slots 1 and 2 are clones of it,
	/// so two stars crossed in the same frame can animate at once.
	/// </summary>
	public TweenPosition[] m_getStarEffect = new TweenPosition[3];
    public TweenScale[] m_CollectScale = new TweenScale[4];

	private Transform m_collectTrans;
	/// <summary>
	/// Waypoints of the juice head along the bar. x is the horizontal offset, y the height,
	/// ascending from -250 to 0, and z the head's x scale at that height.
	/// </summary>
	private List<Vector3> m_progressPos = new List<Vector3>();

	private UISprite m_bg;
	/// <summary>
	/// Drives the random choice between idle animations in State_Complete.
	/// </summary>
	private System.Random m_seed = new System.Random();

	public enum EldaDexState
	{
		In,
		Idle1,
		Idle2,
		Failed,
		Victory,
		Victory1,
		LianXuXiaoChu,
		LianXuXiaoChu1,
		Boring
	}

	public override WindowCamera GetDefaultCamera()
	{
		return WindowCamera.GameCamera;
	}

	public override UIWindowManager.Anchor GetDefaultAnchor()
	{
		return UIWindowManager.Anchor.Top;
	}

	public void PlayCollectAnim(int collectIndex)
	{
	}

	public override void		OnCreate ()
	{
		base.		OnCreate ();

		AddChildComponentMouseClick( "EditorBtn", OnEditStageClicked );

		m_eldadexAnim = GetChildComponent<SkeletonAnimation>("EldaDexAnim");

		m_hurryStepParticle = UIToolkits.FindChild(mUIObject.transform, "Effect_HurryStep").gameObject;
		m_hurryStepParticle.SetActive(false);
		m_scoreProgress = GetChildComponent<UISprite>("JuiceProgress");
		m_juiceHead = GetChildComponent<Transform>("JuiceHead");
		m_juiceBg = GetChildComponent<Transform>("JuiceBg");
		m_juiceHeadAnim = GetChildComponent<Animation>("JuiceHead");

		m_moveStep = GetChildComponent<NumberDrawer>("MoveStep");
		m_stepChangeAnim = m_moveStep.GetComponent<Animation>();
		m_scoreBoards = GetChildComponent<Transform>("ScoreTrans");
		m_stageLabel = GetChildComponent<UILabel>("StageLabel");
		m_itemMask = GetChildComponent<TweenAlpha>("ItemMask");

		m_score = GetChildComponent<NumberDrawer> ("Score");

		

		// The template is found with GameObject.Find anywhere in the scene, not under this window.
		m_getStarEffect[0] = GameObject.Find("GetStarEffect").GetComponent<TweenPosition>();
		m_getStarEffect[0].gameObject.SetActive(false);
		for (int i = 1; i < 3; i++)
		{
			// Clones are reparented and given the template's local position and scale, so they
			// start from the same place as the template.
			GameObject goClone = Instantiate(m_getStarEffect[0].gameObject);
			m_getStarEffect[i] = goClone.GetComponent<TweenPosition>();
			m_getStarEffect[i].gameObject.SetActive(false);
			m_getStarEffect[i].transform.parent = m_getStarEffect[0].transform.parent;
			m_getStarEffect[i].transform.localPosition = m_getStarEffect[0].transform.localPosition;
			m_getStarEffect[i].transform.localScale = m_getStarEffect[0].transform.localScale;
		}

		// Only indices 0 to 2 fill star sprites, named Star1 to Star3.
		for (int i = 0; i < 4; i++)
		{
			if (i < 3)
			{
				m_starsSprites[i] = GetChildComponent<UISprite>("Star" + (i + 1));
			}
		}

		m_collectTrans = UIToolkits.FindChild(mUIObject.transform, "CollectTrans");
		for (int i = 0; i < 4; i++)
		{
			m_collectTargets[i] = GetChildComponent<Transform>("Collect" + i);
			m_CollectScale[i] = GetChildComponent<TweenScale>("Collect" + i);
		}

		m_bg = GetChildComponent<UISprite>("BG");
		m_debugBtn = GetChildComponent<UIButton>("EditorBtn");
		
		m_eldadexAnim.gameObject.SetActive(false);
		GetChildComponent<UIAnchor>("TopLeft").uiCamera = CurCamera;

		m_progressPos.Add(new Vector3(-4.75f, -250, 0.8f));
		m_progressPos.Add(new Vector3(-3.18f, -242, 0.95f));
		m_progressPos.Add(new Vector3(-3.18f, -235, 1f));
		m_progressPos.Add(new Vector3(-3.18f, -225, 0.9f));
		m_progressPos.Add(new Vector3(-4.3f, -217, 0.92f));
		m_progressPos.Add(new Vector3(-4.3f, -208, 0.85f));
		m_progressPos.Add(new Vector3(-4.3f, -200, 0.8f));
		m_progressPos.Add(new Vector3(-6.7f, -195, 0.7f));
		m_progressPos.Add(new Vector3(-10.19f, -185, 0.5f));
		m_progressPos.Add(new Vector3(-12.7f, -173, 0.4f));
		m_progressPos.Add(new Vector3(-12.7f, -160, 0.4f));
		m_progressPos.Add(new Vector3(-12.7f, -155, 0.4f));
		m_progressPos.Add(new Vector3(-12.7f, -150, 0.4f));
		m_progressPos.Add(new Vector3(-12.7f, -145, 0.4f));
		m_progressPos.Add(new Vector3(-12.7f, -140, 0.4f));
		m_progressPos.Add(new Vector3(-12.7f, -130, 0.4f));
		m_progressPos.Add(new Vector3(-12.7f, -120, 0.4f));
		m_progressPos.Add(new Vector3(-12.7f, -110, 0.4f));
		m_progressPos.Add(new Vector3(-12.7f, -100, 0.4f));
		m_progressPos.Add(new Vector3(-12.7f, -90, 0.4f));
		m_progressPos.Add(new Vector3(-12.7f, -80, 0.4f));
		m_progressPos.Add(new Vector3(-12.7f, -65, 0.45f));
		m_progressPos.Add(new Vector3(-11.3f, -55, 0.5f));
		m_progressPos.Add(new Vector3(-11.3f, -48, 0.55f));
		m_progressPos.Add(new Vector3(-9.3f, -40, 0.7f));
		m_progressPos.Add(new Vector3(-7.9f, -30, 0.85f));
		m_progressPos.Add(new Vector3(-7, -20, 0.95f));
		m_progressPos.Add(new Vector3(-4.86f, -10, 1.05f));
		m_progressPos.Add(new Vector3(-4.86f, 0, 1f));
	}

	public void SetScale(float scale)
	{
		GetChildComponent<Transform>("Body").localScale = new Vector3(scale, scale, scale);
	}

	public void ShowItemMask()
	{
		// Clears any pending hide callback from an earlier HideItemMask, so finishing this fade-in
		// does not deactivate the mask.
		m_itemMask.onFinished.Clear();
		m_itemMask.direction = AnimationOrTween.Direction.Forward;
		m_itemMask.ResetToBeginning();
		m_itemMask.gameObject.SetActive(true);
		m_itemMask.PlayForward();
	}

	public void HideItemMask()
	{
		m_itemMask.PlayReverse();

		// The callback is set after the reverse play starts and replaces any earlier ones; the
		// mask object turns off when the fade-out ends.
		EventDelegate.Set(m_itemMask.onFinished, new EventDelegate.Callback(()=> { m_itemMask.gameObject.SetActive(false); }));
	}

	public override void OnShow ()
	{
		GetChildComponent<UIAnchor>("TopLeft").enabled = true;
		base.OnShow ();

		// Shows the stage's step limit from the playing data when the window opens.
		OnChangeStep(GameLogic.Singleton.PlayingStageData.StepLimit);

		// Removing before adding keeps one subscription even when the window is shown many times.
		m_eldadexAnim.state.Complete -= State_Complete;
		m_eldadexAnim.state.Complete += State_Complete;
	}

	/// <summary>
	/// The Spine animation name is the enum name in lower case, for example LianXuXiaoChu becomes
	/// "lianxuxiaochu", which State_Complete then matches. Track 0 is cleared and the pose reset so
	/// the new animation starts clean, and Update applies it in the same frame.
	/// </summary>
	public void PlayEldaDexAnim(EldaDexState state, bool loop = false)
	{
		m_eldadexAnim.gameObject.SetActive(true);
		m_eldadexAnim.Skeleton.SetSkin("default");
		m_eldadexAnim.Skeleton.SetToSetupPose();
		m_eldadexAnim.state.ClearTrack(0);
		m_eldadexAnim.state.SetAnimation(0, state.ToString().ToLower(), loop);
		m_eldadexAnim.Update();
	}

	public override void OnHide ()
	{
		base.OnHide ();

		m_eldadexAnim.gameObject.SetActive(false);
	}

	/// <summary>
	/// Picks the next animation when one on track 0 completes. "in" leads to a looping idle1. The
	/// idles and "boring" pick at random: idle2 up to 0.45, idle1 below 0.95, and otherwise
	/// "boring", except right after "boring" when idle1 plays instead. The lianxuxiaochu pair
	/// alternates while the stage is finished and falls back to idle1 otherwise, and victory goes
	/// on to lianxuxiaochu. Any other name gets no follow-up here.
	/// </summary>
	void State_Complete (Spine.AnimationState state, int trackIndex, int loopCount)
	{
		string finishedAnim = state.GetCurrent(0).Animation.Name;

		if (finishedAnim == "in")
		{
			PlayEldaDexAnim(EldaDexState.Idle1, true);
		}
		else if (finishedAnim == "idle1" || finishedAnim == "idle2" || finishedAnim == "boring")
		{
			double randNum = m_seed.NextDouble();
			if (randNum <= 0.45)
			{
				PlayEldaDexAnim(EldaDexState.Idle2, true);
			}
			else if (randNum > 0.45 && randNum < 0.95)
			{
				PlayEldaDexAnim(EldaDexState.Idle1, true);
			}
			else
			{
				if (finishedAnim != "boring")
				{
					PlayEldaDexAnim(EldaDexState.Boring, false);
				}
				else
				{
					PlayEldaDexAnim(EldaDexState.Idle1, true);
				}
			}
		}
		else if (finishedAnim == "lianxuxiaochu")
		{
			PlayEldaDexAnim(EldaDexState.LianXuXiaoChu1, false);
		}
		else if (finishedAnim == "lianxuxiaochu1")
		{
			if (GameLogic.Singleton.IsStageFinish())
			{
				PlayEldaDexAnim(EldaDexState.LianXuXiaoChu, false);
			}
			else
			{
				PlayEldaDexAnim(EldaDexState.Idle1, true);
			}
		}
		else if(finishedAnim == EldaDexState.Victory.ToString().ToLower())
		{
			PlayEldaDexAnim(EldaDexState.LianXuXiaoChu, false);
		}
	}

	public void SetHighLight(int highLightUI, bool bHighLight)
	{

	}

	public void SetIcePingPong(float alpha)
	{
	}

	/// <summary>
	/// For each slot with a positive goal, shows the remaining count, or the state icon once
	/// m_collectCountToShow reaches the goal. For example, a goal of 12 with 5 collected shows 7.
	/// The scale tween plays only when a slot that was hidden becomes visible with a count still
	/// remaining. Slots with no goal are hidden.
	/// </summary>
	public void RefreshTarget()
	{
		for (int i = 0; i < 4; i++)
		{
			UISprite uiSprite = m_collectTargets[i].GetComponent<UISprite>();
			UISprite uiState = UIToolkits.FindComponent<UISprite>(m_collectTargets[i], "State");
			NumberDrawer uiCollectNum = UIToolkits.FindComponent<NumberDrawer>(m_collectTargets[i], "CollectNum");
			if (GlobalVars.CurStageData.CollectCount[i] > 0)
			{
				bool wasShown = uiSprite.gameObject.activeSelf;
				uiSprite.gameObject.SetActive(true);
				uiCollectNum.SetNumberRapid(GlobalVars.CurStageData.CollectCount[i] - m_collectCountToShow[i]);
				if(m_collectCountToShow[i] >= GlobalVars.CurStageData.CollectCount[i])
				{
					uiCollectNum.gameObject.SetActive(false);
					uiState.gameObject.SetActive(true);
				}
				else
				{
					uiCollectNum.gameObject.SetActive(true);
					uiState.gameObject.SetActive(false);
                    if(wasShown == false)
                    {
                        m_CollectScale[i].direction = AnimationOrTween.Direction.Forward;
                        m_CollectScale[i].ResetToBeginning();
                        m_CollectScale[i].PlayForward();
                    }
				}
			}
			else
			{
				uiSprite.gameObject.SetActive(false);
				uiState.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Creates the stage editor window on first use, shows it and switches on edit mode.
	/// </summary>
	private void OnEditStageClicked()
	{
		if(UIWindowManager.Singleton.GetUIWindow<UIStageEditor>() == null)
		{
			UIWindowManager.Singleton.CreateWindow<UIStageEditor>();
		}

		UIWindowManager.Singleton.GetUIWindow<UIStageEditor>().ShowWindow();
		GlobalVars.EditStageMode = true;
	}

	/// <summary>
	/// Adds the given amount to the target score. OnUpdate then moves the shown score toward it
	/// over the next frames.
	/// </summary>
	public void OnChangeProgress(int progress)
	{
		m_targetScore = progress + m_targetScore;
	}

	public void OnChangeStep(int curStep)
	{
		// Below 5 steps the small change animation plays, and from 5 up the big one.
		m_moveStep.SetNumberRapid(curStep);

		if (curStep < 5)
		{
			m_stepChangeAnim.Play("StepChange");
		}
		else
		{
			m_stepChangeAnim.Play("StepChangeBig");
		}

		//出现倒计时特效
		if (curStep <= 5 && curStep > 0 && GameLogic.Singleton.GetGameFlow() == TGameFlow.EGameState_Playing)
		{
			if (!m_hurryStepParticle.activeSelf)
			{
				m_hurryStepParticle.SetActive(true);
			}
		}
		else
		{
			if (m_hurryStepParticle.activeSelf)
			{
				m_hurryStepParticle.SetActive(false);
			}
		}

		// The tip fires only on the change from 6 to 5 steps, and only while the game flow is
		// before the sugar-crush state in enum order, so it shows once per stage. Reset sets
		// m_lastStep to 0 first, so a stage whose limit is 5 never triggers it.
		if (curStep <= 5 && ((int)GameLogic.Singleton.GetGameFlow()) < ((int)TGameFlow.EGameState_SugarCrushAnim) && m_lastStep == 6 && curStep == 5)
		{
			UIGameBottom uiBottom = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
			uiBottom.ShowTip();
		}

		m_lastStep = curStep;
	}

	/// <summary>
	/// Step count from the previous OnChangeStep, used to detect the move from 6 to 5.
	/// </summary>
	private int m_lastStep = 0;
	/// <summary>
	/// Score at the last number and animation refresh, used for the 50-point threshold in OnUpdate.
	/// </summary>
	private int m_lastChangeScore = 0;

	private Transform m_juiceHead;
	public Transform m_juiceBg;

	/// <summary>
	/// Each frame the shown score closes a deltaTime * 5 share of the gap to the target. At 60 fps
	/// that is about 8% of the remaining gap, cut to an int, and at least one point.
	/// </summary>
	public override void OnUpdate ()
	{
		base.OnUpdate ();

		var deltaScore = Time.deltaTime * 5.0f;
		var lastScore = m_currentScore;
		m_currentScore = (int)Mathf.Lerp (m_currentScore, m_targetScore, deltaScore);
		if (m_currentScore == lastScore && m_currentScore < m_targetScore)
		{
			m_currentScore++;
		}
		if (lastScore != m_currentScore)
		{
			// The score number and the head animation refresh only after at least 50 points of
			// growth or on reaching the target, so they are not retriggered every frame.
			if (m_currentScore - m_lastChangeScore >= 50 || m_currentScore == m_targetScore)
			{
				m_lastChangeScore = m_currentScore;
				m_score.SetNumber (m_currentScore, 0.1f);
				if (!m_juiceHeadAnim.isPlaying)
				{
					m_juiceHeadAnim.Play();
				}
			}

			// The fill is the share of the third star score. For example, a score of 2000 with
			// StarScore[2] = 4000 gives 0.5.
			m_scoreProgress.fillAmount = Mathf.Lerp (0.0f, 1.0f, (float)(m_currentScore) / (float)GlobalVars.CurStageData.StarScore[2]);
			if (m_scoreProgress.fillAmount > 0)
			{
				m_juiceHead.gameObject.SetActive(true);
			}
			// Maps the fill to a height: 0 gives -253 and 1 gives 0. At a fill of 0.5, headY is
			// -126.5.
			float headY = (1 - m_scoreProgress.fillAmount) * -253;
			// p1 is the nearest waypoint above headY and p2 the nearest below. At a full bar no
			// point lies above 0, so FirstOrDefault returns the zero vector, whose scale is then
			// set to 1.
			Vector3 p1 = m_progressPos.FirstOrDefault(p => p.y > headY);
			if (p1.y == 0)
			{
				p1.z = 1;
			}
			Vector3 p2 = m_progressPos.LastOrDefault(p => p.y < headY);
			// With no point below (a fill under about 1%), the lowest table point stands in for
			// the zero that LastOrDefault returns.
			if (p2.y == 0)
			{
				p2 = m_progressPos[0];
			}
			float _scale = 0;
			Vector3 _pos = Vector3.zero;
			// Chooses the nearer waypoint. At headY -126.5, p1 (-120) is 6.5 away and p2 (-130) is
			// 3.5 away, so p2 is used. Only x and scale ease toward that point; y is set straight
			// to headY.
			if (Mathf.Abs(p1.y) - Mathf.Abs(headY) > Mathf.Abs(headY) - Mathf.Abs(p2.y))
			{
				_scale = Mathf.Lerp(m_juiceHead.localScale.x, p1.z, deltaScore);
				_pos = Vector3.Lerp(m_juiceHead.localPosition, new Vector3(p1.x, p1.y, 0), deltaScore);
			}
			else 
			{
				_scale = Mathf.Lerp(m_juiceHead.localScale.x, p2.z, deltaScore);
				_pos = Vector3.Lerp(m_juiceHead.localPosition, new Vector3(p2.x, p2.y, 0), deltaScore);
			}
			
			m_juiceHead.localScale = new Vector3(_scale, 1, 1);
			m_juiceHead.localPosition = new Vector3(_pos.x, headY, 1);

			// A star fires only in the frame when the shown score first reaches its threshold. The
			// effect flies from the board cell of the last progress gain to the star's screen
			// position.
			for (int i = 0; i < 3; i++)
			{
				// Copies of the loop index, sprite and effect are captured so the delayed callback
				// uses this star, not the loop's final values.
				int starIndex = i;
				if (lastScore < GlobalVars.CurStageData.StarScore[i] && m_currentScore >= GlobalVars.CurStageData.StarScore[i])
				{
					m_getStarEffect[i].to = UIToolkits.GetUIObjectScreenPos(m_starsSprites[i].transform, CurCamera);
					m_getStarEffect[i].from = new Vector3(GameLogic.Singleton.GetXPos(GameLogic.Singleton.LastGetProgressPos), -GameLogic.Singleton.GetYPos(GameLogic.Singleton.LastGetProgressPos), -1);
					m_getStarEffect[i].gameObject.SetActive (true);
					m_getStarEffect[i].ResetToBeginning ();
					m_getStarEffect[i].PlayForward ();
					m_getStarEffect[i].GetComponent<TweenScale> ().ResetToBeginning ();
					m_getStarEffect[i].GetComponent<TweenScale> ().PlayForward ();
					var sprite = m_starsSprites [i];

					TweenPosition starEffect = m_getStarEffect[i];
					// After one second: plays the star sound when SFX is on, switches the star to
					// its earned sprite, plays any child particle and hides the fly-in effect.
					Timer.AddDelayFunc (1, () => {
						if (GlobalVars.UseSFX)
						{
							AudioController.Play ("ScoreGetStar" + (starIndex + 1));
						}
						sprite.spriteName = "starComment";
						UnityEngine.ParticleSystem particle = sprite.GetComponentInChildren<UnityEngine.ParticleSystem> ();
						if (particle != null)
						{
							particle.Play ();
						}
						starEffect.gameObject.SetActive (false);
					});
				}
			}
		}
	}

	public void Reset()
	{
		// The score counters go back to zero before OnChangeStep runs, so no old step value can
		// trigger the tip.
		m_lastStep = 0;
		m_lastChangeScore = 0;

		m_currentScore = 0;
		m_targetScore = 0;

		m_scoreProgress.fillAmount = 0f;

		m_stageLabel.text = GlobalVars.CurStageNum.ToString();
		m_score.SetNumberRapid(0);

		OnChangeStep(GameLogic.Singleton.PlayingStageData.StepLimit);

		// The head starts hidden near the bottom at 0.8 scale; OnUpdate shows it once the fill is
		// above 0.
		m_juiceHead.localPosition = new Vector3(0, -230, 0);
		m_juiceHead.localScale = new Vector3(0.8f, 1, 1);
		m_juiceHead.gameObject.SetActive(false);

		// Star markers are placed by their share of the top score over a 230-unit bar. With star
		// scores {1000, 2000, 4000}, they sit at 57.5, 115 and 230. Placement is skipped when the
		// top score is not positive.
		if(GlobalVars.CurStageData.StarScore[2] > 0)
		{
			for(int i=0;i<3;i++)
			{
				m_starsSprites[i].spriteName = "starComment1";
				m_starsSprites[i].transform.LocalPositionY((float)(GlobalVars.CurStageData.StarScore[i]) / (float)GlobalVars.CurStageData.StarScore[2] * 230);
			}
		}

		//init collect targets
		for(int i=0; i<4; i++)
		{
			m_collectTargets[i].gameObject.SetActive(false);
		}

		int curCollectTargetCount = 0;
		for (int i = 0; i < 4; i++)
		{
			UISprite uiSprite = m_collectTargets[i].GetComponent<UISprite>();
			UISprite uiState = UIToolkits.FindComponent<UISprite>(m_collectTargets[i], "State");
			UILabel uiCollectNum = UIToolkits.FindComponent<UILabel>(m_collectTargets[i], "CollectNum");
			uiSprite.gameObject.SetActive(false);
			Color color;

			// The number color defaults to the last configured entry. The six listed block colors
			// instead use the entry at their enum value minus one.
			ColorUtility.TryParseHtmlString(CustomConfig.CollectCountColor[CustomConfig.CollectCountColor.Length - 1], out color);
			uiCollectNum.color = color;
			uiCollectNum.text = GlobalVars.CurStageData.CollectCount[i].ToString();
			uiSprite.spriteName = CapBlock.CollectColorToIcon(GlobalVars.CurStageData.CollectColors[i]);
            switch (GlobalVars.CurStageData.CollectColors[i])
			{
				case TBlockColor.Red:
				case TBlockColor.Cyan:
				case TBlockColor.Blue:
				case TBlockColor.Yellow:
				case TBlockColor.Green:
				case TBlockColor.Purple:
				int index = (int)GlobalVars.CurStageData.CollectColors[i] - 1;
					ColorUtility.TryParseHtmlString(CustomConfig.CollectCountColor[index], out color);
					uiCollectNum.color = color;
					break;
				default:
					break;
			}			
			if(GlobalVars.CurStageData.CollectCount[i] > 0)
			{
				curCollectTargetCount++;
			}
		}
		// Only the first N slots are repositioned, where N is the number of slots with a positive
		// goal. The layouts are one centered, two side by side, three as two over one, and four as
		// a 2x2 grid.
		if(curCollectTargetCount == 1)
		{
			m_collectTargets[0].localPosition = new Vector3(0, 0, 0);
		}
		else if(curCollectTargetCount == 2)
		{
			m_collectTargets[0].localPosition = new Vector3(-40, 0, 0);
			m_collectTargets[1].localPosition = new Vector3(40, 0, 0);
		}
		else if(curCollectTargetCount == 3)
		{
			m_collectTargets[0].localPosition = new Vector3(-40, 35, 0);
			m_collectTargets[1].localPosition = new Vector3(40, 35, 0);
			m_collectTargets[2].localPosition = new Vector3(0, -40, 0);
		}
		else if(curCollectTargetCount == 4)
		{
			m_collectTargets[0].localPosition = new Vector3(-40, 35, 0);
			m_collectTargets[1].localPosition = new Vector3(40, 35, 0);
			m_collectTargets[2].localPosition = new Vector3(-40, -35, 0);
			m_collectTargets[3].localPosition = new Vector3(40, -35, 0);
		}

		if(GlobalVars.DeveloperMode)
			m_debugBtn.gameObject.SetActive(true);
		else
			m_debugBtn.gameObject.SetActive(false);
	}
}
