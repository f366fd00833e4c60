using System;
using System.Collections.Generic;
using GameAnalyticsSDK.Wrapper;
using UnityEngine;

/// <summary>
/// Application-wide state shared by windows and managers, plus the steps that move the player
/// between the login screen, the map and a stage.
/// </summary>
public static class GlobalVars
{
    // --- flow ---
    public static TAppFlow CurAppFlow = TAppFlow.LoginScreen;
    /// <summary>Set once the login screen has finished its first set-up.</summary>
    public static bool InitFinished;
    public static bool IsLoading;
    public static bool DownloadConfigFinished;
    public static bool LockBackButton;
    public static bool ShutDownSocialConnecting;
    public static bool VersionUp;
    public static bool HasNewVersion;
    public static bool LowMemMode;

    // --- stage ---
    public static int CurStageNum = 1;
    public static StageData CurStageData;
    public static int CurBlockerIndex;
    public static PurchasedItem UsingItem = PurchasedItem.None;
    /// <summary>The three pre-stage item slots; None when a slot is not used.</summary>
    public static PurchasedItem[] StartStageItem = new PurchasedItem[] { PurchasedItem.None, PurchasedItem.None, PurchasedItem.None };

    // --- settings and flags kept in DB by their callers ---
    public static bool UseMusic = true;
    public static bool UseSFX = true;
    public static int UsePush = 1;
    public static bool UseLevelCommmet = true;
    public static bool UseFTUE = true;
    public static bool DeveloperMode;
    public static bool AutoJumpStage;
    public static bool EditStageMode;
    /// <summary>True when the build's ad adapter can play a video ad now.</summary>
    public static bool CanPlayVideoAd
    {
        get { return Ads != null && Ads.DoCanPlayVideo(); }
    }
    public static int HasComment;
    public static int NeedPlayArearTip;
    public static int NeedSaveUserInfo;
    public static int GiveFacebookGold;
    public static int ABTest;
    public static int PlayDays;
    public static int JoinChallengeDays;
    public static int JoinChallengeTimes;
    public static int LastClientVersionNumber;
    public static int LocalTotalStageCount;
    public static int LoginTryCount;
    public static float LoginStartTime;

    /// <summary>Day of year of the last friend invitation, kept in DB.</summary>
    public static int LastInvitedFriendsDay
    {
        get { return DB.GetInt("LastInvitedFriendsDay"); }
        set { DB.SetInt("LastInvitedFriendsDay", value); }
    }

    // --- services ---
    public static AdsAdapter Ads;
    public static TDGAAccount TDAccount;
    public static GameObject cameraGame;
    public static GameObject cameraUI;

    // --- time ---
    /// <summary>Time used for daily and weekly rules (the device clock).</summary>
    public static DateTime ServerTime
    {
        get { return DateTime.Now; }
    }

    public static DateTime TimeNow
    {
        get { return DateTime.Now; }
    }

    public static DateTime TimeUtcNow
    {
        get { return DateTime.UtcNow; }
    }

    // --- map pop-ups ---
    /// <summary>Windows waiting to pop up on the map, shown one at a time by MapUI.</summary>
    public static Queue<UIWindow> InMapNeedPopWindowQueue = new Queue<UIWindow>();

    /// <summary>Queues a window to pop up on the map; a window already queued is not added twice.</summary>
    public static void SetPopWindowInMap(UIWindow window)
    {
        if (window == null || InMapNeedPopWindowQueue.Contains(window))
        {
            return;
        }
        InMapNeedPopWindowQueue.Enqueue(window);
    }

    /// <summary>
    /// Records the furthest first-session step reached (DB "StarterStep") and reports each new
    /// step once to analytics.
    /// </summary>
    public static void InvokeStarterStep(StarterStep step)
    {
        int reached = DB.GetInt("StarterStep");
        if ((int)step <= reached)
        {
            return;
        }
        DB.SetInt("StarterStep", (int)step);
        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("StarterStep:" + step);
        }
    }

    /// <summary>
    /// First step of entering the map (the map controller exists): creates the map's pop-up logic
    /// and shows the map.
    /// </summary>
    public static void EnterToMapStep1()
    {
        if (MapUI.Instance == null)
        {
            MapUI.Create();
        }
        if (MapController.Instance != null)
        {
            MapController.Instance.ShowMapObj();
        }
    }

    /// <summary>
    /// Second step of entering the map, once the previous window is hidden: map music and the
    /// pending area story.
    /// </summary>
    public static void EnterToMapStep2()
    {
        if (UseMusic)
        {
            AudioController.PlayMusic("MapMusic");
        }
        MapUI.Instance.ShowMapStory();
    }

    /// <summary>Leaving a stage's loading screen into the game: the map is hidden and the map tutorial that led there ends.</summary>
    public static void EnterGame()
    {
        if (FtueManager.Instance != null)
        {
            FtueManager.Instance.FinishFtue();
        }
        if (MapController.Instance != null)
        {
            MapController.Instance.HideMapObj();
        }
    }

    /// <summary>First step of going back to the login screen: the map is hidden.</summary>
    public static void BackToLoginUIStep1()
    {
        if (MapController.Instance != null)
        {
            MapController.Instance.HideMapObj();
        }
    }

    /// <summary>Second step of going back to the login screen: pending map pop-ups are dropped.</summary>
    public static void BackToLoginUIStep2()
    {
        InMapNeedPopWindowQueue.Clear();
    }
}
