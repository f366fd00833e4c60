using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The game's config tables (items, gift bags, stage counts, blocker and area texts, score
/// tables). Created once during loading; the Load* methods read the data files under Resources/.
/// </summary>
public class CapsConfig
{
    public static CapsConfig Instance { get; private set; }

    // --- static tables ---
    public static int TotalStageCount;
    /// <summary>One entry per PurchasedItem, at the index of the item's int value.</summary>
    public static List<GameItem> GameItems = new List<GameItem>();
    public static List<GiftBag> GiftBags = new List<GiftBag>();
    /// <summary>Area texts shown when a map area opens (BlockStage is the 1-based area).</summary>
    public static List<StoryData> AreaTips = new List<StoryData>();
    /// <summary>One tip per blocker, indexed by GlobalVars.CurBlockerIndex.</summary>
    public static List<StoryData> BlockerTips = new List<StoryData>();
    /// <summary>Story shown after a blocker opens, found by the blocker's stage.</summary>
    public static List<StoryData> AfterBlockTips = new List<StoryData>();
    /// <summary>Stage number of each blocker.</summary>
    public static int[] BlockLevelArray = new int[0];
    /// <summary>Stars needed to open each blocker.</summary>
    public static int[] BlockStarsArray = new int[0];
    /// <summary>Friend helps needed to open each blocker.</summary>
    public static int[] BlockHelpCountArray = new int[0];
    /// <summary>Last stage of each map area.</summary>
    public static int[] MapAreaEndStageArray = new int[0];
    /// <summary>Map z position where each area ends (set by CustomConfig.Init).</summary>
    public static float[] MapAreaEndPoszArray = new float[0];

    // --- instance values ---
    /// <summary>Seconds between two hearts coming back.</summary>
    public int GetHeartInterval { get; set; }
    public int OpenChallengeStageNum { get; set; }
    public int OpenDailyRewardsStageNum { get; set; }
    /// <summary>How much each event changes LocalUser.HardScore.</summary>
    public Dictionary<HardScores, float> HardScoreValues = new Dictionary<HardScores, float>();
    /// <summary>How much each event changes LocalUser.PayScore.</summary>
    public Dictionary<PayScores, float> PayScoreValues = new Dictionary<PayScores, float>();

    public CapsConfig()
    {
        Instance = this;
        GetHeartInterval = 1800;
    }

    // --- loading (issue 3) ---
    /// <summary>Loads GiftBags, then calls onLoaded.</summary>
    public void LoadGiftBag(Action onLoaded)
    {
        throw new NotImplementedException("issue 3: Start");
    }

    /// <summary>Loads GameItems.</summary>
    public void LoadItems()
    {
        throw new NotImplementedException("issue 3: Start");
    }

    /// <summary>Loads BlockerTips and AfterBlockTips.</summary>
    public void LoadBlockerTips()
    {
        throw new NotImplementedException("issue 3: Start");
    }

    /// <summary>Loads AreaTips.</summary>
    public void LoadAreaTips()
    {
        throw new NotImplementedException("issue 3: Start");
    }

    /// <summary>Loads HardScoreValues.</summary>
    public void LoadHardScores()
    {
        throw new NotImplementedException("issue 3: Start");
    }

    /// <summary>Loads PayScoreValues.</summary>
    public void LoadPayScores()
    {
        throw new NotImplementedException("issue 3: Start");
    }

    public void LoadVIPRewardsMap()
    {
        throw new NotImplementedException("issue 3: Start");
    }

    public void LoadBigGridsData()
    {
        throw new NotImplementedException("issue 3: Start");
    }

    public void LoadHardLevel()
    {
        throw new NotImplementedException("issue 3: Start");
    }

    public void LoadGameDifficultys()
    {
        throw new NotImplementedException("issue 3: Start");
    }

    /// <summary>Loads the stage map: TotalStageCount, MapAreaEndStageArray and the blocker arrays.</summary>
    public void LoadLevelMap()
    {
        throw new NotImplementedException("issue 3: Start");
    }

    // --- lookups ---
    /// <summary>Coin price of an item, 0 when the item has no config.</summary>
    public static int GetItemPrice(PurchasedItem item)
    {
        GameItem gameItem = GameItems.Find(p => p != null && p.Item == item);
        return gameItem != null ? gameItem.Price : 0;
    }

    /// <summary>The story shown after the blocker at blockStage opens, or null when there is none.</summary>
    public static StoryData GetAfterBlockData(int blockStage)
    {
        return AfterBlockTips.FirstOrDefault(p => p.BlockStage == blockStage);
    }

    /// <summary>Version text for the settings window, e.g. "0.5.0.4".</summary>
    public static string GetBuildVersionToShow()
    {
        return CustomConfig.GetVersionCode();
    }

    /// <summary>
    /// The comma-separated whole numbers under key, e.g. "3,10,25"; an absent or empty key gives
    /// an empty array.
    /// </summary>
    public static int[] LoadConfigArray(ConfigOperator config, string key)
    {
        string value = config.GetStringValue(key);
        if (string.IsNullOrEmpty(value))
        {
            return new int[0];
        }
        return value.Split(',')
            .Select(p => p.Trim())
            .Where(p => p.Length > 0)
            .Select(p => Convert.ToInt32(p))
            .ToArray();
    }

    /// <summary>
    /// Parses a rewards text. Entries are separated by ';' and have no spaces:
    ///   Gold:&lt;amount&gt;
    ///   PetPoint:&lt;amount&gt;
    ///   Item:&lt;item&gt;:&lt;count&gt;[:&lt;limit&gt;]   (item: PurchasedItem name or number; limit: TimeLimit)
    /// e.g. "Gold:100;Item:ItemInGame_Hammer:3;Item:5:1:24". Empty text gives no rewards; a
    /// malformed entry throws FormatException.
    /// </summary>
    public static GameRewards TranslateStrToRewards(string text)
    {
        GameRewards rewards = new GameRewards();
        if (string.IsNullOrEmpty(text))
        {
            return rewards;
        }
        foreach (string entry in text.Split(';'))
        {
            string trimmed = entry.Trim();
            if (trimmed.Length == 0)
            {
                continue;
            }
            string[] parts = trimmed.Split(':');
            GameRewards.RewardValue value = new GameRewards.RewardValue();
            value.Type = (GameRewardType)Enum.Parse(typeof(GameRewardType), parts[0], true);
            if (value.Type == GameRewardType.Item)
            {
                if (parts.Length < 3)
                {
                    throw new FormatException("Item reward needs an item and a count: " + trimmed);
                }
                value.ItemId = (PurchasedItem)Enum.Parse(typeof(PurchasedItem), parts[1], true);
                value.Value = Convert.ToInt32(parts[2]);
                if (parts.Length > 3)
                {
                    value.TimeLimit = Convert.ToInt32(parts[3]);
                }
            }
            else
            {
                if (parts.Length < 2)
                {
                    throw new FormatException("Reward needs an amount: " + trimmed);
                }
                value.Value = Convert.ToInt32(parts[1]);
            }
            rewards.Items.Add(value);
        }
        return rewards;
    }
}
