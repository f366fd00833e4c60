using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Daily activity: one collect-colour goal per day with three reward steps. Progress and claimed
/// steps are saved with the day they belong to and start over on a new day.
/// </summary>
public class ActivityManager
{
    /// <summary>One row of the daily activity table.</summary>
    public class ActivityDailyData
    {
        public int id;
        /// <summary>Colour of the blocks to collect.</summary>
        public TBlockColor color;
        /// <summary>Collect count of each reward step, ascending.</summary>
        public int[] nums = new int[0];
        /// <summary>Reward of each step, same index as nums.</summary>
        public List<GameRewards> rewards = new List<GameRewards>();
    }

    public static ActivityManager Singleton;

    List<ActivityDailyData> m_activities = new List<ActivityDailyData>();
    /// <summary>The day (Today()) that the counts below belong to.</summary>
    int m_day;

    /// <summary>Blocks of today's colour collected today.</summary>
    public int DailyActivityProgress { get; set; }
    /// <summary>Reward steps claimed today.</summary>
    public int DailyActivityRewardProgress { get; set; }

    public ActivityManager()
    {
        Singleton = this;
        LoadConfig();
        LoadProgress();
    }

    /// <summary>
    /// Reads Resources/Config/Activity.txt: Id, Color (TBlockColor name), Nums (comma-separated),
    /// Rewards (one rewards text per step, separated by '/').
    /// </summary>
    void LoadConfig()
    {
        foreach (Dictionary<string, string> row in ConfigOperator.ReadTable("Activity"))
        {
            ActivityDailyData data = new ActivityDailyData();
            data.id = Convert.ToInt32(row["Id"]);
            data.color = (TBlockColor)Enum.Parse(typeof(TBlockColor), row["Color"]);
            data.nums = row["Nums"].Split(',').Select(p => Convert.ToInt32(p.Trim())).ToArray();
            data.rewards = row["Rewards"].Split('/').Select(p => CapsConfig.TranslateStrToRewards(p)).ToList();
            m_activities.Add(data);
        }
    }

    /// <summary>Today's activity: the table rotates by day of the year.</summary>
    public ActivityDailyData GetCurrentDailyActivity()
    {
        if (m_activities.Count == 0)
        {
            return null;
        }
        return m_activities[DateTime.Now.DayOfYear % m_activities.Count];
    }

    public bool IsDailyActivityFinished()
    {
        ActivityDailyData data = GetCurrentDailyActivity();
        return data == null || DailyActivityRewardProgress >= data.nums.Length;
    }

    /// <summary>
    /// Claims the next reward step when its goal is reached: credits it, flies it from the given
    /// icons, then runs onFinish.
    /// </summary>
    public void GetDailyActivityReward(Transform[] from, Action onFinish)
    {
        ActivityDailyData data = GetCurrentDailyActivity();
        if (data == null || IsDailyActivityFinished() || DailyActivityProgress < data.nums[DailyActivityRewardProgress])
        {
            if (onFinish != null)
            {
                onFinish();
            }
            return;
        }
        GameRewards rewards = data.rewards[DailyActivityRewardProgress];
        rewards.Give();
        DailyActivityRewardProgress++;
        SaveDailyActivityProgress();
        if (HudManager.Instance != null)
        {
            HudManager.Instance.PlayFlyRewards(rewards, from, onFinish, 0f);
        }
        else if (onFinish != null)
        {
            onFinish();
        }
    }

    /// <summary>
    /// Counts one collected block toward today's goal when it has today's colour (called by the
    /// board as blocks are cleared), and saves.
    /// </summary>
    public void AddDailyActivityProgress(TBlockColor color)
    {
        CheckNewDay();
        ActivityDailyData data = GetCurrentDailyActivity();
        if (data == null || data.color != color)
        {
            return;
        }
        DailyActivityProgress++;
        SaveDailyActivityProgress();
    }

    /// <summary>Saves today's progress ("DailyActivityDay/Progress/RewardProgress").</summary>
    public void SaveDailyActivityProgress()
    {
        CheckNewDay();
        DB.SetInt("DailyActivityDay", Today());
        DB.SetInt("DailyActivityProgress", DailyActivityProgress);
        DB.SetInt("DailyActivityRewardProgress", DailyActivityRewardProgress);
    }

    void LoadProgress()
    {
        m_day = Today();
        if (DB.HasKey("DailyActivityDay") && DB.GetInt("DailyActivityDay") == Today())
        {
            DailyActivityProgress = DB.GetInt("DailyActivityProgress");
            DailyActivityRewardProgress = DB.GetInt("DailyActivityRewardProgress");
        }
    }

    // The counts in memory belong to m_day; a session that runs into the next day starts over.
    void CheckNewDay()
    {
        if (m_day != Today())
        {
            m_day = Today();
            DailyActivityProgress = 0;
            DailyActivityRewardProgress = 0;
        }
    }

    static int Today()
    {
        DateTime now = DateTime.Now;
        return now.Year * 1000 + now.DayOfYear;
    }
}
