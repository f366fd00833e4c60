using System;
using System.Collections.Generic;
using System.Globalization;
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
    /// <summary>Rewards given when the map reaches a stage, by stage number (LevelMap.txt "LevelRewards&lt;stage&gt;").</summary>
    public static Dictionary<int, LevelRewards> LevelRewardsMap = new Dictionary<int, LevelRewards>();

    // --- instance values ---
    /// <summary>Seconds between two hearts coming back.</summary>
    public int GetHeartInterval { get; set; }
    public int OpenChallengeStageNum { get; set; }
    public int OpenDailyRewardsStageNum { get; set; }
    /// <summary>How much each event changes LocalUser.HardScore.</summary>
    public Dictionary<HardScores, float> HardScoreValues = new Dictionary<HardScores, float>();
    /// <summary>How much each event changes LocalUser.PayScore.</summary>
    public Dictionary<PayScores, float> PayScoreValues = new Dictionary<PayScores, float>();

    /// <summary>Daily VIP rewards by VIP day (1-based), from VIPRewards.txt.</summary>
    public Dictionary<int, GameRewards> VIPRewardsMap = new Dictionary<int, GameRewards>();
    /// <summary>Daily rewards by day of the cycle (1-based), from DailyRewards.txt.</summary>
    public Dictionary<int, GameRewards> DailyRewardsMap = new Dictionary<int, GameRewards>();
    /// <summary>Stages marked as hard, from HardLevel.txt.</summary>
    public int[] HardLevelArray = new int[0];
    /// <summary>Big grid settings, from BigGrids.txt.</summary>
    public ConfigOperator BigGridsData { get; private set; }
    /// <summary>Difficulty settings, from GameDifficulty.txt.</summary>
    public ConfigOperator GameDifficultys { get; private set; }

    /// <summary>Reads the main config (GameConfig.txt), which also sets up CustomConfig.</summary>
    public CapsConfig()
    {
        Instance = this;
        ConfigOperator config = ReadConfig("GameConfig");
        TotalStageCount = config.GetIntValue("TotalStageCount");
        GetHeartInterval = config.GetIntValue("HeartInterval");
        OpenChallengeStageNum = config.GetIntValue("OpenChallengeStageNum");
        OpenDailyRewardsStageNum = config.GetIntValue("OpenDailyRewardsStageNum");
        CustomConfig.Init(config);
    }

    // --- loading: files under Resources/Config/ ---
    /// <summary>Loads GiftBags (GiftBag.txt), then calls onLoaded.</summary>
    public void LoadGiftBag(Action onLoaded)
    {
        GiftBags = ConfigOperator.ReadTable("GiftBag").Select(row => new GiftBag
        {
            Id = ToInt(row["Id"]),
            Name = row["Name"],
            type = ToInt(row["Type"]),
            PayIndex = ToInt(row["PayIndex"]),
            PayType = ToInt(row["PayType"]),
            Price = ToFloat(row["Price"]),
            PayPrice = ToFloat(row["PayPrice"]),
            BuyCount = ToInt(row["BuyCount"]),
            ImgBg = row["ImgBg"],
            ShowInStore = ToInt(row["ShowInStore"]) != 0,
            Order = ToInt(row["Order"]),
            IsOpen = ToInt(row["IsOpen"]) != 0,
            Rewards = TranslateStrToRewards(row["Rewards"]),
        }).ToList();
        if (onLoaded != null)
        {
            onLoaded();
        }
    }

    /// <summary>Loads GameItems (Items.txt); rows are placed at their item's int value.</summary>
    public void LoadItems()
    {
        GameItem[] items = new GameItem[Enum.GetValues(typeof(PurchasedItem)).Length];
        foreach (Dictionary<string, string> row in ConfigOperator.ReadTable("Items"))
        {
            GameItem item = new GameItem
            {
                Item = (PurchasedItem)Enum.Parse(typeof(PurchasedItem), row["Item"]),
                Price = ToInt(row["Price"]),
                UnLockStage = ToInt(row["UnLockStage"]),
                IsStore = ToInt(row["IsStore"]) != 0,
                StoreOrder = ToInt(row["StoreOrder"]),
                UseInBag = ToInt(row["UseInBag"]) != 0,
            };
            items[(int)item.Item] = item;
        }
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i] == null)
            {
                throw new FormatException("Items.txt has no row for " + (PurchasedItem)i);
            }
        }
        GameItems = items.ToList();
    }

    /// <summary>Loads BlockerTips and AfterBlockTips (BlockerTips.txt, Kind "Tip" or "After").</summary>
    public void LoadBlockerTips()
    {
        List<Dictionary<string, string>> rows = ConfigOperator.ReadTable("BlockerTips");
        BlockerTips = rows.Where(p => p["Kind"] == "Tip").Select(ToStory).ToList();
        AfterBlockTips = rows.Where(p => p["Kind"] == "After").Select(ToStory).ToList();
    }

    /// <summary>Loads AreaTips (AreaTips.txt).</summary>
    public void LoadAreaTips()
    {
        AreaTips = ConfigOperator.ReadTable("AreaTips").Select(ToStory).ToList();
    }

    /// <summary>Loads HardScoreValues (HardScores.txt, event name = change).</summary>
    public void LoadHardScores()
    {
        HardScoreValues = ReadScores<HardScores>("HardScores");
    }

    /// <summary>Loads PayScoreValues (PayScores.txt, event name = change).</summary>
    public void LoadPayScores()
    {
        PayScoreValues = ReadScores<PayScores>("PayScores");
    }

    /// <summary>Loads VIPRewardsMap (VIPRewards.txt, day = rewards text).</summary>
    public void LoadVIPRewardsMap()
    {
        VIPRewardsMap = ReadDayRewards("VIPRewards");
    }

    /// <summary>Loads DailyRewardsMap (DailyRewards.txt, day of the cycle = rewards text).</summary>
    public void LoadDailyRewardsMap()
    {
        DailyRewardsMap = ReadDayRewards("DailyRewards");
    }

    private static Dictionary<int, GameRewards> ReadDayRewards(string name)
    {
        ConfigOperator config = ReadConfig(name);
        Dictionary<int, GameRewards> map = new Dictionary<int, GameRewards>();
        for (int day = 1; config.GetStringValue(day.ToString()).Length > 0; day++)
        {
            map[day] = TranslateStrToRewards(config.GetStringValue(day.ToString()));
        }
        return map;
    }

    public void LoadBigGridsData()
    {
        BigGridsData = ReadConfig("BigGrids");
    }

    /// <summary>Loads HardLevelArray (HardLevel.txt, key Stages).</summary>
    public void LoadHardLevel()
    {
        HardLevelArray = LoadConfigArray(ReadConfig("HardLevel"), "Stages");
    }

    public void LoadGameDifficultys()
    {
        GameDifficultys = ReadConfig("GameDifficulty");
    }

    /// <summary>Loads the stage map (LevelMap.txt): MapAreaEndStageArray, the blocker arrays and the stages' rewards.</summary>
    public void LoadLevelMap()
    {
        ConfigOperator config = ReadConfig("LevelMap");
        MapAreaEndStageArray = LoadConfigArray(config, "MapAreaEndStage");
        BlockLevelArray = LoadConfigArray(config, "BlockLevel");
        BlockStarsArray = LoadConfigArray(config, "BlockStars");
        BlockHelpCountArray = LoadConfigArray(config, "BlockHelpCount");
        LevelRewardsMap.Clear();
        for (int stage = 1; stage <= TotalStageCount; stage++)
        {
            string rewards = config.GetStringValue("LevelRewards" + stage);
            if (rewards.Length > 0)
            {
                LevelRewardsMap[stage] = new LevelRewards { rewards = TranslateStrToRewards(rewards) };
            }
        }
    }

    private static ConfigOperator ReadConfig(string name)
    {
        ConfigOperator config = new ConfigOperator(name);
        config.Read();
        return config;
    }

    private static Dictionary<T, float> ReadScores<T>(string name)
    {
        ConfigOperator config = ReadConfig(name);
        Dictionary<T, float> values = new Dictionary<T, float>();
        foreach (T score in Enum.GetValues(typeof(T)))
        {
            string value = config.GetStringValue(score.ToString());
            if (value.Length > 0)
            {
                values[score] = ToFloat(value);
            }
        }
        return values;
    }

    private static StoryData ToStory(Dictionary<string, string> row)
    {
        return new StoryData { BlockStage = ToInt(row["BlockStage"]), Content = row["Content"], Img = row["Img"] };
    }

    private static int ToInt(string text)
    {
        return Convert.ToInt32(text, CultureInfo.InvariantCulture);
    }

    private static float ToFloat(string text)
    {
        return Convert.ToSingle(text, CultureInfo.InvariantCulture);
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
