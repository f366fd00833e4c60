using System;
using UnityEngine;

/// <summary>
/// The stage map: which area is shown, which stage the player's head stands on, and what a stage
/// click does. There is no map scene here, so drawing calls only keep state.
/// Areas come from CapsConfig.MapAreaEndStageArray: area i ends at stage MapAreaEndStageArray[i]
/// and starts after the previous area's end (area 0 starts at stage 1).
/// </summary>
public class MapController
{
    /// <summary>How the head moves on the map.</summary>
    public enum MoveFlow
    {
        None = 0,
        IdleToStage = 1,
    }

    /// <summary>Set when a controller is created.</summary>
    public static MapController Instance;

    public int CurrentMapIndex;
    /// <summary>Stage the player's head stands on.</summary>
    public int CurrentStage;
    public bool MapObjVisible;
    /// <summary>Run by the area story when its text is done.</summary>
    public Action BirdFly;

    public MapController()
    {
        Instance = this;
    }

    /// <summary>Starts on the area of the newest available stage.</summary>
    public virtual void Init()
    {
        CurrentStage = LocalUser.Current.StageAvailableCount;
        CurrentMapIndex = GetMapAreaIndex(CurrentStage);
    }

    public void ShowMapObj()
    {
        MapObjVisible = true;
    }

    public void HideMapObj()
    {
        MapObjVisible = false;
    }

    /// <summary>Area that holds the stage; stages past the last area count as the last area.</summary>
    public int GetMapAreaIndex(int stageNum)
    {
        int[] ends = CapsConfig.MapAreaEndStageArray;
        for (int i = 0; i < ends.Length; i++)
        {
            if (stageNum <= ends[i])
            {
                return i;
            }
        }
        return Math.Max(0, ends.Length - 1);
    }

    /// <summary>0-based place of the stage inside its area, e.g. the area's first stage is 0.</summary>
    public int GetIndexFromStageNum(int stageNum)
    {
        int area = GetMapAreaIndex(stageNum);
        int start = area > 0 ? CapsConfig.MapAreaEndStageArray[area - 1] : 0;
        return stageNum - start - 1;
    }

    /// <summary>True when the newest available stage is the first stage of its area.</summary>
    public bool IsAreaFirstStage()
    {
        return GetIndexFromStageNum(LocalUser.Current.StageAvailableCount) == 0;
    }

    /// <summary>Shows another area; force redraws even when it is the current one.</summary>
    public void ChangeMapArea(int areaIndex, bool force = false)
    {
        if (areaIndex == CurrentMapIndex && !force)
        {
            return;
        }
        CurrentMapIndex = areaIndex;
    }

    /// <summary>Moves the head to the stage (switching area if needed), then runs onArrive.</summary>
    public void MoveToStage(int stageNum, Action onArrive)
    {
        CurrentStage = stageNum;
        CurrentMapIndex = GetMapAreaIndex(stageNum);
        if (onArrive != null)
        {
            onArrive();
        }
    }

    /// <summary>Opens the stage info of an available stage; other stages do nothing.</summary>
    public void ClickStage(int stageNum)
    {
        if (stageNum < 1 || stageNum > LocalUser.Current.StageAvailableCount)
        {
            return;
        }
        GlobalVars.CurStageNum = stageNum;
        LoginState.Instance.PopUpStageInfo();
    }

    public void OnStageClicked(int stageNum)
    {
        ClickStage(stageNum);
    }

    /// <summary>After a blocker opens: the head starts towards the newest stage.</summary>
    public void SetNewStageMoveStart()
    {
        MoveToStage(LocalUser.Current.StageAvailableCount, null);
    }

    /// <summary>Marks the current blocker (GlobalVars.CurBlockerIndex) as opened, saved as "BlockerUnlocked" + index.</summary>
    public void UnlockBlocker()
    {
        DB.SetInt("BlockerUnlocked" + GlobalVars.CurBlockerIndex, 1);
    }

    /// <summary>Starts the map tutorial if one is waiting for the newest stage.</summary>
    public void StartMapFtue()
    {
        if (FtueManager.Instance != null && FtueManager.IsLoadingFinished())
        {
            FtueManager.Instance.LoadStageFtue(FtueType.Map);
        }
    }

    // Drawing only: without a map scene there is nothing to redraw.
    public void OpenBlock()
    {
    }

    public void RefreshBlocker()
    {
    }

    public void RefreshMapStages()
    {
    }

    public void RefreshMyHead()
    {
    }

    public void RefreshMySocialHead()
    {
    }

    public void RefreshPortals()
    {
    }
}

/// <summary>The game's map controller.</summary>
public class FruitMixMapController : MapController
{
}
