/*
 * Animates a running strip at the bottom of the screen. The player's dog runs in from off-screen
 * toward a target. Pooled competitor dogs scroll left past it while a rank label counts from one
 * position to another as they are overtaken. ChangeRunState sets the state and stamps its start
 * time; OnUpdate then moves the dog, ramps the static SceneMoveSpeed between 0 and 2 from that
 * time, shows a stage flag and advances the state (FailedRunning to Failed to End, Passing to
 * End). Five competitor slots are built once in OnCreate, claimed through AddCompetitor and
 * released in OnHide or when they scroll off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-runner record used for the player and for each pooled competitor; the update loop reads
/// speed and bActive only for competitors.
/// </summary>
public class RunningRoles
{
    public string name;
    public Transform trans;
    /// <summary>
    /// Horizontal velocity in local units per second, added to x each frame while Passing;
    /// competitor speeds are negative, so they move left.
    /// </summary>
    public float speed;
    /// <summary>
    /// Marks a pool slot as in use; inactive slots stay hidden, are skipped by OnUpdate and are the
    /// ones AddCompetitor hands out.
    /// </summary>
    public bool bActive;
};

/// <summary>
/// 与他人竞争窗口
/// </summary>
public class UIPassOthers : UIWindow
{
    /// <summary>
    /// Local x positions along the track: the player starts at OutsidePos and stops at FailedPos on
    /// a failed run or FinishPos on a pass, while competitors spawn 0 to 399 units beyond
    /// FinishPos.
    /// </summary>
    const float OutsidePos = -400;
    const float IdlePos = -200;
    const float FailedPos = -100;
    const float FinishPos = 400;
    /// <summary>
    /// Player run speed in units per second: a pass from -400 to 400 takes about 5.3 s and a failed
    /// run to -100 takes 2 s. OnUpdate also uses this value as the x threshold for showing the
    /// flag.
    /// </summary>
    const float Speed = 150;

    /// <summary>
    /// The x the player dog walks toward in OnUpdate, set by ChangeRunState.
    /// </summary>
    float m_meRunTarget;
    UILabel m_meLabel;

    RunState m_runState = RunState.Outside;

    Transform m_flagTrans;
    Transform m_cinimaTrans;
    UILabel m_flagNum;

    Transform m_runTrans;
    Transform m_failedTrans;
    /// <summary>
    /// Rank numbers before and after the pass; the label counts from m_fromPos toward m_toPos.
    /// </summary>
    int m_fromPos;
    int m_toPos;
    int m_curShowingPos;
    /// <summary>
    /// Time the first competitor fell behind the player in this pass; anything under 0.1 is read as
    /// not yet, so 0 serves as unset.
    /// </summary>
    float m_passingStartTime;
    /// <summary>
    /// Time of the last ChangeRunState call; every SceneMoveSpeed ramp measures elapsed time from
    /// it.
    /// </summary>
    float m_curStateStartTime;
    TweenAlpha m_alphaTweener;
    RunningRoles m_me = new RunningRoles();
    /// <summary>
    /// Fixed pool of five competitors; every loop over it assumes exactly five entries.
    /// </summary>
    List<RunningRoles> m_competitorList = new List<RunningRoles>();

    /// <summary>
    /// Static scene scroll speed published by this window, kept between 0 and 2 by OnUpdate
    /// according to the run state.
    /// </summary>
    public static float SceneMoveSpeed = 0;

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return (UIWindowManager.Anchor.Bottom);
    }

    /// <summary>
    /// 设置我的排名展示
    /// </summary>
    public void SetMyPos(int from, int to)
    {
        // Clearing m_passingStartTime makes the rank count wait until a competitor falls behind
        // again.
        m_fromPos = from;
        m_toPos = to;

        m_curShowingPos = from;
        m_passingStartTime = 0;
    }
    public override void OnCreate()
    {
        base.OnCreate();

        m_me.name = LocalUser.Current.GetDisplayName();
        // The Dog child is the player; its Run and Failed children are the two animations that
        // ChangeRunState swaps.
        m_me.trans = GetChildComponent<Transform>("Dog");
        m_runTrans = UIToolkits.FindComponent<Transform>(m_me.trans, "Run");
        m_failedTrans = UIToolkits.FindComponent<Transform>(m_me.trans, "Failed");

        m_alphaTweener = GetChildComponent<TweenAlpha>("Cover");
        m_meLabel = UIToolkits.FindComponent<UILabel>(m_me.trans, "NoLabel");
        m_meLabel.text = "No." + m_curShowingPos;

        m_flagTrans = GetChildComponent<Transform>("Flag");
        m_flagNum = UIToolkits.FindComponent<UILabel>(m_flagTrans, "StageNumLabel");

        m_cinimaTrans = GetChildComponent<Transform>("Cinima");

        // Each competitor is a clone of the Dog with its rank label hidden. It is placed 0 to 399
        // units past FinishPos, and its run animation gets a frame rate from 10 to 12 so the dogs
        // do not move in step. Clones start inactive until AddCompetitor claims them.
        for (int i = 0; i < 5; i++)
        {
            var newCompetitor = new RunningRoles();
            newCompetitor.name = "test";
            newCompetitor.speed = UnityEngine.Random.Range(-160, -200);
            var clone = GameObject.Instantiate(m_me.trans.gameObject);
            newCompetitor.trans = clone.transform;
            UIToolkits.FindComponent<UILabel>(clone.transform, "NoLabel").gameObject.SetActive(false);
            newCompetitor.trans.parent = m_me.trans.parent;
            newCompetitor.trans.localPosition = m_me.trans.localPosition;
            newCompetitor.trans.localScale = m_me.trans.localScale;

            float pos = FinishPos + UnityEngine.Random.Range(0, 400);
            newCompetitor.trans.localPosition = new Vector3(pos, newCompetitor.trans.localPosition.y, newCompetitor.trans.localPosition.z);

            UIToolkits.FindComponent<FramedSprite>(newCompetitor.trans, "Run").frameRate = 10 + UnityEngine.Random.Range(0f, 2f);

            m_competitorList.Add(newCompetitor);
            newCompetitor.bActive = false;
            newCompetitor.trans.gameObject.SetActive(false);
        }
    }

    private void LoadMyHead()
    {
        // Shows the player's head picture on the Dog, using the cloud login head string.
        SocialHeadTexture useHead = UIToolkits.FindComponent<SocialHeadTexture>(m_me.trans, "SocialHead");
        useHead.gameObject.SetActive(true);
        useHead.TryDisplayHead(CloudLoginManager.Instance.GetUserHeadStr(null));
    }

    public void ChangeRunState(RunState state)
    {
        m_runState = state;
        // Stamping the start time lets OnUpdate derive SceneMoveSpeed from time spent in the new
        // state.
        m_curStateStartTime = Timer.GetSysTimeSinceStartUp();
        if (state == RunState.Outside)
        {
            m_runTrans.gameObject.SetActive(true);
            m_failedTrans.gameObject.SetActive(false);
            m_alphaTweener.GetComponent<UISprite>().color = new Color(1, 1, 1, 1);
            // Target equals position, so OnUpdate leaves the dog still at OutsidePos with the
            // cover opaque and the scene stopped.
            m_me.trans.localPosition = new Vector3(OutsidePos, m_me.trans.localPosition.y, m_me.trans.localPosition.z);
            m_meRunTarget = OutsidePos;

            SceneMoveSpeed = 0;
        }
        else if (state == RunState.Passing)
        {
            // Passing runs the player to FinishPos, fades the cover and shows the rank label and
            // head.
            m_runTrans.gameObject.SetActive(true);
            m_failedTrans.gameObject.SetActive(false);
            m_alphaTweener.PlayForward();
            m_meRunTarget = FinishPos;
            m_meLabel.gameObject.SetActive(true);
            LoadMyHead();
        }
        else if (state == RunState.End)
        {
            // End only fades the cover back; SceneMoveSpeed winds down in OnUpdate.
            m_alphaTweener.PlayReverse();
        }
        else if (state == RunState.FailedRunning)
        {
            m_runTrans.gameObject.SetActive(true);
            m_failedTrans.gameObject.SetActive(false);
            FramedSprite sprite = m_failedTrans.GetComponent<FramedSprite>();
            // The failed animation is rewound now so it starts from its first frame when Failed
            // shows it; rank label and head are hidden for a failed run.
            sprite.ResetToBeginningPos();
            m_alphaTweener.PlayForward();
            m_meRunTarget = FailedPos;
            m_meLabel.gameObject.SetActive(false);
            SocialHeadTexture useHead = UIToolkits.FindComponent<SocialHeadTexture>(m_me.trans, "SocialHead");
            useHead.gameObject.SetActive(false);
        }
        else if (state == RunState.Failed)
        {
            // Failed swaps the running animation for the failed one.
            m_runTrans.gameObject.SetActive(false);
            m_failedTrans.gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// Claims the first inactive slot, gives it the name, a new speed, a start point past FinishPos
    /// and a new frame rate, then shows it. Returns its SocialHead so the caller can fill in the
    /// picture, or null when all five slots are active.
    /// </summary>
    public SocialHeadTexture AddCompetitor(string name)
    {
        for (int i = 0; i < 5; i++)
        {
            RunningRoles roles = m_competitorList[i];
            if (!roles.bActive)
            {
                roles.name = name;
                roles.speed = UnityEngine.Random.Range(-160, -200);
                // Re-copying parent, position and scale from the Dog resets a slot that may have
                // scrolled off during an earlier pass.
                roles.trans.parent = m_me.trans.parent;
                roles.trans.localPosition = m_me.trans.localPosition;
                roles.trans.localScale = m_me.trans.localScale;

                float pos = FinishPos + UnityEngine.Random.Range(0, 400);
                roles.trans.localPosition = new Vector3(pos, roles.trans.localPosition.y, roles.trans.localPosition.z);

                UIToolkits.FindComponent<FramedSprite>(roles.trans, "Run").frameRate = 10 + UnityEngine.Random.Range(0f, 2f);
                roles.bActive = true;
                roles.trans.gameObject.SetActive(true);

                return UIToolkits.FindComponent<SocialHeadTexture>(roles.trans, "SocialHead");
            }
        }

        return null;
    }


    public override void OnShow()
    {
        base.OnShow();
        // Each showing starts in Outside with the flag hidden, so ShowFlag can set it up again.
        ChangeRunState(RunState.Outside);
        m_flagTrans.gameObject.SetActive(false);
        //基因狗框修改，需重新配置坐标
        if (BaseApplication.BaseSingleton.IsWideMode)
        {
            m_cinimaTrans.LocalPositionY(57);
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        // Frees every slot so the next showing starts with no competitors.
        for (int i = 0; i < 5; i++)
        {
            RunningRoles roles = m_competitorList[i];
            roles.trans.gameObject.SetActive(false);
            roles.bActive = false;
        }
    }

    /// <summary>
    /// 显示到达关卡旗帜
    /// </summary>
    void ShowFlag(int stageNum)
    {
        // Only the first call while the flag is hidden sets it up; later calls in the same showing
        // keep its number and position.
        if (!m_flagTrans.gameObject.activeSelf)
        {
            m_flagTrans.gameObject.SetActive(true);
            m_flagTrans.LocalPositionX(470);
            m_flagNum.text = stageNum.ToString();
        }
    }
    public override void OnUpdate()
    {
        base.OnUpdate();
        // Walks the dog right at Speed until it is within 0.01 of the target, then snaps to it. A
        // target to the left is reached by the snap, not by walking. At 60 fps each step is 2.5
        // units.
        if (m_meRunTarget - m_me.trans.localPosition.x > 0.01f)
        {
            m_me.trans.localPosition = new Vector3(m_me.trans.localPosition.x + Time.deltaTime * Speed, m_me.trans.localPosition.y, m_me.trans.localPosition.z);
        }
        else
        {
            m_me.trans.localPosition = new Vector3(m_meRunTarget, m_me.trans.localPosition.y, m_me.trans.localPosition.z);
        }
        if (m_runState == RunState.Failed)
        {
            // Failed slows the scene from 2 to 0 over 2 s. The next stage's flag appears 0.7 s in,
            // when the speed falls below 1.3.
            SceneMoveSpeed = 2 - (Timer.GetSysTimeSinceStartUp() - m_curStateStartTime);
            if (SceneMoveSpeed < 1.3f)
            {
                ShowFlag(ChallengeManager.CurrChallengeProgress + 1);
            }
            // The fall ends once its 2s have passed.
            if (SceneMoveSpeed <= 0)
            {
                SceneMoveSpeed = 0;
                ChangeRunState(RunState.End);
            }
        }
        // After Passing capped the speed at 2, End eases it to 0 over 2 s. Once it is at or below
        // 0.1, this block stops touching it.
        if (m_runState == RunState.End && SceneMoveSpeed > 0.1f)
        {
            SceneMoveSpeed = 2 - (Timer.GetSysTimeSinceStartUp() - m_curStateStartTime);
            if (SceneMoveSpeed < 0)
            {
                SceneMoveSpeed = 0;
            }
        }
        // FailedRunning ramps the scene speed until the player reaches FailedPos, then switches to
        // Failed.
        if (m_runState == RunState.FailedRunning)
        {
            if (m_me.trans.localPosition.x > FailedPos - 0.1f)
            {
                ChangeRunState(RunState.Failed);
            }
            else
            {
                SceneMoveSpeed = (Timer.GetSysTimeSinceStartUp() - m_curStateStartTime) * 2;
                if (SceneMoveSpeed > 2)
                {
                    SceneMoveSpeed = 2;
                }
            }
        }
        if (m_runState == RunState.Passing)
        {
			// Ramp of 2 per second from the state start: 1 after 0.5 s, capped at 2 from 1 s on.
			SceneMoveSpeed = (Timer.GetSysTimeSinceStartUp() - m_curStateStartTime) * 2;
			if (SceneMoveSpeed>2){
				SceneMoveSpeed = 2;
			}
            m_meLabel.text = "No." + m_curShowingPos;
            // passCount counts active competitors level with or ahead of the player;
            // aliveCompititor counts those not yet past -500.
            int passCount = 0;
            int aliveCompititor = 0;
            for (int i = 0; i < 5; i++)
            {
                RunningRoles roles = m_competitorList[i];
                if (roles.bActive)
                {
                    roles.trans.localPosition = new Vector3(roles.trans.localPosition.x + Time.deltaTime * roles.speed, roles.trans.localPosition.y, roles.trans.localPosition.z);
                    if (roles.trans.localPosition.x < m_me.trans.localPosition.x)
                    {
                        // The passing clock starts the first time any competitor is behind the
                        // player and is not restarted within this pass.
                        if (m_passingStartTime < 0.1f)
                        {
                            m_passingStartTime = Timer.GetSysTimeSinceStartUp();
                        }
                    }
                    else
                    {
                        passCount ++;
                    }
                    // Competitors that leave past x -500 go back to the pool.
                    if (roles.trans.localPosition.x < -500)
                    {
                        roles.bActive = false;
                        roles.trans.gameObject.SetActive(false);
                    }
                    else
                    {
                        aliveCompititor ++;
                    }
                }
            }
            // Until someone is overtaken, crossing x 150 shows the current stage's flag.
            if (m_me.trans.localPosition.x > Speed && m_passingStartTime < 0.1f)
            {
                ShowFlag(ChallengeManager.CurrChallengeProgress);
            }
            if (m_passingStartTime > 0.1f)
            {
                // While competitors remain ahead, the rank counts down from m_fromPos, floored at
                // m_toPos plus those ahead; with none ahead it shows m_toPos.
                if (passCount > 0)
                {
                    float timePass = Timer.GetSysTimeSinceStartUp() - m_passingStartTime;
                    // Example: from 10 to 5 with two ahead, after 0.5 s 10 + (int)(-3.5) gives 7
                    // and the floor 5 + 2 keeps it at 7; as competitors fall behind, the floor
                    // drops.
                    m_curShowingPos = m_fromPos + (int)((m_toPos - passCount - m_fromPos) * timePass / 1);
                    if (m_curShowingPos < m_toPos + passCount)
                    {
                        m_curShowingPos = m_toPos + passCount;
                    }
                    m_meLabel.text = "No." + m_curShowingPos;
                }
                else
                {
                    m_meLabel.text = "No." + m_toPos;
                }
            }
            // The pass ends only once the player sits at FinishPos and every competitor has left
            // the screen.
            if (m_me.trans.localPosition.x > FinishPos - 0.1f && aliveCompititor == 0)
            {
                ChangeRunState(RunState.End);
            }
        }
    }
}
