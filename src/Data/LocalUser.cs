using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The local player's progress and counters. Match3Application.LoadLocalData fills it from DB;
/// the methods here keep their own changes in DB.
/// </summary>
public class LocalUser
{
    /// <summary>Name a player has until they choose one.</summary>
    public const string DefaultName = "User";
    /// <summary>Days a VIP purchase lasts.</summary>
    public const int VipDuration = 30;
    /// <summary>Days in the daily reward cycle.</summary>
    public const int DailyRewardCycle = 7;

    public static LocalUser Current { get; private set; }

    static LocalUser()
    {
        Current = new LocalUser();
    }

    // --- progress ---
    public int StageAvailableCount = 1;
    public int FinishedStageCount;
    public int CurStageNum = 1;
    public int[] StageStars = new int[0];
    public int[] StageScores = new int[0];
    public int TotalStar;
    public int StageFTUEFinished;
    public int NeedMoveHeadToNextStage;
    public int TotalStep;

    // --- riddles ---
    public int[] RiddleStars = new int[0];
    public int[] RiddleScores = new int[0];
    public int[] RiddleProgress;
    public int[] RiddleRewardProgress;

    // --- missions ---
    public int CurMission;
    public int CurMissionProgress;

    // --- profile ---
    public string DisplayName = DefaultName;
    /// <summary>A built-in head id ("1".."6") or a head picture URL.</summary>
    public string LocalHead = "1";

    // --- wallet and goods ---
    public int Coins;
    public int PetPoint;
    public int Reputation;
    public int Sentiment;
    public int SentimentChance = 3;
    public string FreeItems = string.Empty;
    public int[] HasBuyGiftBags = new int[100];
    public int ChallengeTakePetCount = 1;
    public int[] HasPassedChallenge = new int[5];

    // --- days and counters ---
    public int LastLoginDay;
    public int LastLoginToServerDay;
    public int LastOpenChallengeUIDay = -1;
    public int LastClickChallengeStartDay = -1;
    public int LoginCountToday;
    public int LoginToServerCountToday;
    /// <summary>Day number (DayNumber) of the last daily reward taken.</summary>
    public int DailyGetRewardDay;
    /// <summary>Daily rewards taken in a row.</summary>
    public int DailyRewardedDay;
    /// <summary>Day number (DayNumber) VIP started; 0 when never.</summary>
    public int VipStartDay;
    public int VipRewardedDay;
    public int VipGetRewardDay;
    public long LastWatchChallengeVideoTick;
    public long LastWatchGiftTick;
    public long LastWatchFreeCoinsVideoTick;
    public long LastWatchHeartVideoTick;

    // --- player profile scores ---
    public float HardScore = 15.0f;
    public int[] HardScoresCountArray = new int[25];
    public float PayScore = 15.0f;
    public int[] PayScoresCountArray = new int[25];

    public GameStatistics GameStatistics;

    /// <summary>Whole days since 2000-01-01 of a date, for day-based rules that cross years.</summary>
    public static int DayNumber(DateTime date)
    {
        return (int)(date.Date - new DateTime(2000, 1, 1)).TotalDays;
    }

    private static int Today
    {
        get { return DayNumber(GlobalVars.ServerTime); }
    }

    /// <summary>Sets TotalStar to the sum of StageStars.</summary>
    public void SumStars()
    {
        TotalStar = StageStars == null ? 0 : StageStars.Sum();
    }

    public bool IsDefaultName()
    {
        return string.IsNullOrEmpty(DisplayName) || DisplayName == DefaultName;
    }

    public string GetDisplayName()
    {
        return string.IsNullOrEmpty(DisplayName) ? DefaultName : DisplayName;
    }

    /// <summary>Reads the statistics saved in DB (JSON); empty text starts fresh ones.</summary>
    public void InitStatisticsData(string json)
    {
        GameStatistics = GameStatistics.FromJson(json);
    }

