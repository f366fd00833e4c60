/*
 * Runs a timed sequence for passing a map blocker and decides which pop-up windows the map shows.
 * SetBlockerHidePointStart starts the sequence. UpdateBlocker must then be polled repeatedly and
 * moves through three phases: a wait, a flash-in and a flash-out. Each phase has its own start
 * time, where zero means the phase is not running, and each phase sets the next one's time when it
 * ends. The back button stays locked while a phase runs. The pop-up checks either show one queued
 * window or fall back to a check that runs at most about once per second, covering notifications,
 * new versions, server notices and daily rewards.
 */
using UnityEngine;
using System;
using System.Linq;

public class MapUI
{
    /// <summary>
    /// Every constructor call sets this, so it points at the most recently created MapUI. Create is
    /// the public way to make one.
    /// </summary>
    public static MapUI Instance;
    /// <summary>
    /// Durations in seconds of the three blocker phases. Elapsed time is compared with a strict
    /// greater-than, so each phase lasts slightly longer than its value.
    /// </summary>
    readonly static float HidePointTime = 1f;
    readonly static float FlashInTime = 0.3f;
    readonly static float FlashOutTime = 1.2f;
    /// <summary>
    /// Start times of the phases. Zero means the phase is idle. UpdateBlocker clears each one when
    /// its phase ends and sets the next.
    /// </summary>
    private float m_passBlocker_HidePointStartTime = 0;
    private float m_passBlocker_FlashInStartTime = 0;
    private float m_passBlocker_FlashOutStartTime = 0;

    /// <summary>
    /// Starts at 0, so the first throttled check passes once the timer reads more than a second.
    /// </summary>
    protected float LastCheckPopTime;

    protected MapUI()
    {
        Instance = this;
    }

    public static MapUI Create()
    {
        return new MapUI();
    }

