/*
 * Runs a social-platform login as a state machine. Login picks a platform and moves to
 * LoginingToSDK, where the adapter authorizes. Moving to LoginingToKii registers the stored user
 * identity with CloudLoginManager, which ends in Success or Failed. ChangeSDKState performs the
 * accepted transitions and their side effects: analytics events, persisted login keys, map and
 * rank refresh, the stored callbacks and UI refresh. Update must be called every frame to resume a
 * registration that is waiting on the cloud login and to fail any logining state that lasts over
 * 40 seconds; OnPause and OnResume keep background time out of that limit.
 */
using com.ootii.Messages;
using GameAnalyticsSDK.Wrapper;
using System;
using System.Collections;
using UnityEngine;
using GameData;

public enum SocialLoginState
{
    NotLogined,
    LoginingToSDK,
    LoginingToKii,
    Failed,
    Success,
}

public class SocialLoginManager
{

    private SocialLoginAdapter m_curLoginAdapter;


    private SocialLoginState m_state;

    private bool m_needSyncSocialFriends = true;

    /// <summary>
    /// Set when LoginingToKii is entered before CloudLoginManager reports LoginSuccess; Update
    /// polls it and retries the transition once the cloud login succeeds.
    /// </summary>
    private bool m_needWaittingKii = false;
    private Action m_loginSucFunc;
    private Action m_loginFailedFunc;
    /// <summary>
    /// Value of Time.realtimeSinceStartup when the current state was entered. Zero switches off the
    /// 40-second timeout in Update.
    /// </summary>
    private float m_curLoginStateStartTime = 0f;

    private float m_pauseTime = 0f;
    public static SocialLoginManager Instance
    {
        get;
        set;
    }

    /// <summary>
    /// The first instance becomes Instance; building a second one throws, so callers should go
    /// through Init, which only constructs when Instance is null.
    /// </summary>
    public SocialLoginManager()
    {
        if (Instance == null)
        {
            Instance = this;
            this.OnCreate();
        }
        else
        {
            throw new System.Exception();
        }
    }

    public static void Init()
    {
        if (Instance == null)
        {
            new SocialLoginManager();
        }
    }

    public SDKUser MyInfo
    {
        get;
        private set;
    }

    /// <summary>
    /// Platform passed to the adapter's Authorize and persisted under "&lt;SDK name&gt;LoginType".
    /// It is -1 until Login sets it.
    /// </summary>
    private int m_loginPlatform = -1;

    public string GetSocialLoginID()
    {
        return this.m_curLoginAdapter.GetSocialLoginID();
    }


    public SocialLoginState CurrentLoginState
    {
        get
        {
            return this.m_state;
        }
        set
        {
            this.m_state = value;
        }
    }


    /// <summary>
    /// Platform saved by the last LoginingToKii transition, or -1 if that key is absent, for
    /// example after LogOut deletes it.
    /// </summary>
    public int AdapterLoginType
    {
        get
        {
            return DB.GetInt(GameEnviroment.Instance.GetSDKName() + "LoginType", -1);
        }
    }


    public int AdapterLoginingType
    {
        get
        {
            return this.m_loginPlatform;
        }
    }

    public bool AdapterLoginResult
    {
        get;
        set;
    }

    public bool HasLogined()
    {
        return this.m_curLoginAdapter.IsAuthorizedValid();
    }

    public class SDKUser
    {
        public string NickName
        {
            get;
            set;
        }

        public string Id
        {
            get;
            set;
        }

        public string PlatformHeadUrl
        {
            get;
            set;
        }

        public Hashtable Data
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Ends with TalvaTraAdpater as the adapter. If it reports a valid stored authorization, the
    /// state starts as Success without going through ChangeSDKState, so no callbacks or UI refresh
    /// run.
    /// </summary>
    private void OnCreate()
    {
        this.MyInfo = new SDKUser();

        this.m_curLoginAdapter = new EmptyAdapter();
        this.m_curLoginAdapter = new TalvaTraAdpater();
        if (this.m_curLoginAdapter.IsAuthorizedValid()){
            this.CurrentLoginState = SocialLoginState.Success;
        }
    }

