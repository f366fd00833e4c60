/*
 * Drives the top HUD of a challenge stage: remaining moves, score, collection goals, the pet slots
 * and a scrolling leaderboard that places the player among cloud rank entries. OnCreate must run
 * first, because it looks up the child components and builds the pool of leaderboard rows that
 * Reset later fills. Reset prepares a stage: it builds and sorts the rank list, places the rows,
 * snaps the leaderboard, zeroes the score and sets up the goal icons. During play,
 * OnChangeProgress raises the target score and works out the player's slot. OnUpdate then moves
 * the shown score and the scroll toward those targets each frame and plays the rank-change
 * animation once scrolling settles. The pet methods turn a block colour or pet id into its index
 * in PetsUsedInChallenge and use that index to reach the slot's UI.
 */
using System.Collections.Generic;
using System.Linq;
using cSharpExtensions;
using UnityEngine;

public class UIGameChallengeHead : UIWindow
{
    /// <summary>
    /// Per goal slot, how many items already count as collected; RefreshTarget subtracts this from
    /// the stage goal to get the number still shown.
    /// </summary>
    public int[] m_collectCountToShow = new int[StageData.CollectSlotCount];
    public TweenScale[] m_CollectScale = new TweenScale[StageData.CollectSlotCount];

    private NumberDrawer m_moveStep;
    private List<CloudChallenge> m_challengeDatas = new List<CloudChallenge>();
    private List<HeadRankUser> m_rankUsers = new List<HeadRankUser>();
    private NumberDrawer m_score;
    private NumberDrawer m_rank;
    private Transform m_topUser;
    private UIPanel m_rankPanel;
    private TweenScale m_tipScale;
    private TweenAlpha m_itemMask;
    private UIButton m_debugBtn;
    private Animation m_stepChangeAnim;
    private Animation m_rankChangeAnim;
    private int m_currentScore;
    private int m_targetScore;
    private float m_currentY;
    private float m_targetY;
    private float m_currentOffset;
    private float m_targetOffset;
    private Transform m_collectTrans;
    private Transform m_otherTrans;
    /// <summary>
    /// Step count from the previous OnChangeStep call, kept only to detect the drop from 6 to 5
    /// moves.
    /// </summary>
    private int m_lastStep = 0;
    public Transform[] m_collectTargets = new Transform[StageData.CollectSlotCount];
    public UIButton[] m_usersTrans = new UIButton[PetManager.MaxPetPosition];
    private HeadRankUser m_rankHeadUser;
    private int m_targetRank;
    /// <summary>
    /// Set when the player's rank changes; OnUpdate clears it after the scroll reaches its target
    /// and plays the rank animation.
    /// </summary>
    private bool m_needPlayAnim;
    /// <summary>
    /// Score value last written to the score label, compared against the animated score in
    /// OnUpdate.
    /// </summary>
    private int m_lastChangeScore;
    private Animation[] m_petAnims = new Animation[PetManager.MaxPetPosition];
    /// <summary>
    /// Every rank entry for the current level plus the player's own entry, sorted by packed
    /// ChallengeScore, highest first; list index doubles as the leaderboard row index.
    /// </summary>
    List<CloudChallenge> m_rankEntries = new List<CloudChallenge>();

