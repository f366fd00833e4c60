using System;
using System.Collections.Generic;

/// <summary>
/// State of the daily challenge mode: the current run (progress, score, rank), the rooms, and the
/// reward table by rank.
/// </summary>
public static class ChallengeManager
{
    /// <summary>Upper rank of each reward bracket, best bracket first.</summary>
    private static readonly int[] s_rewardRanks = { 1, 2, 3, 4, 5, 10, 20, 50, 100, 200, 99999 };

    private static readonly int[] s_rewardGold = { 300, 200, 150, 120, 100, 80, 60, 40, 30, 20, 10 };

    private static readonly int[] s_rewardReputation = { 100, 80, 60, 50, 40, 30, 20, 15, 10, 5, 2 };

    /// <summary>1 once the challenge mode is open for this player, else 0.</summary>
    public static int HasOpenChallenge { get; set; }

    /// <summary>Challenge levels whose reward can still be taken today (kept in DB).</summary>
    public static int[] CanGetChallengeRewardLevelToday { get; set; }

    public static List<CloudRoom> ChallengeRooms { get; set; }

    /// <summary>Coins spent during the current challenge run.</summary>
    public static int CostCoinsInChallenge { get; set; }

    /// <summary>Stages passed in the current run; -1 while on the challenge screen.</summary>
    public static int CurrChallengeProgress { get; set; }

    public static int CurrChallengeScore { get; set; }

    public static int CurrChallengeRank { get; set; }

    public static int CurrChallengeRankChange { get; set; }

    /// <summary>The rank at the start of the run.</summary>
    public static int SavedCurrChallengeRank { get; set; }

    public static bool HasGetChallengeReward { get; set; }

    static ChallengeManager()
    {
        CanGetChallengeRewardLevelToday = new int[0];
        ChallengeRooms = new List<CloudRoom>();
        CurrChallengeProgress = -1;
    }

    /// <summary>
    /// The stage of the next challenge level. Every player gets the same stages on a given day:
    /// they are drawn from a generator seeded with the date. With isStart the run's first stage
    /// is returned, else the stage after CurrChallengeProgress.
    /// </summary>
    public static int GetChallengStage(bool isStart)
    {
        int progress = isStart ? 0 : Math.Max(0, CurrChallengeProgress);
        int stageCount = Math.Max(1, CapsConfig.TotalStageCount);
        DateTime day = GlobalVars.ServerTime;
        Random random = new Random(day.Year * 1000 + day.DayOfYear);
        int stage = 1;
        for (int i = 0; i <= progress; i++)
        {
            stage = random.Next(1, stageCount + 1);
        }
        return stage;
    }

    /// <summary>True when the player has played a challenge before.</summary>
    public static bool HasChallengeBeforeNow()
    {
        CloudGameUser user = CurrentUser();
        if (user == null)
        {
            return false;
        }
        return user.ChallengeCount > 0 || !string.IsNullOrEmpty(user.ChallengeDay);
    }

    /// <summary>True when the player has a challenge result for today.</summary>
    public static bool HasChallengeToday()
    {
        CloudGameUser user = CurrentUser();
        if (user == null || string.IsNullOrEmpty(user.ChallengeDay))
        {
            return false;
        }
        return user.ChallengeDay == ToChallengeDay(GlobalVars.ServerTime);
    }

    /// <summary>The day key stored in ChallengeDay, e.g. "2024_05_01".</summary>
    public static string ToChallengeDay(DateTime time)
    {
        return time.ToString("yyyy_MM_dd");
    }

    /// <summary>Queues the challenge invitation to pop up on the map.</summary>
    public static void PopStartChallenge()
    {
        GlobalVars.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIChallengeNotice>());
    }

    /// <summary>Gives the daily free challenge chance when the player has none left.</summary>
    public static void RefreshChallengeChance()
    {
        if (GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Challenge) == 0)
        {
            GameUserItemManager.Instance.AddItem(PurchasedItem.Item_Challenge, 1);
        }
    }

    /// <summary>
    /// The reward for a rank among userCount players: gold and reputation of the rank's bracket,
    /// and the upper rank, gold and reputation of the next better bracket (the same bracket for
    /// first place). Rank 0 (unranked) earns nothing.
    /// </summary>
    public static void GetChallengeReward(int userCount, int rank, out int gold, out int reputation, out int nextRank, out int nextGold, out int nextReputation)
    {
        int last = s_rewardRanks.Length - 1;
        if (rank <= 0)
        {
            gold = 0;
            reputation = 0;
            nextRank = s_rewardRanks[last];
            nextGold = s_rewardGold[last];
            nextReputation = s_rewardReputation[last];
            return;
        }
        int bracket = last;
        for (int i = 0; i < s_rewardRanks.Length; i++)
        {
            if (rank <= s_rewardRanks[i])
            {
                bracket = i;
                break;
            }
        }
        gold = s_rewardGold[bracket];
        reputation = s_rewardReputation[bracket];
        int next = Math.Max(0, bracket - 1);
        nextRank = s_rewardRanks[next];
        nextGold = s_rewardGold[next];
        nextReputation = s_rewardReputation[next];
    }

    private static CloudGameUser CurrentUser()
    {
        return CloudLoginManager.Instance != null ? CloudLoginManager.Instance.CurrentUser : null;
    }
}
