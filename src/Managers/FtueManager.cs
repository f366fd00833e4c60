using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>Where a tutorial runs.</summary>
public enum FtueType
{
    Map = 0,
}

/// <summary>
/// Tutorials (FTUE): the stages that have one, per kind, the last stage whose tutorial the player
/// finished (saved as "FtueFinishedStage" + kind), and the tutorial running now.
/// </summary>
public class FtueManager
{
    public static FtueManager Instance;

    /// <summary>Stages that have a tutorial, per kind; filled by InitFtue.</summary>
    Dictionary<FtueType, List<int>> m_ftueStages = new Dictionary<FtueType, List<int>>();
    bool m_loaded;
    FtueType? m_current;

    public FtueManager()
    {
        Instance = this;
    }

    /// <summary>True once the tutorial data is loaded.</summary>
    public static bool IsLoadingFinished()
    {
        return Instance != null && Instance.m_loaded;
    }

    /// <summary>True while the tutorial data still has to be loaded (InitFtue).</summary>
    public static bool IsNeedReload()
    {
        return Instance != null && !Instance.m_loaded;
    }

    /// <summary>Loads the tutorial data.</summary>
    public void InitFtue()
    {
        // Resources/Config/Ftue.txt: FtueType name = stages with a tutorial.
        ConfigOperator config = new ConfigOperator("Ftue");
        config.Read();
        m_ftueStages.Clear();
        foreach (FtueType type in Enum.GetValues(typeof(FtueType)))
        {
            m_ftueStages[type] = CapsConfig.LoadConfigArray(config, type.ToString()).ToList();
        }
        m_loaded = true;
    }

    /// <summary>
    /// Picks the tutorial of this kind for the player's newest stage, if that stage has one the
    /// player has not finished yet, and shows its guide (UIFTUENew) over the map.
    /// </summary>
    public void LoadStageFtue(FtueType type)
    {
        m_current = null;
        List<int> stages;
        if (!m_ftueStages.TryGetValue(type, out stages))
        {
            return;
        }
        int stage = LocalUser.Current.StageAvailableCount;
        if (stages.Contains(stage) && GetFtueFinishedStage(type) < stage)
        {
            m_current = type;
            UIWindowManager.Singleton.GetUIWindow<UIFTUENew>().ShowWindow();
        }
        else if (UIWindowManager.Singleton.IsVisible<UIFTUENew>())
        {
            UIWindowManager.Singleton.GetUIWindow<UIFTUENew>().HideWindow(true);
        }
    }

    /// <summary>
    /// Ends the running tutorial once the player enters the stage it led to: that stage is saved as
    /// finished for its kind and the guide goes away.
    /// </summary>
    public void FinishFtue()
    {
        if (!m_current.HasValue)
        {
            return;
        }
        DB.SetInt("FtueFinishedStage" + (int)m_current.Value, LocalUser.Current.StageAvailableCount);
        m_current = null;
        UIWindowManager.Singleton.GetUIWindow<UIFTUENew>().HideWindow(true);
    }

    /// <summary>True while a tutorial is running.</summary>
    public bool HasFtue()
    {
        return m_current.HasValue;
    }

    public bool CurrentIs(FtueType type)
    {
        return m_current.HasValue && m_current.Value == type;
    }

    /// <summary>Last stage whose tutorial of this kind was finished, 0 if none.</summary>
    public int GetFtueFinishedStage(FtueType type)
    {
        return DB.GetInt("FtueFinishedStage" + (int)type);
    }
}
