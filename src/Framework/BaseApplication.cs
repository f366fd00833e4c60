using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The application object that BaseAppLauncher creates and drives: Init once, then per frame
/// Update/FixedUpdate, pause and quit. It holds the current state (mCurGameState), changes
/// states, runs coroutines on the launcher and queued work on the main thread, and measures
/// screen size and play time.
/// </summary>
public abstract class BaseApplication
{
    /// <summary>
    /// A state of the application (login/map or game). It also owns the pop-up windows: one
    /// stack shared by all states, whose top is the current pop-up.
    /// </summary>
    public abstract class State
    {
        // State ids as compared with BaseApplication.CurStateEnum.
        public const StateEnum LoginState = StateEnum.Login;
        public const StateEnum GameState = StateEnum.Game;

        private static readonly List<UIWindow> s_popUps = new List<UIWindow>();
        private static bool s_closing;

        /// <summary>
        /// When the application enters this state.
        /// </summary>
        public virtual void OnEnter()
        {
        }

        /// <summary>
        /// When the application leaves this state for another.
        /// </summary>
        public virtual void OnLeave()
        {
        }

        /// <summary>
        /// After a scene finished loading (Match3Application.LoadLevel).
        /// </summary>
        public virtual void OnLoadLevel()
        {
        }

        /// <summary>
        /// Shows window as the pop-up; pop-ups already open are closed first.
        /// </summary>
        public void PopUpWindow(UIWindow window)
        {
            if (window == null)
            {
                return;
            }
            Prune();
            if (s_popUps.Count == 1 && s_popUps[0] == window)
            {
                window.ShowWindow();
                return;
            }
            CloseAllPopUpWindow();
            s_popUps.Add(window);
            window.ShowWindow();
        }

        /// <summary>
        /// Shows window over the current pop-up, which stays open beneath it.
        /// </summary>
        public void PopUpSubWindow(UIWindow window)
        {
            if (window == null)
            {
                return;
            }
            Prune();
            s_popUps.Remove(window);
            s_popUps.Add(window);
            window.ShowWindow();
        }

        /// <summary>
        /// The current (topmost) pop-up, or null.
        /// </summary>
        public UIWindow GetPopUpWindow()
        {
            Prune();
            return s_popUps.Count > 0 ? s_popUps[s_popUps.Count - 1] : null;
        }

        /// <summary>
        /// Closes the current pop-up (OnCloseWindow, then it hides), uncovering the one beneath,
        /// which shows again (its OnShow runs). playEffect: there are no close animations, so both
        /// ways close at once. closeAll closes every open pop-up instead. A close requested from
        /// inside OnCloseWindow is ignored.
        /// </summary>
        public void ClosePopUpWindow(bool playEffect = true, bool closeAll = false)
        {
            if (s_closing)
            {
                return;
            }
            Prune();
            if (s_popUps.Count == 0)
            {
                return;
            }
            if (closeAll)
            {
                CloseAllPopUpWindow();
                return;
            }
            UIWindow window = s_popUps[s_popUps.Count - 1];
            s_popUps.RemoveAt(s_popUps.Count - 1);
            Close(window);
            if (s_popUps.Count > 0)
            {
                s_popUps[s_popUps.Count - 1].ShowWindow();
            }
        }

        /// <summary>
        /// Closes every open pop-up, topmost first.
        /// </summary>
        public void CloseAllPopUpWindow()
        {
            if (s_closing)
            {
                return;
            }
            Prune();
            while (s_popUps.Count > 0)
            {
                UIWindow window = s_popUps[s_popUps.Count - 1];
                s_popUps.RemoveAt(s_popUps.Count - 1);
                Close(window);
            }
        }

        private static void Close(UIWindow window)
        {
            s_closing = true;
            try
            {
                window.OnCloseWindow();
            }
            finally
            {
                s_closing = false;
            }
            window.HideWindow();
        }

        // Drops pop-ups that were hidden or destroyed by other means.
        private static void Prune()
        {
            s_popUps.RemoveAll(w => !w.Visible || w.mUIObject == null);
        }

        /// <summary>
        /// Forgets every pop-up (a new application starts).
        /// </summary>
        internal static void ResetPopUps()
        {
            s_popUps.Clear();
            s_closing = false;
        }
    }

    public static BaseApplication BaseSingleton { get; private set; }

    /// <summary>
    /// The current state; null before the first ChangeState.
    /// </summary>
    public State mCurGameState { get; private set; }

    public StateEnum CurStateEnum { get; private set; }

    /// <summary>
    /// Screen size in pixels, measured by CalcWH; the layout reference is 640 x 1136.
    /// </summary>
    public float Width { get; private set; }

    public float Height { get; private set; }

