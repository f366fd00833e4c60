using System;
using System.Collections.Generic;

/// <summary>
/// Upgrade-tree registry held as a single Singleton. A second constructor call throws, so ReLoad
/// must be used to rebuild it.
/// </summary>
public class TreeManager
{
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
        /// <summary>
        /// Extra moves added on top of the stage limit.
        /// </summary>
        PlusAddStep, //增加额外步数
        GenerateBombAfterBombItemUsed,
        Max,
    }
    /// <summary>
    /// One weighted entry in the watering reward table, summed into m_warteringItemRateTotal.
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
    int m_warteringItemRateTotal;
    List<TreeFunction> m_treeFunctions = new List<TreeFunction>();
    /// <summary>
    /// Returns the live list, so callers that change it change the registry too.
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
    HashSet<int> m_rewardState = new HashSet<int>();
    Dictionary<int, DateTime> m_rewardTime = new Dictionary<int,DateTime>();
    Dictionary<int, int> m_functionState = new Dictionary<int,int>();
    Dictionary<TreeFunctionType, int> m_functionEffect = new Dictionary<TreeFunctionType,int>();
    /// <summary>
    /// One slot per colour, six in all.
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

    /// <summary>
    /// Singleton must be cleared first, otherwise the constructor throws.
    /// </summary>
    static public void ReLoad()
    {
        Singleton = null;
        new TreeManager();
    }
    
    public struct SPlushChallengeStep
    {
        public int stage;
        public int step;
    }
    public TreeManager.SPlushChallengeStep PlusChallengeStep = new TreeManager.SPlushChallengeStep();

    /// <summary>
    /// Singleton is assigned before OnCreate runs, so code reached from OnCreate can already use
    /// it.
    /// </summary>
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

    void OnCreate()
    {        
    }
}
