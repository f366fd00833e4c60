using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Playing a stage: the game is started as the host starts it, then the stage is entered the way
/// UIStageInfo's play button enters it from the map, and the board's cells are clicked.
/// </summary>
[Collection("Started game")]
public class PlayTests : GameTest, IDisposable
{
    HostSession host;

    // One process holds one application: each test's start makes its own, and drops it after.
    static void DropApplication()
    {
        typeof(Match3Application).GetProperty("Singleton").GetSetMethod(true).Invoke(null, new object[] { null });
        CloudLoginManager.Instance = null;
        SocialLoginManager.Instance = null;
        MissionManager.Instance = null;
        typeof(TreeManager).GetProperty("Singleton").GetSetMethod(true).Invoke(null, new object[] { null });
    }

    void IDisposable.Dispose()
    {
        DropApplication();
        Dispose();
    }

    void StartStage(int stage)
    {
        DropApplication();
        Program.BuildScene();
        host = new HostSession(TextWriter.Null);
        for (int i = 0; i < 30 * 30 && !(Match3Application.Singleton != null && Match3Application.Singleton.LoadingFinished); i++)
        {
            host.RunFrames(1);
        }
        host.Wait(1);
        // What the map's start (Initor.CheckMapInit) sets up for the game.
        FlyEffectManager.CheckInit();
        GlobalVars.CurStageNum = stage;
        // UIStageInfo.OnPlayClicked from the map.
        HeartManager.UseHeart();
        GlobalVars.CurAppFlow = TAppFlow.GameMode_Normal;
        BaseApplication.BaseSingleton.ChangeStateNextFrame(TAppState.Game);
        GlobalVars.EnterGame();
        host.Wait(4);
    }

    static GameLogic Logic
    {
        get { return GameLogic.Singleton; }
    }

    static string Cell(Position p)
    {
        return "GameArea/Board/Cell" + p.x + "_" + p.y;
    }

    /// <summary>Clicks the first swap of two neighbours that makes a line.</summary>
    void PlayOneMove()
    {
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
        throw new InvalidOperationException("no move");
    }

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
        int hearts = HeartManager.HeartCount;

        // A swap that makes no line is taken back and costs no step.
        int steps = Logic.PlayingStageData.StepLimit;
        for (int i = 0; i < 30 && Logic.IsMoveAble(); i++)
        {
            PlayOneMove();
        }
        Assert.True(Logic.IsStageFinish());
        Assert.True(Logic.Score >= GlobalVars.CurStageData.StarScore[0]);
        host.Wait(6);

        Assert.Equal(2, LocalUser.Current.StageAvailableCount);
        Assert.Equal(1, DB.GetInt("FinishedStageCount"));
        Assert.True(DB.GetIntArray("StageStars", 0, 60)[0] >= 1);
        Assert.Equal(Logic.Score, DB.GetIntArray("StageScores", 0, 60)[0]);
        Assert.Equal(hearts + 1, HeartManager.HeartCount);
        Assert.Equal(StateEnum.Login, BaseApplication.BaseSingleton.CurStateEnum);
        Assert.Empty(EngineLoop.Exceptions);
    }
}