    /// <summary>
    /// True when the screen is wider for its height than the 640 x 1136 reference.
    /// </summary>
    public bool IsWideMode
    {
        get { return Height > 0f && Width / Height > ReferenceWidth / ReferenceHeight + 0.001f; }
    }

    private const float ReferenceWidth = 640f;
    private const float ReferenceHeight = 1136f;

    // Play time: seconds played in earlier runs (loaded from DB "PlayTime" by the game), and the
    // startup-clock time at which this run started.
    private float m_savedPlayTime;
    private bool m_playTimeLoaded;
    protected float m_startAppTime;

    protected float m_playTime
    {
        get { return m_savedPlayTime; }
        set
        {
            m_savedPlayTime = value;
            m_playTimeLoaded = true;
        }
    }

    private readonly Queue<Action> m_mainThreadQueue = new Queue<Action>();
    private bool m_hasNextState;
    private int m_nextState;

    protected BaseApplication()
    {
        BaseSingleton = this;
        Timer.Clear();
        State.ResetPopUps();
    }

    /// <summary>
    /// The MonoBehaviour that runs this application's coroutines (set by BaseAppLauncher).
    /// </summary>
    public MonoBehaviour Launcher { get; internal set; }

    public virtual void Init()
    {
    }

    /// <summary>
    /// Makes the state object for a state id (a StateEnum value); null for an unknown id.
    /// </summary>
    protected abstract State DoCreateState(int stateEnum);

    /// <summary>
    /// Leaves the current state and enters a new one made by DoCreateState.
    /// </summary>
    public void ChangeState(int stateEnum)
    {
        State next = DoCreateState(stateEnum);
        State previous = mCurGameState;
        if (previous != null)
        {
            previous.OnLeave();
        }
        mCurGameState = next;
        CurStateEnum = (StateEnum)stateEnum;
        if (next != null)
        {
            next.OnEnter();
        }
    }

    /// <summary>
    /// ChangeState at the start of the next frame (a later request in the same frame wins).
    /// </summary>
    public void ChangeStateNextFrame(int stateEnum)
    {
        m_hasNextState = true;
        m_nextState = stateEnum;
    }

    public void ChangeStateNextFrame(StateEnum state)
    {
        ChangeStateNextFrame((int)state);
    }

    /// <summary>
    /// Runs work and then done on the main thread, at the start of the next frame. (The engine
    /// stand-in and the game's data are single-threaded, so nothing runs on another thread.)
    /// </summary>
    public void RunAsync(Action work, Action done)
    {
        m_mainThreadQueue.Enqueue(delegate
        {
            if (work != null)
            {
                work();
            }
            if (done != null)
            {
                done();
            }
        });
    }

    /// <summary>
    /// Starts a coroutine on the launcher.
    /// </summary>
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        return Launcher.StartCoroutine(routine);
    }

    /// <summary>
    /// Screen size from UnityEngine.Screen.
    /// </summary>
    public void CalcWH()
    {
        Width = Screen.width;
        Height = Screen.height;
    }

    /// <summary>
    /// Whole seconds played over all runs (earlier runs plus this one).
    /// </summary>
    public int GetPlayTime()
    {
        return (int)(m_savedPlayTime + CurrentRunSeconds());
    }

    /// <summary>
    /// Once per frame, from the launcher: queued work, delayed calls and a pending state change,
    /// then DoUpdate.
    /// </summary>
    public void Update()
    {
        int count = m_mainThreadQueue.Count;
        for (int i = 0; i < count; i++)
        {
            m_mainThreadQueue.Dequeue()();
        }
        Timer.Update();
        if (m_hasNextState)
        {
            m_hasNextState = false;
            ChangeState(m_nextState);
        }
        DoUpdate();
    }

    public void FixedUpdate()
    {
        DoFixedUpdate();
    }

    /// <summary>
    /// Per frame: the windows' update (UIWindowManager).
    /// </summary>
    protected virtual void DoUpdate()
    {
        if (UIWindowManager.Singleton != null)
        {
            UIWindowManager.Singleton.Update();
        }
    }

    protected virtual void DoFixedUpdate()
    {
    }

    /// <summary>
    /// On pause the play time is saved.
    /// </summary>
    public virtual void OnApplicationPause(bool bPause)
    {
        if (bPause)
        {
            SavePlayTime();
        }
    }

    public virtual void OnApplicationQuit()
    {
        SavePlayTime();
    }

    private float CurrentRunSeconds()
    {
        return Math.Max(0f, Time.realtimeSinceStartup - m_startAppTime);
    }

    // Stored only once the earlier runs' play time was loaded, so an early quit cannot overwrite it.
    private void SavePlayTime()
    {
        if (m_playTimeLoaded)
        {
            DB.SetFloat("PlayTime", GetPlayTime());
        }
    }
}
