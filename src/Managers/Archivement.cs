using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum ArchivementType
{
    Normal = 0,
    Special = 1,
}

/// <summary>
/// State of an achievement's current step. The list sorts by state descending, so rewards to
/// claim come first, then steps in progress, then finished achievements.
/// </summary>
public enum ArchivementState
{
    Finished = 0,
    Processing = 1,
    CanGetReward = 2,
}

/// <summary>
/// One achievement: a ladder of targets, each with its reward. currentProgress is the step being
/// worked on and getNum what the player has reached so far.
/// </summary>
public class ArchivementData
{
    public int id;
    public ArchivementType type;
    /// <summary>What getNum counts (ArchivementManager.Count): Stages, Stars, Plays, Use5MoreStep or Sentiment.</summary>
    public string kind;
    public int[] targets = new int[0];
    /// <summary>One reward per target, same index.</summary>
    public GameRewards rewards;
    public int currentProgress;
    public int getNum;
    public ArchivementState state = ArchivementState.Processing;
}

/// <summary>
/// Achievements: the table, each one's step and count (saved as "Archivement" + id), and their
/// rewards.
/// </summary>
public class ArchivementManager
{
    public static ArchivementManager Instance;
    /// <summary>Set once the achievement table and saved progress are loaded.</summary>
    public static bool isInitFinished;

    public List<ArchivementData> ArchivementList = new List<ArchivementData>();

    const float BannerTime = 2f;
    /// <summary>Achievements whose reward became claimable, waiting for their banner.</summary>
    Queue<ArchivementData> m_banners = new Queue<ArchivementData>();
    float m_bannerEndTime = -1f;

    public ArchivementManager()
    {
        Instance = this;
        isInitFinished = false;
        LoadConfig();
        Load();
        isInitFinished = true;
    }

    /// <summary>
    /// Reads Resources/Config/Archivement.txt: Id, Type (ArchivementType name), Kind (what is
    /// counted), Targets (comma-separated), Rewards (one entry per target, in TranslateStrToRewards
    /// format).
    /// </summary>
    void LoadConfig()
    {
        foreach (Dictionary<string, string> row in ConfigOperator.ReadTable("Archivement"))
        {
            ArchivementData data = new ArchivementData();
            data.id = Convert.ToInt32(row["Id"]);
            data.type = (ArchivementType)Enum.Parse(typeof(ArchivementType), row["Type"]);
            data.kind = row["Kind"];
            data.targets = row["Targets"].Split(',').Select(p => Convert.ToInt32(p.Trim())).ToArray();
            data.rewards = CapsConfig.TranslateStrToRewards(row["Rewards"]);
            ArchivementList.Add(data);
        }
    }

    /// <summary>
    /// Counts every achievement again from the game's data, works out its state from its step and
    /// count, and saves changed counts. Once loading is done, an achievement whose reward just
    /// became claimable gets its banner (UIGetArchivement).
    /// </summary>
    public void RefreshArchivement()
    {
        foreach (ArchivementData data in ArchivementList)
        {
            ArchivementState before = data.state;
            int count = Count(data.kind);
            bool changed = count >= 0 && count != data.getNum;
            if (changed)
            {
                data.getNum = count;
            }
            RefreshState(data);
            if (changed)
            {
                Save(data);
            }
            if (isInitFinished && before == ArchivementState.Processing && data.state == ArchivementState.CanGetReward)
            {
                m_banners.Enqueue(data);
            }
        }
    }

    /// <summary>
    /// The player's count for an achievement kind, from the saved stages and play statistics; -1
    /// while the statistics are not loaded yet (the saved count then stays).
    /// </summary>
    static int Count(string kind)
    {
        LocalUser user = LocalUser.Current;
        if (user == null)
        {
            return -1;
        }
        switch (kind)
        {
            case "Stages":
                return user.FinishedStageCount;
            case "Stars":
                return user.TotalStar;
        }
        if (user.GameStatistics == null || user.GameStatistics.Stages == null)
        {
            return -1;
        }
        switch (kind)
        {
            case "Plays":
                return user.GameStatistics.Stages.Values.Sum(p => p.PlayCount);
            case "Use5MoreStep":
                return user.GameStatistics.MaxUse5MoreStepInGame;
            case "Sentiment":
                return user.GameStatistics.TotalSentiment;
            default:
                return -1;
        }
    }

