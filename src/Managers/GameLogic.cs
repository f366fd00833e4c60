using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The match-3 game in play: a board of coloured blocks (its cells are the objects
/// GameArea/Board/Cell&lt;x&gt;_&lt;y&gt;, clicked to select and swap two neighbours), matches of three
/// or more cleared with score and collect goals counted, blocks dropped and refilled, the items'
/// effects on a cell, the steps, and how the stage ends (won, or lost and why).
/// </summary>
public class GameLogic
{
    public static GameLogic Singleton;

    public const int BoardWidth = 7;
    public const int BoardHeight = 7;
    /// <summary>Block colours used on the board: the six basic ones, Red .. Cyan.</summary>
    const int ColorCount = 6;
    const float CellSize = 76f;
    /// <summary>Points per cleared block, times the cascade's combo count.</summary>
    const int BlockScore = 20;
    /// <summary>Points per step left when the stage is won (the end effect).</summary>
    const int StepBonusScore = 50;
    /// <summary>Seconds without a move before a possible move is shown.</summary>
    const float HelpDelay = 5f;

    /// <summary>Copy of the stage data being played; its StepLimit counts the steps left.</summary>
    public StageData PlayingStageData = new StageData();
    /// <summary>Cell where progress was last gained (a star's fly effect starts there).</summary>
    public Position LastGetProgressPos;

    TGameFlow m_gameFlow = TGameFlow.EGameState_End;
    TGameFailReason m_failReason = TGameFailReason.None;
    int m_timeBombExtraSteps;
    bool m_stageFinished;

    CapBlock[,] m_blocks = new CapBlock[BoardWidth, BoardHeight];
    GridSprites[,] m_grids = new GridSprites[BoardWidth, BoardHeight];
    MyRandom m_random;
    int m_score;
    int[] m_collected = new int[StageData.CollectSlotCount];
    // True while an effect runs (the start effect, an item's effect): no move is taken.
    bool m_busy;
    int m_freeAddStepUsed;
    int m_stepsUsed;
    // Pre-game items that go off when play begins.
    List<PurchasedItem> m_startItems = new List<PurchasedItem>();
    // Counts the board's settled states, so a help point waits for no later move.
    int m_moveToken;
    Position m_selected = Position.UnAvailablePos;
    Position m_exchangeFirst = Position.UnAvailablePos;
    Transform m_board;
    GameObject m_selectMark;
    GameObject m_helpMark;
    GameObject m_numberTemplate;
    ShowingNumberEffect[] m_numbers = new ShowingNumberEffect[4];
    int m_numberCount;

    public GameLogic()
    {
        Singleton = this;
    }

    /// <summary>Sets up a game of the stage; -1 means GlobalVars.CurStageNum.</summary>
    public void Init(int stageNum)
    {
        int stage = stageNum < 0 ? GlobalVars.CurStageNum : stageNum;
        if (GlobalVars.CurStageData == null || GlobalVars.CurStageData.LoadedStageNum != stage)
        {
            GlobalVars.CurStageData = StageData.CreateStageData();
            GlobalVars.CurStageData.LoadStageData(stage);
        }
        PlayingStageData = StageData.CreateStageData();
        PlayingStageData.LoadStageData(stage);
        ApplyStartItems();
        m_failReason = TGameFailReason.None;
        m_timeBombExtraSteps = 0;
        m_stageFinished = false;
        m_score = 0;
        m_collected = new int[StageData.CollectSlotCount];
        m_freeAddStepUsed = 0;
        m_stepsUsed = 0;
        m_busy = true;
        LastGetProgressPos = Position.UnAvailablePos;
        m_random = new MyRandom(stage);
        BuildBoard();
        m_gameFlow = TGameFlow.EGameState_Playing;
    }

    /// <summary>Ends the game in play and drops its state, its board and the pets' items.</summary>
    public void ClearGame()
    {
        GameUserItemManager.Instance.RemovePetItems();
        m_gameFlow = TGameFlow.EGameState_End;
        m_failReason = TGameFailReason.None;
        m_timeBombExtraSteps = 0;
        m_stageFinished = false;
        m_busy = false;
        m_moveToken++;
        ClearCells();
        m_blocks = new CapBlock[BoardWidth, BoardHeight];
    }

    public TGameFlow GetGameFlow()
    {
        return m_gameFlow;
    }

    public void SetGameFlow(TGameFlow flow)
    {
        m_gameFlow = flow;
        if (flow == TGameFlow.EGameState_Playing)
        {
            ScheduleHelpPoint();
        }
    }

    public TGameFailReason GetFailReason()
    {
        return m_failReason;
    }

    public void SetGameFailReason(TGameFailReason reason)
    {
        m_failReason = reason;
    }

    /// <summary>Gives every time bomb on the board this many more steps (the plain board has none).</summary>
    public void AddTimeBombCountDownStep(int steps)
    {
        m_timeBombExtraSteps += steps;
    }

    /// <summary>True once the stage's targets are met.</summary>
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
        return m_gameFlow == TGameFlow.EGameState_Playing && !m_busy;
    }

    // Board positions: x runs right, y runs down from the top row.

    public float GetXPos(Position pos)
    {
        return (pos.x - (BoardWidth - 1) / 2f) * CellSize;
    }

    public float GetYPos(Position pos)
    {
        return (pos.y - (BoardHeight - 1) / 2f) * CellSize;
    }

    public CapBlock GetBlock(Position pos)
    {
        return InBoard(pos) ? m_blocks[pos.x, pos.y] : null;
    }

    /// <summary>The hammer breaks the block on the cell; false when there is none to break now.</summary>
    public bool HammerEat(Position pos)
    {
        if (!IsMoveAble() || GetBlock(pos) == null)
        {
            return false;
        }
        PlayItemEffect(pos, PurchasedItem.ItemInGame_Hammer, () =>
        {
            int gained = ClearBlock(pos, 1);
            AfterBoardChange(gained);
        });
        return true;
    }

    /// <summary>The rainbow clears every block of the colour.</summary>
    public void UseRainbow(TBlockColor color, Position pos)
    {
        if (!IsMoveAble())
        {
            return;
        }
        PlayItemEffect(pos, PurchasedItem.ItemInGame_Rainbow, () =>
        {
            int gained = 0;
            for (int y = 0; y < BoardHeight; y++)
            {
                for (int x = 0; x < BoardWidth; x++)
                {
                    if (m_blocks[x, y] != null && m_blocks[x, y].color == color)
                    {
                        gained += ClearBlock(new Position(x, y), 1);
                    }
                }
            }
            AfterBoardChange(gained);
        });
    }

    /// <summary>First cell of the exchange item: it is marked.</summary>
    public void SelectFirstExchangeBlock(Position pos)
    {
        m_exchangeFirst = pos;
        PlaceMark(m_selectMark, pos);
    }

    /// <summary>Second cell of the exchange item: the two blocks change places, matched or not.</summary>
    public void SelectSecondExchangeBlock(Position pos)
    {
        if (!IsMoveAble() || !InBoard(m_exchangeFirst) || !InBoard(pos))
        {
            return;
        }
        Swap(m_exchangeFirst, pos);
        CancelExchangeBlock();
        AfterBoardChange(0);
    }

    public void CancelExchangeBlock()
    {
        m_exchangeFirst = Position.UnAvailablePos;
        HideMarks();
    }

    /// <summary>Hides the shown possible move and waits anew before showing one.</summary>
    public void ClearHelpPoint()
    {
        if (m_helpMark != null)
        {
            m_helpMark.SetActive(false);
        }
        ScheduleHelpPoint();
    }

    /// <summary>
    /// Lays the board's blocks out anew with no line on it and a possible move; when their colours
    /// allow no such board, the stage is lost (CanNotRestore).
    /// </summary>
    public void PlayAutoResortEffect()
    {
        CapBlock[,] before = (CapBlock[,])m_blocks.Clone();
        if (LayOutBlocks(0, m_blocks.Cast<CapBlock>().GroupBy(block => block.color).Select(group => group.ToList()).ToArray()))
        {
            RefreshCells();
            UIStageTarget target = UIWindowManager.Singleton.GetUIWindow<UIStageTarget>();
            target.Mode = UIStageTarget.TargetMode.AutoResort;
            target.ShowWindow(() => Timer.AddDelayFunc(0.5f, () => target.HideWindow(true)));
            ScheduleHelpPoint();
            return;
        }
        m_blocks = before;
        RefreshCells();
        m_gameFlow = TGameFlow.EGameState_End;
        m_failReason = TGameFailReason.CanNotRestore;
        GameState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGameEndSpecial>());
    }

    /// <summary>
    /// Lays the blocks left (by colour) into the cells from index on, row by row, each of a colour
    /// that makes no line with the cells left or above; the colours with the most blocks left go
    /// first, equal ones in random order, and a way that ends in no move is taken back. True once
    /// the board is full and has a possible move.
    /// </summary>
    bool LayOutBlocks(int index, List<CapBlock>[] left)
    {
        if (index == BoardWidth * BoardHeight)
        {
            return FindPossibleMove(out Position a, out Position b);
        }
        int x = index % BoardWidth, y = index / BoardWidth;
        // Without a line a colour takes at most two of three cells in a row, and 2 * BoardWidth
        // cells of three rows (each column has a gap in them): more of it can't be laid.
        int rows = BoardHeight - 1 - y;
        int room = BoardWidth - x - (BoardWidth - x) / 3 + rows / 3 * 2 * BoardWidth + rows % 3 * (BoardWidth - BoardWidth / 3);
        if (left.Any(group => group.Count > room))
        {
            return false;
        }
        foreach (List<CapBlock> blocks in left.OrderByDescending(group => group.Count).ThenBy(group => m_random.Next(0, ColorCount)).ToList())
        {
            if (blocks.Count == 0 || MakesLineLeftOrAbove(x, y, blocks[0].color))
            {
                continue;
            }
            m_blocks[x, y] = blocks[blocks.Count - 1];
            blocks.RemoveAt(blocks.Count - 1);
            if (LayOutBlocks(index + 1, left))
            {
                return true;
            }
            blocks.Add(m_blocks[x, y]);
        }
        return false;
    }

    // Effects and sound, as steps in time.

    /// <summary>
    /// The stage's start: the head and goals are shown, the goals fly into the head (UIStageTarget),
    /// and OnCollectTargetPlayEnd lets play begin.
    /// </summary>
    public void PlayStartEffect()
    {
        m_busy = true;
        if (IsChallenge())
        {
            StartChallengeHead();
        }
        else
        {
            UIGameHead head = UIWindowManager.Singleton.GetUIWindow<UIGameHead>();
            head.m_collectCountToShow = new int[StageData.CollectSlotCount];
            if (!head.Visible)
            {
                head.ShowWindow();
            }
            head.Reset();
            head.RefreshTarget();
            head.PlayEldaDexAnim(UIGameHead.EldaDexState.In);
        }
        PlayMusic();
        if (HasCollectGoal())
        {
            UIStageTarget target = UIWindowManager.Singleton.GetUIWindow<UIStageTarget>();
            target.Mode = UIStageTarget.TargetMode.StageTarget;
            target.ShowWindow();
        }
        else
        {
            Timer.AddDelayFunc(1f, OnCollectTargetPlayEnd);
        }
    }

    /// <summary>The end of a game: play stops, and a won stage shows the victory pose.</summary>
    public void PlayEndGameAnim(bool win)
    {
        m_busy = false;
        m_gameFlow = TGameFlow.EGameState_End;
        HideMarks();
        m_moveToken++;
        if (win && !IsChallenge())
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameHead>().PlayEldaDexAnim(UIGameHead.EldaDexState.Victory);
        }
    }

    /// <summary>Length in seconds of the time-bomb explosion; the plain board has no time bomb.</summary>
    public float PlayTimeBombBombedAnimation()
    {
        return 0f;
    }

    /// <summary>Hides the board's own marks: the selected cell and the help point.</summary>
    public void HideUI()
    {
        m_selected = Position.UnAvailablePos;
        HideMarks();
        m_moveToken++;
    }

    public void PlayMusic()
    {
        if (GlobalVars.UseMusic)
        {
            AudioController.PlayMusic("GameMusic");
        }
    }

    /// <summary>Called when the collect-target fly effects have landed: play begins.</summary>
    public void OnCollectTargetPlayEnd()
    {
        m_busy = false;
        if (m_startItems.Count > 0)
        {
            int gained = 0;
            foreach (PurchasedItem item in m_startItems)
            {
                gained += FireStartItem(item);
            }
            m_startItems.Clear();
            AfterBoardChange(gained);
        }
        ScheduleHelpPoint();
    }

    // The board.

    bool InBoard(Position pos)
    {
        return pos.x >= 0 && pos.x < BoardWidth && pos.y >= 0 && pos.y < BoardHeight;
    }

    bool HasCollectGoal()
    {
        for (int i = 0; i < StageData.CollectSlotCount; i++)
        {
            if (PlayingStageData.CollectCount[i] > 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Pre-game items chosen in the stage info are used up: five more steps at once; the colour
    /// eater and the bomb go off on the board when play begins.
    /// </summary>
    void ApplyStartItems()
    {
        m_startItems.Clear();
        for (int i = 0; i < GlobalVars.StartStageItem.Length; i++)
        {
            PurchasedItem item = GlobalVars.StartStageItem[i];
            if (item != PurchasedItem.None && GameUserItemManager.Instance.UseItem(item))
            {
                LocalUser.Current.GameStatistics.GetStageStatistics().UserItem(item);
                if (item == PurchasedItem.ItemPreGame_PlusStep)
                {
                    PlayingStageData.StepLimit += 5;
                }
                else
                {
                    m_startItems.Add(item);
                }
            }
            GlobalVars.StartStageItem[i] = PurchasedItem.None;
        }
    }

    /// <summary>
    /// On a random cell: the colour eater clears every block of its colour, the bomb the nine
    /// cells around it.
    /// </summary>
    int FireStartItem(PurchasedItem item)
    {
        Position center = new Position(m_random.Next(0, BoardWidth), m_random.Next(0, BoardHeight));
        TBlockColor color = m_blocks[center.x, center.y].color;
        int gained = 0;
        for (int y = 0; y < BoardHeight; y++)
        {
            for (int x = 0; x < BoardWidth; x++)
            {
                bool hit = item == PurchasedItem.ItemPreGame_AddEatColor
                    ? m_blocks[x, y] != null && m_blocks[x, y].color == color
                    : Mathf.Abs(x - center.x) <= 1 && Mathf.Abs(y - center.y) <= 1;
                if (hit)
                {
                    gained += ClearBlock(new Position(x, y), 1);
                }
            }
        }
        return gained;
    }

    void BuildBoard()
    {
        ClearCells();
        do
        {
            for (int y = 0; y < BoardHeight; y++)
            {
                for (int x = 0; x < BoardWidth; x++)
                {
                    TBlockColor color;
                    do
                    {
                        color = (TBlockColor)m_random.Next(1, ColorCount + 1);
                    }
                    while (MakesLineLeftOrAbove(x, y, color));
                    m_blocks[x, y] = new CapBlock { color = color };
                }
            }
        }
        while (!FindPossibleMove(out Position a, out Position b));

        GameObject area = Match3Application.Singleton != null ? Match3Application.Singleton.LoadGameArea() : null;
        if (area == null)
        {
            return;
        }
        area.SetActive(true);
        m_board = area.transform.Find("Board");
        m_selectMark = area.transform.Find("Marks/Selected").gameObject;
        m_helpMark = area.transform.Find("Marks/HelpPoint").gameObject;
        m_numberTemplate = area.transform.Find("ScoreNum").gameObject;
        UIToolkits.AddChildComponentMouseClick(area.transform, "BackBtn", OnBackClicked);
        for (int y = 0; y < BoardHeight; y++)
        {
            for (int x = 0; x < BoardWidth; x++)
            {
                Position pos = new Position(x, y);
                GameObject cell = new GameObject("Cell" + x + "_" + y);
                cell.transform.parent = m_board;
                cell.transform.localPosition = new Vector3(GetXPos(pos), -GetYPos(pos), 0);
                m_grids[x, y] = new GridSprites { layer0 = cell.AddComponent<UISprite>() };
                UIEventListener.Get(cell).onClick = go => OnCellClicked(pos);
            }
        }
        RefreshCells();
    }

    /// <summary>True when the colour on (x, y) would make three in a row with the two cells left or above.</summary>
    bool MakesLineLeftOrAbove(int x, int y, TBlockColor color)
    {
        return x >= 2 && m_blocks[x - 1, y].color == color && m_blocks[x - 2, y].color == color
            || y >= 2 && m_blocks[x, y - 1].color == color && m_blocks[x, y - 2].color == color;
    }

    void ClearCells()
    {
        HideMarks();
        for (int x = 0; x < BoardWidth; x++)
        {
            for (int y = 0; y < BoardHeight; y++)
            {
                if (m_grids[x, y] != null)
                {
                    m_grids[x, y].DestoryLayers();
                    m_grids[x, y] = null;
                }
            }
        }
    }

    void RefreshCells()
    {
        for (int x = 0; x < BoardWidth; x++)
        {
            for (int y = 0; y < BoardHeight; y++)
            {
                if (m_grids[x, y] != null && m_grids[x, y].layer0 != null)
                {
                    m_grids[x, y].layer0.spriteName = m_blocks[x, y] != null ? m_blocks[x, y].color.ToString() : string.Empty;
                }
            }
        }
    }

    void OnBackClicked()
    {
        if (m_gameFlow == TGameFlow.EGameState_Playing && GameState.Instance != null)
        {
            GameState.Instance.PopUpQuitGameUI(false);
        }
    }

    /// <summary>
    /// A click on a cell: with an item chosen in the bottom bar it is the item's target; else the
    /// first click selects a block and a click on a neighbour swaps the two.
    /// </summary>
    void OnCellClicked(Position pos)
    {
        UIGameBottom bottom = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
        if (bottom.IsItemShown && GlobalVars.UsingItem != PurchasedItem.None)
        {
            bottom.SelectTarget(pos);
            return;
        }
        if (!IsMoveAble())
        {
            return;
        }
        ClearHelpPoint();
        if (InBoard(m_selected) && Position.GetSquaredDistance(m_selected, pos) == 1)
        {
            Position first = m_selected;
            m_selected = Position.UnAvailablePos;
            HideMarks();
            TryMove(first, pos);
        }
        else if (InBoard(m_selected) && m_selected.Equals(pos))
        {
            m_selected = Position.UnAvailablePos;
            HideMarks();
        }
        else
        {
            m_selected = pos;
            PlaceMark(m_selectMark, pos);
        }
    }

    /// <summary>A swap that makes a line is a step; any other swap is taken back.</summary>
    void TryMove(Position a, Position b)
    {
        Swap(a, b);
        if (!FindMatches(null))
        {
            Swap(a, b);
            return;
        }
        PlayingStageData.StepLimit--;
        m_stepsUsed++;
        ShowSteps();
        AfterBoardChange(0);
    }

    void Swap(Position a, Position b)
    {
        CapBlock block = m_blocks[a.x, a.y];
        m_blocks[a.x, a.y] = m_blocks[b.x, b.y];
        m_blocks[b.x, b.y] = block;
    }

    /// <summary>
    /// After blocks moved or were cleared: lines are cleared in cascades (each scoring more), the
    /// gained score goes to the head, and the stage's end is checked.
    /// </summary>
    void AfterBoardChange(int gained)
    {
        DropAndFill();
        bool[,] matched = new bool[BoardWidth, BoardHeight];
        for (int combo = 1; FindMatches(matched); combo++)
        {
            for (int y = 0; y < BoardHeight; y++)
            {
                for (int x = 0; x < BoardWidth; x++)
                {
                    if (matched[x, y])
                    {
                        gained += ClearBlock(new Position(x, y), combo);
                        matched[x, y] = false;
                    }
                }
            }
            DropAndFill();
        }
        RefreshCells();
        AddScore(gained);
        if (!CheckStageEnd() && !FindPossibleMove(out Position a, out Position b))
        {
            PlayAutoResortEffect();
        }
        ScheduleHelpPoint();
    }

    /// <summary>
    /// Clears one block: its points, and its colour counts toward the collect goals, the
    /// collect-colours mission and the daily activity.
    /// </summary>
    int ClearBlock(Position pos, int combo)
    {
        CapBlock block = m_blocks[pos.x, pos.y];
        if (block == null)
        {
            return 0;
        }
        m_blocks[pos.x, pos.y] = null;
        MissionManager.Instance.InvokeMissionCumulative(MissionManager.MissionCase.CollectColors, 1, (int)block.color);
        if (ActivityManager.Singleton != null)
        {
            ActivityManager.Singleton.AddDailyActivityProgress(block.color);
        }
        for (int i = 0; i < StageData.CollectSlotCount; i++)
        {
            if (PlayingStageData.CollectColors[i] == block.color && m_collected[i] < PlayingStageData.CollectCount[i])
            {
                m_collected[i]++;
            }
        }
        if (IsChallenge())
        {
            CollectPetPower(block.color);
        }
        int points = BlockScore * combo;
        LastGetProgressPos = pos;
        ShowNumber(points, pos, block.color);
        return points;
    }

    /// <summary>
    /// A challenge's cleared block adds to the power of the taken pet of its colour; full power
    /// fires the pet's skill (the clown gives two steps; a pet with an item gives one of it for the
    /// stage, in the bottom bar) and the power starts again.
    /// </summary>
    void CollectPetPower(TBlockColor color)
    {
        PetObj pet = PetManager.Singleton.GetInGamePetByColor(color);
        if (pet == null)
        {
            return;
        }
        UIGameChallengeHead challengeHead = UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>();
        pet.collectPower++;
        challengeHead.PlayerPetCollectAnim(color);
        if (pet.collectPower >= PetManager.Singleton.GetNeedPower(pet))
        {
            pet.collectPower = 0;
            if (pet.petData.id == PetEnum.Pet_Joke)
            {
                challengeHead.PlayAddPetJokeStepAnim();
            }
            if (pet.petData.item != PurchasedItem.None)
            {
                GameUserItemManager.Instance.AddPetItem(pet.petData.item);
                UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().UpdateItemButtons();
            }
        }
        challengeHead.RefreshPetCollectPorgress(color);
    }

    void AddScore(int gained)
    {
        m_score += gained;
        if (IsChallenge())
        {
            // The run's score grows with every stage; the challenge head passes the others by it.
            ChallengeManager.CurrChallengeScore += gained;
            UIGameChallengeHead challengeHead = UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>();
            challengeHead.OnChangeProgress(gained);
            Array.Copy(m_collected, challengeHead.m_collectCountToShow, StageData.CollectSlotCount);
            challengeHead.RefreshTarget();
            return;
        }
        UIGameHead head = UIWindowManager.Singleton.GetUIWindow<UIGameHead>();
        head.OnChangeProgress(gained);
        Array.Copy(m_collected, head.m_collectCountToShow, StageData.CollectSlotCount);
        head.RefreshTarget();
    }

    /// <summary>
    /// A challenge stage starts: the others' results at this level are taken (from the last read
    /// rank when there is one) and the challenge head set up with them.
    /// </summary>
    void StartChallengeHead()
    {
        CloudStore.Instance.GetChallengeLevelScoreRankList(ChallengeManager.CurrChallengeProgress + 1, ChallengeManager.CurrChallengeScore, false);
        UIGameChallengeHead challengeHead = UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>();
        challengeHead.m_collectCountToShow = new int[StageData.CollectSlotCount];
        if (!challengeHead.Visible)
        {
            challengeHead.ShowWindow();
        }
        challengeHead.Reset();
        challengeHead.RefreshTarget();
    }

    void ShowSteps()
    {
        if (IsChallenge())
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().OnChangeStep(PlayingStageData.StepLimit);
        }
        else
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameHead>().OnChangeStep(PlayingStageData.StepLimit);
        }
    }

    static bool IsChallenge()
    {
        return GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge;
    }

    /// <summary>Blocks fall into the empty cells below them; new blocks fill the top.</summary>
    void DropAndFill()
    {
        for (int x = 0; x < BoardWidth; x++)
        {
            int write = BoardHeight - 1;
            for (int y = BoardHeight - 1; y >= 0; y--)
            {
                if (m_blocks[x, y] != null)
                {
                    m_blocks[x, write--] = m_blocks[x, y];
                }
            }
            for (; write >= 0; write--)
            {
                m_blocks[x, write] = new CapBlock { color = (TBlockColor)m_random.Next(1, ColorCount + 1) };
            }
        }
    }

    /// <summary>True when a line of three or more of a colour lies on the board; marks its cells.</summary>
    bool FindMatches(bool[,] matched)
    {
        bool found = false;
        for (int y = 0; y < BoardHeight; y++)
        {
            for (int x = 0; x < BoardWidth; x++)
            {
                found |= MarkLine(x, y, 1, 0, matched) | MarkLine(x, y, 0, 1, matched);
            }
        }
        return found;
    }

    // Marks the line of one colour starting at (x, y) in direction (dx, dy) when it holds three or more.
    bool MarkLine(int x, int y, int dx, int dy, bool[,] matched)
    {
        CapBlock first = m_blocks[x, y];
        if (first == null)
        {
            return false;
        }
        int length = 1;
        while (x + dx * length < BoardWidth && y + dy * length < BoardHeight
            && m_blocks[x + dx * length, y + dy * length] != null
            && m_blocks[x + dx * length, y + dy * length].color == first.color)
        {
            length++;
        }
        if (length < 3)
        {
            return false;
        }
        for (int i = 0; matched != null && i < length; i++)
        {
            matched[x + dx * i, y + dy * i] = true;
        }
        return true;
    }

    /// <summary>The first swap of two neighbours that makes a line, row by row.</summary>
    bool FindPossibleMove(out Position a, out Position b)
    {
        for (int y = 0; y < BoardHeight; y++)
        {
            for (int x = 0; x < BoardWidth; x++)
            {
                a = new Position(x, y);
                for (int d = 0; d < 2; d++)
                {
                    b = d == 0 ? new Position(x + 1, y) : new Position(x, y + 1);
                    if (!InBoard(b))
                    {
                        continue;
                    }
                    Swap(a, b);
                    bool match = FindMatches(null);
                    Swap(a, b);
                    if (match)
                    {
                        return true;
                    }
                }
            }
        }
        a = b = Position.UnAvailablePos;
        return false;
    }

    /// <summary>
    /// Won when every collect goal is met and the score reaches the first star; lost when the
    /// steps run out first. Returns true when the game stopped.
    /// </summary>
    bool CheckStageEnd()
    {
        bool collected = true;
        for (int i = 0; i < StageData.CollectSlotCount; i++)
        {
            collected &= m_collected[i] >= PlayingStageData.CollectCount[i];
        }
        if (collected && m_score >= PlayingStageData.StarScore[0])
        {
            Win();
            return true;
        }
        if (PlayingStageData.StepLimit > 0)
        {
            return false;
        }
        m_gameFlow = TGameFlow.EGameState_End;
        HideUI();
        GameState state = GameState.Instance;
        if (collected)
        {
            // Only the score is missing: more steps are not offered.
            m_failReason = TGameFailReason.ScoreNotEnough;
            state.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGameEndSpecial>());
            return true;
        }
        m_failReason = TGameFailReason.StepLimit;
        if (IsChallenge())
        {
            state.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIChallengeGameEnd>());
        }
        else if (GlobalVars.CurStageNum <= CustomConfig.Add5StepStageNum && m_freeAddStepUsed < CustomConfig.Add5StepTime)
        {
            m_freeAddStepUsed++;
            state.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIFreeAddStep>());
        }
        else if (LocalUser.Current.FinishedStageCount == 0)
        {
            // A player who has finished no stage yet is offered help or a fresh try.
            UIFailedFTUE failed = UIWindowManager.Singleton.GetUIWindow<UIFailedFTUE>();
            failed.RestartFunc = () =>
            {
                state.ClosePopUpWindow(true, true);
                Init(-1);
                PlayStartEffect();
            };
            failed.NeedHelpFunc = () => state.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIHowToPlay>());
            state.PopUpWindow(failed);
        }
        else
        {
            state.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGameEnd>());
        }
        return true;
    }

    /// <summary>
    /// The stage is won: the steps left become points (the end effect), then the result is saved,
    /// the bottle filled and the game goes back to the map.
    /// </summary>
    void Win()
    {
        m_stageFinished = true;
        m_gameFlow = TGameFlow.EGameState_SugarCrushAnim;
        HideUI();
        UIStageTarget target = UIWindowManager.Singleton.GetUIWindow<UIStageTarget>();
        target.Mode = UIStageTarget.TargetMode.SugarCrush;
        target.ShowWindow();
        Timer.AddDelayFunc(1f, () =>
        {
            target.HideWindow(true);
            int bonus = PlayingStageData.StepLimit * StepBonusScore;
            PlayingStageData.StepLimit = 0;
            ShowSteps();
            AddScore(bonus);
            PlayEndGameAnim(true);
            if (GlobalVars.UseSFX)
            {
                AudioController.Play("GameWin");
            }
            if (IsChallenge())
            {
                // The challenge's own window takes the result and leads to its next stage.
                GameState.Instance.PopUpChallengeStageUI(true);
                return;
            }
            SaveResult();
            // The bottle fills toward the stage's stars with the score, then the game goes on.
            UIBottle bottle = UIWindowManager.Singleton.GetUIWindow<UIBottle>();
            bottle.ShowBottle(() => Timer.AddDelayFunc(1.5f, () => UILoading.ShowLoading(() =>
            {
                bottle.HideWindow(false);
                UIWindowManager.Singleton.GetUIWindow<UIGameHead>().HideWindow(false);
                GameState.Instance.BackToMap();
                Timer.AddDelayFunc(0.2f, () => UILoading.HideLoading(null));
            })), m_score);
        });
    }

    /// <summary>
    /// Saves a won stage: its best score and stars, the next stage opened (a riddle keeps its own
    /// stars and scores), and the heart spent on the start given back; then the missions that
    /// count stages and stars are checked.
    /// </summary>
    void SaveResult()
    {
        LocalUser user = LocalUser.Current;
        int stage = GlobalVars.CurStageNum;
        int stars = 0;
        for (int i = 0; i < 3; i++)
        {
            if (m_score >= PlayingStageData.StarScore[i])
            {
                stars = i + 1;
            }
        }
        HeartManager.AddHeart(1);
        user.TotalStep += m_stepsUsed;
        DB.SetInt("TotalStep", user.TotalStep);
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            int riddle = RiddleManager.Singleton.GetCurrentRiddleId();
            user.RiddleStars[riddle] = Mathf.Max(user.RiddleStars[riddle], stars);
            user.RiddleScores[riddle] = Mathf.Max(user.RiddleScores[riddle], m_score);
            DB.SetIntArray("RiddleStars", user.RiddleStars);
            DB.SetIntArray("RiddleScores", user.RiddleScores);
            return;
        }
        if (stage >= 1 && stage <= user.StageStars.Length)
        {
            user.StageStars[stage - 1] = Mathf.Max(user.StageStars[stage - 1], stars);
            user.StageScores[stage - 1] = Mathf.Max(user.StageScores[stage - 1], m_score);
        }
        user.SumStars();
        if (stage > user.FinishedStageCount)
        {
            user.FinishedStageCount = stage;
        }
        if (stage == user.StageAvailableCount && stage < CapsConfig.TotalStageCount)
        {
            user.StageAvailableCount = stage + 1;
            user.NeedMoveHeadToNextStage = 1;
        }
        user.CurStageNum = user.StageAvailableCount;
        DB.SetIntArray("StageStars", user.StageStars);
        DB.SetIntArray("StageScores", user.StageScores);
        DB.SetInt("FinishedStageCount", user.FinishedStageCount);
        DB.SetInt("StageAvailableCount", user.StageAvailableCount);
        DB.SetInt("NeedMoveHeadToNextStage", user.NeedMoveHeadToNextStage);
        GlobalVars.NeedSaveUserInfo++;
        DB.SetInt("NeedSaveUserInfo", GlobalVars.NeedSaveUserInfo);
        // A pet opened by the stages finished comes at once.
        PetManager.Singleton.UnlockNormalPet();
        MissionManager.Instance.InvokeMission(MissionManager.MissionCase.FinishStage);
        MissionManager.Instance.InvokeMission(MissionManager.MissionCase.FinishStageWithStar);
        MissionManager.Instance.InvokeMission(MissionManager.MissionCase.GetStars);
    }

    // Marks, help point and score numbers.

    void PlaceMark(GameObject mark, Position pos)
    {
        if (mark == null || !InBoard(pos) || m_grids[pos.x, pos.y] == null)
        {
            return;
        }
        mark.transform.parent = m_grids[pos.x, pos.y].layer0.transform;
        mark.transform.localPosition = Vector3.zero;
        mark.SetActive(true);
    }

    void HideMarks()
    {
        if (m_selectMark != null)
        {
            m_selectMark.SetActive(false);
            m_selectMark.transform.parent = m_board.parent.Find("Marks");
        }
        if (m_helpMark != null)
        {
            m_helpMark.SetActive(false);
            m_helpMark.transform.parent = m_board.parent.Find("Marks");
        }
    }

    void ScheduleHelpPoint()
    {
        int token = ++m_moveToken;
        Timer.AddDelayFunc(HelpDelay, () =>
        {
            if (token == m_moveToken && IsMoveAble() && FindPossibleMove(out Position a, out Position b))
            {
                PlaceMark(m_helpMark, a);
            }
        });
    }

    void PlayItemEffect(Position pos, PurchasedItem item, System.Action apply)
    {
        m_busy = true;
        UIGameEffect effect = UIWindowManager.Singleton.GetUIWindow<UIGameEffect>();
        effect.ShowUserItemEffect(pos, m_grids[pos.x, pos.y].layer0.transform, item, () =>
        {
            effect.HideWindow(true);
            m_busy = false;
            apply();
        });
    }

    /// <summary>A floating number over the cell, taken from a small pool of ShowingNumberEffect.</summary>
    void ShowNumber(int points, Position pos, TBlockColor color)
    {
        if (m_numberTemplate == null)
        {
            return;
        }
        int index = 0;
        while (index < m_numberCount && !m_numbers[index].IsEnd())
        {
            index++;
        }
        if (index == m_numbers.Length)
        {
            return;
        }
        if (index == m_numberCount)
        {
            m_numbers[index].Init(m_numberTemplate);
            m_numberCount++;
        }
        m_numbers[index].SetNumber(points, (int)GetXPos(pos), (int)GetYPos(pos), color);
        Timer.AddDelayFunc(() => m_numbers[index].IsEnd(), () => m_numbers[index].SetFree());
    }
}