    /// <summary>
    /// Stores the identity that the LoginingToKii transition sends to CloudLoginManager, so it must
    /// be filled before that state is entered.
    /// </summary>
    public void FillUserData(string nickName, string ID, string headUrl, Hashtable data)
    {
        MyInfo.Id = ID;
        MyInfo.NickName = nickName;
        MyInfo.PlatformHeadUrl = headUrl;
        MyInfo.Data = data;

        LocalUser.Current.DisplayName = nickName;
    }

    public void RefreshMyInfo()
    {
        m_curLoginAdapter.RefreshHead();
    }

    public void OnLoginStageChanged(KiiLoginState loginState)
    {
        if (loginState == KiiLoginState.LoginFailed)
        {
            this.ChangeSDKState(SocialLoginState.Failed);
        }
    }

    /// <summary>
    /// Failed is sticky: from Failed only LoginingToSDK is accepted. A late Success or
    /// LoginingToKii arriving after a timeout is logged and dropped, with no callback or UI
    /// refresh.
    /// </summary>
    public void ChangeSDKState(SocialLoginState state)
    {
        if (this.m_state == SocialLoginState.Failed && state != SocialLoginState.LoginingToSDK)
        {
            Debug.Log("[socialLogin]Can only change to LoginingToSDK from failed state");
            return;
        }
        this.m_state = state;
        // Every accepted transition restarts the timeout clock, so the 40-second limit applies to
        // each state separately.
        this.m_curLoginStateStartTime = Time.realtimeSinceStartup;
        if (state == SocialLoginState.LoginingToSDK)
        {
            Debug.Log("[socialLogin]Request Authroize");
            if (GameEnviroment.Instance.EnableGA)
            {
                GA_Wrapper.AddDesignEvent("SocialLogin:Request Login");
            }
            // Removing the handler before adding it keeps exactly one subscription, however many
            // times a login is retried.
            CloudLoginManager.Instance.OnLoginStateChange -= this.OnLoginStageChanged;
            CloudLoginManager.Instance.OnLoginStateChange += this.OnLoginStageChanged;
            this.m_curLoginAdapter.Authorize(m_loginPlatform);
        }
        else if (state == SocialLoginState.LoginingToKii)
        {
            // The platform and a login flag are persisted before registration finishes, so they
            // stay stored even if registration then fails.
            DB.SetInt(GameEnviroment.Instance.GetSDKName() + "LoginType", m_loginPlatform);
            DB.SetInt(GameEnviroment.Instance.GetSDKName() + "LoginState", 1);
            Debug.Log("[socialLogin]Logining to kii");
            // While waiting for the cloud login, the start time stays set, so this wait still
            // counts toward the timeout.
            if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
            {
                this.m_needWaittingKii = true;
            }
            else
            {
                // Zero switches off the timeout while registration is in flight; only the success
                // or failure callback moves the state on.
                this.m_curLoginStateStartTime = 0f;
                CloudLoginManager.Instance.RegeisterToLoginWithSocial(this.MyInfo.Id, this.MyInfo.NickName, this.MyInfo.PlatformHeadUrl, () =>
                {
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GA_Wrapper.AddDesignEvent("SocialLogin:Logined");
                    }
                    if (!string.IsNullOrEmpty(MyInfo.PlatformHeadUrl))
                    {
                        DB.SetString("SocialHeadUrl", MyInfo.PlatformHeadUrl);
                        BaseApplication.BaseSingleton.StartCoroutine(CloudLoginManager.Instance.SaveHeadImg(MyInfo.PlatformHeadUrl, null));
                    }
                    this.ChangeSDKState(SocialLoginState.Success);
                }, () =>
                {
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GA_Wrapper.AddDesignEvent("SocialLogin:RegisterToKiiFailed");
                    }
                    this.ChangeSDKState(SocialLoginState.Failed);
                });
            }
        }
        else if (state == SocialLoginState.Failed)
        {
            Debug.Log("[socialLogin]failed!");
            m_curLoginAdapter.CancelAuthorize();
            if (m_loginFailedFunc != null)
            {
                m_loginFailedFunc();
            }
        }
        else if (state == SocialLoginState.Success)
        {
            Debug.Log("[socialLogin]Login Suc");
            m_curLoginAdapter.SaveAuthorizeState();
            if (MapController.Instance != null)
            {
                MapController.Instance.RefreshMapStages();
                MapController.Instance.RefreshMyHead();
            }
            RankManager.Singleton.ClearCache();
            if (m_loginSucFunc != null)
            {
                m_loginSucFunc();
            }
        }

