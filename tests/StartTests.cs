/*
 * Starts the game and checks what the start and the local-data load leave behind. StartedGame
 * seeds PlayerPrefs with an older client version and a compressed downloaded config, then restarts
 * and runs to the login window. Its constructor records the screen, flow, state, login and saved
 * keys at that moment. xUnit shares that one instance with every class in the "Started game"
 * collection. StartTests only reads the recorded values, while LocalDataTests call LoadLocalData
 * or CheckFirstRun again on the same running game against data they set. HostProcessTests,
 * FastEnterTests and ServerConfigTests start the game themselves through the GameTest helpers.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// One start of the game, as the host runs it: the scene, FruitAppLauncher and the frame loop, from a
/// data folder that holds only the client version of an older build. What the tests read is taken
/// as soon as the login window shows.
/// </summary>
public class StartedGame : GameTest
{
    public readonly string Screen;
    public readonly bool LoginShown;
    public readonly TAppFlow Flow;
    public readonly StateEnum State;
    public readonly KiiLoginState Login;
    public readonly string UserId;
    public readonly int Exceptions;
    public readonly int[] Saved;
    public readonly int LastClientVersion;
    public readonly bool DownloadedConfigKept;

    public StartedGame()
    {
        // The seed is written before Restart so the start finds an older saved client version.
        // ANewClientVersionKeepsThePreviousOneAndDropsOldDownloads expects this 503 to move into
        // LastClientVersion and RollbackVersion.
        PlayerPrefs.SetInt("ClientVersion", 503);
        // A non-empty downloaded config is saved under the older version, so its key being gone
        // after the start shows the version change dropped it.
        PlayerPrefs.SetString("DownloadedConfigContent", ZipHelper.GZipCompressString("{}"));
        Restart();
        // The result is stored, not asserted, so a start that never reaches the login window is
        // reported by TheStartReachesTheLoginWindow rather than by the fixture.
        LoginShown = StartToLogin(null, 3);
        // Every value is read right after the login window shows, before any test in the
        // collection runs and changes the shared game.
        Screen = host.Screen();
        Flow = GlobalVars.CurAppFlow;
        State = BaseApplication.BaseSingleton.CurStateEnum;
        Login = CloudLoginManager.Instance.CurrLoginState;
        UserId = CloudLoginManager.Instance.CurrentUser.UserId;
        Exceptions = EngineLoop.Exceptions.Count;
        Saved = new[] { DB.GetInt("ClientVersion"), DB.GetInt("LastClientVersion"), DB.GetInt("RollbackVersion") };
        LastClientVersion = GlobalVars.LastClientVersionNumber;
        DownloadedConfigKept = DB.HasKey("DownloadedConfigContent");
    }
}

/// <summary>
/// xUnit builds one StartedGame for all classes marked with this collection name and runs those
/// classes one after another, never in parallel.
/// </summary>
[CollectionDefinition("Started game")]
public class StartedGameCollection : ICollectionFixture<StartedGame>
{
}

[Collection("Started game")]
public class StartTests
{
    readonly StartedGame game;

    public StartTests(StartedGame game)
    {
        this.game = game;
    }

    [Fact]
    public void TheStartReachesTheLoginWindow()
    {
        Assert.True(game.LoginShown);
        Assert.Equal(TAppFlow.LoginScreen, game.Flow);
        Assert.Equal(StateEnum.Login, game.State);
        Assert.Contains("[UILogin]", game.Screen);
        Assert.Contains("UILogin/Body/PlayBtn [button]", game.Screen);
        // Reaching the window is not enough: the cloud login must also have succeeded and produced
        // a user id.
        Assert.Equal(KiiLoginState.LoginSuccess, game.Login);
        Assert.False(string.IsNullOrEmpty(game.UserId));
        Assert.Equal(0, game.Exceptions);
    }

    [Fact]
    public void ANewClientVersionKeepsThePreviousOneAndDropsOldDownloads()
    {
        // The current build's number replaces ClientVersion, and the seeded 503 becomes both the
        // last and the rollback version.
        Assert.Equal(new[] { CustomConfig.clientVersionNumber, 503, 503 }, game.Saved);
        Assert.Equal(503, game.LastClientVersion);
        Assert.False(game.DownloadedConfigKept);
    }
}

/// <summary>
/// The rules of LoadLocalData and CheckFirstRun, run on the started game against saved data.
/// </summary>
[Collection("Started game")]
public class LocalDataTests : GameTest
{
    static void LoadLocalData()
    {
        Match3Application.Singleton.LoadLocalData();
    }

    [Fact]
    public void AFirstRunGetsTheDefaults()
    {
        // VersionUp is cleared first, so the final assert shows that a first run leaves it unset.
        GlobalVars.VersionUp = false;
        // A new process starts with a new LocalUser.
        typeof(LocalUser).GetProperty("Current").GetSetMethod(true).Invoke(null, new object[] { new LocalUser() });
        // With no saved data, the load fills in the defaults and saves LocalTotalStageCount as the
        // current stage total.
        LoadLocalData();
        Assert.Equal(1, LocalUser.Current.StageAvailableCount);
        Assert.Equal(1, GlobalVars.CurStageNum);
        Assert.Equal(0, LocalUser.Current.FinishedStageCount);
        Assert.Equal("User", LocalUser.Current.DisplayName);
        Assert.Equal(3, LocalUser.Current.SentimentChance);
        Assert.Equal(1, GlobalVars.UsePush);
        Assert.Equal(5, HeartManager.MaxHeartCount);
        Assert.Equal(CapsConfig.TotalStageCount, LocalUser.Current.StageStars.Length);
        Assert.Equal(CapsConfig.TotalStageCount, DB.GetInt("LocalTotalStageCount"));
        Assert.False(GlobalVars.VersionUp);
    }

    [Fact]
    public void StageAvailableCountIsCappedAtTheStageTotal()
    {
        // The saved count is 40 above the stage total. The load clamps it to TotalStageCount, and
        // the current stage follows the clamped count.
        DB.SetInt("StageAvailableCount", CapsConfig.TotalStageCount + 40);
        LoadLocalData();
        Assert.Equal(CapsConfig.TotalStageCount, LocalUser.Current.StageAvailableCount);
        Assert.Equal(CapsConfig.TotalStageCount, GlobalVars.CurStageNum);
    }

    [Fact]
    public void FinishedStageCountIsWorkedOutFromScoresWhenNeverSaved()
    {
        // Two of the four scores are zero, yet the expected count is 3, so the derived count is
        // not the number of non-zero scores.
        DB.SetIntArray("StageScores", new System.Collections.Generic.List<int> { 500, 0, 700, 0 });
        // NeedSaveUserInfo is reset so the assert below shows that the load itself asked for a
        // save.
        GlobalVars.NeedSaveUserInfo = 0;
        LoadLocalData();
        Assert.Equal(3, LocalUser.Current.FinishedStageCount);
        Assert.Equal(3, DB.GetInt("FinishedStageCount"));
        Assert.Equal(1, GlobalVars.NeedSaveUserInfo);
    }

    [Fact]
    public void VersionUpOnlyWhenEveryOldStageWasFinishedAndMoreExist()
    {
        // Every stage of the previous total was finished and the build now has 10 more, so
        // VersionUp is set and the old total is kept in GlobalVars.
        DB.SetInt("LocalTotalStageCount", CapsConfig.TotalStageCount - 10);
        DB.SetInt("FinishedStageCount", CapsConfig.TotalStageCount - 10);
        GlobalVars.VersionUp = false;
        LoadLocalData();
        Assert.True(GlobalVars.VersionUp);
        Assert.Equal(CapsConfig.TotalStageCount - 10, GlobalVars.LocalTotalStageCount);

        // Restart reloads the game so the second case starts fresh. Finishing one stage fewer than
        // the old total must not count as a version up.
        Restart();
        GlobalVars.VersionUp = false;
        DB.SetInt("FinishedStageCount", CapsConfig.TotalStageCount - 11);
        DB.SetInt("LocalTotalStageCount", CapsConfig.TotalStageCount - 10);
        LoadLocalData();
        Assert.False(GlobalVars.VersionUp);
    }

    [Fact]
    public void CheckFirstRunMarksTheStartAndLaterCountsPlayDays()
    {
        // CheckFirstRun is a non-public instance method, so it is called through reflection on the
        // singleton.
        var check = typeof(Match3Application).GetMethod("CheckFirstRun", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        check.Invoke(Match3Application.Singleton, null);
        Assert.True(DB.HasKey("PlayTime"));
        Assert.True(DB.HasKey("StartDate"));
        Assert.True(DB.HasKey("MoreEffect"));

        // Moving StartDate back 3 days and one hour gives PlayDays 3, so the extra hour does not
        // add a day.
        DB.SetString("StartDate", Convert.ToString(DateTime.Now.AddDays(-3).AddHours(-1)));
        check.Invoke(Match3Application.Singleton, null);
        Assert.Equal(3, GlobalVars.PlayDays);
    }

    [Fact]
    public void ASecondStartReadsWhatTheFirstSaved()
    {
        // The first load saves coins through AddCoins and the other values through direct DB
        // writes.
        LoadLocalData();
        PaymentManager.GetInstance().AddCoins(250, true);
        LocalUser.Current.StageAvailableCount = 7;
        DB.SetInt("StageAvailableCount", LocalUser.Current.StageAvailableCount);
        DB.SetString("DisplayName", "Ann");
        // The in-memory values are overwritten, so after Restart only the saved data can yield
        // 250, 7 and "Ann".
        LocalUser.Current.Coins = 0;
        LocalUser.Current.StageAvailableCount = 1;

        Restart();
        LoadLocalData();

        Assert.Equal(250, LocalUser.Current.Coins);
        Assert.Equal(7, LocalUser.Current.StageAvailableCount);
        Assert.Equal("Ann", LocalUser.Current.DisplayName);
    }
}

/// <summary>
/// The start command itself, twice on one data folder: the second start logs the same user in.
/// </summary>
public class HostProcessTests : GameTest
{
    [Fact]
    public void ASecondStartLogsTheSameUserIn()
    {
        // RunHost drives the start command with a script of host commands on one data folder. The
        // server file is read between runs to remember the first user.
        string first = RunHost("wait 5\nscreen\nquit\n");
        Assert.Contains("[UILogin]", first);
        string server = File.ReadAllText(DataFile("cloudserver.json"));

        string second = RunHost("wait 5\nscreen\nquit\n");
        Assert.Contains("[UILogin]", second);
        // The second run logs in by token, and the server still holds exactly one user whose key
        // matches the first run's.
        Assert.Contains("LoginWithToken", second);
        var users = JObject.Parse(File.ReadAllText(DataFile("cloudserver.json")))["Users"];
        Assert.Single(users);
        var firstUser = (Newtonsoft.Json.Linq.JProperty)JObject.Parse(server)["Users"].First;
        Assert.Equal(firstUser.Name, ((Newtonsoft.Json.Linq.JProperty)users.First).Name);
    }
}

public class FastEnterTests : GameTest
{
    [Fact]
    public void AFastEnterBuildLoadsToTheLoginWindow()
    {
        // The setup action turns FastEnter on for this start only.
        Assert.True(StartToLogin(() => GameEnviroment.Instance.FastEnter = true));
        Assert.Empty(EngineLoop.Exceptions);
    }
}

public class ServerConfigTests : GameTest
{
    /// <summary>
    /// Writes the server's GameConfig bucket into cloudserver.json. It creates the folder and file
    /// when missing and keeps other buckets. The content holds one localization key whose text ends
    /// with the version.
    /// </summary>
    void SetServerConfig(int version)
    {
        Directory.CreateDirectory(DataDir);
        string file = DataFile("cloudserver.json");
        var data = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject { ["Buckets"] = new JObject() };
        data["Buckets"]["GameConfig"] = JObject.FromObject(new { c = new { Version = version, Content = new { Chinese = "KEY,Chinese\nServerConfigText,服务器的文字 " + version } } });
        File.WriteAllText(file, data.ToString());
    }

    [Fact]
    public void TheServersNewerConfigIsFetchedOnceADayAndUsedFromTheNextStart()
    {
        StartToLogin(() => SetServerConfig(2));
        Assert.True(RunUntil(() => GlobalVars.DownloadConfigFinished));
        // Version 2 is fetched and saved, but Localization.Get still returns the key itself, so
        // this start does not use the downloaded text.
        Assert.Equal(2, DB.GetInt("DownloadedConfigVersion"));
        Assert.Equal("ServerConfigText", Localization.Get("ServerConfigText"));

        // The next start reads it; the server's newer one waits for the next day.
        host.Quit();
        Restart();
        // Version 3 is published before the second start, yet the text shown is version 2's and
        // the saved version stays 2.
        StartToLogin(() => SetServerConfig(3));
        Assert.Equal("服务器的文字 2", Localization.Get("ServerConfigText"));
        Assert.True(RunUntil(() => GlobalVars.DownloadConfigFinished));
        Assert.Equal(2, DB.GetInt("DownloadedConfigVersion"));
    }
}
