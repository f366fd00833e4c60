using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The challenge rank of the player's room: all entries sorted by score, the player's own rank,
/// and the rows the rank windows show.
/// </summary>
public class RankManager
{
    public enum LoadingState
    {
        Idle,
        Loading,
        Succeed,
        Failed,
    }

    /// <summary>Seconds a loaded rank stays valid.</summary>
    private const float CacheSeconds = 300f;

    /// <summary>Seconds after which a load that has not answered counts as failed.</summary>
    private const float LoadingTimeout = 30f;

    public static RankManager Singleton { get; private set; }

    private List<CloudChallenge> m_sortedList = new List<CloudChallenge>();

    private bool m_hasCache;

    private float m_cacheTime;

    private float m_loadingStartTime;

    private LoadingState m_loadingState = LoadingState.Idle;

    public LoadingState CurLoadingState
    {
        get
        {
            return m_loadingState;
        }
        set
        {
            m_loadingState = value;
            if (value == LoadingState.Loading)
            {
                m_loadingStartTime = Timer.GetSysTimeSinceStartUp();
            }
        }
    }

    /// <summary>Number of players ranked in the room.</summary>
    public int CurrChallengeUserCount { get; private set; }

    /// <summary>The player's 1-based rank, 0 when not ranked.</summary>
    public int MyRank { get; private set; }

    public RankManager()
    {
        Singleton = this;
    }

    /// <summary>
    /// Takes the room's entries: sorts them by ChallengeScore, highest first, and finds the
    /// player's rank by user id.
    /// </summary>
    public void SetRankData(List<CloudChallenge> entries, string myUserId)
    {
        m_sortedList = entries == null ? new List<CloudChallenge>() : entries.OrderByDescending(p => p.ChallengeScore).ToList();
        CurrChallengeUserCount = m_sortedList.Count;
        MyRank = 0;
        for (int i = 0; i < m_sortedList.Count; i++)
        {
            if (!string.IsNullOrEmpty(myUserId) && m_sortedList[i].UserId == myUserId)
            {
                MyRank = i + 1;
                break;
            }
        }
        m_hasCache = true;
        m_cacheTime = Timer.GetSysTimeSinceStartUp();
    }

    /// <summary>
    /// The rows to show: the first 20 entries, or, when the player ranks below 20, the first 10
    /// followed by ranks MyRank - 5 to MyRank + 4.
    /// </summary>
    public List<CloudChallenge> GetRankList()
    {
        if (MyRank <= 20)
        {
            return m_sortedList.Take(20).ToList();
        }
        List<CloudChallenge> list = m_sortedList.Take(10).ToList();
        int from = MyRank - 6;
        for (int i = from; i < from + 10 && i < m_sortedList.Count; i++)
        {
            list.Add(m_sortedList[i]);
        }
        return list;
    }

    public bool IsCachedDataAvailable()
    {
        return m_hasCache && Timer.GetSysTimeSinceStartUp() - m_cacheTime < CacheSeconds;
    }

    public void ClearCache()
    {
        m_hasCache = false;
        m_sortedList = new List<CloudChallenge>();
        CurrChallengeUserCount = 0;
        MyRank = 0;
    }

    /// <summary>
    /// Loads the rank of the player's room from the server, on the day of the player's last result
    /// (whose reward is claimed with that rank, kept in ChallengeRank) or today, then calls
    /// onFinished. With showLoading the challenge list shows its loading sign meanwhile.
    /// </summary>
    public void InitChallengeData(Action onFinished, bool showLoading = true)
    {
        CloudGameUser user = CloudStore.Instance.CurrentUser;
        CurLoadingState = LoadingState.Loading;
        if (showLoading)
        {
            WindowHelper.LoadingData(UIWindowManager.Singleton.GetUIWindow<UIChallengeList>(), true);
        }
        string day = user.ChallengeDay.Length > 0 ? user.ChallengeDay : ChallengeManager.ToChallengeDay(GlobalVars.ServerTime);
        CloudStore.Instance.LoadRoomRank(day, entries =>
        {
            if (entries == null)
            {
                CurLoadingState = LoadingState.Failed;
                return;
            }
            SetRankData(entries, user.UserId);
            user.ChallengeRank = MyRank;
            CurLoadingState = LoadingState.Succeed;
            if (onFinished != null)
            {
                onFinished();
            }
        });
    }

    /// <summary>
    /// Ends the current challenge run. Its result (level * 10000000 + score) replaces the
    /// player's stored challenge result when better; with upload the user data is sent to the
    /// server. The run's score and coins start again from 0, and the cached rank is dropped, since
    /// the player's place may have changed.
    /// </summary>
    public void QuitChallenge(bool upload)
    {
        CloudGameUser user = CloudLoginManager.Instance != null ? CloudLoginManager.Instance.CurrentUser : null;
        int progress = ChallengeManager.CurrChallengeProgress;
        if (user != null && progress > 0)
        {
            int result = progress * 10000000 + ChallengeManager.CurrChallengeScore;
            string today = ChallengeManager.ToChallengeDay(GlobalVars.ServerTime);
            if (user.ChallengeDay != today || result > user.ChallengeScore)
            {
                user.ChallengeLevel = progress;
                user.ChallengeScore = result;
                user.ChallengeDay = today;
            }
            user.ChallengeCount++;
            if (upload)
            {
                CloudLoginManager.Instance.UploadUserData();
            }
        }
        // The next run starts from nothing.
        ChallengeManager.CurrChallengeScore = 0;
        ChallengeManager.CostCoinsInChallenge = 0;
        ClearCache();
        CurLoadingState = LoadingState.Idle;
    }

    /// <summary>A load that does not answer within LoadingTimeout seconds counts as failed.</summary>
    public void Update()
    {
        if (m_loadingState == LoadingState.Loading && Timer.GetSysTimeSinceStartUp() - m_loadingStartTime > LoadingTimeout)
        {
            m_loadingState = LoadingState.Failed;
        }
    }
}