    /// <summary>
    /// Whether today's daily reward is still to take. dayIndex is the place of today's reward in
    /// the cycle: it continues after a reward taken yesterday and starts at 0 after a gap. When
    /// the reward was taken today it is the place of that reward and the result is false.
    /// </summary>
    public bool CanGetDailyReward(out int dayIndex)
    {
        int today = Today;
        if (DailyGetRewardDay == today)
        {
            dayIndex = Math.Max(0, DailyRewardedDay - 1) % DailyRewardCycle;
            return false;
        }
        dayIndex = DailyGetRewardDay == today - 1 ? DailyRewardedDay % DailyRewardCycle : 0;
        return true;
    }

    /// <summary>
    /// True the first time a flag is checked on a day, false afterwards. Flags are kept in DB
    /// ("EveryDayFlag"), which the first login of each day clears.
    /// </summary>
    public bool CheckEveryDayFlag(string flag)
    {
        List<string> flags = ReadList("EveryDayFlag");
        if (flags.Contains(flag))
        {
            return false;
        }
        flags.Add(flag);
        DB.SetString("EveryDayFlag", string.Join(",", flags));
        return true;
    }

    /// <summary>
    /// VIP days left after today: 0 on the last VIP day, negative when VIP is not active.
    /// </summary>
    public int GetVipDays()
    {
        if (VipStartDay <= 0)
        {
            return -1;
        }
        return VipStartDay + VipDuration - 1 - Today;
    }

    /// <summary>Starts VIP today (again, when it was active) and saves it.</summary>
    public void StartVIP()
    {
        VipStartDay = Today;
        VipRewardedDay = 0;
        DB.SetInt("VipStartDay", VipStartDay);
        DB.SetInt("VipRewardedDay", VipRewardedDay);
    }

    /// <summary>Applies a difficulty event to HardScore (CapsConfig's table) and counts it.</summary>
    public void ChangeHardScore(HardScores score)
    {
        HardScore = ChangeScore(CapsConfig.Instance == null ? null : CapsConfig.Instance.HardScoreValues, score,
            HardScore, ref HardScoresCountArray, "HardScore", "HardScoresCountArray");
    }

    /// <summary>Applies a paying event to PayScore (CapsConfig's table) and counts it.</summary>
    public void ChangePayScore(PayScores score)
    {
        PayScore = ChangeScore(CapsConfig.Instance == null ? null : CapsConfig.Instance.PayScoreValues, score,
            PayScore, ref PayScoresCountArray, "PayScore", "PayScoresCountArray");
    }

    /// <summary>Adds the event's change to value, counts the event and saves both.</summary>
    private static float ChangeScore<T>(Dictionary<T, float> values, T score, float value, ref int[] counts,
        string valueKey, string countsKey)
    {
        float delta;
        if (values != null && values.TryGetValue(score, out delta))
        {
            value += delta;
        }
        int index = Convert.ToInt32(score);
        if (counts == null || counts.Length <= index)
        {
            Array.Resize(ref counts, Math.Max(25, index + 1));
        }
        counts[index]++;
        DB.SetFloat(valueKey, value);
        DB.SetIntArray(countsKey, counts);
        return value;
    }

    /// <summary>
    /// Whether the player may praise userId now: a chance is left today and that user was not
    /// praised today (DB "HasSetSentiment", cleared daily at login).
    /// </summary>
    public bool CanSentiment(string userId)
    {
        if (SentimentChance <= 0)
        {
            return false;
        }
        return !ReadList("HasSetSentiment").Contains(userId);
    }

    /// <summary>Records a praise of userId today and uses one chance.</summary>
    public void SaveSentimentRecord(string userId)
    {
        List<string> record = ReadList("HasSetSentiment");
        if (!record.Contains(userId))
        {
            record.Add(userId);
        }
        DB.SetString("HasSetSentiment", string.Join(",", record));
        if (SentimentChance > 0)
        {
            SentimentChance--;
        }
        DB.SetInt("SentimentChance", SentimentChance);
    }

    /// <summary>The comma-separated entries saved in DB under key.</summary>
    private static List<string> ReadList(string key)
    {
        return (DB.GetString(key) ?? string.Empty)
            .Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
            .ToList();
    }
}
