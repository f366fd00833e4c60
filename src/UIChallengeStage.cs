/*
 * Runs the results window shown after each stage of a challenge run, covering up to five stages.
 * The window is shown either directly, where DisplayRewardTrans fills the reward panel at once, or
 * after NeedPlayAnim, where OnShowEffectPlayOver calls Refresh. Refresh judges the stage, advances
 * ChallengeManager progress on a win, starts an asynchronous rank query and plays the map
 * animation. OnUpdate then waits for the map head to finish moving and for the rank reply, or for
 * five seconds to pass, before calling DisplayRewardTrans. The buttons either load the next
 * challenge stage or leave through QuitChallenge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIChallengeStage : UIWindow
{
    /// <summary>
    /// Set by Refresh as finished with no fail reason. The Confirm and Back handlers read it to
    /// choose between the next stage and quitting.
    /// </summary>
    private bool m_bWin;
    private NumberDrawer m_totalScore;

    private Animation m_timeaim;

    /// <summary>
    /// A copy of CloudStore's ranking list for the current level, refilled on each win.
    /// DisplayRewardTrans compares it against the player's stage score.
    /// </summary>
    private List<CloudChallenge> m_currStageChallengeUsers = new List<CloudChallenge>();

    /// <summary>
    /// While true, OnBack does nothing. Refresh sets it on a win, and OnUpdate clears it once the
    /// map head has moved.
    /// </summary>
    private bool m_QuitBlock;


    private NumberDrawer m_currGoldNum;

    private NumberDrawer m_currentPetPointNum;

    private NumberDrawer m_rank;


    private int m_userCount;

    //通关的关卡
    private int m_rankGold, m_nextGold;
    //通关的排名奖励
    private int m_rankReputation, m_nextRank, m_nextReputation;

    /// <summary>
    /// A positive value means a rank reply is awaited since that time. OnUpdate sets it to -1 once
    /// the panel is shown, so the panel is shown only once.
    /// </summary>
    private float m_startGetRankTime;

    private Transform m_endRewardTrans;

    private int m_lastLevelTotalScore;

    /// <summary>
    /// Set by the GetMyChallengeRankByScore callback and polled by OnUpdate.
    /// </summary>
    private bool m_hasGetRankDataFromServer;

    private ChallengeMap m_challengeMap;

    private bool m_hasRefresh = false;

    private UIButton m_quitBtn;

    private UIButton m_confirmBtn;

    private UILabel m_passInfo;

    private DialogManager m_dialogManager;

    /// <summary>
    /// Set by NeedPlayAnim and cleared by OnUpdate after the delayed panel display. It decides
    /// whether OnShow or Refresh drives the panel, and whether UIPassOthers runs.
    /// </summary>
    private bool m_playAnim;

    public override void OnCreate()
    {
        base.OnCreate();

        m_quitBtn = GetChildComponent<UIButton>("QuitBtn");
        m_confirmBtn = GetChildComponent<UIButton>("ConfirmBtn");
        m_passInfo = GetChildComponent<UILabel>("PassInfo");

        // The map is built under this window's root object and animates the head along the stages
        // in Refresh.
        m_challengeMap = new ChallengeMap();
        m_challengeMap.OnCreate(mUIObject.transform);

        m_totalScore = GetChildComponent<NumberDrawer>("Score");
        m_timeaim = GetChildComponent<Animation>("TimeTxt");
        m_endRewardTrans = GetChildComponent<Transform>("RewardTrans");

        m_currGoldNum = GetChildComponent<NumberDrawer>("CurrGoldNum");
        m_currentPetPointNum = GetChildComponent<NumberDrawer>("CurrPetPointNum");
        m_rank = GetChildComponent<NumberDrawer>("Rank");

        // Scale the body by screen height against a 1136-pixel design height; a 1920-high screen
        // gives a scale of about 1.69, applied to x and y only.
        float scale = (float)BaseApplication.BaseSingleton.Height / 1136f;
        GetChildComponent<Transform>("Body").localScale = new Vector3(scale, scale, 1);

        AddChildComponentMouseClick("CancelBtn", OnBack);
        AddChildComponentMouseClick("QuitBtn", () =>
        {
            QuitChallenge();
            m_hasRefresh = false;
        });
        AddChildComponentMouseClick("ConfirmBtn", () =>
        {
            // A win at progress 5 ends the run. Any other win loads the stage returned by
            // GetChallengStage(false), and a loss quits.
            if (m_bWin)
            {
                if (ChallengeManager.CurrChallengeProgress == 5)
                {
                    QuitChallenge();
                }
                else
                {
                    GameLogic.Singleton.ClearGame();
                    BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(false, false);

                    // The stage number is stored first, because LoadStageData and TriggerDialog
                    // both read it. Refresh later uses CurStageNum > 0 as its sign that a stage
                    // was played.
                    GlobalVars.CurStageNum = ChallengeManager.GetChallengStage(false);
                    GlobalVars.CurStageData=StageData.CreateStageData();
                    GlobalVars.CurStageData.LoadStageData(GlobalVars.CurStageNum,false);

                    //到下一关
                    UIDialog uidialog = UIWindowManager.Singleton.GetUIWindow<UIDialog>();
                    // Game setup waits until the stage-start dialog calls back, so the game
                    // initialises only after any dialog for that stage.
                    uidialog.TriggerDialog(GlobalVars.CurStageNum,DialogTriggerPos.StageStart, () =>
                    {
                        GlobalVars.UsingItem = PurchasedItem.None;
                        GameLogic.Singleton.Init(-1);
                        GameLogic.Singleton.PlayStartEffect();
                    });
                }
            }
            else
            {
                QuitChallenge();
            }
        });

        // One dialog root is paired with one anchor, the Head under MapBoard, so dialogs follow
        // the map head.
        m_dialogManager = new DialogManager("ChallengeStageDialog");
        var dialogRoots = new List<Transform>();
        var dialogAnchors = new List<Transform>();
        dialogRoots.Add(GetChildComponent<Transform>("DialogItem"));
        dialogAnchors.Add(GetChildComponent<Transform>("MapBoard").FindComponent<Transform>("Head"));
        m_dialogManager.SetDialogTrans(dialogRoots, dialogAnchors, this);
    }

    public void OnBack()
    {
        if (m_QuitBlock)
        {
            return;
        }
        // A loss, or a win on the fifth stage, quits straight away. A mid-run win asks through the
        // quit-game popup instead.
        if (!m_bWin || ChallengeManager.CurrChallengeProgress == 5)
        {
            QuitChallenge();
            m_hasRefresh = false;
        }
        else
        {
            GameState.Instance.PopUpQuitGameUI(true);
        }
    }

    public void NeedPlayAnim()
    {
        m_playAnim = true;
    }

    void QuitChallenge(bool poplist = true)
    {
        // The rank manager is told first, then popups close, the game is cleared and the challenge
        // head window is hidden. Only after all that does the scene change.
        RankManager.Singleton.QuitChallenge(true);

        GameState.Instance.ClosePopUpWindow(true, false);
        GameLogic.Singleton.ClearGame();
        UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().HideWindow(true);
        // With poplist true, the default, it returns to the map and reopens the challenge list.
        // With false, the return to the map runs behind a loading screen.
        if (poplist)
        {
            GameState.Instance.BackToMap();
            LoginState.Instance.PopChallengeListUI();
        }
        else
        {
            UILoading.ShowLoading(() =>
            {
                GameState.Instance.BackToMap();
                UILoading.HideLoading(null);
            }, 0f, null);
        }
    }

    public override void OnShow()
    {
        base.OnShow();

        // Both panels start hidden; DisplayRewardTrans decides what to reveal.
        m_endRewardTrans.gameObject.SetActive(false);
        m_passInfo.gameObject.SetActive(false);

        UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().Reset();

        // A room with the current user's ChallengeRoomId must exist in ChallengeRooms here, since
        // its name is read without a null check.
        var currentChallengeRoom = ChallengeManager.ChallengeRooms.FirstOrDefault(p => p.RoomId == CloudLoginManager.Instance.CurrentUser.ChallengeRoomId);
        GetChildComponent<UILabel>("RoomName").text = currentChallengeRoom.RoomName;

        m_challengeMap.ShowHead(true);

        // Without the animation the panel is filled at once from the stored reward fields. With
        // it, filling waits for Refresh and then OnUpdate.
        if (m_playAnim == false)
        {
            DisplayRewardTrans();
        }

        //展示大图广告
        GlobalVars.Ads.ShowFullScreenAD(FullScreenADPos.Win);
    }

    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
        if (m_playAnim)
        {
            Refresh();
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        // Closes the UIPassOthers window that ShowPassOthers may have opened.
        UIWindowManager.Singleton.GetUIWindow<UIPassOthers>().HideWindow(true);
    }

    private void ShowLoading(bool bShow)
    {
        // Shows the local spinner and also reports the loading state through WindowHelper for this
        // window.
        LoadingAnim loading = GetChildComponent<LoadingAnim>("Loading");
        if (bShow)
        {
            loading.gameObject.SetActive(true);
        }
        else
        {
            loading.gameObject.SetActive(false);
        }

        WindowHelper.LoadingData(this, bShow, null);
    }
    public void Refresh()
    {
        // A rank of 0 is taken to mean the player is not yet counted among the challenge users, so
        // one is added. For example, 40 users with MyRank 0 gives 41.
        if (RankManager.Singleton.MyRank == 0)
        {
            m_userCount = RankManager.Singleton.CurrChallengeUserCount + 1;
        }
        else
        {
            m_userCount = RankManager.Singleton.CurrChallengeUserCount;
        }

        m_bWin = GameLogic.Singleton.IsStageFinish() && GameLogic.Singleton.GetFailReason() == TGameFailReason.None;

        m_quitBtn.gameObject.SetActive(false);

        // Progress 0 means the first stage of a run, so per-run values are reset before anything
        // else uses them.
        if (ChallengeManager.CurrChallengeProgress == 0)
        {
            m_lastLevelTotalScore = 0;

            m_QuitBlock = false;

            m_endRewardTrans.gameObject.SetActive(false);

            ChallengeManager.CurrChallengeRank = 0;
            ChallengeManager.CurrChallengeRankChange = 0;
        }

        if (m_bWin)
        {
            m_currStageChallengeUsers.Clear();
            foreach (var item in CloudStore.Instance.CurrLevelChallengeRankList)
            {
                m_currStageChallengeUsers.Add(item);
            }

            // The reward is first computed from the rank already held, so the panel has values
            // even if the server never answers.
            ChallengeManager.GetChallengeReward(m_userCount, ChallengeManager.CurrChallengeRank, out m_rankGold, out m_rankReputation, out m_nextRank, out m_nextGold, out m_nextReputation);
            // The stage number is zeroed as progress advances. A second Refresh for the same stage
            // therefore won't advance progress again, until the Confirm handler sets the next
            // stage.
            if (GlobalVars.CurStageNum > 0)
            {
                GlobalVars.CurStageNum = 0;
                ChallengeManager.CurrChallengeProgress += 1;
                m_lastLevelTotalScore = ChallengeManager.CurrChallengeScore;


                MissionManager.Instance.InvokeMissionOnce(MissionManager.MissionCase.FinishChallengeStage, ChallengeManager.CurrChallengeProgress, 0, 0);

                // Requests the ranking list for the following level, progress + 1, using the
                // running score.
                CloudStore.Instance.GetChallengeLevelScoreRankList(ChallengeManager.CurrChallengeProgress+1, ChallengeManager.CurrChallengeScore, true);
            }

            ShowLoading(true);
            m_startGetRankTime = Timer.GetSysTimeSinceStartUp();

            m_hasGetRankDataFromServer = false;
            // The callback recomputes the reward with the rank the reply produced. It then raises
            // the flag that OnUpdate waits for.
            CloudStore.Instance.GetMyChallengeRankByScore(ChallengeManager.CurrChallengeProgress, ChallengeManager.CurrChallengeScore, () =>
            {
                ChallengeManager.GetChallengeReward(m_userCount, ChallengeManager.CurrChallengeRank, out m_rankGold, out m_rankReputation, out m_nextRank, out m_nextGold, out m_nextReputation);
                m_hasGetRankDataFromServer = true;
            });

            if (ChallengeManager.CurrChallengeProgress == 5)
            {
                PetManager.Singleton.UnLoadPetsForGame();
            }

            // Back is blocked until the map head has moved; OnUpdate lifts the block.
            m_QuitBlock = true;
            GetChildComponent<UILabel>("BtTxt").text = Localization.Get("UIChallengeContinueBtn");

            // After the head animation reaches the new progress, stage dialogs are cleared and
            // shown with ShowDialog(5f), then positioned.
            m_challengeMap.PlayAnim(ChallengeManager.CurrChallengeProgress, () =>
            {
                m_dialogManager.Clear(true);
                m_dialogManager.ShowDialog(5f);
                m_dialogManager.UpdateDialogPos(20f, 0f, 0f, 50f);
            });

        }
        else
        {
            // On a loss at progress 0 the score is also set here. It is set again below for every
            // path.
            if (ChallengeManager.CurrChallengeProgress == 0)
            {
                m_totalScore.SetNumber(ChallengeManager.CurrChallengeScore, 0.1f);
            }

            // A loss involves no server wait, so quitting is allowed and the panel is filled at
            // once.
            m_QuitBlock = false;

            DisplayRewardTrans();
            m_bWin = false;
        }

        // Score, coins, pet points and rank are redrawn on both the win and loss paths.
        m_totalScore.SetNumber(ChallengeManager.CurrChallengeScore, 0.1f);

        m_currGoldNum.SetNumber(LocalUser.Current.Coins, 0.1f);
        m_currentPetPointNum.SetNumber(LocalUser.Current.PetPoint, 0.1f);

        m_rank.SetNumber(ChallengeManager.CurrChallengeRank, 0.1f);

        // The finished game is cleared only after its result has been read above.
        GameLogic.Singleton.ClearGame();
    }

    private void DisplayRewardTrans()
    {
        // With at least one stage passed, the reward panel shows the rank reward. Otherwise only a
        // message and the quit button appear.
        if (ChallengeManager.CurrChallengeProgress > 0)
        {
            m_endRewardTrans.gameObject.SetActive(true);
            m_confirmBtn.gameObject.SetActive(true);
            m_rank.SetNumber(ChallengeManager.CurrChallengeRank, 0.1f);

            m_passInfo.gameObject.SetActive(false);

            m_endRewardTrans.FindComponent<Transform>("PassStageTrans").gameObject.SetActive(true);
            m_endRewardTrans.FindComponent<UILabel>("RankGold").text = m_rankGold.ToString();
            m_endRewardTrans.FindComponent<UILabel>("RankPetPoint").text = m_rankReputation.ToString();
            m_endRewardTrans.FindComponent<UILabel>("RankReputation").text = m_rankReputation.ToString();

            if (m_bWin)
            {
                // For example, progress 2 and score 3500 give 2 * 10000000 + 3500 = 20003500. That
                // is the value compared against each listed ChallengeScore.
                int myStageScore = ChallengeManager.CurrChallengeScore + ChallengeManager.CurrChallengeProgress * 10000000;
                // Passed users keep the order of the CloudStore list. Only the first two fill the
                // PassUser slots.
                var passedUsers = m_currStageChallengeUsers.Where(p => p.ChallengeScore < myStageScore).ToList();
                // The running-heads window opens only during the animated show, not on a plain
                // OnShow.
                if (m_playAnim)
                {
                    ShowPassOthers(passedUsers);
                }
                // There are exactly two slots, PassUser1 and PassUser2. Slots without a passed
                // user are hidden.
                for (int i = 0; i < 2; i++)
                {
                    var passUserTrans = m_endRewardTrans.FindComponent<Transform>("PassUser" + (i + 1));
                    if (i < passedUsers.Count)
                    {
                        passUserTrans.gameObject.SetActive(true);
                        var headTexture = passUserTrans.FindComponent<SocialHeadTexture>("SocialHead");

                        passUserTrans.FindComponent<UILabel>("UserName").text = passedUsers[i].ChallengeName;
                        headTexture.TryDisplayHead(passedUsers[i].HeadUrl);
                    }
                    else
                    {
                        passUserTrans.gameObject.SetActive(false);
                    }
                }

                // Below first place, a message appears only when nobody was passed. It depends on
                // whether the list is empty or its first entry scores below the player.
                if (ChallengeManager.CurrChallengeRank > 1)
                {
                    if (passedUsers.Count == 0)
                    {
                        m_passInfo.gameObject.SetActive(true);
                        if (m_currStageChallengeUsers.Count == 0)
                        {
                            m_passInfo.text = "恭喜您创造了今日第" + ChallengeManager.CurrChallengeProgress + "关的最高分记录!";
                        }
                        else if (m_currStageChallengeUsers[0].ChallengeScore < myStageScore)
                        {
                            m_passInfo.text = "恭喜您创造了今日第" + ChallengeManager.CurrChallengeProgress + "关的最高分记录!";
                        }
                        else
                        {
                            m_passInfo.text = "o_o ....  勉强通过了第" + ChallengeManager.CurrChallengeProgress + "关,请在后面继续加油!";
                        }
                    }
                }
                else
                {
                    // For rank 1 or rank 0, the pass slots are hidden and a message is shown
                    // instead.
                    for (int i = 0; i < 2; i++)
                    {
                        var passUserTrans = m_endRewardTrans.FindComponent<Transform>("PassUser" + (i + 1));
                        passUserTrans.gameObject.SetActive(false);
                    }

                    m_passInfo.gameObject.SetActive(true);
                    if (ChallengeManager.CurrChallengeRank == 1)
                    {
                        m_passInfo.text = "哇哦~排在第1名啦!不要骄傲哟~";
                    }
                    else
                    {
                        m_passInfo.text = "恭喜您通过了第" + ChallengeManager.CurrChallengeProgress + "关";
                    }
                }

                // The label matches the Confirm handler, which quits at progress 5.
                if (ChallengeManager.CurrChallengeProgress == 5)
                {
                    m_confirmBtn.transform.FindComponent<UILabel>("BtTxt").text = "退出";
                }
                else
                {
                    m_confirmBtn.transform.FindComponent<UILabel>("BtTxt").text = "继续挑战";
                }
            }
            else
            {
                // After a loss nobody is listed, and an empty list makes ShowPassOthers run the
                // falling animation.
                for (int i = 0; i < 2; i++)
                {
                    var passUserTrans = m_endRewardTrans.FindComponent<Transform>("PassUser" + (i + 1));
                    passUserTrans.gameObject.SetActive(false);
                }

                m_confirmBtn.transform.FindComponent<UILabel>("BtTxt").text = "退出";
                m_passInfo.gameObject.SetActive(true);
                m_passInfo.text = "本次挑战您通过了" + ChallengeManager.CurrChallengeProgress + "关!请再接再厉!";
                if (m_playAnim)
                {
                    ShowPassOthers(new List<CloudChallenge>());
                }
            }
        }
        else
        {
            m_passInfo.gameObject.SetActive(true);
            m_endRewardTrans.FindComponent<Transform>("PassStageTrans").gameObject.SetActive(false);
            m_passInfo.text = "o_o ....  一关都没过还得加油啊..";
            m_quitBtn.gameObject.SetActive(true);
        }
    }


    /// <summary>
    /// The run of heads with this window after a stage: the player's rank before and after it, the
    /// players passed running by; after a lost stage the player falls.
    /// </summary>
    private void ShowPassOthers(List<CloudChallenge> passed)
    {
        UIPassOthers passOthers = UIWindowManager.Singleton.GetUIWindow<UIPassOthers>();
        passOthers.ShowWindow();
        // The earlier rank is the current rank plus its change: rank 3 with change 2 gives 5. A
        // sum of 0 or less falls back to the user count, placing the player last.
        int before = ChallengeManager.CurrChallengeRank + ChallengeManager.CurrChallengeRankChange;
        passOthers.SetMyPos(before > 0 ? before : m_userCount, ChallengeManager.CurrChallengeRank);
        foreach (CloudChallenge user in passed)
        {
            SocialHeadTexture head = passOthers.AddCompetitor(user.ChallengeName);
            if (head != null)
            {
                head.TryDisplayHead(user.HeadUrl);
            }
        }
        // The run state follows m_bWin, so it must be set by Refresh before this call.
        passOthers.ChangeRunState(m_bWin ? RunState.Passing : RunState.FailedRunning);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        // Dialogs are updated every frame, while the result wait below runs only until it
        // completes once.
        m_dialogManager.Update();
        // Nothing happens until a rank request is pending and the map head has finished moving. At
        // that point Back is allowed again.
        if (m_startGetRankTime > 0 && m_challengeMap.HeadHasMoved)
        {
            m_QuitBlock = false;
            // Server data has arrived: the spinner is hidden, the panel is filled with the updated
            // reward, and the wait and animation flags are reset.
            if (m_hasGetRankDataFromServer)
            {
                ShowLoading(false);
                DisplayRewardTrans();
                m_startGetRankTime = -1;
                m_challengeMap.HeadHasMoved = false;
                m_playAnim = false;
                return;
            }
            else
            {
                // After five seconds the panel is filled anyway, using the reward last computed by
                // Refresh.
                if (Timer.GetSysTimeSinceStartUp() - m_startGetRankTime > 5f)
                {
                    //超过了5秒用之前计算得到的奖励
                    ShowLoading(false);
                    DisplayRewardTrans();
                    m_startGetRankTime = -1;
                    m_challengeMap.HeadHasMoved = false;
                    m_playAnim = false;
                    return;
                }
            }
        }
    }
}
