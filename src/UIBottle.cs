/*
 * Three-bottle star display drawn through a blurred scene camera. ShowBottle resets the bottles
 * and then either shows the stage's earned stars at once (score 0) or sets up an animation for the
 * given score. OnUpdate then fills the bottles in turn against the stage's star thresholds and
 * pops each full one. When the fill is done it turns on the blur and calls the callback once.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Security.Cryptography;

public class UIBottle : UIWindow
{
    private TweenScale[] m_bottleScale = new TweenScale[3];
    private UISprite[] m_progress = new UISprite[3];
    private UnityStandardAssets.ImageEffects.Blur m_blur;
    private float m_bottleShowStarTime;
    private float m_stageScore;
    private float m_targetScore;
    private int m_progressIndex;
    private GameObject m_bottleObj;
    private Action m_callback;

    private int[] m_stageStarScores;
    public UIBottle()
    {
        
    }

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        
        return UIWindowManager.Anchor.Center;
    }

    public override void OnCreate()
    {
        // The bottles and their fill sprites sit under the camera found in the scene object named
        // Bottle, not under this window.
        m_blur = UIToolkits.FindComponent<Transform>(GameObject.Find("Bottle").transform, "BottleCamera").GetComponent<UnityStandardAssets.ImageEffects.Blur>();
        for (int i = 0; i < m_progress.Length; i++)
        {
            m_progress[i] = UIToolkits.FindComponent<UISprite>(m_blur.transform, "State" + (i + 1));
            m_bottleScale[i] = UIToolkits.FindComponent<TweenScale>(m_blur.transform, "Bottle" + (i + 1) );
        }
    }

    public void ShowBottle(Action showEffectPlayOver = null, int score = 0)
    {
        SetAnchor(UIWindowManager.Singleton.UIAnchorObject[(int)GetDefaultAnchor()]);
        m_blur.gameObject.SetActive(true);
        m_blur.enabled = false;

        // Thresholds are needed, and read, only when there is a score to animate.
        if (score > 0)
        {
            m_stageStarScores = GlobalVars.CurStageData.StarScore;
        }
        m_targetScore = 0;
        m_stageScore = score;
        m_progressIndex = 0;
        for (int i = 0; i < 3; i++)
        {
            m_bottleScale[i].transform.localScale = new Vector3(1f, 1f, 1f);
            m_bottleScale[i].enabled = false;
            m_bottleScale[i].ResetToBeginning();
            if (score == 0)
            {
                m_progress[i].fillAmount = 1;
                // Static view: full sprites for each star already earned on the current stage,
                // hidden for the rest.
                if (i < LocalUser.Current.StageStars[GlobalVars.CurStageNum - 1])
                {
                    m_progress[i].gameObject.SetActive(true);
                }
                else
                {
                    m_progress[i].gameObject.SetActive(false);
                }
            }
            else
            {
                m_progress[i].fillAmount = 0;
                m_progress[i].gameObject.SetActive(true);
            }
        }

        m_callback = showEffectPlayOver;
        ShowWindow();
    }

    public override void OnHide()
    {
        base.OnHide();
        m_blur.gameObject.SetActive(false);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (uiWindowState == UIWindowStateEnum.Show)
        {
            if (m_stageScore > 0)
            {
                if (m_progressIndex < 3)
                {
                    float maxProgress = m_stageStarScores[m_progressIndex];
                    // The fill rate is 1.2 times the threshold per second, so a full bottle takes
                    // about 0.83 s; the fill is capped at both the remaining score and the
                    // threshold.
                    m_targetScore = Math.Min(Math.Min(m_targetScore + Time.deltaTime * maxProgress * 1.2f, m_stageScore), maxProgress);
                    m_progress[m_progressIndex].fillAmount = (m_targetScore) / maxProgress;
                    if ((int)m_targetScore == maxProgress)
                    {
                        m_bottleScale[m_progressIndex].enabled = true;
                        m_bottleScale[m_progressIndex].PlayForward();
                        m_targetScore = 0;
                        // Thresholds act as per-bottle amounts: with thresholds 1000, 2000, 3000
                        // and a score of 2500, bottle one fills, 1500 remains, and bottle two
                        // stops at 0.75.
                        m_stageScore -= m_stageStarScores[m_progressIndex];
                        m_progressIndex++;
                    }

                    // The animation is finished when all three bottles are full or the fill has
                    // caught up with the remaining score; the callback is cleared so it runs only
                    // once.
                    if (m_progressIndex == 3 || (m_progressIndex < 3 && m_stageScore == m_targetScore))
                    {
                        if (!m_blur.enabled)
                        {
                            m_blur.enabled = true;
                            m_blur.iterations = 1;
                            m_blur.blurSpread = 1f;
                        }
                        if (m_callback != null)
                            m_callback();
                        m_callback = null;
                    }
                }
            }
            else
            {
                // With no score there is nothing to animate, so the blur and callback happen on
                // the first shown update.
                if (!m_blur.enabled)
                {
                    m_blur.enabled = true;
                    m_blur.iterations = 1;
                    m_blur.blurSpread = 1f;
                }
                if (m_callback != null)
                    m_callback();
                m_callback = null;
            }
        }
    }
}
