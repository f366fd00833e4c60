/*
 * Drives the challenge lobby screen: a 20-row room leaderboard, the player's pet slots, the
 * countdown to the round's end, and the button that spends a free chance or coins to enter a
 * challenge stage. OnCreate caches child widgets, wires every button and builds the pooled rank
 * rows and dialog items. OnShow and OnFinishLoadingRank fill the widgets from RankManager,
 * CloudStore and PetManager; InitCloudData joins a room or reloads rank data and then calls
 * OnFinishLoadingRank. OnUpdate runs each frame: it fades the mask, pins the player's own row over
 * the scrolling list, drives the chat-like dialogs and leaves the screen through OnBack when the
 * countdown reaches zero.
 */
using WeldaNix;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using GameAnalyticsSDK.Wrapper;
using WeldaNix.View;
using Umeng;

public class UIChallengeList : UIWindow
{
    UILabel m_CountDown;
    UILabel m_CountDownShadow;
    UILabel m_notice;

    UILabel m_chanceLeft;

    UILabel m_sectionLabel;

    UIButton m_challengeBtn;

    Transform m_clipPanel;
    /// <summary>
    /// Guards against a second start while a challenge is being entered. It is set in
    /// TryToStartChallenge, cleared only when payment fails or in OnShow, and also blocks
    /// CancelBtn.
    /// </summary>
    bool m_isClick = false;
    Animation m_countDownAnim;
    Transform m_myRankItem;
    UIPanel m_darkpanel;
    TweenAlpha m_maskAlpha;
    /// <summary>
    /// Static, so every instance shares one manager. Each OnCreate replaces it with a new one bound
    /// to that window's dialog rows.
    /// </summary>
    private static DialogManager m_dialogManager;
    TweenScale m_petPanelScale;
    private int m_curSelectPetPosition;
    private PetEnum m_curSelectPetID;
    UIButton m_petitem;
    /// <summary>
    /// A non-null value makes OnBack close the pet panel instead of leaving, and keeps the dark
    /// mask up in OnUpdate.
    /// </summary>
    private Transform m_popTrans = null;