        // Runs for every accepted transition, after the branch-specific work.
        UISocialLoginConnect.RefreshLoginingState();

        if (UIWindowManager.Singleton.GetUIWindow<UILogin>().Visible)
        {
            var loginUI = UIWindowManager.Singleton.GetUIWindow<UILogin>();
            loginUI.RefreshLoginUI(state);
        }
    }

    public void OnPause()
    {
        Debug.Log("Social Login Pause");
        // Read by OnResume to measure how long the app was in the background.
        this.m_pauseTime = Time.realtimeSinceStartup;
    }

    public void OnResume()
    {
        Debug.Log("[socialLogin]resume time delay " + (Time.realtimeSinceStartup - this.m_pauseTime));
        // Shifts the start time by the time spent paused, so backgrounding does not count toward
        // the timeout. Started at 10s, paused at 20s, resumed at 80s: start becomes 70s, so 10s
        // have elapsed on resume. A zero start time (no timeout) stays zero.
        if (this.m_curLoginStateStartTime > 0)
        {
            this.m_curLoginStateStartTime += Time.realtimeSinceStartup - this.m_pauseTime;
        }
    }

    /// <summary>
    /// A loginPlatform above -1 wins; otherwise the persisted AdapterLoginType is used. The
    /// platform is updated even when the call then returns early. If already authorized, the state
    /// becomes Success but the callbacks are neither stored nor called. A call made while a login
    /// is in progress is ignored, and its callbacks are dropped.
    /// </summary>
    public void Login(Action sucFunc = null, Action failedFunc = null, int loginPlatform = -1)
    {
        if (loginPlatform > -1)
        {
            m_loginPlatform = loginPlatform;
        }
        else
        {
            m_loginPlatform = AdapterLoginType;
        }
        if (HasLogined())
        {
            m_state = SocialLoginState.Success;
            Debug.Log("[socialLogin] login success!");
            return;
        }
        Debug.Log("[socialLogin] login state = " + CurrentLoginState);
        if (CurrentLoginState != SocialLoginState.NotLogined && CurrentLoginState != SocialLoginState.Failed)
        {
            return;
        }
        m_loginSucFunc = sucFunc;
        m_loginFailedFunc = failedFunc;
        UIWindowManager.Singleton.CreateWindow<UISocialLoginConnect>();
        this.ChangeSDKState(SocialLoginState.LoginingToSDK);
    }

    /// <summary>
    /// Shows the loading overlay, logs out of the cloud service and reloads local data and
    /// managers. For the "wechat" SDK it first deletes every DB key, not just the login keys.
    /// </summary>
    private void LogOutToLoginUI(){
        UILoading.ShowLoading();
        if (GameEnviroment.Instance.GetSDKName() == "wechat")
        {
            DB.DeleteAll();
        }
        CloudLoginManager.Instance.LogOut();
        CloudStore.Instance.ClearLocalProgress();
        // If a social user logs out & goes to register
        LocalUser.Current.StageAvailableCount = 1;
        Match3Application.Singleton.LoadLocalData();
        string json = DB.GetString("GameStatistics");
        LocalUser.Current.InitStatisticsData(json);
        LocalUser.Current.GameStatistics.Init();
        BaseManager.ReloadAll();
        if (MapController.Instance != null)
            MapController.Instance.ChangeMapArea(0, true);
        // essential or will not display correctly due ui tween mechanism
        CloudLoginManager.Instance.AutoLogin();
        LoginState.Instance.ClosePopUpWindow(true, false);
        if (HudManager.Instance != null)
            HudManager.Instance.HideAllItem(false);
        // The rest is handed to Timer.AddDelayFunc with FtueManager.IsLoadingFinished. It ends by
        // hiding the loading overlay shown at the start.
        Timer.AddDelayFunc(FtueManager.IsLoadingFinished,delegate (){
                if (FtueManager.Instance != null)  // if click close can not load ftue
                {
                    FtueManager.Instance.LoadStageFtue(FtueType.Map);
                }
                GlobalVars.CurAppFlow = TAppFlow.LoginScreen;
                GlobalVars.BackToLoginUIStep1();
                GlobalVars.BackToLoginUIStep2();
                var uiLogin= UIWindowManager.Singleton.GetUIWindow<UILogin>();
                uiLogin.ShowWindow();
                if (GlobalVars.UseMusic)
                {
                    AudioController.PlayMusic("MapMusic");
                }
                UILoading.HideLoading();
        });
    }

    /// <summary>
    /// Deleting both keys makes AdapterLoginType return -1, so a later Login without a platform
    /// authorizes with -1.
    /// </summary>
    public void LogOut()
    {
        DB.DeleteKey(GameEnviroment.Instance.GetSDKName() + "LoginType");
        DB.DeleteKey(GameEnviroment.Instance.GetSDKName() + "LoginState");
        m_curLoginAdapter.CancelAuthorize();
        // Fall back to login screen with customized options.
        LogOutToLoginUI();
    }

    /// <summary>
    /// The retry only happens if the state is still LoginingToKii. Calling ChangeSDKState with
    /// LoginingToKii again now takes the registration branch, because the cloud login has
    /// succeeded. If the state has already moved on, for example to Failed by timeout, the flag
    /// stays set.
    /// </summary>
    public void Update()
    {
        if (this.m_needWaittingKii)
        {
            if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
            {
                if (this.m_state == SocialLoginState.LoginingToKii)
                {
                    this.m_needWaittingKii = false;
                    this.ChangeSDKState(SocialLoginState.LoginingToKii);
                }
            }
        }
        if (m_state == SocialLoginState.LoginingToKii || m_state == SocialLoginState.LoginingToSDK)
        {
            // Example: a state entered at 100s fails at any frame after 140s, such as 140.5s,
            // where 40.5 > 40.
            if (m_curLoginStateStartTime > 0 && Time.realtimeSinceStartup - m_curLoginStateStartTime > 40f)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("SocialLogin:Time out");
                }
                Debug.Log("[socialLogin]time out!");
                this.ChangeSDKState(SocialLoginState.Failed);
            }
        }
    }

    /// <summary>
    /// Shows loading and acts after a 1-second delay. It uploads user data, then closes the login
    /// window and either pops up the comic (when StageAvailableCount is 1) or enters the map flow.
    /// It hides loading at the end.
    /// </summary>
    public void OnLoginSuccess()
    {
        UILoading.ShowLoading();
        Timer.AddDelayFunc(1f, delegate() {
            GlobalVars.InvokeStarterStep(StarterStep.ClickPlayBtn);
            CloudLoginManager.Instance.UploadUserData();

            var uiLogin = UIWindowManager.Singleton.GetUIWindow<UILogin>();
            if(LocalUser.Current.StageAvailableCount == 1)
            {
                // Enter options include ( normal; social; register;) but comic flow only need to display once.
                UIWindowManager.Singleton.DestroyWindow(uiLogin);
                LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIComic>());
                AudioController.StopMusic(1f);
                uiLogin.HideWindow(true);
            }
            else
            {
                // notice the diff between comic and map scene.
                if (MapController.Instance == null)
                {
                    // Loading is entered only when no MapController exists, that is, when the map
                    // scene is not already present.
                    Match3Application.Singleton.EnterLoading();
                }
                GlobalVars.CurAppFlow = TAppFlow.Map;
                Initor.CheckMapInit();
                GlobalVars.EnterToMapStep1();
                GlobalVars.EnterToMapStep2();
                uiLogin.HideWindow(true);
                UIWindowManager.Singleton.DestroyWindow(uiLogin);
                MapController.Instance.StartMapFtue();
            }
            UILoading.HideLoading();
        });
    }

    public void RefreshLoginBtn(GameObject loginBtn)
    {
        var bg = UIToolkits.FindComponent<UISprite>(loginBtn.transform, "Background");
        var text = UIToolkits.FindComponent<UILabel>(loginBtn.transform, "SocialText");
        var icon = UIToolkits.FindComponent<UISprite>(loginBtn.transform, "Icon");
    }
}
