using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Play statistics of the local player, kept as JSON in DB ("GameStatistics") and submitted with
/// the user's data.
/// </summary>
public class GameStatistics
{
    /// <summary>Counters of one stage.</summary>
    public class StageStatistics
    {
        public int PlayCount;
        public int QuitCount;
        /// <summary>Steps used when the stage was last quit.</summary>
        public int QuitStep;
        /// <summary>Uses of each item in this stage, by item name.</summary>
        public Dictionary<string, int> ItemUseCount = new Dictionary<string, int>();

        /// <summary>Counts one start of the stage.</summary>
        public void StartPlay()
        {
            PlayCount++;
        }

        /// <summary>Counts one use of item in the stage.</summary>
        public void UserItem(PurchasedItem item)
        {
            string key = item.ToString();
            int count;
            ItemUseCount.TryGetValue(key, out count);
            ItemUseCount[key] = count + 1;
        }
    }

    public int FriendCount;
    public int DeleteFriendCount;
    public int MaxUse5MoreStepInGame;
    public int TotalSentiment;
    /// <summary>Per-stage counters, by stage number.</summary>
    public Dictionary<int, StageStatistics> Stages = new Dictionary<int, StageStatistics>();

    /// <summary>Reads statistics saved by Save; empty or unreadable text gives fresh statistics.</summary>
    public static GameStatistics FromJson(string json)
    {
        if (string.IsNullOrEmpty(json))
        {
            return new GameStatistics();
        }
        try
        {
            GameStatistics statistics = JsonConvert.DeserializeObject<GameStatistics>(json);
            return statistics ?? new GameStatistics();
        }
        catch (JsonException)
        {
            return new GameStatistics();
        }
    }

    /// <summary>Readies the statistics once everything is loaded (tables left out of old saves).</summary>
    public void Init()
    {
        if (Stages == null)
        {
            Stages = new Dictionary<int, StageStatistics>();
        }
    }

    /// <summary>Writes the statistics to DB.</summary>
    public void Save()
    {
        DB.SetString("GameStatistics", JsonConvert.SerializeObject(this));
    }

    /// <summary>Counters of the current stage (GlobalVars.CurStageNum), created on first use.</summary>
    public StageStatistics GetStageStatistics()
    {
        Init();
        StageStatistics stage;
        if (!Stages.TryGetValue(GlobalVars.CurStageNum, out stage))
        {
            stage = new StageStatistics();
            Stages[GlobalVars.CurStageNum] = stage;
        }
        return stage;
    }
}
