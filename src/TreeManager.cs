/*
 * Loads the tree's functions, reward tiers and watering rewards from config tables. It restores
 * each function's saved state, the rewards already taken and the reward times from DB. It then
 * sums what each grown function gives into per-type totals and a few direct fields: colour scores,
 * challenge steps, the bomb flag and the free watering count. Only one instance may exist: the
 * constructor registers itself as Singleton and runs OnCreate, and ReLoad clears Singleton first
 * so that a fresh instance can rebuild everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class TreeManager
{
    /// <summary>
    /// Saved function states are capped at this value when they are loaded.
    /// </summary>
    public const int STATE_MAX = 30;

    public enum TreeFunctionType
    {
        TimedItem,
        ReduceHeartTime,
        PlusHeartLimit,
        PlusScore,
        PlusChallengeScore,
        WateringChance,
        ReduceRewardTime,
        TreeStage,
        PlusChallengeStep,
        PlusStep,
        PlusColorScore,
        PlusChallengePetpointReward,
        GetItem,
        PlusAddStep, //增加额外步数
        GenerateBombAfterBombItemUsed,
        Max,
    }
    /// <summary>
    /// One weighted entry of the TreeWatering table; its rate is added into
    /// m_warteringItemRateTotal.
    /// </summary>
    struct WarteringItem
    {
        public int rate;
        public GameRewards reward;
    }
    public struct TreeFunction
    {
        public TreeFunctionType type;
        public int[] param;
        public GameRewards rewards;
    }
    /// <summary>
    /// Sum of the rates of every watering item, built while loading.
    /// </summary>
    int m_warteringItemRateTotal;
    List<TreeFunction> m_treeFunctions = new List<TreeFunction>();
    /// <summary>
    /// Returns the live list rather than a copy, so changes made by callers reach this manager.
    /// </summary>
    public List<TreeFunction> TreeFunctions 
    { 
        get
        {
            return m_treeFunctions;
        } 
        private set{} 
    }
    List<int[][]> m_treeRewards = new List<int[][]>();
    public List<int[][]> TreeRewards 
    { 
        get
        {
            return m_treeRewards;
        } 
        private set{} 
    }
    /// <summary>
    /// Indexes of TreeRewards rows already taken, read from TreeRewardState.
    /// </summary>
    HashSet<int> m_rewardState = new HashSet<int>();
    /// <summary>
    /// When the timed reward at each TreeRewards index comes again; only indexes that have a saved
    /// key are present.
    /// </summary>
    Dictionary<int, DateTime> m_rewardTime = new Dictionary<int,DateTime>();
    Dictionary<int, int> m_functionState = new Dictionary<int,int>();
    /// <summary>
    /// Sum of the values per function type, taken over every function whose state is above zero.
    /// </summary>
    Dictionary<TreeFunctionType, int> m_functionEffect = new Dictionary<TreeFunctionType,int>();
    /// <summary>
    /// Extra score per block colour; the slot is the colour value minus 1.
    /// </summary>
    int[] m_plusColorScore = new int[6];
    public bool IsGenerateBombAfterBombItemUsed {get; private set;}

    List<WarteringItem> m_warteringItems = new List<WarteringItem>();

    public int FreeWateringCount { get; private set; }

    static public TreeManager Singleton
    {
        get;
        private set;
    }

    static public void ReLoad()
    {
        // Clearing Singleton first is required, because the constructor throws when an instance
        // already exists.
        Singleton = null;
        new TreeManager();
    }
    
    public struct SPlushChallengeStep
    {
        public int stage;
        public int step;
    }
    public TreeManager.SPlushChallengeStep PlusChallengeStep = new TreeManager.SPlushChallengeStep();

    public TreeManager()
    {
        if (Singleton == null)
        {
            Singleton = this;
            OnCreate();
        }
        else
        {
            throw new Exception();
        }              
    }

    /// <summary>
    /// Loads the tree's tables (Resources/Config/TreeFunctions, TreeRewards, TreeWatering) and the
    /// saved states, then works out what the grown functions give.
    /// </summary>
    void OnCreate()
    {        
        // Enum.Parse throws on a Type name that is not in TreeFunctionType.
        foreach (Dictionary<string, string> row in ConfigOperator.ReadTable("TreeFunctions"))
        {
            m_treeFunctions.Add(new TreeFunction
            {
                type = (TreeFunctionType)Enum.Parse(typeof(TreeFunctionType), row["Type"]),
                param = Ints(row["Param"]),
                rewards = CapsConfig.TranslateStrToRewards(row["Rewards"]),
            });
        }
        foreach (Dictionary<string, string> row in ConfigOperator.ReadTable("TreeRewards"))
        {
            // Each row is split on ';' into tiers and each tier on ',' into numbers: "1,2;3,4"
            // gives [[1,2],[3,4]].
            m_treeRewards.Add(row["Rewards"].Split(';').Select(p => Ints(p)).ToArray());
        }
        foreach (Dictionary<string, string> row in ConfigOperator.ReadTable("TreeWatering"))
        {
            WarteringItem item = new WarteringItem { rate = Convert.ToInt32(row["Rate"]), reward = CapsConfig.TranslateStrToRewards(row["Reward"]) };
            m_warteringItems.Add(item);
            m_warteringItemRateTotal += item.rate;
        }

        // Saved: the state of each function (by index), the rewards taken, and when each timed
        // reward comes again.
        int[] states = DB.GetIntArray("TreeFunctionState", 0, m_treeFunctions.Count);
        // The effect loop below reads m_functionState for every function index, so states must
        // hold one entry per function.
        for (int i = 0; i < states.Length; i++)
        {
            m_functionState[i] = Math.Min(states[i], STATE_MAX);
        }
        // Negative entries are dropped, so only non-negative indexes count as taken.
        foreach (int index in DB.GetIntArray("TreeRewardState", -1, m_treeRewards.Count).Where(p => p >= 0))
        {
            m_rewardState.Add(index);
        }
        for (int i = 0; i < m_treeRewards.Count; i++)
        {
            if (DB.HasKey("TreeRewardTime" + i))
            {
                // The saved long is read as DateTime ticks.
                m_rewardTime[i] = new DateTime(DB.GetLong("TreeRewardTime" + i, 0));
            }
        }

        // Each function with a state gives its value at that state: param[0] is its target (a
        // TBlockColor for PlusColorScore, a challenge stage for PlusChallengeStep), param[1..] its
        // value at states 1, 2, ... (the last one holds for higher states). Colours Red..Cyan
        // (1..6) take slots 0..5 of m_plusColorScore.
        for (int i = 0; i < m_treeFunctions.Count; i++)
        {
            TreeFunction function = m_treeFunctions[i];
            int state = m_functionState[i];
            // A function at state 0, or with no value after param[0], gives nothing.
            if (state <= 0 || function.param.Length < 2)
            {
                continue;
            }
            // Example: param [3,10,20,30] gives 20 at state 2 and 30 at state 5, because the index
            // is capped at the last entry.
            int value = function.param[Math.Min(state, function.param.Length - 1)];
            int effect;
            m_functionEffect.TryGetValue(function.type, out effect);
            // TryGetValue leaves effect at 0 for a type not seen yet, so the first function of a
            // type starts its total.
            m_functionEffect[function.type] = effect + value;
            switch (function.type)
            {
                case TreeFunctionType.PlusColorScore:
                    // param[0] must be 1..6; a value of 1 (Red) adds to slot 0.
                    m_plusColorScore[function.param[0] - 1] += value;
                    break;
                case TreeFunctionType.PlusChallengeStep:
                    // When there are several such functions, the last one's stage is kept while
                    // their steps add up.
                    PlusChallengeStep.stage = function.param[0];
                    PlusChallengeStep.step += value;
                    break;
                case TreeFunctionType.GenerateBombAfterBombItemUsed:
                    // Each such function sets this in turn, so the last one decides.
                    IsGenerateBombAfterBombItemUsed = value > 0;
                    break;
                case TreeFunctionType.WateringChance:
                    FreeWateringCount += value;
                    break;
            }
        }
    }

    static int[] Ints(string text)
    {
        // Empty parts are dropped and each part is trimmed: "1, 2,,3" gives [1,2,3] and "" gives
        // an empty array; a part that is not a number throws.
        return text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => Convert.ToInt32(p.Trim())).ToArray();
    }
}