    /// <summary>
    /// Handles only the first active phase per call. Returns true while any phase is active, so the
    /// caller can hold back other map work.
    /// </summary>
    public bool UpdateBlocker()
    {
        // flash in
        if (m_passBlocker_HidePointStartTime > 0)
        {
            float elapsedTime = Timer.GetSysTimeSinceStartUp() - m_passBlocker_HidePointStartTime;

            GlobalVars.LockBackButton = true;

            // When a story exists for the passed blocker, flash-in starts only from the story's
            // close callback. Until then every start time is zero, UpdateBlocker returns false,
            // and the back button stays locked.
            if (elapsedTime > HidePointTime)
            {
                m_passBlocker_HidePointStartTime = 0;

                StoryData blockData = CapsConfig.GetAfterBlockData(CapsConfig.BlockLevelArray[GlobalVars.CurBlockerIndex]);

                if (blockData != null)
                {
                    UIStory thisStory = UIWindowManager.Singleton.CreateWindow<UIStory>();
                    BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(thisStory);
                    thisStory.ShowBlockText(
                        blockData,
                        () =>
                        {
                            m_passBlocker_FlashInStartTime = Timer.GetSysTimeSinceStartUp();
                            MapController.Instance.OpenBlock();
                            GlobalVars.LockBackButton = false;
                        }
                     );
                }
                else
                {
                    // With no story, flash-in starts at once and the flash window is opened to
                    // cover it.
                    m_passBlocker_FlashInStartTime = Timer.GetSysTimeSinceStartUp();
                    UIWindow flashWindow = UIWindowManager.Singleton.CreateWindow<UIWindow>(
                        UIWindow.CommonNGUIPath.UIFlash.ToString(),
                        UIWindowManager.Anchor.Center,
                        false,
                        true
                    );
                    flashWindow.ShowWindow();
                    GlobalVars.LockBackButton = false;
                }
                
            }

            return true;
        }

        if (m_passBlocker_FlashInStartTime > 0)
        {
            float elapsedTime = Timer.GetSysTimeSinceStartUp() - m_passBlocker_FlashInStartTime;
            
            GlobalVars.LockBackButton = true;
            // The blocker is refreshed while the flash covers the screen, then the flash window is
            // hidden and flash-out begins.
            if (elapsedTime > FlashInTime)
            {
                MapController.Instance.RefreshBlocker();

                m_passBlocker_FlashInStartTime = 0;
                m_passBlocker_FlashOutStartTime = Timer.GetSysTimeSinceStartUp();

                UIWindow flashWindow = UIWindowManager.Singleton.CreateWindow<UIWindow>(
                        UIWindow.CommonNGUIPath.UIFlash.ToString(),
                        UIWindowManager.Anchor.Center,
                        false,
                        true
                );
                flashWindow.HideWindow(true);
                GlobalVars.LockBackButton = false;
            }

            return true;
        }

        // flash out
        if (m_passBlocker_FlashOutStartTime > 0)
        {
            float elapsedTime = Timer.GetSysTimeSinceStartUp() - m_passBlocker_FlashOutStartTime;

            GlobalVars.LockBackButton = true;
            // Starting the move to the new stage ends the sequence; all start times are now zero.
            if (elapsedTime > FlashOutTime)
            {
                m_passBlocker_FlashOutStartTime = 0;

                MapController.Instance.SetNewStageMoveStart();
                GlobalVars.LockBackButton = false;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// One queued window is popped only when FtueManager exists and reports no FTUE, the queue is
    /// non-empty, the move is IdleToStage and LoginState has no pop-up open. Because of
    /// short-circuiting, a null FtueManager.Instance always takes the throttled fallback.
    /// </summary>
    public virtual void CheckPopUpWindow(MapController.MoveFlow moveToType)
    {
        if (FtueManager.Instance != null && !FtueManager.Instance.HasFtue() &&
            GlobalVars.InMapNeedPopWindowQueue.Count > 0 && moveToType == MapController.MoveFlow.IdleToStage &&
            LoginState.Instance.GetPopUpWindow() == null
        )
        {
            LoginState.Instance.PopUpWindow(GlobalVars.InMapNeedPopWindowQueue.Dequeue());
        }
        else
        {
            CheckPopUpWindow();
        }
    }
    protected virtual void CheckPopUpWindow()
    {
        if ((Timer.GetSysTimeSinceStartUp() - LastCheckPopTime > 1.0f))  // delay check popup, for once check
        {
            // The notification pop is requested at most once per MapUI instance. The version and
            // daily reward checks run again on every throttled pass.
            if (!m_hasCheckedPopNotification)
            {
                NotificationManager.Singleton.PopNotification();
                m_hasCheckedPopNotification = true;
            }
            CheckNewVersionPopUp();

            CheckDailyRewardPop();

            LastCheckPopTime = Timer.GetSysTimeSinceStartUp();
        }
    }

    /// <summary>
    /// Opens at most one window per call: a new-version window if one is due, otherwise the server
    /// notice when any local notice is unread. Nothing happens while a message box is visible.
    /// </summary>
    public virtual void CheckNewVersionPopUp()
    {
        if (UIWindowManager.Singleton.IsVisible<UIMessageBox>())
        {
            return;
        }
        try
        {
            int serverVersionNumber = 0;
            int clientVersionNumber = 0;
            bool needForceUpdate = DB.GetInt("ForceUpdate") > 0;

            if (DB.HasKey("NewVersion"))
            {
                clientVersionNumber = CustomConfig.clientVersionNumber;
                // Convert.ToInt32 throws FormatException on a non-numeric stored value. The catch
                // logs it, and the method goes on to the notice check.
                serverVersionNumber = System.Convert.ToInt32(DB.GetString("NewVersion"));

                int lastShowNewVersionDayOfYear = -1;
                if (DB.HasKey("LastShowNewVersionDay"))
                {
                    lastShowNewVersionDayOfYear = DB.GetInt("LastShowNewVersionDay");
                }

                // Example: server 105, client 104, no forced update, network reachable, last shown
                // on day 40 and today day 41 gives show true. A forced update shows even offline
                // or when already shown today. A server version not above the client never shows
                // and leaves HasNewVersion unset.
                bool show = true;
                if (serverVersionNumber <= clientVersionNumber)
                {
                    show = false;
                }
                else
                {
                    GlobalVars.HasNewVersion = true;
                    if (needForceUpdate)
                    {
                        show= true;
                    }
                    else if (Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        show = false;
                    }
                    else if (lastShowNewVersionDayOfYear == System.DateTime.Today.DayOfYear)
                    {
                        show = false;
                    }
                    else
                    {
                        show = true;
                    }
                }

                if (show)
                {
                    UINewVersion thisWindow = UIWindowManager.Singleton.GetUIWindow<UINewVersion>();
                    thisWindow.SetNewVersion(serverVersionNumber,clientVersionNumber);

                    GlobalVars.SetPopWindowInMap(thisWindow);
                    // Returning here keeps the server notice from opening in the same call.
                    return;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }

        if (CloudStore.Instance != null)
        {
            if (CloudStore.Instance.LocalNotice.Count(p => !p.IsRead) > 0)
            {
                UIServerNotice thisWindow = UIWindowManager.Singleton.CreateWindow<UIServerNotice>();
                thisWindow.ShowNotice(true);
                
                return;
            }
        }
    }

    public void ShowMapStory()
    {
        // Skipped while the FTUE window is visible.
        if (UIWindowManager.Singleton.IsVisible<UIFTUENew>())
        {
            return;
        }
        //for free badge
        if (LocalUser.Current.StageAvailableCount == 2)
        {
            GlobalVars.InvokeStarterStep(StarterStep.SawMap);
        }

        if (GlobalVars.NeedPlayArearTip == 1)
        {
            // The tip flag is cleared and persisted before the story opens, so the area tip is
            // shown only once.
            GlobalVars.NeedPlayArearTip = 0;
            DB.SetInt("NeedPlayArearTip", GlobalVars.NeedPlayArearTip);
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIStory>());
            UIWindowManager.Singleton.GetUIWindow<UIStory>().ShowAreaText(MapController.Instance.BirdFly);
        }
    }

    /// <summary>
    /// Queues the rating window only when HasComment is 0 and the stage is 28, 42, 82 or 122. For
    /// example, 42 returns true and 43 returns false. The return value says whether a window was
    /// queued.
    /// </summary>
    public bool CheckRatePop(int newStageNumber)
    {
        if (GlobalVars.HasComment == 0)
        {
            if (newStageNumber == 28 || newStageNumber == 42 || newStageNumber == 82 || newStageNumber == 122)
            {
                GlobalVars.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIComment>());
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Queues the unlock window only when both the data and its rewards are non-null, and reports
    /// whether it did.
    /// </summary>
    public virtual bool CheckMapRewardPop(LevelRewards rewardData)
    {
        if (rewardData != null && rewardData.rewards != null)
        {
            UIUnlockItem thisWindow = UIWindowManager.Singleton.CreateWindow<UIUnlockItem>();
            thisWindow.SetRewards(rewardData.rewards);
            GlobalVars.SetPopWindowInMap(thisWindow);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only reports the condition and opens nothing. True at exactly the configured challenge stage
    /// count, not above it, and only online with challenges enabled.
    /// </summary>
    public virtual bool CheckChallengeNoticePop()
    {
        if (LocalUser.Current.StageAvailableCount == CapsConfig.Instance.OpenChallengeStageNum && !GameEnviroment.Instance.OffLineMode && GameEnviroment.Instance.UseChallenge)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Starts the sequence that UpdateBlocker drives. Calling it again restarts the wait from now.
    /// </summary>
    public void SetBlockerHidePointStart() 
    {
        m_passBlocker_HidePointStartTime = Timer.GetSysTimeSinceStartUp();
    }

    private bool m_isPopedDailyReward = false;
    private bool m_hasCheckedPopNotification = false;
    /// <summary>
    /// The early returns for no login or too few stages leave the flag false, so the check is
    /// retried on a later pass. Once CanGetDailyReward has been asked, the flag is set whatever it
    /// answered, and this MapUI never checks again. Offline mode skips the login requirement.
    /// </summary>
    public virtual bool CheckDailyRewardPop()
    {
        if (m_isPopedDailyReward)
        {
            return false;
        }

        if (!GameEnviroment.Instance.OffLineMode && CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
        {
            return false;
        }

        if (LocalUser.Current.StageAvailableCount < CapsConfig.Instance.OpenDailyRewardsStageNum)
        {
            return false;
        }

        int dayIndex = 0;
        var canPop = LocalUser.Current.CanGetDailyReward(out dayIndex);
        if (canPop)
        {
            GlobalVars.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIDailyRewards>());
            m_isPopedDailyReward = true;
        }

        m_isPopedDailyReward = true;
        return canPop;
    }
}
