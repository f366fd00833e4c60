/*
 * Plays stage 1 through the test host and checks the board, the head, the item bar and the end
 * windows through the screen text. StartStage sets the finished-stage count, passes the login,
 * comic and map, and lets a test act before the map click and before the stage info's play.
 * PlayOneMove uses Lines, which copies the board colours from GameLogic and looks for a run of
 * three after a swap, and clicks the first swap that makes one. RunOutOfSteps leaves a single step
 * so that one move ends the game. Saved results are read through DB, and GameLogic's private score
 * and blocks are read by reflection.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Playing a stage: the game is started as the host starts it, then the stage is entered the way
/// UIStageInfo's play button enters it from the map, and the board's cells are clicked.
/// </summary>
public class PlayTests : GameTest
{
    /// <summary>
    /// finishedStages is set right after the login screen, before the map is built, so the map and
    /// the stage info both see it. beforeMap runs once the map is up, and beforePlay runs while
    /// UIStageInfo is open for the stage. All waits are fixed numbers of seconds, not conditions.
    /// </summary>
    void StartStage(int stage, int finishedStages = 0, Action beforeMap = null, Action beforePlay = null)
    {
        StartToLogin();
        LocalUser.Current.FinishedStageCount = finishedStages;
        // The login's play, the comic, the map's stage and the stage info's play.
        host.Click("UILogin/Body/PlayBtn");
        host.Wait(5);
        host.Click("UIComic/BtSkip");
        host.Wait(10);
        if (beforeMap != null)
        {
            beforeMap();
        }
        host.Click("UIMap/Stages/Stage" + stage);
        if (beforePlay != null)
        {
            beforePlay();
        }
        host.Click("UIStageInfo/PlayBtn");
        host.Wait(6);
    }

    [Fact]
    public void AStartItemBoughtInTheStageWindowIsCheckedThenUsedForItsSteps()
    {
        // Five finished stages and six available unlock the five-more-steps start item. The 30
        // coins added here pay for buying it.
        StartStage(1, 5, () =>
        {
            LocalUser.Current.StageAvailableCount = 6;
            PaymentManager.GetInstance().AddCoins(30, true);
        }, () =>
        {
            // Clicking the slot opens UIGetItem; its OK buys one item, and the slot then shows
            // checked.
            host.Click("UIStageInfo/Item1/ItemSprite1");
            host.Wait(0.5f);
            host.Click("UIGetItem/OKBtn");
            Assert.Contains("UIStageInfo/Item1/ItemSprite1/Checked", host.Screen());
        });
        // The move counter reads 21 with the five steps added, and the bought item was used up,
        // leaving none.
        Assert.Contains("UIGameHead/MoveStep text=\"21\"", host.Screen());
        Assert.Equal(0, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemPreGame_PlusStep));
    }

    [Fact]
    public void AStartItemLockedWhenTheStageWindowLastShowedCanBeChosenOnceUnlocked()
    {
        // With three stages finished and four available, the slot shows locked. The window is
        // closed and reopened after StageAvailableCount becomes 6, and it must read the new count
        // on reopening instead of keeping its earlier lock.
        StartStage(1, 3, () => LocalUser.Current.StageAvailableCount = 4, () =>
        {
            Assert.Contains("UIStageInfo/Item1/ItemSprite1/Locked", host.Screen());
            host.Click("UIStageInfo/CloseBtn");
            // Stage 6 is reached, which unlocks the five more steps.
            LocalUser.Current.StageAvailableCount = 6;
            host.Click("UIMap/Stages/Stage1");
            Assert.DoesNotContain("ItemSprite1/Locked", host.Screen());
            host.Click("UIStageInfo/Item1/ItemSprite1");
            Assert.Contains("[UIGetItem]", host.Screen());
            host.Click("UIGetItem/CloseBtn");
        });
    }

    static GameLogic Logic
    {
        get { return GameLogic.Singleton; }
    }

    // The score of the game in play (the head shows it counting up).
    static int Score
    {
        // m_score is private, so it is read by reflection each time the property is used, giving
        // the score at that moment.
        get { return (int)typeof(GameLogic).GetField("m_score", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Logic); }
    }

    static string EldaDex()
    {
        // Name of the animation playing on track 0 of the head's EldaDexAnim skeleton, used to
        // check the character's pose.
        return UIWindowManager.Singleton.GetUIWindow<UIGameHead>().GetChildComponent<SkeletonAnimation>("EldaDexAnim").state.GetCurrent(0).Animation.Name;
    }

    static string Cell(Position p)
    {
        return "GameArea/Board/Cell" + p.x + "_" + p.y;
    }

    /// <summary>Clicks the first swap of two neighbours that makes a line.</summary>
    void PlayOneMove()
    {
        // Scans row by row, trying each cell with its right neighbour and then its lower
        // neighbour, so the first line-making swap in that order is the one clicked. The bounds
        // check drops neighbours past the board's edge.
        for (int y = 0; y < GameLogic.BoardHeight; y++)
        {
            for (int x = 0; x < GameLogic.BoardWidth; x++)
            {
                foreach (var b in new[] { new Position(x + 1, y), new Position(x, y + 1) })
                {
                    if (b.x < GameLogic.BoardWidth && b.y < GameLogic.BoardHeight && Lines(new Position(x, y), b))
                    {
                        host.Click(Cell(new Position(x, y)));
                        host.Click(Cell(b));
                        return;
                    }
                }
            }
        }
        // A board with no line-making swap fails the test here instead of looking like a played
        // move.
        throw new InvalidOperationException("no move");
    }

    /// <summary>
    /// Works on a new colour array, so the real board is untouched. After swapping a and b, it
    /// counts same-coloured cells left and right (h) and up and down (v) of each cell, the cell
    /// itself included. Example: a row R R G R with the G swapped for the last R becomes R R R G,
    /// so h = 3 at the moved cell and the result is true. When a and b are the same cell nothing
    /// moves, so the call tells whether a line already stands there.
    /// </summary>
    static bool Lines(Position a, Position b)
    {
        var colors = new TBlockColor[GameLogic.BoardWidth, GameLogic.BoardHeight];
        for (int x = 0; x < GameLogic.BoardWidth; x++)
        {
            for (int y = 0; y < GameLogic.BoardHeight; y++)
            {
                colors[x, y] = Logic.GetBlock(new Position(x, y)).color;
            }
        }
        var t = colors[a.x, a.y];
        colors[a.x, a.y] = colors[b.x, b.y];
        colors[b.x, b.y] = t;
        foreach (var p in new[] { a, b })
        {
            int h = 1, v = 1;
            for (int x = p.x - 1; x >= 0 && colors[x, p.y] == colors[p.x, p.y]; x--) h++;
            for (int x = p.x + 1; x < GameLogic.BoardWidth && colors[x, p.y] == colors[p.x, p.y]; x++) h++;
            for (int y = p.y - 1; y >= 0 && colors[p.x, y] == colors[p.x, p.y]; y--) v++;
            for (int y = p.y + 1; y < GameLogic.BoardHeight && colors[p.x, y] == colors[p.x, p.y]; y++) v++;
            if (h >= 3 || v >= 3)
            {
                return true;
            }
        }
        return false;
    }

    [Fact]
    public void AStageIsPlayedToItsWinAndTheResultIsSaved()
    {
        StartStage(1);
        string screen = host.Screen();
        Assert.Contains("[GameArea]", screen);
        Assert.Contains("GameArea/Board/Cell0_0 sprite=", screen);
        Assert.Contains("UIGameHead/StageLabel text=\"1\"", screen);
        Assert.True(Logic.IsMoveAble());
        // At rest the head plays idle1, idle2 or, by chance, boring.
        Assert.Contains(EldaDex(), new[] { "idle1", "idle2", "boring" });
        int hearts = HeartManager.HeartCount;

        // The step limit counts down as moves are made, so the steps used are the starting value
        // minus what is left.
        int steps = Logic.PlayingStageData.StepLimit;
        for (int i = 0; i < 30 && Logic.IsMoveAble(); i++)
        {
            PlayOneMove();
        }
        Assert.True(Logic.IsStageFinish());
        int used = steps - Logic.PlayingStageData.StepLimit;
        host.Wait(1.5f);
        Assert.Equal("victory", EldaDex());
        // StarScore[0] is the score for the first star, and a win needs at least that much.
        Assert.True(Score >= GlobalVars.CurStageData.StarScore[0]);
        host.Wait(5);

        // A win opens stage 2 and saves one finished stage, the stars and the score at index 0, a
        // heart back, and the steps used as TotalStep.
        Assert.Equal(2, LocalUser.Current.StageAvailableCount);
        Assert.Equal(1, DB.GetInt("FinishedStageCount"));
        Assert.True(DB.GetIntArray("StageStars", 0, 60)[0] >= 1);
        Assert.Equal(Score, DB.GetIntArray("StageScores", 0, 60)[0]);
        Assert.Equal(hearts + 1, HeartManager.HeartCount);
        Assert.Equal(used, DB.GetInt("TotalStep"));
        // After the win the app state is back to Login, with the map on screen.
        Assert.Equal(StateEnum.Login, BaseApplication.BaseSingleton.CurStateEnum);
        // Back on the map: the stage's stars, and the next stage open.
        screen = host.Screen();
        Assert.Contains("UIMap/Stages/Stage1/Stars sprite=Stars" + LocalUser.Current.StageStars[0], screen);
        Assert.Contains("UIMap/Stages/Stage2/MyHead", screen);
        Assert.DoesNotContain("[GameArea]", screen);
        Assert.Empty(EngineLoop.Exceptions);

        int[] stars = LocalUser.Current.StageStars;
        // Restart reloads from DB, so the count and the stars checked next are the saved ones.
        Restart();
        Assert.Equal(2, DB.GetInt("StageAvailableCount"));
        Assert.Equal(stars, DB.GetIntArray("StageStars", 0, 60));
    }

    [Fact]
    public void AWonStageFillsTheBottleThenGoesToTheMapWithThePetItOpened()
    {
        // Stage 20 opens the bear: the twenty stages counted after the login gave its pets.
        StartStage(1, 20);
        Assert.Null(PetManager.Singleton.GetPetObj(PetEnum.Pet_Bear));
        // Collect counts of zero leave nothing to collect, and 99 steps keep the loop from running
        // out before the stage ends.
        Logic.PlayingStageData.StepLimit = 99;
        Array.Clear(Logic.PlayingStageData.CollectCount, 0, StageData.CollectSlotCount);
        for (int i = 0; i < 99 && Logic.IsMoveAble(); i++)
        {
            PlayOneMove();
        }
        Assert.True(Logic.IsStageFinish());
        host.Wait(1.5f);
        // The bottle shows its first state, and the bear comes in at level 1 with PetLevels saved
        // as asserted.
        Assert.Contains("BottleCamera/State1 sprite=BottleState1", host.Screen());
        Assert.Equal(1, PetManager.Singleton.GetPetObj(PetEnum.Pet_Bear).level);
        Assert.Equal("1:1", DB.GetString("PetLevels"));
        // After six seconds the bottle camera is gone and the map is back.
        host.Wait(6);
        string screen = host.Screen();
        Assert.Contains("[UIMap]", screen);
        Assert.DoesNotContain("[BottleCamera]", screen);
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>Plays one line with a single step left, so the steps run out (the goal not met).</summary>
    void RunOutOfSteps()
    {
        // A target of 999 cannot be collected in one move, so the game ends on the step limit and
        // not with a win.
        Logic.PlayingStageData.CollectCount[0] = 999;
        Logic.PlayingStageData.StepLimit = 1;
        PlayOneMove();
        Assert.False(Logic.IsStageFinish());
        Assert.Equal(TGameFailReason.StepLimit, Logic.GetFailReason());
        Assert.Equal(TGameFlow.EGameState_End, Logic.GetGameFlow());
    }

    [Fact]
    public void OutOfStepsOffersFreeStepsThenHelpThenCoinsForFiveMore()
    {
        StartStage(1);
        // Stages up to Add5StepStageNum get five free steps Add5StepTime times.
        for (int i = 0; i < CustomConfig.Add5StepTime; i++)
        {
            RunOutOfSteps();
            Assert.Contains("[UIFreeAddStep]", host.Screen());
            host.Click("UIFreeAddStep/AceptBtn");
            Assert.Equal(5, Logic.PlayingStageData.StepLimit);
            Assert.Contains("UIGameHead/MoveStep text=\"5\"", host.Screen());
            Assert.True(Logic.IsMoveAble());
        }

        // A player who finished no stage yet: help, or the stage afresh.
        RunOutOfSteps();
        Assert.Contains("[UIFailedFTUE]", host.Screen());
        host.Click("UIFailedFTUE/NeedHelpBtn");
        Assert.Contains("[UIHowToPlay]", host.Screen());
        // TryAgain restarts the stage: the step limit returns to the stage's own value and the
        // score to 0.
        host.Click("UIFailedFTUE/TryAgainBtn");
        host.Wait(4);
        Assert.Equal(GlobalVars.CurStageData.StepLimit, Logic.PlayingStageData.StepLimit);
        Assert.Equal(0, Score);
        Assert.True(Logic.IsMoveAble());

        // Later on: an item held at the end is used first, then coins buy five more steps; too few
        // coins leave the game ended, and with the gift flag on, the gift pack is offered instead.
        LocalUser.Current.FinishedStageCount = 3;
        for (int i = 0; i <= CustomConfig.Add5StepTime; i++)
        {
            RunOutOfSteps();
            if (i < CustomConfig.Add5StepTime)
            {
                host.Click("UIFreeAddStep/AceptBtn");
            }
        }
        Assert.Contains("[UIGameEnd]", host.Screen());
        GameUserItemManager.Instance.AddItem(PurchasedItem.ItemAfterGame_PlusStep, 1);
        int price = CapsConfig.GetItemPrice(PurchasedItem.ItemAfterGame_PlusStep);
        // Coins are set to the price plus 7. Using the held item must then leave the coins as they
        // are, and paying later must leave exactly 7.
        LocalUser.Current.Coins = price + 7;
        host.Click("UIGameEnd/NormalBoard/PlayOnWithItem");
        Assert.Equal(0, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemAfterGame_PlusStep));
        Assert.Equal(price + 7, LocalUser.Current.Coins);
        Assert.Equal(5, Logic.PlayingStageData.StepLimit);

        RunOutOfSteps();
        string screen = host.Screen();
        // Without the item, the button shows the coin price. Paying leaves 7 coins, which are also
        // saved.
        Assert.Contains("UIGameEnd/NormalBoard/PlayOnWithItem/GoldNum text=\"" + price + "\"", screen);
        host.Click("UIGameEnd/NormalBoard/PlayOnWithItem");
        Assert.Equal(7, LocalUser.Current.Coins);
        Assert.Equal(7, DB.GetInt("Coins"));
        Assert.Equal(5, Logic.PlayingStageData.StepLimit);
        Assert.True(Logic.IsMoveAble());
        Assert.DoesNotContain("[UIGameEnd]", host.Screen());

        RunOutOfSteps();
        // 7 coins are too few here, so the click keeps the game ended and opens UIStore.
        host.Click("UIGameEnd/NormalBoard/PlayOnWithItem");
        Assert.Equal(7, LocalUser.Current.Coins);
        Assert.Equal(TGameFlow.EGameState_End, Logic.GetGameFlow());
        Assert.True(UIWindowManager.Singleton.IsVisible<UIStore>());
        host.Click("UIStore/CloseBtn");

        // The server flag turns the gift bag on. Showing UIGameEnd again then gives the Buy1 board
        // in place of the item button.
        ServerFlag.Instance.LoadServerFlag("OpenGiftBag,1");
        UIWindowManager.Singleton.GetUIWindow<UIGameEnd>().ShowWindow();
        screen = host.Screen();
        Assert.Contains("UIGameEnd/Buy1Board/PlayOnWithBuy1 sprite=BtnGreen [button]", screen);
        Assert.DoesNotContain("PlayOnWithItem", screen);

        // Giving up: the fail pose, then the stage info to try again.
        host.Click("UIGameEnd/GiveUpBtn");
        // Giving up plays the failed pose, then UIStageInfo opens so the stage can be tried again.
        Assert.Equal("failed", EldaDex());
        host.Wait(1.5f);
        Assert.Contains("[UIStageInfo]", host.Screen());
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void GoalsMetWithTooFewPointsEndTheStageWithoutMoreSteps()
    {
        StartStage(1);
        // The first star score is raised both in the stage data and in the data being played, so
        // the goals can be met while the score stays short. The loop plays until the flow leaves
        // Playing, at most 40 moves.
        GlobalVars.CurStageData.StarScore[0] = Logic.PlayingStageData.StarScore[0] = 100000;
        for (int i = 0; i < 40 && Logic.GetGameFlow() == TGameFlow.EGameState_Playing; i++)
        {
            PlayOneMove();
        }
        Assert.Equal(TGameFailReason.ScoreNotEnough, Logic.GetFailReason());
        Assert.False(Logic.IsStageFinish());
        Assert.Contains("UIGameEndSpecial/Result text=\"分数不够！\"", host.Screen());
        // Nothing is counted as finished.
        Assert.Equal(0, LocalUser.Current.FinishedStageCount);
        host.Click("UIGameEndSpecial/GiveUpBtn");
        host.Wait(1.5f);
        Assert.Contains("[UIStageInfo]", host.Screen());
    }

    [Fact]
    public void SwapsTakeAStepOnlyWhenTheyMakeALine()
    {
        StartStage(1);
        int steps = Logic.PlayingStageData.StepLimit;
        // Two cells apart: the second click only selects.
        host.Click("GameArea/Board/Cell0_0");
        host.Click("GameArea/Board/Cell2_0");
        Assert.Contains("GameArea/Board/Cell2_0/Selected sprite=Selected", host.Screen());
        // A neighbour swap without a line is taken back.
        Position a = new Position(0, 0), b = new Position(1, 0);
        Assert.False(Lines(a, b));
        TBlockColor before = Logic.GetBlock(a).color;
        host.Click(Cell(a));
        host.Click(Cell(b));
        Assert.Equal(before, Logic.GetBlock(a).color);
        // The swap was taken back: the colour is unchanged, no step was spent and no cell stays
        // selected.
        Assert.Equal(steps, Logic.PlayingStageData.StepLimit);
        Assert.DoesNotContain("/Selected", host.Screen());

        PlayOneMove();
        Assert.Equal(steps - 1, Logic.PlayingStageData.StepLimit);
        // One line-making swap costs one step and, as asserted, scores at least 60.
        Assert.True(Score >= 60);
        host.Wait(3);
        Assert.Contains("UIGameHead/MoveStep text=\"" + (steps - 1) + "\"", host.Screen());
        // The head counts up to the whole score, the last few points too.
        Assert.Contains("UIGameHead/ScoreTrans/Score text=\"" + Score + "\"", host.Screen());
        // Left alone, the board shows a possible move.
        host.Wait(5);
        Assert.Contains("/HelpPoint sprite=HelpPoint", host.Screen());
    }

    [Fact]
    public void ABoardWithNoMoveIsLaidOutAnewWhereItsBlocksAllowOneElseTheStageIsLost()
    {
        StartStage(1);
        // m_blocks is GameLogic's private two-dimensional block array, filled cell by cell below.
        // The 49 positions cover the 7 by 7 board, with x = i % 7 and y = i / 7.
        var blocks = (CapBlock[,])typeof(GameLogic).GetField("m_blocks", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Logic);
        var cells = Enumerable.Range(0, 49).Select(i => new Position(i % 7, i / 7)).ToList();
        // 25 red and 24 green blocks: almost no shuffle of them is without a line, but a layout is.
        cells.ForEach(p => blocks[p.x, p.y] = new CapBlock { color = p.y * 7 + p.x < 25 ? TBlockColor.Red : TBlockColor.Green });
        // PlayAutoResortEffect must lay out the same colours with a move available and no ready
        // line. Red stays at 25, and Lines(p, p) swaps nothing, so it is true only where a line
        // already stands.
        Logic.PlayAutoResortEffect();
        Assert.True(Logic.IsMoveAble());
        Assert.Equal(25, cells.Count(p => Logic.GetBlock(p).color == TBlockColor.Red));
        Assert.DoesNotContain(cells, p => Lines(p, p));
        host.Wait(1);
        PlayOneMove();

        // 40 red blocks make a line however they lie: the stage is lost.
        cells.ForEach(p => blocks[p.x, p.y] = new CapBlock { color = p.y * 7 + p.x < 40 ? TBlockColor.Red : TBlockColor.Green });
        Logic.PlayAutoResortEffect();
        // The stage ends with CanNotRestore, and UIGameEndSpecial shows the matching result text.
        Assert.Equal(TGameFailReason.CanNotRestore, Logic.GetFailReason());
        Assert.Contains("UIGameEndSpecial/Result text=\"没有可以移动的水果了！\"", host.Screen());
    }

    [Fact]
    public void ItemsActOnTheClickedCell()
    {
        StartStage(1, 10);
        GameUserItemManager.Instance.AddItem(PurchasedItem.ItemInGame_Hammer, 2);
        GameUserItemManager.Instance.AddItem(PurchasedItem.ItemInGame_Rainbow, 1);
        GameUserItemManager.Instance.AddItem(PurchasedItem.ItemInGame_Exchange, 1);
        GameUserItemManager.Instance.AddItem(PurchasedItem.ItemInGame_Resort, 1);
        int steps = Logic.PlayingStageData.StepLimit;

        // Hammer (UseItem4Btn): the block on the cell breaks after the hammer's effect.
        host.Click("UIGameBottom/UseItem4Btn");
        // (3,3) is the middle cell of the 7 by 7 board.
        host.Click(Cell(new Position(3, 3)));
        host.Wait(1);
        Assert.Equal(1, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Hammer));
        // The broken block scores at least 20.
        Assert.True(Score >= 20);

        // Rainbow (UseItem2Btn): every block of the clicked cell's colour goes.
        int score = Score;
        TBlockColor color = Logic.GetBlock(new Position(0, 0)).color;
        // count is the number of blocks of (0,0)'s colour before the rainbow. Each is worth at
        // least 20, so with 8 such blocks the score must rise by 160 or more.
        int count = Enumerable.Range(0, 49).Count(i => Logic.GetBlock(new Position(i % 7, i / 7)).color == color);
        host.Click("UIGameBottom/UseItem2Btn");
        host.Click(Cell(new Position(0, 0)));
        host.Wait(1);
        Assert.Equal(0, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Rainbow));
        Assert.True(Score - score >= 20 * count);

        // Exchange (UseItem1Btn): two cells anywhere change blocks.
        Position a = new Position(0, 6), b = new Position(6, 0);
        TBlockColor ca = Logic.GetBlock(a).color, cb = Logic.GetBlock(b).color;
        // Whether the swap makes a line is noted first. Colours are compared after the exchange
        // only when it makes no line and the two colours differ, since a line would clear and
        // refill the cells.
        bool lines = Lines(a, b);
        host.Click("UIGameBottom/UseItem1Btn");
        host.Wait(0.5f);
        Assert.Contains("ItemText text=\"点击要交换的第一个水果\"", host.Screen());
        host.Click(Cell(a));
        Assert.Contains("ItemText text=\"点击要交换的第二个水果\"", host.Screen());
        host.Click(Cell(b));
        Assert.Equal(0, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Exchange));
        if (!lines && ca != cb)
        {
            Assert.Equal(cb, Logic.GetBlock(a).color);
            Assert.Equal(ca, Logic.GetBlock(b).color);
        }

        // Resort (UseItem3Btn, confirmed): the same blocks, shuffled.
        Func<string> board = () => string.Concat(Enumerable.Range(0, 49).Select(i => (int)Logic.GetBlock(new Position(i % 7, i / 7)).color));
        string before = board();
        host.Wait(0.5f);
        host.Click("UIGameBottom/UseItem3Btn");
        host.Wait(0.5f);
        host.Click("UIGameBottom/ItemAlertBoard/BtnUseItem");
        Assert.Equal(0, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Resort));
        Assert.NotEqual(before, board());
        Assert.Equal(before.OrderBy(c => c), board().OrderBy(c => c));
        // Using items spends no steps.
        Assert.Equal(steps, Logic.PlayingStageData.StepLimit);
        Assert.Equal(3, LocalUser.Current.GameStatistics.GetStageStatistics().ItemUseCount.Values.Sum());
    }

    [Fact]
    public void PreGameItemsChosenInTheStageInfoAreUsedUp()
    {
        var items = new[] { PurchasedItem.ItemPreGame_PlusStep, PurchasedItem.ItemPreGame_AddEatColor, PurchasedItem.ItemPreGame_AddBomb };
        StartStage(1, 11, () =>
        {
            LocalUser.Current.StageAvailableCount = 12;
            foreach (var item in items)
            {
                GameUserItemManager.Instance.AddItem(item, 1);
            }
            // Copying the items into GlobalVars.StartStageItem chooses them as the stage info
            // would.
            items.CopyTo(GlobalVars.StartStageItem, 0);
        });
        // The plus-step item adds five to the stage's own step limit, and every chosen item is
        // used up.
        Assert.Equal(GlobalVars.CurStageData.StepLimit + 5, Logic.PlayingStageData.StepLimit);
        Assert.All(items, item => Assert.Equal(0, GameUserItemManager.Instance.GetItemCount(item)));
        // The colour eater and the bomb cleared blocks as play began.
        Assert.True(Score >= 20 * (9 + 1));
        Assert.True(Logic.IsMoveAble());
    }

    [Fact]
    public void QuittingAStageCostsItsHeart()
    {
        StartStage(1);
        int hearts = HeartManager.HeartCount;
        // The first BackBtn opens UIQuitGame. GoBackBtn returns to play with moves still possible.
        host.Click("GameArea/BackBtn");
        Assert.Contains("[UIQuitGame]", host.Screen());
        host.Click("UIQuitGame/GoBackBtn");
        Assert.True(Logic.IsMoveAble());
        PlayOneMove();
        host.Click("GameArea/BackBtn");
        // Quitting after one move ends the game, records one quit at step 1 in the stage
        // statistics, and leaves the heart count as it was.
        host.Click("UIQuitGame/QuitBtn");
        Assert.Equal(TGameFlow.EGameState_End, Logic.GetGameFlow());
        Assert.Equal(1, LocalUser.Current.GameStatistics.GetStageStatistics().QuitCount);
        Assert.Equal(1, LocalUser.Current.GameStatistics.GetStageStatistics().QuitStep);
        Assert.Equal(hearts, HeartManager.HeartCount);
        Assert.DoesNotContain("GameArea/Board/Cell", host.Screen());
        // The stage info offers it again; closing it goes back to the map.
        host.Wait(1.5f);
        host.Click("UIStageInfo/CloseBtn");
        host.Wait(1);
        // Closing the stage info leaves the app in the Login state with UIMap shown.
        Assert.Equal(StateEnum.Login, BaseApplication.BaseSingleton.CurStateEnum);
        Assert.Contains("[UIMap]", host.Screen());
        Assert.Empty(EngineLoop.Exceptions);
    }
}