    public override UIWindow.WindowCamera GetDefaultCamera()
    {
        return UIWindow.WindowCamera.GameCamera;
    }

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Top;
    }
    public void PlayCollectAnim(int collectIndex)
    {

    }
    public override void OnCreate()
    {
        base.OnCreate();

        // Each lookup below is by child name, so renaming a child in the prefab leaves that field
        // null.
        AddChildComponentMouseClick("EditorBtn", OnEditStageClicked);
        m_topUser = GetChildComponent<Transform>("TopUser");
        m_rankPanel = GetChildComponent<UIPanel>("Others");
        m_moveStep = GetChildComponent<NumberDrawer>("MoveStep");
        m_stepChangeAnim = m_moveStep.GetComponent<Animation>();
        m_rank = GetChildComponent<NumberDrawer>("Rank");
        m_itemMask = GetChildComponent<TweenAlpha>("ItemMask");
        m_score = GetChildComponent<NumberDrawer>("Score");
        m_collectTrans = UIToolkits.FindChild(mUIObject.transform, "CollectTrans");


        m_otherTrans = GetChildComponent<Transform>("OtherUser");
        // The OtherUser row serves only as a template and stays hidden; the visible rows are its
        // clones.
        m_otherTrans.gameObject.SetActive(false);
        m_rankChangeAnim = GetChildComponent<Animation>("Me");
        // Pre-builds 220 hidden rows, so Reset never creates objects. Rank entries beyond the
        // 220th get no row.
        for (int i = 0; i < 220; i++)
        {
            var obj = UIToolkits.Instantiate(m_otherTrans.gameObject);
            obj.gameObject.SetActive(false);
            m_rankUsers.Add(new HeadRankUser(obj.transform));
        }
        m_rankHeadUser = new HeadRankUser(GetChildComponent<Transform>("Me"));
        for (int i = 0; i < StageData.CollectSlotCount; i++)
        {
            m_collectTargets[i] = GetChildComponent<Transform>("Collect" + i);
            m_CollectScale[i] = GetChildComponent<TweenScale>("Collect" + i);
        }
        for (int i = 0; i < PetManager.MaxPetPosition; i++)
        {
            m_usersTrans[i] = GetChildComponent<UIButton>("User" + (i + 1));
            m_petAnims[i] = m_usersTrans[i].transform.FindComponent<Animation>("User");
            // Copies the loop variable so each click handler keeps its own slot number instead of
            // sharing the final value of i.
            int btindex = i;
            m_usersTrans[i].gameObject.AddChildComponentMouseClick(() =>
            {
                // m_tipScale is assigned only after this loop, which is fine because the handler
                // reads the field when clicked, not when registered.
                m_tipScale.gameObject.SetActive(true);
                // Centres the tip over the clicked slot: slot 0 goes to -100, slot 1 to 0, slot 2
                // to 100.
                m_tipScale.transform.LocalPositionX(-100 + btindex * 100);
                // Clears any pending hide callback from the LockTip handler, so the tip is not
                // deactivated right after it reopens.
                m_tipScale.onFinished.Clear();
                m_tipScale.direction = AnimationOrTween.Direction.Forward;
                m_tipScale.ResetToBeginning();
                m_tipScale.PlayForward();
                var label = m_tipScale.transform.FindComponent<UILabel>("UnLockInfo");
                var nameLabel = m_tipScale.transform.FindComponent<UILabel>("PetName");

                // Three cases follow. A slot at or beyond ChallengeTakePetCount is locked. An
                // unlocked slot may hold no pet, which shows a hint. Otherwise the tip shows the
                // pet's name and the first output of its skill description.
                if (btindex < LocalUser.Current.ChallengeTakePetCount)
                {
                    var petId = PetManager.Singleton.PetsUsedInChallenge[btindex];
                    if (petId != PetEnum.EMPTY)
                    {
                        string name;
                        string tip;
                        nameLabel.text = PetManager.Singleton.GetPetData(petId).name;
                        PetManager.Singleton.GetPetSkillDescription(PetManager.Singleton.PetsUsedInChallenge[btindex], out name, out tip);
                        label.text = name;
                    }
                    else
                    {
                        nameLabel.text = "提示";
                        label.text = "挑战赛开始时可以携带员工帮助戚哥哦!";
                    }
                }
                else
                {
                    nameLabel.text = "提示";
                    label.text = "工位还未解锁!";
                }

            });
        }
        // Clicking the open tip plays it backwards. Set replaces any earlier onFinished callback,
        // so only this hide runs when the tween ends.
        AddChildComponentMouseClick("LockTip", () =>
        {
            m_tipScale.PlayReverse();
            EventDelegate.Set(m_tipScale.onFinished, () =>
            {
                m_tipScale.gameObject.SetActive(false);
            });
        });
        m_tipScale = GetChildComponent<TweenScale>("LockTip");
        m_tipScale.gameObject.SetActive(false);
        m_debugBtn = GetChildComponent<UIButton>("EditorBtn");
    }

    public void SetScale(float scale)
    {
        // Scales uniformly; each call looks up the Body child again.
        GetChildComponent<Transform>("Body").localScale = new Vector3(scale, scale, scale);
    }
    public void ShowItemMask()
    {
        // Clears a hide callback left by HideItemMask; otherwise a reverse that finished earlier
        // could still deactivate the mask after it is shown again.
        m_itemMask.onFinished.Clear();
        m_itemMask.direction = AnimationOrTween.Direction.Forward;
        m_itemMask.ResetToBeginning();
        m_itemMask.gameObject.SetActive(true);
        m_itemMask.PlayForward();
    }
    public void HideItemMask()
    {
        m_itemMask.PlayReverse();
        EventDelegate.Set(m_itemMask.onFinished,()=> 
        {
            m_itemMask.gameObject.SetActive(false);
        });
    }
    public override void OnShow()
    {
        base.OnShow();
        // Each show starts the move counter from the stage's full step limit.
        OnChangeStep(GameLogic.Singleton.PlayingStageData.StepLimit);

    }
    public override void OnHide()
    {
        base.OnHide();
    }

    public void SetHighLight(int highLightUI, bool bHighLight)
    {
      
    }

    public void SetIcePingPong(float alpha)
    {
        
    }
    
    /// <summary>
    /// Syncs each goal slot with the stage goals. A slot with a goal of zero is hidden. A goal that
    /// is met swaps the count for the State sprite. Otherwise the count shows what remains; for
    /// example, a goal of 20 with 7 counted shows 13.
    /// </summary>
    public void RefreshTarget()
    {
        for (int i = 0; i < StageData.CollectSlotCount; i++)
        {
            
            var collectSprite = m_collectTargets[i].GetComponent<UISprite>();
            var finishSprite = m_collectTargets[i].FindComponent<UISprite>("State");
            var countLabel = m_collectTargets[i].FindComponent<NumberDrawer>("CollectNum");
            if (GlobalVars.CurStageData.CollectCount[i] > 0)
            {
                // Reset deactivates these objects, so a slot that was hidden before this call
                // plays the pop-in scale tween once. Later refreshes only change the number.
                var wasShown=collectSprite.gameObject.activeSelf;
                collectSprite.gameObject.SetActive(true);
                //扣除过关的，dorp应该落在还要的区域
                countLabel.SetNumberRapid(GlobalVars.CurStageData.CollectCount[i] - m_collectCountToShow[i]);
                if (m_collectCountToShow[i] >= GlobalVars.CurStageData.CollectCount[i])
                {
                    countLabel.gameObject.SetActive(false);
                    finishSprite.gameObject.SetActive(true);
                }
                else
                {
                    countLabel.gameObject.SetActive(true);
                    finishSprite.gameObject.SetActive(false);
                    if (!wasShown)
                    {
                        m_CollectScale[i].direction = AnimationOrTween.Direction.Forward;
                        m_CollectScale[i].ResetToBeginning();
                        m_CollectScale[i].PlayForward();
                    }
                }
            }
            else
            {
                collectSprite.gameObject.SetActive(false);
                finishSprite.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Creates the editor window on first use, then reuses the same instance on later clicks.
    /// </summary>
    void OnEditStageClicked()
    {
        if (UIWindowManager.Singleton.GetUIWindow<UIStageEditor>() == null)
        {
            UIWindowManager.Singleton.CreateWindow<UIStageEditor>();
        }
        UIWindowManager.Singleton.GetUIWindow<UIStageEditor>().ShowWindow();
        GlobalVars.EditStageMode = true;
    }
    /// <summary>
    /// Adds progress to the target score, which OnUpdate then counts toward. The player's slot is
    /// the first sorted entry whose TempScore is no higher than the current challenge score, and
    /// that entry's OrderIndex becomes the shown rank.
    /// </summary>
    public void OnChangeProgress(int progress)
    {
        m_targetScore = progress + m_targetScore;
        var index=m_rankEntries.FindIndex(p => p.TempScore <= ChallengeManager.CurrChallengeScore);
        var myRank = m_rankEntries[index].OrderIndex;
        if (index != -1)
        {
            // Panel position and clip offset move by equal and opposite amounts per 60-unit row.
            // For example, index 3 gives a Y of 50 and an offset of -200.
            m_targetY = -130 + 60 * index;
            m_targetOffset = -20 - 60 * (index);
        }
        // Only a real rank change queues the animation, which OnUpdate plays after the scroll
        // finishes.
        if (m_targetRank != myRank)
        {
            m_needPlayAnim = true;
        }
        m_targetRank = myRank;
        SetRankTxt(myRank);
    }

    public void OnChangeStep(int curStep)
    {
        m_moveStep.SetNumberRapid(curStep);
        // Below 5 moves the small StepChange animation plays; at 5 or more it plays StepChangeBig.
        if (curStep < 5)
        {
            m_stepChangeAnim.Play("StepChange");
        }
        else
        {
            m_stepChangeAnim.Play("StepChangeBig");
        }
        // Fires the bottom window's tip only when the count goes from exactly 6 to 5, and only
        // while the game flow is still before the sugar crush animation. Reset sets m_lastStep to
        // 0, so a stage that starts at 5 moves does not trigger it.
        if (curStep <= 5 && GameLogic.Singleton.GetGameFlow().ToInt() < TGameFlow.EGameState_SugarCrushAnim.ToInt() && m_lastStep == 6 && curStep == 5)
        {
            UIGameBottom bottom = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
            bottom.ShowTip();
        }
        m_lastStep = curStep;
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        var scoreSpeed = Time.deltaTime * 5;
        var scrollSpeed = Time.deltaTime * 5;
        var previousScore = m_currentScore;
        // Each frame covers deltaTime * 5 of the remaining gap; at 60 fps that is about 8%. Step
        // cuts it to whole units and moves at least one, so the values reach their targets.
        m_currentScore = (int)Step(m_currentScore, m_targetScore, scoreSpeed);
        m_currentY = Step(m_currentY, m_targetY, scrollSpeed);
        m_currentOffset = Step(m_currentOffset, m_targetOffset, scrollSpeed);
        // A jump of 50 or more since the last shown value writes the animated score. Any smaller
        // change writes the target score straight away and records it as the last shown value.
        if (previousScore != m_currentScore)
        {
            if ((m_currentScore - m_lastChangeScore) >= 50)
            {
                m_lastChangeScore = m_currentScore;
                m_score.SetNumber(m_currentScore, 0.1f);
            }
            else
            {
                m_lastChangeScore = m_targetScore;
                m_score.SetNumber(m_targetScore, 0.1f);
            }

        }

        // While the scroll is moving, the panel and clip follow the stepped values. The rank
        // animation waits until both reach their targets.
        if (m_currentY != m_targetY)
        {
            m_rankPanel.LocalPositionY(m_currentY);
            m_rankPanel.clipOffset = new Vector2(0, m_currentOffset);
        }
        else if (m_needPlayAnim)
        {
            m_rankChangeAnim.enabled = true;
            m_needPlayAnim = false;
            m_rankChangeAnim.Play();
        }
    }

    /// <summary>
    /// One frame's lerp toward the target cut to whole units: at least one unit, never past it.
    /// </summary>
    static float Step(float current, float target, float t)
    {
        // The float is truncated toward zero. For example, current 10, target 12 and t 0.08 give
        // 10.16, which becomes 10, so the forced single step moves it to 11. Mathf.Lerp clamps t,
        // so a frame with t of 1 or more lands on the target.
        float next = (int)Mathf.Lerp(current, target, t);
        if (next == current && current != target)
        {
            next = current < target ? current + 1 : current - 1;
        }
        return next;
    }
    public void Reset()
    {
        // The top user is the first entry of RankManager's list; with no entries its widget is
        // hidden.
        var first = RankManager.Singleton.GetRankList().FirstOrDefault();
        if (first == null)
        {
            m_topUser.gameObject.SetActive(false);
        }
        else
        {
            m_topUser.gameObject.SetActive(true);
            m_topUser.FindComponent<SocialHeadTexture>("SocialHead").TryDisplayHead(first.HeadUrl);
            // ChallengeScore packs the level in units of 10000000 above the score, so subtracting
            // level times 10000000 leaves the plain score. For example, 30004521 at level 3 shows
            // 4521.
            m_topUser.FindComponent<UILabel>("Score").text = (first.ChallengeScore - 10000000 * first.ChallengeLevel).ToString();
        }
        m_rankEntries.Clear();
        // The player's own entry uses the same packing: progress 3 with score 4521 gives a
        // ChallengeScore of 30004521 and a TempScore of 4521.
        m_myData = new CloudChallenge() { ChallengeLevel = ChallengeManager.CurrChallengeProgress, HeadUrl = CloudLoginManager.Instance.CurrentUser.HeadUrl, ChallengeScore = ChallengeManager.CurrChallengeProgress * 10000000 + ChallengeManager.CurrChallengeScore, UserId = CloudLoginManager.Instance.CurrentUser.UserId, TempScore = ChallengeManager.CurrChallengeScore };
        CloudStore.Instance.CurrLevelChallengeRankList.ForEach(p =>
        {
            // Skips the player's cloud entry, because the freshly built m_myData replaces it.
            if (p.UserId == CloudLoginManager.Instance.CurrentUser.UserId)
            {
                return;
            }
            p.OrderIndex = 0;
            // TempScore strips the level packing. An entry at level 0 keeps its ChallengeScore as
            // it is.
            if (p.ChallengeLevel > 0)
            {
                p.TempScore = p.ChallengeScore - p.ChallengeLevel * 10000000;
            }
            else
            {
                p.TempScore = p.ChallengeScore;
            }
            m_rankEntries.Add(p);
        });
        m_rankEntries.Add(m_myData);

        var baseRank = ChallengeManager.CurrChallengeRank + 1;
        // Sorting by the packed value puts a higher level first, and within a level the higher
        // score first.
        m_rankEntries = m_rankEntries.OrderByDescending(p => p.ChallengeScore).ToList();
        for (int i = 0; i < m_rankUsers.Count; i++)
        {
            m_rankUsers[i].Trans.gameObject.SetActive(false);
            if (i < m_rankEntries.Count)
            {
                // Ranks count up from the entry count below baseRank. For example, 5 entries and a
                // CurrChallengeRank of 9 give a baseRank of 10 and ranks 5 to 9.
                m_rankEntries[i].OrderIndex = baseRank - m_rankEntries.Count + i;
                m_rankUsers[i].Trans.LocalPositionY(m_otherTrans.localPosition.y - 60 * i);
                m_rankUsers[i].Refresh(m_rankEntries[i]);
                m_rankUsers[i].Trans.gameObject.SetActive(true);
                // The last row is placed and filled but stays hidden.
                if (i == m_rankEntries.Count - 1)
                {
                    m_rankUsers[i].Trans.gameObject.SetActive(false);
                }
            }
        }
        // Called here to set the rank text and m_targetRank. The score targets it touches are
        // zeroed a few lines below.
        OnChangeProgress(m_myData.TempScore);
        var index = m_rankEntries.FindIndex(p => p.TempScore <= ChallengeManager.CurrChallengeScore);
        // A player who scores below every entry falls back to the last row.
        if (index == -1)
        {
            index = m_rankEntries.Count - 1;
        }
        m_targetY = -130 + 60 * index;
        m_targetOffset = -20 - 60 * (index);
        // Copies the targets into the current values and applies them at once, so the leaderboard
        // jumps to the player's row instead of scrolling there.
        m_currentOffset = m_targetOffset;
        m_currentY = m_targetY;
        m_rankPanel.LocalPositionY(-130 + 60 * index);
        m_rankPanel.clipOffset = new Vector2(0, -20 - 60 * (index));
        m_tipScale.gameObject.SetActive(false);
        m_lastStep = 0;
        m_lastChangeScore = 0;
        m_currentScore = 0;
        m_targetScore = 0;
        m_score.SetNumberRapid(0);
        OnChangeStep(GameLogic.Singleton.PlayingStageData.StepLimit);
        // Hides every goal slot; RefreshTarget later shows those with a goal and plays their
        // pop-in.
        for (int i = 0; i < StageData.CollectSlotCount; i++)
        {
            m_collectTargets[i].gameObject.SetActive(false);
        }
        int goalCount = 0;
        for (int i = 0; i < StageData.CollectSlotCount; i++)
        {
            var collectSprite = m_collectTargets[i].GetComponent<UISprite>();
            var finishSprite = m_collectTargets[i].FindComponent<UISprite>("State");
            var countLabel = m_collectTargets[i].FindComponent<UILabel>("CollectNum");
            collectSprite.gameObject.SetActive(false);
            Color tempColor;
            // Starts each count label with the last configured colour, which serves as the default
            // for colours not matched by the switch.
            ColorUtility.TryParseHtmlString(CustomConfig.CollectCountColor[CustomConfig.CollectCountColor.Length - 1], out tempColor);
            countLabel.color = tempColor;
            countLabel.text = GlobalVars.CurStageData.CollectCount[i].ToString();
            collectSprite.spriteName = CapBlock.CollectColorToIcon(GlobalVars.CurStageData.CollectColors[i], false);
            switch (GlobalVars.CurStageData.CollectColors[i])
            {
                case TBlockColor.Red:
                case TBlockColor.Cyan:
                case TBlockColor.Blue:
                case TBlockColor.Yellow:
                case TBlockColor.Green:
                case TBlockColor.Purple:
                    // For the six block colours, the colour's enum value minus one indexes
                    // CustomConfig.CollectCountColor.
                    int colorIndex = GlobalVars.CurStageData.CollectColors[i].ToInt() - 1;
                    ColorUtility.TryParseHtmlString(CustomConfig.CollectCountColor[colorIndex], out tempColor);
                    countLabel.color = tempColor;
                    break;
            }
            if (GlobalVars.CurStageData.CollectCount[i] > 0)
            {
                goalCount++;
            }
        }
        // Shifts the goal group to centre the visible slots: 1 goal at 110, 2 at 75, 3 at 35, 4 at
        // 0. Any other count leaves the position unchanged.
        if (goalCount == 1)
        {
            m_collectTrans.LocalPositionX(110);
        }
        if (goalCount == 2)
        {
            m_collectTrans.LocalPositionX(75);
        }
        if (goalCount == 3)
        {
            m_collectTrans.LocalPositionX(35);
        }
        if (goalCount == 4)
        {
            m_collectTrans.LocalPositionX(0);
        }

        RefreshUsers();

    }

    /// <summary>
    /// Redraws every pet slot from PetManager. Slots at or beyond ChallengeTakePetCount show the
    /// lock, and an unlocked slot with no pet shows UserNone with an empty bar.
    /// </summary>
    internal void RefreshUsers()
    {
        for (int i = 0; i < PetManager.MaxPetPosition; i++)
        {
            var usertrans = m_usersTrans[i];
            var petId = PetManager.Singleton.PetsUsedInChallenge[i];
            var petObj = PetManager.Singleton.GetPetObj(petId);
            var slider = m_usersTrans[i].transform.FindComponent<UISprite>("UserProgress");
            var lockIcon = m_usersTrans[i].transform.FindComponent<UISprite>("Lock");
            var progresstxt = m_usersTrans[i].transform.FindComponent<UILabel>("ProgressTxt");
            var icon = m_usersTrans[i].transform.FindComponent<UISprite>("UserBig");
            if (i < LocalUser.Current.ChallengeTakePetCount)
            {
                lockIcon.gameObject.SetActive(false);

                if (petId != PetEnum.EMPTY)
                {
                    usertrans.normalSprite = "User" + petId.ToInt();
                    icon.spriteName = "User" + petId.ToInt();
                    slider.spriteName = "ProgressSmall_" + petObj.petData.collectColor.ToInt();
                    if (petObj.collectPower > 0)
                    {
                        // Fill is collected power over needed power; for example, power 3 out of
                        // 12 fills the bar a quarter. Power of zero or less gives an empty bar.
                        slider.fillAmount = (float)petObj.collectPower / (float)PetManager.Singleton.GetNeedPower(petObj);
                    }
                    else
                    {
                        slider.fillAmount = 0;
                    }
                    // The power counter text appears only for pets of type Attrack.
                    if (petObj.petData.type == PetType.Attrack)
                    {
                        progresstxt.text = petObj.collectPower + "/" + PetManager.Singleton.GetNeedPower(petObj);
                        progresstxt.gameObject.SetActive(true);
                    }
                    else
                    {
                        progresstxt.gameObject.SetActive(false);
                    }
                }
                else
                {
                    progresstxt.gameObject.SetActive(false);
                    usertrans.normalSprite = "UserNone";
                    slider.fillAmount = 0;
                }
            }
            else
            {
                progresstxt.gameObject.SetActive(false);
                usertrans.normalSprite = "UserNone";
                lockIcon.gameObject.SetActive(true);
                slider.fillAmount = 0;
            }
        }
    }

    internal void SetChallengeScore(int currChallengeScore)
    {
        // Sets the label at once and aligns the target, so the score does not count up from an
        // older value.
        m_score.SetNumberRapid(currChallengeScore);
        m_targetScore = currChallengeScore;
    }

    internal void ClearPetProgress()
    {
    }

    /// <summary>
    /// Expects an in-game pet of this colour to be in PetsUsedInChallenge, because its index there
    /// selects the slot animation.
    /// </summary>
    internal void PlayerPetCollectAnim(TBlockColor color)
    {
        var petObj = PetManager.Singleton.GetInGamePetByColor(color);
        int index = PetManager.Singleton.PetsUsedInChallenge.IndexOf(petObj.petData.id);
        m_petAnims[index].Play();
    }
    /// <summary>
    /// Uses the same colour-to-slot lookup as PlayerPetCollectAnim and returns the slot transform.
    /// </summary>
    internal Transform GetPetCollectImgTrans(TBlockColor  color)
    {
        var petObj = PetManager.Singleton.GetInGamePetByColor(color);
        int index = PetManager.Singleton.PetsUsedInChallenge.IndexOf(petObj.petData.id);
        return m_usersTrans[index].transform;
    }

    /// <summary>
    /// Wraps one leaderboard row. The constructor looks up its labels and head texture once, so
    /// Refresh only writes values.
    /// </summary>
    class HeadRankUser
    {
        public Transform Trans;
        public HeadRankUser(Transform trans)
        {
            Trans = trans;
            Rank = trans.FindComponent<UILabel>("Rank");
            Score = trans.FindComponent<UILabel>("Score");
            Head = trans.FindComponent<SocialHeadTexture>("SocialHead");
        }
        public UILabel Rank { get; set; }
        public UILabel Score { get; set; }
        public SocialHeadTexture Head { get; set; }

        public void Refresh(CloudChallenge data)
        {
            Rank.text = data.OrderIndex.ToString();
            Score.text = data.TempScore.ToString();
            Head.TryDisplayHead(data.HeadUrl);
        }
    }
    /// <summary>
    /// Sets both the rank counter and the player's own row, which always shows the current
    /// challenge score and the logged-in user's head.
    /// </summary>
    public void SetRankTxt(int rank)
    {
        m_rank.SetNumberRapid(rank);
        m_rankHeadUser.Rank.text = rank.ToString();
        m_rankHeadUser.Score.text = ChallengeManager.CurrChallengeScore.ToString();
        m_rankHeadUser.Head.TryDisplayHead(CloudLoginManager.Instance.CurrentUser.HeadUrl);
    }

    internal void RefreshPetCollectPorgress(TBlockColor collectColor)
    {
        RefreshUsers();
    }
    /// <summary>
    /// The player's entry as built by Reset; it sits in m_rankEntries with the cloud entries.
    /// </summary>
    private CloudChallenge m_myData;

    internal void PlayAddPetJokeStepAnim()
    {
        int jokeIndex = PetManager.Singleton.PetsUsedInChallenge.IndexOf(PetEnum.Pet_Joke);
        // Screen positions are taken now, before the delay, so the flight uses where the slot and
        // step counter were at the call.
        var frompos = UIToolkits.GetUIObjectScreenPos(m_usersTrans[jokeIndex].transform, CurCamera);
        var topos = UIToolkits.GetUIObjectScreenPos(m_stepChangeAnim.transform, CurCamera);
        var userBig = UIToolkits.FindComponent<UISprite>(m_usersTrans[jokeIndex].transform, "UserBig");
        var scale = userBig.GetComponent<TweenScale>();
        var alpha = userBig.GetComponent<TweenAlpha>();
        userBig.gameObject.SetActive(true);
        scale.direction = AnimationOrTween.Direction.Forward;
        alpha.direction = AnimationOrTween.Direction.Forward;
        scale.ResetToBeginning();
        alpha.ResetToBeginning();
        scale.PlayForward();
        alpha.PlayForward();
        // After Timer's delay of 1, the sprite flies from the Joke slot to the move counter. On
        // arrival it adds 2 moves to both stage data objects, keeping them equal, and redraws the
        // counter.
        Timer.AddDelayFunc(1, () =>
        {
            FlyEffectManager.Singleton.AddFlyEffect(FlyEffectCase.UISingleSpriteOnUI, "JokeAddStep", frompos, topos, 1, 0, () =>
            {
                userBig.gameObject.SetActive(false);
                GlobalVars.CurStageData.StepLimit += 2;
                GameLogic.Singleton.PlayingStageData.StepLimit += 2;
                OnChangeStep(GameLogic.Singleton.PlayingStageData.StepLimit);
            });
        });
    }

    internal float PlayAddPetAddScoreAnim(int addScore)
    {
        int pirateIndex = PetManager.Singleton.PetsUsedInChallenge.IndexOf(PetEnum.Pet_Pirate);
        var userBig = UIToolkits.FindComponent<UISprite>(m_usersTrans[pirateIndex].transform, "UserBig");
        var scale = userBig.GetComponent<TweenScale>();
        var alpha = userBig.GetComponent<TweenAlpha>();
        userBig.gameObject.SetActive(true);
        scale.direction = AnimationOrTween.Direction.Forward;
        alpha.direction = AnimationOrTween.Direction.Forward;
        scale.ResetToBeginning();
        alpha.ResetToBeginning();
        scale.PlayForward();
        alpha.PlayForward();
        // Returned to the caller as the time to wait. The score itself is added when the delayed
        // callback runs OnChangeProgress.
        float waitTime=2.5f;
        Timer.AddDelayFunc(1, () =>
        {
            userBig.gameObject.SetActive(false);
            OnChangeProgress(addScore);
        });
        return waitTime;
    }
}
