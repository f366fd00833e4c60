/*
 * Drives the login screen, which plays an intro animation, then shows login or play buttons
 * according to the SDK name and login state, and sends the player into either the comic or the
 * map. OnCreate binds the button handlers once, and in editor or dev builds it also binds a debug
 * panel. Each OnShow hides the play and social buttons and restarts the "open" animation.
 * State_Complete reacts when that animation finishes: it calls RefreshLoginBtn to reveal the right
 * buttons, plays a welcome sound and switches to the looping "open1". OnPlayBtnClick copies the
 * debug toggles into GlobalVars and branches on StageAvailableCount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Match3;
using Match3.Data.Model;
using Spine;
using Spine.Unity;
using Match3.Data;
using Match3.Payment;
using Net.Connection;
using UnityEngine.UI;
using Match3.Utility;
using Match3.Sound;
using Match3.Data.Services;

public class UILogin : UIWindow
{
    /// <summary>
    /// The three debug toggles are assigned only in OpenDebugMode, so outside debug mode they stay
    /// null. OnPlayBtnClick checks for that before reading them.
    /// </summary>
    private UIToggle m_developerMode;
    private UIToggle m_jumpStage;
    private UIToggle m_openFTUE;

    private GameObject m_debugBoard;
    /// <summary>
    /// Counts clicks on DebugBtn and is never reset, so the debug board stays reachable after the
    /// third click for the life of this window.
    /// </summary>
    private int m_clickDebugCount = 0;

    bool m_hasSyncProgressDialogPopup = false;

    public Queue<UIWindow> NeedPopWindowQueue = new Queue<UIWindow>();

    /// <summary>
    /// Picks the random welcome clip suffix in State_Complete.
    /// </summary>
    System.Random m_seed = new System.Random();

    SkeletonAnimation m_open;
    UIButton m_socialLoginBtn;
    UIButton m_qqBtn;
    UIButton m_weChatBtn;
    UIButton m_quickStartBtn;
    UIButton m_playBtn;
    UIButton m_loginOut;
    UILabel m_qqGroup;

    /// <summary>
    /// Set once the "open" animation has completed, which is when RefreshLoginBtn first runs.
    /// </summary>
    bool m_animPlayEnd = false;
    bool m_canPlayGame = false;

    bool m_firstShow = true;
    public UILogin()
    {

    }

    public override WindowCamera GetDefaultCamera()
    {
        return WindowCamera.GameCamera;
    }


    public override void OnCreate()
    {
        base.OnCreate();
        // The play button starts hidden. RefreshLoginBtn decides whether to show it once the intro
        // animation completes.
        m_playBtn = GetChildComponent<UIButton>("PlayBtn");
        m_open = GetChildComponent<SkeletonAnimation>("open");
        m_qqBtn = GetChildComponent<UIButton>("QQBtn");
        m_quickStartBtn = GetChildComponent<UIButton>("QuickStartBtn");
        m_weChatBtn = GetChildComponent<UIButton>("WeChatBtn");
        m_loginOut = GetChildComponent<UIButton>("LoginOut");

        // PlayBtn and QuickStartBtn share one handler, so quick start follows exactly the same
        // entry path as play.
        AddChildComponentMouseClick("PlayBtn", OnPlayBtnClick);
        AddChildComponentMouseClick("QuickStartBtn", OnPlayBtnClick);
        AddChildComponentMouseClick("StoreBtn", () =>
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIStore>());
        });

        m_playBtn.gameObject.SetActive(false);

        m_hasSyncProgressDialogPopup = false;


        // Debug buttons are wired in the Windows and macOS editors, or on devices when the
        // environment's dev-mode flag is on.
        if (Application.platform == RuntimePlatform.WindowsEditor  ||
            Application.platform == RuntimePlatform.OSXEditor ||
            GameEnviroment.Instance.OpenDevModeOnMobile)
        {
            OpenDebugMode();
        }

        // The board is looked up after OpenDebugMode, which is fine because the DebugBtn handler
        // only touches it when clicked.
        m_debugBoard = UIToolkits.FindComponent<Transform>(mUIObject.transform, "DebugBoard").gameObject;
        m_debugBoard.SetActive(false);


        m_socialLoginBtn = GetChildComponent<UIButton>("SocialLoginBtn");
        // Scales the Body to a 1136-pixel reference height, for example a height of 1704 gives a
        // scale of 1.5 on both X and Y.
        var RatioY = BaseApplication.BaseSingleton.Height/1136f;
        var BodyTransform = GetChildComponent<Transform>("Body");
        BodyTransform.localScale = new Vector3(RatioY,RatioY,1);
        UIToolkits.AddChildComponentMouseClick(m_socialLoginBtn.gameObject, OnSocialBtnClick);

        AddChildComponentMouseClick("QQBtn", () =>
        {
                // Login type 1 is passed from QQBtn and 2 from WeChatBtn. Either click is ignored
                // when a social login already exists.
                if(!SocialLoginManager.Instance.HasLogined())
            {
                SocialLoginManager.Instance.Login(null,null,1);
            }
        });

        AddChildComponentMouseClick("WeChatBtn", () => {
            if (!SocialLoginManager.Instance.HasLogined())
            {
                SocialLoginManager.Instance.Login(null,null,2);
            }
        });

        AddChildComponentMouseClick("LoginOut", () => {
        // Of the two callbacks, the first only closes the pop-up and the second calls LogOut; the
        // message warns that logging out clears progress.
        UIMessageBox.ShowConfirm("登出会清理进度,确定登出吗?", true,
            () =>
                {
                    LoginState.Instance.ClosePopUpWindow(true, false);
                },
                () =>
                {
                    SocialLoginManager.Instance.LogOut();
                }, "取消", "确定", "UIMessageTitle");
        });

    }

    /// <summary>
    /// Binds the debug-only buttons and finds the toggles. It must run before OnPlayBtnClick for
    /// the toggle values to be applied.
    /// </summary>
    void OpenDebugMode()
    {

        AddChildComponentMouseClick("ClearBtn", () =>
            {
                DB.DeleteAll();
            });

        AddChildComponentMouseClick("RecoverHeartBtn", () =>
            {
                HeartManager.AddHeart(5);
            });

        AddChildComponentMouseClick("JumpToBtn", () =>
        {
            UIInput jumpToInput = GetChildComponent<UIInput>("JumpToInput");
            // For an input of 10, stage, StageAvailableCount and CurStageNum become 10, while
            // FinishedStageCount and StageFTUEFinished become 9. Only the two counts are written
            // to DB before the upload.
            int stage = TypeExtend.ToInt(jumpToInput.value);
            LocalUser.Current.StageFTUEFinished = stage-1;
            LocalUser.Current.StageAvailableCount = stage;
            LocalUser.Current.FinishedStageCount = stage-1;

            GlobalVars.CurStageNum = stage;
            DB.SetInt("StageAvailableCount", LocalUser.Current.StageAvailableCount);
            DB.SetInt("FinishedStageCount", LocalUser.Current.FinishedStageCount);
            PetManager.Singleton.UnlockNormalPet();
            CloudLoginManager.Instance.UploadUserData(null, null);

        });

        AddChildComponentMouseClick("JumpMissionBtn", () =>
        {
            UIInput jumpToInput = GetChildComponent<UIInput>("JumpToInput");
            int mission = TypeExtend.ToInt(jumpToInput.value);
            MissionManager.Instance.ChangeMission(mission);
        });

        AddChildComponentMouseClick("AddCoinBtn", () =>
        {
            // Adds 100 coins and reports the same amount to each analytics backend that is
            // enabled.
            PaymentManager.GetInstance().AddCoins(100, true);
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", 100, "Test", "AddByMenu");
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("GetFreeCoins:Debug", 100);
            }

            if (GameEnviroment.Instance.EnableTD)
            {
                TDGAVirtualCurrency.OnReward(100, "Debug");
            }
            if(GameEnviroment.Instance.EnableUMeng){
                Umeng.GA.Bonus(100, Umeng.GA.BonusSource.玩家赠送);
            }
        });

        AddChildComponentMouseClick("AddCPBtn", () =>
        {
            // Grants 100 pet points and also 100 coins, but only the GA events are sent here.
            PetManager.Singleton.AddPetPoint(100);
            PaymentManager.GetInstance().AddCoins(100, true);
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", 100, "Test", "AddByMenu");
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("GetFreeCoins:Debug", 100);
            }
        });

        AddChildComponentMouseClick("DebugBtn", () =>
        {
            m_clickDebugCount++;

            // The third click and every later click show the hidden debug board.
            if (m_clickDebugCount >= 3)
            {
                m_debugBoard.SetActive(true);
            }
        });

        AddChildComponentMouseClick("ClearCloud", () =>
        {
            UIMessageBox.ShowConfirm("删除远程进度?", true,
                () =>
                {
                    LoginState.Instance.ClosePopUpWindow(true, false);
                }, () =>
                {
                    // Clears the remote user data. Only the success callback closes the pop-up and
                    // shows the confirmation message.
                    CloudStore.Instance.CurrentUser.Clear(() =>
                    {
                        LoginState.Instance.ClosePopUpWindow(true, false);
                        UIMessageBox.Show("删除成功!", true, null, "UIMessageTitle");
                    }, null);
 
                }, "取消", "删除", "UIMessageTitle");
        });

        m_developerMode = UIToolkits.FindComponent<UIToggle>(this.mUIObject.transform, "DeveloperCheck");
        m_jumpStage = UIToolkits.FindComponent<UIToggle>(this.mUIObject.transform, "JumpStageCheck");
        m_openFTUE = UIToolkits.FindComponent<UIToggle>(this.mUIObject.transform, "FTUECheck");

        // Every toggle starts off each time the window is created.
        m_developerMode.value = false;
        m_jumpStage.value = false;
        m_openFTUE.value = false;
    }



    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
        // Marks start-up as finished only after the show effect has played.
        GlobalVars.InitFinished = true;
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
    }

    /// <summary>
    /// Refuses to start a login while the device has no connectivity and shows a 1.5-second notice
    /// instead. Login type -1 is passed, unlike the fixed 1 and 2 of the dedicated buttons.
    /// </summary>
    void OnSocialBtnClick()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            InGameNoticeManager.Instance.AddNotice(Localization.Get("NoticeNeedInternet"), 1.5f);
            return;
        }
        SocialLoginManager.Instance.Login(null, null, -1);
    }



    public void RefreshLoginUI(SocialLoginState state = SocialLoginState.NotLogined)
    {

    }

    /// <summary>
    /// Chooses one of three button layouts from the SDK name. The "ysdk" and "wechat" SDKs get play
    /// plus logout when logged in, or the three login buttons when not. "GarvaVioIOS" gets play
    /// alone when logged in, or quick start and the WeChat button when not. Any other SDK shows
    /// only the play button.
    /// </summary>
    public void RefreshLoginBtn(){
        var sdkName = GameEnviroment.Instance.GetSDKName();
        if(sdkName == "ysdk" || sdkName == "wechat")
        {    
            if(SocialLoginManager.Instance.HasLogined())
            {
                m_playBtn.gameObject.SetActive(true);
                // Play sits at y 210 above logout at y 120. The other layouts put play alone at y
                // 160.
                m_playBtn.transform.LocalPositionY( 210f);
                m_loginOut.gameObject.SetActive(true);
                m_loginOut.transform.LocalPositionY( 120f);
            }
            else
            {
                m_playBtn.gameObject.SetActive(false);
                m_quickStartBtn.gameObject.SetActive(true);
                m_weChatBtn.gameObject.SetActive(true);
                m_qqBtn.gameObject.SetActive(true);
                m_loginOut.gameObject.SetActive(false);
            }
        }
        else if(sdkName == "GarvaVioIOS")
        {
            if(SocialLoginManager.Instance.HasLogined())
            {
                m_playBtn.gameObject.SetActive(true);
                m_playBtn.transform.LocalPositionY(160f);
                m_weChatBtn.gameObject.SetActive(false);
                m_weChatBtn.gameObject.SetActive(false);
                m_qqBtn.gameObject.SetActive(false);
                m_quickStartBtn.gameObject.SetActive(false);

            }
            else
            {
                m_playBtn.gameObject.SetActive(false);
                m_quickStartBtn.gameObject.SetActive(true);
                m_weChatBtn.gameObject.SetActive(true);
                m_qqBtn.gameObject.SetActive(false);
            }
        }
        else
        {
            m_playBtn.gameObject.SetActive(true);
            m_playBtn.transform.LocalPositionY( 160f);
            m_weChatBtn.gameObject.SetActive(false);
            m_qqBtn.gameObject.SetActive(false);
            m_quickStartBtn.gameObject.SetActive(false);
        }
    }

    public override void OnShow()
    {
        base.OnShow();
       
        // Removing the handler before adding it keeps repeated OnShow calls from subscribing
        // State_Complete more than once.
        m_open.state.Complete -= State_Complete;
        m_open.state.Complete += State_Complete;

        UILabel developlabel = GetChildComponent<UILabel>("DevelopWarning");
        if (GameEnviroment.Instance.OpenDevModeOnMobile)
        {
            developlabel.gameObject.SetActive(true);
        }
        else
        {
            developlabel.gameObject.SetActive(false);
        }


        GlobalVars.InvokeStarterStep(StarterStep.ShowLogin);



        m_qqGroup = GetChildComponent<UILabel>("QQGroup");
        m_qqGroup.text = StringHelper.GetQQGroupStr();
        m_qqGroup.gameObject.SetActive(false);
        // An SDK-specific flag such as "OpenQQ" plus the SDK name takes precedence. If it exists,
        // only the value 1 shows the group label, with the SDK-specific text. Otherwise the
        // generic "OpenQQ" and "QQGroup" flags are used.
        string tempKey = "OpenQQ" + GameEnviroment.Instance.GetSDKName();
        if(ServerFlag.Instance.ContainsKey(tempKey))
        {
            if (ServerFlag.Instance.GetIntFlag(tempKey) == 1)
            {
                m_qqGroup.gameObject.SetActive(true);
                m_qqGroup.text = ServerFlag.Instance.GetStringFlag("QQGroup" + GameEnviroment.Instance.GetSDKName());
            }
            else
            {
                m_qqGroup.gameObject.SetActive(false);
            }
        }
        else
        {
            tempKey = "OpenQQ";
            if(ServerFlag.Instance.GetIntFlag(tempKey) == 1){
                m_qqGroup.gameObject.SetActive(true);
                m_qqGroup.text = ServerFlag.Instance.GetStringFlag("QQGroup");       
            }
        }

        // Both buttons stay hidden while "open" plays, and RefreshLoginBtn restores them when that
        // animation completes.
        m_socialLoginBtn.gameObject.SetActive(false);
        m_playBtn.gameObject.SetActive(false);
        PlayFirstInAnim("open", false);
    }

    //播放入场动画
    public void PlayFirstInAnim(string animn, bool loop = false)
    {
        // Resets skin, pose and track 0 before setting the animation. The immediate Update applies
        // the new animation's first frame without waiting for the next frame tick.
        m_open.enabled = true;
        m_open.Skeleton.SetSkin("normal");
        m_open.Skeleton.SetToSetupPose();
        m_open.state.ClearTrack(0);
        m_open.state.SetAnimation(0, animn, loop);
        m_open.Update();
    }

    private void State_Complete(Spine.AnimationState state, int trackIndex, int loopCount)
    {      
        // Completion events that arrive while the window is hidden are ignored entirely, including
        // the button refresh.
        if (!Visible)
        {
            return;
        }
        // Reads the name from track 0, the only track PlayFirstInAnim uses.
        string animationName = state.GetCurrent(0).Animation.Name;
        if (animationName == "open")
        {
            m_animPlayEnd = true;
            RefreshLoginBtn();
            
        
            // Compares today's local date, formatted as year_month_day, with fixed day strings to
            // pick a special pop-up or festival sound.
            var nowDate = System.DateTime.Now.Date;
            string fmt = "yyyy_MM_dd";
            // The package pop-up also requires the "GetBirthdayReward" DB value to be 0.
            if (DB.GetInt("GetBirthdayReward") == (int)0 && nowDate.ToString(fmt) == "2016_10_26")
            {
                LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIBirthdayPackage>());
            }

            if(nowDate.ToString(fmt) == "2016_12_25")
            {
                AudioController.Play("festival1224");
            }
            else if(nowDate.ToString(fmt) == "2017_01_01")
            {
                AudioController.Play("festival11");
            }
            else if(nowDate.ToString(fmt) == "2017_01_28")
            {
                AudioController.Play("festival128");
            }
            else if(nowDate.ToString(fmt) == "2017_03_08")
            {
                AudioController.Play("festival38");
            }
            else if(nowDate.ToString(fmt) == "2017_05_01")
            {
                AudioController.Play("festival51");
            }
            else if(nowDate.ToString(fmt) == "2017_06_01")
            {
                AudioController.Play("festival61");
            }
            else if(nowDate.ToString(fmt) == "2017_10_01")
            {
                AudioController.Play("festival101");
            }
            else if(nowDate.ToString(fmt) == "2017_10_04")
            {
                AudioController.Play("festival104");
            }
            else
            {
                // Server hours 6 to 11 pick Welcome1 to Welcome8, because Next excludes its upper
                // bound. Any other hour picks Welcome1 to Welcome5.
                if(GlobalVars.ServerTime.Hour>5 && GlobalVars.ServerTime.Hour < 12){
                    AudioController.Play("Welcome" + m_seed.Next(1, 9));     
                }
                else
                {
                    AudioController.Play("Welcome" + m_seed.Next(1, 6));
                }
            }

            PlayFirstInAnim("open1", true);
        }
        else
        {
            // Any completion other than "open", such as a pass of the looping "open1", restarts
            // "open1" from the setup pose.
            PlayFirstInAnim("open1", true);
        }

        // Runs on every handled completion, so the interstitial request repeats whenever the
        // window is visible and no FTUE is active.
        if(!FtueManager.Instance.HasFtue())
        {
            KTPlay.ShowInterstitialNotification("uilogin", (interstitialID, interstialNotificationEvent) =>
                {
                });
        }
    }


    void OnPlayBtnClick()
    {

        // Ignores the click while a load is in progress or while any pop-up from LoginState is
        // open.
        if (GlobalVars.IsLoading)
            return;
        if (LoginState.Instance.GetPopUpWindow() != null)
            return;
        if (m_developerMode != null)
        {
            // The FTUE flag is read under the developer-toggle check, since OpenDebugMode creates
            // all three toggles together.
            GlobalVars.UseFTUE = m_openFTUE.value;
            GlobalVars.DeveloperMode = m_developerMode.value;
        }

        if (m_jumpStage != null)
        {
            GlobalVars.AutoJumpStage = m_jumpStage.value;
        }

        if(GameEnviroment.Instance.GetSDKName() == "wechat")
        {
            Debug.Log("[social] AdapterLoginType = " + SocialLoginManager.Instance.AdapterLoginType);
            // Only adapter login types 1 and 2 are passed through; 0, negatives and 3 or more all
            // become 3.
            if(SocialLoginManager.Instance.AdapterLoginType > 0 && SocialLoginManager.Instance.AdapterLoginType < 3)
            {
                WeChatBinding.Instance.Login(SocialLoginManager.Instance.AdapterLoginType);
            }
            else
            {
                WeChatBinding.Instance.Login(3);
            }
        }

        GlobalVars.InvokeStarterStep(StarterStep.ClickPlayBtn);

        //播放漫画
        if (LocalUser.Current.StageAvailableCount == 1)
        {
            UIWindowManager.Singleton.DestroyWindow(this, false);
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIComic>());
            AudioController.StopMusic(1f);
            HideWindow(true);
        }
        else
        {
            //进入地图
            UILoading.ShowLoading(() =>
            {
                // Starts the map loading only if no MapController exists yet.
                if (MapController.Instance == null)
                    Match3Application.Singleton.EnterLoading();
                
                // The flow is set to Map before the map init check and the two enter steps, which
                // run in that order.
                GlobalVars.CurAppFlow = TAppFlow.Map;
                Initor.CheckMapInit();
                GlobalVars.EnterToMapStep1();
                GlobalVars.EnterToMapStep2();
                HideWindow(true);
                UIWindowManager.Singleton.DestroyWindow(this, false);

                UILoading.HideLoading(() =>
                {
                    MapController.Instance.StartMapFtue();

                    // The gift bag is considered only when there is no FTUE and more than the
                    // first stage is available. It pops when CanGetDailyReward returns false; the
                    // coin amount from the out parameter is not used.
                    if (FtueManager.Instance != null
                       && FtueManager.Instance.HasFtue() == false
                       && LocalUser.Current.StageAvailableCount > 1)
                    {
                        int everydayCanGetCoins = 0;
                        if (!LocalUser.Current.CanGetDailyReward(out everydayCanGetCoins))
                        {
                            UIGift.analyticsPosition = "Login";
                            UIGift.PopNormalGitBag();
                        }

                    }
                });
            }, 0, null);
        }
    }
}