    /// <summary>
    /// Called every fixed frame by the application: counts the achievements again (so a stage
    /// played, lost or won, or steps bought count at once), hides the achievement banner when its
    /// time is up and shows the next waiting one.
    /// </summary>
    public void Update()
    {
        if (isInitFinished)
        {
            RefreshArchivement();
        }
        if (m_bannerEndTime < 0f && m_banners.Count == 0)
        {
            return;
        }
        float now = Timer.GetSysTimeSinceStartUp();
        if (m_bannerEndTime >= 0f)
        {
            if (now < m_bannerEndTime)
            {
                return;
            }
            m_bannerEndTime = -1f;
            UIWindowManager.Singleton.GetUIWindow<UIGetArchivement>().HideWindow();
        }
        if (m_banners.Count > 0)
        {
            UIWindowManager.Singleton.GetUIWindow<UIGetArchivement>().PopArchivement(m_banners.Dequeue());
            m_bannerEndTime = now + BannerTime;
        }
    }

    /// <summary>
    /// Claims the reward of the achievement's current step when it can be claimed. Coins and pet
    /// points are credited here; item rewards are left to the caller, which adds them to the bag.
    /// </summary>
    public bool GetArchivementReward(int id, out GameRewards.RewardValue reward)
    {
        reward = null;
        ArchivementData data = ArchivementList.FirstOrDefault(p => p.id == id);
        if (data == null)
        {
            return false;
        }
        RefreshState(data);
        if (data.state != ArchivementState.CanGetReward)
        {
            return false;
        }
        reward = data.rewards.Items[data.currentProgress];
        if (reward.Type == GameRewardType.Gold)
        {
            PaymentManager.GetInstance().AddCoins(reward.Value, true);
        }
        else if (reward.Type == GameRewardType.PetPoint && PetManager.Singleton != null)
        {
            PetManager.Singleton.AddPetPoint(reward.Value);
        }
        // The last step stays the current one once claimed, so targets[currentProgress] is valid.
        if (data.currentProgress < data.targets.Length - 1)
        {
            data.currentProgress++;
            RefreshState(data);
        }
        else
        {
            data.state = ArchivementState.Finished;
        }
        Save(data);
        return true;
    }

    static void RefreshState(ArchivementData data)
    {
        if (data.state == ArchivementState.Finished || data.targets.Length == 0)
        {
            data.state = ArchivementState.Finished;
            return;
        }
        data.state = data.getNum >= data.targets[data.currentProgress] ? ArchivementState.CanGetReward : ArchivementState.Processing;
    }

    // Saved as "step,count,finished".
    static void Save(ArchivementData data)
    {
        DB.SetString("Archivement" + data.id, data.currentProgress + "," + data.getNum + "," + (data.state == ArchivementState.Finished ? 1 : 0));
    }

    void Load()
    {
        foreach (ArchivementData data in ArchivementList)
        {
            string key = "Archivement" + data.id;
            if (!DB.HasKey(key))
            {
                continue;
            }
            string[] fields = DB.GetString(key).Split(',');
            int step, count, finished;
            if (fields.Length == 3 && int.TryParse(fields[0], out step) && int.TryParse(fields[1], out count) && int.TryParse(fields[2], out finished))
            {
                data.currentProgress = Mathf.Clamp(step, 0, Math.Max(0, data.targets.Length - 1));
                data.getNum = count;
                data.state = finished == 1 ? ArchivementState.Finished : ArchivementState.Processing;
            }
        }
        RefreshArchivement();
    }
}
