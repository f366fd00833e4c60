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

    public ArchivementManager()
    {
        Instance = this;
        isInitFinished = false;
        LoadConfig();
        Load();
        isInitFinished = true;
    }

    /// <summary>
    /// Reads Resources/Config/Archivement.txt: Id, Type (ArchivementType name), Targets
    /// (comma-separated), Rewards (one entry per target, in TranslateStrToRewards format).
    /// </summary>
    void LoadConfig()
    {
        foreach (Dictionary<string, string> row in ConfigOperator.ReadTable("Archivement"))
        {
            ArchivementData data = new ArchivementData();
            data.id = Convert.ToInt32(row["Id"]);
            data.type = (ArchivementType)Enum.Parse(typeof(ArchivementType), row["Type"]);
            data.targets = row["Targets"].Split(',').Select(p => Convert.ToInt32(p.Trim())).ToArray();
            data.rewards = CapsConfig.TranslateStrToRewards(row["Rewards"]);
            ArchivementList.Add(data);
        }
    }

    /// <summary>Works out every achievement's state from its step and count.</summary>
    public void RefreshArchivement()
    {
        foreach (ArchivementData data in ArchivementList)
        {
            RefreshState(data);
        }
    }

    /// <summary>Called every fixed frame by the application; nothing runs on a timer here.</summary>
    public void Update()
    {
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