    public override void OnCreate()
    {
        base.OnCreate();
        m_CountDown = this.GetChildComponent<UILabel>("TimeTxt");
        m_CountDownShadow = this.GetChildComponent<UILabel>("TimeTxtShadow");
        m_challengeBtn = this.GetChildComponent<UIButton>("ChallengeBtn");
        m_notice = this.GetChildComponent<UILabel>("Notice");
        m_chanceLeft = this.GetChildComponent<UILabel>("ChanceTxt");
        m_countDownAnim = this.GetChildComponent<Animation>("TimeTxt");
        m_petitem = GetChildComponent<UIButton>("PetItem");
        m_myRankItem = this.GetChildComponent<Transform>("RankItemMySelf");
        m_petPanelScale = this.GetChildComponent<TweenScale>("PetPanel");
        m_clipPanel = this.GetChildComponent<Transform>("ClipPanel");
        m_darkpanel = this.GetChildComponent<UIPanel>("Mask");
        m_maskAlpha = this.GetChildComponent<TweenAlpha>("Mask");
        m_sectionLabel = this.GetChildComponent<UILabel>("SectionLabel");
        // Scales the whole window to screen height against a 1136-pixel reference layout. For
        // example, a height of 1704 gives a scale of 1.5 and 1136 gives 1.
        var scale = BaseApplication.BaseSingleton.Height / 1136f;
        this.mUIObject.transform.localScale = new Vector3(scale, scale, scale);

        m_dialogManager = new DialogManager("ChallengeDialog");
        AddChildComponentMouseClick("RoomBtn", () =>
        {
            // The lookup uses the room id stored on the current cloud user.
            var room = ChallengeManager.ChallengeRooms.FirstOrDefault(p => p.RoomId == CloudStore.Instance.CurrentUser.ChallengeRoomId);
            // Until the room is joined (or when the join failed) there is no room to leave.
            if (room == null)
            {
                return;
            }
            // Activity rooms cannot be switched, so the room list is not opened for them.
            if (room.Area1 == "activity")
            {
                UIMessageBox.Show("您正在活动比赛中!为保证公平不能随意退出!", true);
                return;
            }
            if (UIWindowManager.Singleton.GetUIWindow<UIChallengeRoomList>() == null)
            {
                UIWindowManager.Singleton.CreateWindow<UIChallengeRoomList>();
            }
            UIWindowManager.Singleton.GetUIWindow<UIChallengeRoomList>().ShowWindow();

        });
        AddChildComponentMouseClick("RewardBtn", () =>
        {
            if (UIWindowManager.Singleton.GetUIWindow<UIChallengeRuleAndReward>() == null)
            {
                UIWindowManager.Singleton.CreateWindow<UIChallengeRuleAndReward>();
            }
            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIChallengeRuleAndReward>());
        });
        AddChildComponentMouseClick("UserInfoBtn", () =>
        {
            // Only pets whose data flags canUseInChallenge == 1 count, the same filter
            // OnPopPetList uses.
            var validPets = PetManager.Singleton.MyPets.Values.Where(p => p.petData.canUseInChallenge == 1).ToList();
            if (validPets.Count > 0)
            {
                UIWindowManager.Singleton.GetUIWindow<UIPetList>().ShowPetList(PetEnum.Pet_Bear);
            }
            else
            {
                UIMessageBox.Show(Localization.Get("NoMorePet"), true);
            }
        }
        );
        AddChildComponentMouseClick("WeekRankBtn", () =>
        {
            if (UIWindowManager.Singleton.GetUIWindow<UIWeekRankList>() == null)
            {
                UIWindowManager.Singleton.CreateWindow<UIWeekRankList>();
            }

            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIWeekRankList>());
            // show waiting text
            WindowHelper.LoadingData(UIWindowManager.Singleton.GetUIWindow<UIWeekRankList>(), true);

            CloudStore.Instance.GetChallengeWeekRank(GlobalVars.ServerTime.WeekOfYear(), () =>
            {
                if (CloudStore.Instance.ChallengeWeekList.Count > 0)
                {
                    //turn off waiting text
                    WindowHelper.LoadingData(UIWindowManager.Singleton.GetUIWindow<UIWeekRankList>(), false);
                    CloudStore.Instance.ChallengeWeekRank = 0;
                    // The loop walks backwards and overwrites on every match, so the rank kept is
                    // index + 1 of the earliest matching entry. For example, a match at index 4
                    // gives rank 5. The rank stays 0 when the account is absent.
                    for (int i = CloudStore.Instance.ChallengeWeekList.Count - 1; i >= 0; i--)
                    {
                        if (CloudStore.Instance.ChallengeWeekList[i].UserId.Equals(CloudStore.Instance.CurrentUser.Account))
                        {
                            CloudStore.Instance.ChallengeWeekRank = i + 1;
                        }
                    }
                    UIWindowManager.Singleton.GetUIWindow<UIWeekRankList>().RefreshData();
                }
                else
                {
                    LoginState.Instance.ClosePopUpWindow();
                    UIMessageBox.Show(Localization.Get("WeekRankNotStart"), true);
                }
            }, () =>
            {
                // Runs when the request fails. It closes the pop-up that was opened above and
                // reports a server timeout.
                LoginState.Instance.ClosePopUpWindow();
                UIMessageBox.Show(Localization.Get("ServerTimeOut"), true);
            });
        });
        AddChildComponentMouseClick("RewardBtn1", () =>
        {
            UIWindowManager.Singleton.GetUIWindow<UIChallengeRuleAndReward>().ShowReward();
        });

        AddChildComponentMouseClick("ChallengeBtn", () =>
        {
            if (LocalUser.Current.IsDefaultName())
            {
                // A player with the default name must pick one first. TryToStartChallenge is
                // passed as the callback that continues after the rename.
                UIWindowManager.Singleton.CreateWindow<UIChangeName>().ShowChangeNameUI("起个名字一起玩挑战赛!", TryToStartChallenge);
            }
            else
            {
                TryToStartChallenge();
            }
        });

        AddChildComponentMouseClick("CancelBtn", () =>
        {
            if (m_isClick)
                return;
            this.OnBack();
        });

        //for pets
        for (int i = 0; i < PetManager.MaxPetPosition; i++)
        {
            UIButton petbtn = this.GetChildComponent<UIButton>("Pet" + (i + 1) + "Btn");
            m_petPosBtns.Add(petbtn);
            AddChildComponentMouseClick(petbtn.name, OnPopPetList);
        }

        GameObject item = this.GetChildComponent<Transform>("RankItem1").gameObject;
        GameObject dialogItem = this.GetChildComponent<Transform>("DialogItem").gameObject;
        var transList = new List<Transform>();
        var myRankItemList = new List<Transform>();
        myRankItemList.Add(item.transform);
        // RankItem1 is the template, and 19 clones named RankItem2 to RankItem20 are added beside
        // it under the same parent. DisplayList finds them by these names and sets each row's Y
        // position.
        for (int i = 2; i <= 20; i++)
        {
            GameObject clone = GameObject.Instantiate(item);
            clone.transform.parent = item.transform.parent;
            clone.transform.localScale = item.transform.localScale;
            clone.transform.localPosition = item.transform.localPosition;
            clone.name = "RankItem" + i;
            myRankItemList.Add(clone.transform);
        }
        // Twenty dialog items are created. The dialog manager receives them together with the 20
        // rank rows.
        for (int i = 0; i < 20; i++)
        {
            transList.Add(UIToolkits.Instantiate(dialogItem).transform);
        }
        m_dialogManager.SetDialogTrans(transList, myRankItemList, this);
    }
    /// <summary>
    /// Enters a challenge, paying with a held challenge item if UseItem succeeds, otherwise with
    /// coins at the configured price. If coins also fail, the click guard is released and the coin
    /// store opens in whichever app state is current.
    /// </summary>
    private void TryToStartChallenge()
    {
        if (m_isClick) return;

        m_isClick = true;
        bool isFree = GameUserItemManager.Instance.UseItem(PurchasedItem.Item_Challenge);
        if (isFree)
        {
            StartChallenge();
        }
        else
        {
            int requireCoins = CapsConfig.GetItemPrice(PurchasedItem.Item_Challenge);
            if (PaymentManager.GetInstance().ConsumeCoins(requireCoins))
            {
                if (GlobalVars.UseSFX)
                {
                    AudioController.Play("Purchase");
                }
                // Adds the coins spent to ChallengeManager's running total for challenge
                // purchases.
                ChallengeManager.CostCoinsInChallenge += requireCoins;
                // Each analytics backend is reported to only when its flag in GameEnviroment is
                // on.
                if (GameEnviroment.Instance.EnableTD)
                {
                    TDGAItem.OnPurchase(PurchasedItem.Item_Challenge.ToString(), 1, requireCoins);
                }
                if (GameEnviroment.Instance.EnableUMeng)
                {
                    GA.Use(PurchasedItem.Item_Challenge.ToString(), 1, requireCoins);
                }
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("Challenge:BuyChance" + PurchasedItem.Item_Challenge.ToString(), CapsConfig.GetItemPrice(PurchasedItem.Item_Challenge));
                    GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", CapsConfig.GetItemPrice(PurchasedItem.Item_Challenge), "Challenge", PurchasedItem.Item_Challenge.ToString());
                }
                StartChallenge();
            }
            else
            {
                m_isClick = false;
                if (BaseApplication.BaseSingleton.CurStateEnum == BaseApplication.State.LoginState)
                {
                    LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
                }
                else
                {
                    GameState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
                }
            }
        }
    }

    /// <summary>
    /// Plays the panel's scale tween backwards and deactivates the panel when it finishes.
    /// EventDelegate.Set replaces any earlier finish handler rather than adding another.
    /// </summary>
    private void HideSelectPetPanel()
    {
        m_petPanelScale.PlayReverse();
        EventDelegate.Set(m_petPanelScale.onFinished, () =>
        {
            this.m_petPanelScale.gameObject.SetActive(false);
        });
    }
    /// <summary>
    /// Handles a click on a pet slot. UIButton.current is the NGUI button being clicked, and its
    /// index in m_petPosBtns is the slot position. Owned slots (position below
    /// ChallengeTakePetCount) open the worker picker. Any other slot opens the purchase window for
    /// that position.
    /// </summary>
    private void OnPopPetList()
    {
        if (UIButton.current == null)
        {
            return;
        }
        var validPets = PetManager.Singleton.MyPets.Values.Where(p => p.petData.canUseInChallenge == 1).ToList();
        if (validPets.Count > 0)
        {
            this.m_curSelectPetPosition = m_petPosBtns.IndexOf(UIButton.current);
            if (LocalUser.Current.ChallengeTakePetCount > m_curSelectPetPosition)
            {
                UIWindowManager.Singleton.GetUIWindow<UISelectUser>().SelectWorker((workerId) =>
                {
                    // A pet already placed in any slot is not placed again. The slots are
                    // refreshed either way.
                    if (!PetManager.Singleton.PetsUsedInChallenge.Contains((PetEnum)workerId))
                    {
                        PetManager.Singleton.PetsUsedInChallenge[m_curSelectPetPosition] = (PetEnum)workerId;
                        PetManager.Singleton.Save();
                    }
                    RefreshPetPosition();
                });
            }
            else//还没购买这个位置，打开购买位置界面
            {
                UIWindowManager.Singleton.CreateWindow<UIBuyPetPosition>().BuyPosition(m_curSelectPetPosition);
            }
        }
        else
        {
            UIMessageBox.Show(Localization.Get("NoMorePet"), true);
        }
    }

    List<UIButton> m_petPosBtns = new List<UIButton>();
    Dictionary<PetEnum, UIButton> m_petToSelectBtns = new Dictionary<PetEnum, UIButton>();

    /// <summary>
    /// Redraws every pet slot from PetManager.PetsUsedInChallenge and the count of owned slots.
    /// Each slot takes one of three looks: owned (empty with a blinking add hint, or showing the
    /// pet icon and level), the first unowned slot (locked but clickable to buy), or a later slot
    /// (locked with its button component turned off). For example, with ChallengeTakePetCount 2,
    /// slots 0 and 1 are owned, slot 2 is buyable, and any slot after it is disabled.
    /// </summary>
    public void RefreshPetPosition()
    {
        for (int i = 0; i < PetManager.MaxPetPosition; i++)
        {
            Transform blink = this.GetChildComponent<Transform>("BlinkAnim" + (i + 1));
            Transform pettrans = this.GetChildComponent<Transform>("PetTrans" + (i + 1));
            UISprite background = UIToolkits.FindComponent<UISprite>(m_petPosBtns[i].transform, "Background");
            UISprite content = UIToolkits.FindComponent<UISprite>(pettrans, "PetIcon");
            UILabel levelLabel = UIToolkits.FindComponent<UILabel>(pettrans, "PetLevel");
            UILabel levelLabel1 = UIToolkits.FindComponent<UILabel>(pettrans, "PetLevel1");
            UISprite lockSprite = UIToolkits.FindComponent<UISprite>(pettrans, "Lock");
            UILabel Addtxt = UIToolkits.FindComponent<UILabel>(pettrans, "AddTxt");
            // Level labels, the lock and the add text are hidden first. Each branch below then
            // turns on only what its state shows.
            levelLabel.gameObject.SetActive(false);
            levelLabel1.gameObject.SetActive(false);
            m_petPosBtns[i].isEnabled = true;
            lockSprite.gameObject.SetActive(false);
            Addtxt.gameObject.SetActive(false);
            if (i < LocalUser.Current.ChallengeTakePetCount)
            {
                m_petPosBtns[i].enabled = true;
                if (PetManager.Singleton.PetsUsedInChallenge[i] == PetEnum.None)
                {
                    background.spriteName = "NoneWorker";
                    content.gameObject.SetActive(false);
                    blink.gameObject.SetActive(true);
                    Addtxt.gameObject.SetActive(true);
                }
                else
                {
                    background.spriteName = "ChallengePetFrame";
                    blink.gameObject.SetActive(false);
                    // Icon sprites are named "User" followed by the pet's enum value as an
                    // integer.
                    content.spriteName = "User" + PetManager.Singleton.PetsUsedInChallenge[i].ToInt();
                    levelLabel.gameObject.SetActive(true);
                    levelLabel1.gameObject.SetActive(true);
                    content.gameObject.SetActive(true);
                    levelLabel.text = PetManager.Singleton.GetPetObj(PetManager.Singleton.PetsUsedInChallenge[i]).level.ToString();
                }
            }
            else
            {
                if (i == LocalUser.Current.ChallengeTakePetCount)
                {
                    lockSprite.gameObject.SetActive(true);
                    background.spriteName = "NoneWorker";
                    m_petPosBtns[i].enabled = true;
                    content.spriteName = "UserNone";
                    Addtxt.gameObject.SetActive(true);
                }
                else
                {
                    lockSprite.gameObject.SetActive(true);
                    background.spriteName = "NoneWorker";
                    content.spriteName = "UserNone";
                    m_petPosBtns[i].enabled = false;
                    Addtxt.gameObject.SetActive(true);
                }
            }
            content.MakePixelPerfect();
        }
    }

    /// <summary>
    /// Closes the top layer first and returns: the pet panel if one is open, otherwise a visible
    /// room list. Only when neither is open does it leave for the map behind a loading screen. The
    /// optional callback runs inside the loading callback, after the window is hidden.
    /// </summary>
    public void OnBack(Action callback = null)
    {
        if (m_popTrans != null)
        {
            m_popTrans = null;
            HideSelectPetPanel();
            return;
        }
        if(UIWindowManager.Singleton.GetUIWindow<UIChallengeRoomList>() != null && UIWindowManager.Singleton.GetUIWindow<UIChallengeRoomList>().Visible)
        {
            UIWindowManager.Singleton.GetUIWindow<UIChallengeRoomList>().HideWindow(true);
            return;
        }

        GlobalVars.CurAppFlow = TAppFlow.Map;
        // Marking the exit stops OnUpdate from calling OnBack again while the countdown still
        // reads zero.
        m_isWaitingForExit = true;
        UILoading.ShowLoading(() =>
        {
            HideWindow(true);
            HudManager.Instance.SetShowItem(true, true, true, false, true, true, true);
            UILoading.HideLoading();
            if (callback != null)
            {
                callback();
            }

            if (LocalUser.Current.FinishedStageCount == 20)
            {
                MapController.Instance.OnStageClicked(0);
            }

        });

        AudioController.PlayMusic("MapMusic");
        MapController.Instance.ShowMapObj();
    }
    /// <summary>
    /// Leaves for the map at once, with no loading screen and none of OnBack's layered closing.
    /// </summary>
    public void Exit()
    {
        this.m_petPanelScale.gameObject.SetActive(false);
        m_isWaitingForExit = true;
        HideWindow(true);
        HudManager.Instance.SetShowItem(true, true, true, false, true, true, true);
        AudioController.PlayMusic("MapMusic");
        MapController.Instance.ShowMapObj();
    }

    /// <summary>
    /// Used when time runs out: closes every pop-up in the login state before hiding the window and
    /// restoring the map, music and HUD.
    /// </summary>
    public void OnTimeOut()
    {
        LoginState.Instance.CloseAllPopUpWindow();
        HideWindow(true);

        AudioController.PlayMusic("MapMusic");
        MapController.Instance.ShowMapObj();
        HudManager.Instance.SetShowItem(true, true, true, false, true, true, true);
    }

    /// <summary>
    /// Prepares and enters the challenge stage. It records the starting rank, loads the stage data
    /// chosen by ChallengeManager, and switches to the game state inside the loading callback. It
    /// also sets the app flow, clears the item in use, resets progress and sets the rank loading
    /// state to idle, then counts one challenge toward missions.
    /// </summary>
    private void StartChallenge()
    {
        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("Challenge:ChallengeCloudEnter");
            if (CloudStore.Instance.CurrentUser.ChallengeCount == 0)
                GA_Wrapper.AddDesignEvent("Challenge:TotalChallengeUser");
        }

        // A ranked player starts at the room's user count. An unranked player starts one place
        // lower, since they are not yet counted. For example, 30 users gives 30 when ranked and 31
        // when not.
        int currRank = RankManager.Singleton.MyRank > 0 ? RankManager.Singleton.CurrChallengeUserCount : RankManager.Singleton.CurrChallengeUserCount + 1;
        ChallengeManager.CurrChallengeRank = currRank;
        ChallengeManager.SavedCurrChallengeRank = currRank;

        GlobalVars.CurStageNum = ChallengeManager.GetChallengStage(true);
        GlobalVars.CurStageData = StageData.CreateStageData();
        GlobalVars.CurStageData.LoadStageData(GlobalVars.CurStageNum);

        AudioController.StopMusic(1);
        HudManager.Instance.HideAllItem(false);
        UILoading.ShowLoading(() =>
        {
            PetManager.Singleton.LoadPetsForGame();
            BaseApplication.BaseSingleton.ChangeStateNextFrame(BaseApplication.State.GameState);
            CameraEffectManager.Singleton.EndBlurRapid();
            GlobalVars.EnterGame();
            HideWindow(true);
        }, 20f);

        GlobalVars.CurAppFlow = TAppFlow.GameMode_Challenge;
        GlobalVars.UsingItem = PurchasedItem.None;
        ChallengeManager.CurrChallengeProgress = 0;
        RankManager.Singleton.CurLoadingState = RankManager.LoadingState.Idle;

        MissionManager.Instance.InvokeMissionCumulative(MissionManager.MissionCase.Challenge, 1);
    }
    public void InitCloudData()
    {
        // A room id of 0 means no room has been joined yet. The player is auto-joined, then the
        // rank data loads. If the join fails, the loading state is set to Failed and nothing more
        // is shown.
        if (CloudStore.Instance.CurrentUser.ChallengeRoomId == 0)
        {
            RankManager.Singleton.CurLoadingState = RankManager.LoadingState.Loading;
            CloudStore.Instance.AutoJoinRoom(() =>
            {
                RankManager.Singleton.InitChallengeData(() =>
                {
                    OnFinishLoadingRank();
                });
            }
            , () =>
            {
                RankManager.Singleton.CurLoadingState = RankManager.LoadingState.Failed;

            });
        }
        else if (!RankManager.Singleton.IsCachedDataAvailable())
        {
            RankManager.Singleton.InitChallengeData(() =>
            {
                OnFinishLoadingRank();
            }, true);
        }

    }
    private bool m_isWaitingForExit = false;
    private float m_toShowDialogTime = 0;
    public override void OnShow()
    {
        base.OnShow();
        // Stores the show time so that OnUpdate starts the dialogs about 3 seconds later.
        m_toShowDialogTime = Timer.GetSysTimeSinceStartUp();
        m_dialogManager.Clear(true);
        this.GetChildComponent<UILabel>("ChallengeDay").text = GlobalVars.ServerTime.ToString("yyyy/MM/dd");

        this.GetChildComponent<UILabel>("EmptyInfo").gameObject.SetActive(false);
        GlobalVars.CurAppFlow = TAppFlow.ChallengeScreen;
        // Progress -1 marks that no challenge is under way while this screen is up.
        ChallengeManager.CurrChallengeProgress = -1;
        HudManager.Instance.HideAllItem(false);

        m_isWaitingForExit = false;
        Timer.AddDelayFunc(0.5f, () => AudioController.PlayMusic("ChallengeUI"));

        if (CloudStore.Instance.CurrentUser.ChallengeCount == 0)
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                GA_Wrapper.AddDesignEvent("Challenge:FirstOpenChallengeUI");
                GA_Wrapper.AddDesignEvent("Challenge:FirstOpenChallengeLevel" + LocalUser.Current.StageAvailableCount);

            }
        }

        //visibility of button:challenge
        //wait for clicking this button
        m_isClick = false;

        int chanceCount = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Challenge);
        var costText = this.GetChildComponent<UILabel>("NeedGoldTxt");
        var btnText = this.GetChildComponent<UILabel>("ChallengeBtnTxt");
        m_chanceLeft.text = chanceCount.ToString();
        costText.gameObject.SetActive(false);
        btnText.gameObject.SetActive(true);
        // With no challenge items left, the button shows the coin price instead of its normal
        // text.
        if (chanceCount == 0)
        {
            costText.gameObject.SetActive(true);
            costText.text = CapsConfig.GetItemPrice(PurchasedItem.Item_Challenge).ToString();
            btnText.gameObject.SetActive(false);
        }
        MapController.Instance.HideMapObj();
        m_sectionLabel.text =  string.Format(Localization.Get("ChallengeRoomText"), CloudStore.Instance.CurrentUser.ChallengeRoomId);
        // Cached rank data is drawn at once. Otherwise the list and pet slots are drawn by
        // OnFinishLoadingRank when loading completes.
        if (RankManager.Singleton.IsCachedDataAvailable())
        {
            RefreshList();
            RefreshPetPosition();
        }
        ShowWindowRefresh();
    }

    public void ShowWindowRefresh()
    {
        this.GetChildComponent<UILabel>("UserCountText").text = RankManager.Singleton.CurrChallengeUserCount.ToString() + "名玩家";
        this.GetChildComponent<UILabel>("EmptyInfo").gameObject.SetActive(RankManager.Singleton.CurrChallengeUserCount == 0);
    }

    /// <summary>
    /// Hides the loading text and picks the notice text by rank. Rank 1 uses one text, any other
    /// positive rank another, and 0 (unranked) a third. The list and pet slots are redrawn only
    /// while the window is shown, so a load that finishes while the window is hidden only updates
    /// the notice.
    /// </summary>
    public void OnFinishLoadingRank()
    {
        WindowHelper.LoadingData(this, false);
        // The only value used from the reward lookup is nextRank.
        int gold, reputation, nextRank, nextGold, nextReputation;
        ChallengeManager.GetChallengeReward(RankManager.Singleton.CurrChallengeUserCount, RankManager.Singleton.MyRank,
            out gold, out reputation, out nextRank, out nextGold, out nextReputation);
        if (RankManager.Singleton.MyRank == 1)
        {
            m_notice.text = string.Format(Localization.Get("ChallengeNotice4"), RankManager.Singleton.CurrChallengeUserCount);
        }
        else if (RankManager.Singleton.MyRank > 0)
        {
            // The third argument is the gap between the player's rank and the next reward rank.
            m_notice.text = string.Format(Localization.Get("ChallengeNotice3"), CloudStore.Instance.CurrentUser.ChallengeLevel, RankManager.Singleton.MyRank, RankManager.Singleton.MyRank - nextRank);
        }
        else
        {
            m_notice.text = string.Format(Localization.Get("ChallengeNotice2"), RankManager.Singleton.CurrChallengeUserCount);
        }
        if (this.uiWindowState == UIWindowStateEnum.Show)
        {
            RefreshList();
            RefreshPetPosition();
        }
    }

    /// <summary>
    /// Titles the panel with the current room's name, hides the room button for activity rooms, and
    /// lays out the list from Y 160 in 65-unit steps. OnUpdate uses the same numbers to pin the
    /// player's row.
    /// </summary>
    public void RefreshList()
    {
        var room = ChallengeManager.ChallengeRooms.FirstOrDefault(p => p.RoomId == CloudStore.Instance.CurrentUser.ChallengeRoomId);
        m_sectionLabel.text = room.RoomName;
        if (room.Area1 == "activity")
            this.GetChildComponent<Transform>("RoomBtn").gameObject.SetActive(false);
        DisplayList(RankManager.Singleton.GetRankList(), m_myRankItem, m_clipPanel, 160, 65);
    }

    public override void OnHide()
    {
        base.OnHide();
        ArchivementManager.Instance.RefreshArchivement();
    }
    public override void OnUpdate()
    {
        base.OnUpdate();
        // Fires once, when more than 3 seconds have passed since OnShow and no loading screen is
        // visible. Setting the time back to 0 disables the check until the next show.
        if (Timer.GetSysTimeSinceStartUp() - m_toShowDialogTime > 3f && m_toShowDialogTime > 0f && !UIWindowManager.Singleton.IsVisible<UILoading>())
        {
            m_toShowDialogTime = 0f;
            m_dialogManager.Clear(true);
            m_dialogManager.ShowDialog(10);
        }
        m_dialogManager.Update();
        // The dark mask fades in when the game state has a pop-up or the pet panel is open, and
        // fades out afterwards. The panel is deactivated only when the reverse fade finishes.
        if (BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() != null || m_popTrans != null)
        {
            if (!m_darkpanel.gameObject.activeSelf)
            {
                m_darkpanel.gameObject.SetActive(true);
                // Clearing the finish handlers stops a pending fade-out from deactivating the mask
                // after it has been reopened.
                m_maskAlpha.onFinished.Clear();
                m_maskAlpha.direction = AnimationOrTween.Direction.Forward;
                m_maskAlpha.ResetToBeginning();
                m_maskAlpha.PlayForward();
            }
        }
        else if (m_darkpanel.gameObject.activeSelf)
        {
            m_maskAlpha.onFinished.Clear();
            EventDelegate.Set(m_maskAlpha.onFinished, () =>
            {
                m_darkpanel.gameObject.SetActive(false);
            });
            m_maskAlpha.PlayReverse();
        }

        // Finds which list row holds the player. Above rank 20, DisplayList puts the player's rank
        // at index 15, which is row 16.
        int fixedIndex = RankManager.Singleton.MyRank;
        if (RankManager.Singleton.MyRank > 20)
        {
            fixedIndex = 16;
        }

        // Gives the row's on-screen Y after scrolling, clamped to the visible range of ±160 so the
        // player's row stays pinned at an edge. For example, rank 3 with no scroll gives 160 - 2 *
        // 65 = 30. Rank 10 scrolled up by 600 gives 160 - 585 + 600 = 175, which is pinned at 160.
        float rowY = 160 - (fixedIndex - 1) * 65 + m_clipPanel.localPosition.y;
        float pinnedY = rowY;
        if (rowY > 160f)
        {
            pinnedY = 160;
        }
        if (rowY < -160f)
        {
            pinnedY = -160;
        }
        m_myRankItem.LocalPositionY(pinnedY);

        // m_playDialog is a small state: 0 waits, 1 requests dialogs and 2 means they are showing.
        // Scrolling above the top clears the dialogs and returns to 0. Once the list is back below
        // 0 and the manager has stopped, the dialogs are shown again, once per return.
        if (m_clipPanel.localPosition.y > 0)
        {
            m_dialogManager.Clear(true);
            m_playDialog = 0;
        }
        else if (m_playDialog == 0)
        {
            if (m_clipPanel.localPosition.y < 0 && m_dialogManager.GetState() == DialogManager.DialogManagerState.Stop)
            {
                m_playDialog = 1;

            }
        }
        if (m_playDialog == 1)
        {
            m_playDialog = 2;
            m_dialogManager.Clear(true);
            m_dialogManager.ShowDialog(10);
        }
        m_dialogManager.UpdateDialogPos(-115, 65, 160, (m_clipPanel.localPosition.y - 15));
        long secondsLeft;
        bool danger;
        // A secondsLeft of 0 means the round is over. Before that, the countdown label is updated
        // and its animation plays in the last minute when the helper's danger flag is set.
        string timestr = StringHelper.GetTimeCountDownString(out secondsLeft, out danger);
        if (secondsLeft != 0)
        {
            m_CountDown.text = timestr;
            if (secondsLeft < 300 && danger && secondsLeft < 60)
            {
                m_countDownAnim.Play();
            }
        }
        else
        {
            // Exits only once, and not during a load. Ranked players get the reward pop-up after
            // the map returns.
            if (!m_isWaitingForExit && !GlobalVars.IsLoading)
            {
                OnBack(() =>
                {
                    if (RankManager.Singleton.MyRank > 0)
                    {
                        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIChallengeReward>());
                    }
                });
            }
        }
    }
    int m_playDialog = 0;
    /// <summary>
    /// Lays out up to 20 pooled rows from the rank list and hides rows past the list's end. The
    /// separate pinned row is shown only when the player has a rank. For rows with i &gt; 9, when
    /// the player ranks above 20, the list is taken to continue around the player: rank = MyRank -
    /// 15 + i. For example, with MyRank 50, rows 11 to 20 show ranks 45 to 54.
    /// </summary>
    public static void DisplayList(List<CloudChallenge> list, Transform myRankItem, Transform listTrans, int startY, int height)
    {
        if (RankManager.Singleton.MyRank == 0)
        {
            myRankItem.gameObject.SetActive(false);
        }
        else
        {
            myRankItem.gameObject.SetActive(true);
        }
        for (int i = 0; i < 20; i++)
        {
            Transform target = listTrans.FindChild("RankItem" + (i + 1));
            if (i > list.Count - 1)
            {
                target.gameObject.SetActive(false);
            }
            else
            {
                target.gameObject.SetActive(true);
                target.LocalPositionY(startY - i * height);
                if (list.Count > i)
                {
                    int tmpindex = i;
                    int rank;

                    if (RankManager.Singleton.MyRank > 20 && i > 9)
                    {
                        rank = RankManager.Singleton.MyRank - 15 + i;
                    }
                    else
                    {
                        rank = i + 1;
                    }
                    // Alternate rows get a background stripe, starting with the first row.
                    UIToolkits.FindComponent<UISprite>(target, "RankBg").gameObject.SetActive(i % 2 == 0);
                    // The player's own list row is filled here, and then target switches to the
                    // pinned row. The click handler and the second refresh below therefore go to
                    // the pinned row, and the list row receives no click handler.
                    if (rank == RankManager.Singleton.MyRank)
                    {
                        // The stored score includes 10,000,000 per level, and subtracting it
                        // leaves the displayed score. For example, a score of 30,001,234 at level
                        // 3 shows 1,234.
                        RefreshRankItem(target, rank, list[i].ChallengeName, list[i].ChallengeLevel, list[i].ChallengeScore - 10000000 * list[i].ChallengeLevel, list[i].HeadUrl);
                        target = myRankItem;
                    }
                    // tmpindex is a per-iteration copy, so each click handler opens the details of
                    // its own row's user rather than the loop's final index.
                    UIToolkits.AddChildComponentMouseClick(target.gameObject, () =>
                    {
                        UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(list[tmpindex].UserId);
                    });
                    RefreshRankItem(target, rank, list[i].ChallengeName, list[i].ChallengeLevel, list[i].ChallengeScore - 10000000 * list[i].ChallengeLevel, list[i].HeadUrl);
                }

            }
        }
    }

    /// <summary>
    /// Fills one rank row. Ranks 1 to 3 show a crown sprite named after the rank and hide the rank
    /// label. Rank 0 shows a question mark, and higher ranks show the number. The crown is skipped
    /// when the row has no crown sprite.
    /// </summary>
    public static void RefreshRankItem(Transform rankitem, int rank, string name, int flagCount, int score, string headImg)
    {
        var crownSprite = UIToolkits.FindComponent<UISprite>(rankitem, "crown");
        var rankLabel = UIToolkits.FindComponent<UILabel>(rankitem, "Rank");
        if (crownSprite != null)
        {
            if (rank <= 3 && rank > 0)
            {
                crownSprite.gameObject.SetActive(true);
                crownSprite.spriteName = "ChallengeRank" + rank;
                crownSprite.MakePixelPerfect();
                rankLabel.gameObject.SetActive(false);
            }
            else
            {
                crownSprite.gameObject.SetActive(false);
                rankLabel.gameObject.SetActive(true);
            }
        }

        if (rank == 0)
        {
            rankLabel.text = "？";
        }
        else if (rank > 3)
        {
            rankLabel.text = rank.ToString();
        }
        else
        {
            rankLabel.text = string.Empty;
        }
        var flagTag = UIToolkits.FindComponent<UISprite>(rankitem, "FlagTag");
        flagTag.gameObject.SetActive(false);
        // Shows one flag per level for up to 5 flags. The tag is moved over the last lit flag at Y
        // 16. With a level of 0, no flag and no tag are shown.
        for (int i = 1; i <= 5; i++)
        {
            var flagBg = UIToolkits.FindComponent<UISprite>(rankitem, "Flag" + i);
            if (i <= flagCount)
            {
                flagBg.gameObject.SetActive(true);
                if (i == flagCount)
                {
                    flagTag.gameObject.SetActive(true);
                    flagTag.transform.LocalPositionY(16);
                    flagTag.transform.LocalPositionX(flagBg.transform.localPosition.x);
                }
            }
            else
            {
                flagBg.gameObject.SetActive(false);
            }
        }

        // Names longer than 8 characters are cut to 8 and given an ellipsis, so "ABCDEFGHIJ" shows
        // as "ABCDEFGH...".
        name = name.Length > 8 ? (name.Substring(0, 8) + "...") : name;
        UIToolkits.FindComponent<UILabel>(rankitem, "Name").text = name;
        UIToolkits.FindComponent<UILabel>(rankitem, "Score").text = score.ToString();
        var head = UIToolkits.FindComponent<SocialHeadTexture>(rankitem, "SocialHead");
        head.gameObject.SetActive(true);
        head.TryDisplayHead(headImg);
    }
}
