using UnityEngine;

/// <summary>
/// The match-3 game in play: its flow, why it was lost, and the playing copy of the stage data
/// (steps left and so on). The board itself (blocks, matches, item effects) is not part of this
/// class yet: the members that would act on it keep no board and return neutral values.
/// </summary>
public class GameLogic
{
    public static GameLogic Singleton;

    /// <summary>Copy of the stage data being played; its StepLimit counts the steps left.</summary>
    public StageData PlayingStageData;
    /// <summary>Cell where progress was last gained (a star's fly effect starts there).</summary>
    public Position LastGetProgressPos;

    TGameFlow m_gameFlow = TGameFlow.EGameState_End;
    TGameFailReason m_failReason = TGameFailReason.None;
    int m_timeBombExtraSteps;
    bool m_stageFinished;

    public GameLogic()
    {
        Singleton = this;
    }

    /// <summary>Sets up a game of the stage; -1 means GlobalVars.CurStageNum.</summary>
    public void Init(int stageNum)
    {
        int stage = stageNum < 0 ? GlobalVars.CurStageNum : stageNum;
        PlayingStageData = StageData.CreateStageData();
        PlayingStageData.LoadStageData(stage);
        m_failReason = TGameFailReason.None;
        m_timeBombExtraSteps = 0;
        m_stageFinished = false;
        LastGetProgressPos = Position.UnAvailablePos;
        m_gameFlow = TGameFlow.EGameState_Playing;
    }

    /// <summary>Ends the game in play and drops its state.</summary>
    public void ClearGame()
    {
        m_gameFlow = TGameFlow.EGameState_End;
        m_failReason = TGameFailReason.None;
        m_timeBombExtraSteps = 0;
        m_stageFinished = false;
    }

    public TGameFlow GetGameFlow()
    {
        return m_gameFlow;
    }

    public void SetGameFlow(TGameFlow flow)
    {
        m_gameFlow = flow;
    }

    public TGameFailReason GetFailReason()
    {
        return m_failReason;
    }

    public void SetGameFailReason(TGameFailReason reason)
    {
        m_failReason = reason;
    }

    /// <summary>Gives every time bomb on the board this many more steps.</summary>
    public void AddTimeBombCountDownStep(int steps)
    {
        m_timeBombExtraSteps += steps;
    }

    /// <summary>True once the stage's targets are met. Without a board nothing meets them.</summary>
    public bool IsStageFinish()
    {
        return m_stageFinished;
    }

    public bool IsFtueState()
    {
        return m_gameFlow == TGameFlow.EGameState_FTUE;
    }

    /// <summary>True while the player may move blocks.</summary>
    public bool IsMoveAble()
    {
        return m_gameFlow == TGameFlow.EGameState_Playing;
    }

    // Board actions. No board is kept, so there is no block to act on and no cell position.

    public float GetXPos(Position pos)
    {
        return 0f;
    }

    public float GetYPos(Position pos)
    {
        return 0f;
    }

    public CapBlock GetBlock(Position pos)
    {
        return null;
    }

    public bool HammerEat(Position pos)
    {
        return false;
    }

    public void UseRainbow(TBlockColor color, Position pos)
    {
    }

    public void SelectFirstExchangeBlock(Position pos)
    {
    }

    public void SelectSecondExchangeBlock(Position pos)
    {
    }

    public void CancelExchangeBlock()
    {
    }

    public void ClearHelpPoint()
    {
    }

    public void PlayAutoResortEffect()
    {
    }

    // Effects and sound. No board scene, so they take no time.

    public void PlayStartEffect()
    {
    }

    public void PlayEndGameAnim(bool win)
    {
    }

    /// <summary>Length in seconds of the time-bomb explosion.</summary>
    public float PlayTimeBombBombedAnimation()
    {
        return 0f;
    }

    public void HideUI()
    {
    }

    public void PlayMusic()
    {
    }

    /// <summary>Called when the collect-target fly effects have landed.</summary>
    public void OnCollectTargetPlayEnd()
    {
    }
}
