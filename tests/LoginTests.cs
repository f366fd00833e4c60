/*
 * Drives the account windows of a logged-in player through the in-process host. The flows covered
 * are renaming and head choice, relogin after logout, server notices, the area story, worker
 * selection, data recovery, sign-in across a pause and head downloads. What reached the cloud is
 * checked by reading the JSON file at CloudServer.FilePath directly. Uploads and downloads finish
 * on later frames, so results are polled with Until. LoginHostTests instead runs the host as its
 * own process, sends it typed commands, and reads its printed screens and data files.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The account windows on the login screen, each opened through the call the game itself makes
/// (the map's and the HUD's windows through their own calls).
/// </summary>
public class LoginAccountTests : GameTest
{
    public LoginAccountTests()
    {
        // Each test starts logged in, then enters loading and initialises the map, so that windows
        // opened from the map and the HUD have them in place.
        StartToLogin(null, 3);
        // The map that opens these windows, made as the login's Play makes it.
        Match3Application.Singleton.EnterLoading();
        Initor.CheckMapInit();
    }

    /// <summary>
    /// Polls for up to 600 frames, sleeping 5 ms between frames so background threads such as the
    /// local HTTP server can answer. The final assert fails the test if done never became true.
    /// </summary>
    void Until(Func<bool> done)
    {
        for (int i = 0; i < 600 && !done(); i++)
        {
            host.RunFrames(1);
            Thread.Sleep(5);
        }
        Assert.True(done());
    }

    /// <summary>
    /// Re-reads the server file on every call, so the fields reflect the most recent upload.
    /// </summary>
    static JObject ServerUser()
    {
        var data = JObject.Parse(File.ReadAllText(CloudServer.FilePath));
        return (JObject)data["Users"][CloudLoginManager.Instance.CurrentUser.UserId]["Fields"];
    }

    [Fact]
    public void ChangeNameChecksTheNameAndOKSavesAndUploadsNameAndHead()
    {
        var window = UIWindowManager.Singleton.GetUIWindow<UIChangeName>();
        bool called = false;
        window.ShowChangeNameUI(Localization.Get("UIChangeNameTitle1"), () => called = true);
        host.RunFrames(1);
        var alert = window.GetChildComponent<UILabel>("Alert");
        var ok = window.GetChildComponent<UIButton>("OKBtn");
        Assert.Equal("起个名字吧", alert.text);

        // Each pair is a typed name and the Localization key its alert must then show. OK stays
        // enabled only when the alert is UINameInvalid3, so every other key marks a rejected name.
        foreach (var (name, key) in new[] { (" ", "UINameInvalid"), ("ab c", "UINameInvalid1"), ("abc", "UINameInvalid2"),
            ("中文中文abc", "UINameInvalid2"), ("myGmName", "UINameInvalid5"), ("abcd", "UINameInvalid3"), ("中文中文ab", "UINameInvalid3") })
        {
            host.TypeInto("UIChangeName/NameTxt", name);
            Assert.Equal(Localization.Get(key), alert.text);
            Assert.Equal(key == "UINameInvalid3", ok.isEnabled);
        }

        host.Click("UIChangeName/TabBtn2");
        host.Click("UIChangeName/HeadTrans1/SelfHeadBtn");
        Assert.True(UIWindowManager.Singleton.IsVisible<UIChangeHead>());
        host.Click("UIChangeHead/CancleBtn");
        Assert.False(UIWindowManager.Singleton.IsVisible<UIChangeHead>());

        // A player past stage 3 with a chosen name may be nominated as a friend, once a day.
        LocalUser.Current.FinishedStageCount = 3;
        // Head3 picks head 3, which is saved as the string "3" both in the local LocalHead pref
        // and in the server's HeadUrl field.
        host.Click("UIChangeName/TabBtn1");
        host.Click("UIChangeName/HeadTrans/Head3");
        host.TypeInto("UIChangeName/NameTxt", "Tom_99");
        host.Click("UIChangeName/OKBtn");
        // OK starts an upload, so the test waits for IsUploadingUserData to clear before reading
        // the prefs and the server file.
        Until(() => !CloudLoginManager.Instance.IsUploadingUserData);
        Assert.True(called);
        Assert.False(window.Visible);
        Assert.Equal("Tom_99", DB.GetString("DisplayName"));
        Assert.Equal("3", DB.GetString("LocalHead"));
        Assert.Equal("Tom_99", (string)ServerUser()["DisplayName"]);
        Assert.Equal("3", (string)ServerUser()["HeadUrl"]);
        var time = CloudLoginManager.Instance.CurrentUser.ServerTime;
        // The bucket name is GameFriendNomination followed by the server time's year and day of
        // year with no separators, so each bucket holds one day's nominations.
        Until(() => File.ReadAllText(CloudServer.FilePath).Contains("GameFriendNomination" + time.Year + time.DayOfYear));
        var nominated = (JObject)JObject.Parse(File.ReadAllText(CloudServer.FilePath))["Buckets"]["GameFriendNomination" + time.Year + time.DayOfYear];
        Assert.Equal("Tom_99", (string)nominated.Properties().Single().Value["DisplayName"]);
        Assert.False(CloudLoginManager.Instance.RefreshFriendsNomination());
    }

    [Fact]
    public void WithoutACloudLoginChangeNameWaitsAndReopensOnceLoggedInAgain()
    {
        // Records every login state change, so the order UnLogin, Logining, LoginSuccess across
        // the logout and the automatic relogin can be checked.
        var states = new System.Collections.Generic.List<KiiLoginState>();
        Action<KiiLoginState> listener = s => states.Add(s);
        CloudLoginManager.Instance.OnLoginStateChange += listener;
        string userId = CloudLoginManager.Instance.CurrentUser.UserId;
        var data = JObject.Parse(File.ReadAllText(CloudServer.FilePath));
        // The CheatUser flag is set only in the server file. The local value stays false until a
        // login pulls the fields.
        data["Users"][userId]["Fields"]["CheatUser"] = 1;
        File.WriteAllText(CloudServer.FilePath, data.ToString());
        Assert.False(CloudLoginManager.Instance.CheatUser);
        CloudLoginManager.Instance.LogOut();
        Assert.Equal(string.Empty, DB.GetString("kiitoken"));
        LocalUser.Current.LocalHead = "2";

        // With no cloud login, this call shows the waiting window instead of the name window. The
        // name window opens by itself once the relogin succeeds.
        UIWindowManager.Singleton.GetUIWindow<UIChangeName>().ShowChangeNameUI("", null);
        host.RunFrames(1);
        Assert.True(UIWindowManager.Singleton.IsVisible<UIConnectWaitting>());
        Until(() => UIWindowManager.Singleton.IsVisible<UIChangeName>());
        CloudLoginManager.Instance.OnLoginStateChange -= listener;

        Assert.False(UIWindowManager.Singleton.IsVisible<UIConnectWaitting>());
        Assert.Equal(new[] { KiiLoginState.UnLogin, KiiLoginState.Logining, KiiLoginState.LoginSuccess }, states);
        // Registering the same device again logs the same account in.
        Assert.Equal(userId, CloudLoginManager.Instance.CurrentUser.UserId);
        Assert.False(string.IsNullOrEmpty(DB.GetString("kiitoken")));
        Assert.True(CloudLoginManager.Instance.CheatUser);
        // After the relogin, CheatUser reads back as true and CheckUserQuality returns false. The
        // flag is then reset for the rest of the test.
        Assert.False(CloudStore.Instance.CheckUserQuality());
        CloudLoginManager.Instance.CurrentUser.CheatUser = 0;
        host.Click("UIChangeName/CancelBtn");
        Assert.False(UIWindowManager.Singleton.IsVisible<UIChangeName>());
    }

    [Fact]
    public void ServerNoticesFromTheServerShowOneAfterAnotherAndStayRead()
    {
        // Two application-scope GameInformation objects are saved to the local cloud, then
        // fetched, so both arrive in LocalNotice unread.
        foreach (string text in new[] { "First notice", "Second notice" })
        {
            var info = new CloudBucket("GameInformation", BucketScope.Application).CreateNewObj();
            info["DialogContent"] = text;
            info.Save();
        }
        CloudStore.Instance.GetGameInformation(null);
        Until(() => CloudStore.Instance.LocalNotice.Count(n => !n.IsRead) == 2);

        // The map's own pop-up check shows them (MapUI.CheckNewVersionPopUp).
        if (MapUI.Instance == null)
        {
            // Created only when missing, since the map init may already have built it.
            MapUI.Create();
        }
        Until(() => UIWindowManager.Singleton.IsVisible<UIServerNotice>());
        // Each stays until it is closed; then the next one shows.
        host.Wait(3);
        // After 3 s the first notice is on screen and already counted as read, which leaves one
        // unread.
        Assert.Contains("UIServerNotice/Scroll View/MessageLabel text=\"First notice\"", host.Screen());
        Assert.Equal(1, CloudStore.Instance.LocalNotice.Count(n => !n.IsRead));
        host.Click("UIServerNotice/CloseBtn");
        Until(() => UIWindowManager.Singleton.IsVisible<UIServerNotice>());
        Assert.Contains("UIServerNotice/Scroll View/MessageLabel text=\"Second notice\"", host.Screen());
        host.Click("UIServerNotice/OKBtn");
        Assert.False(UIWindowManager.Singleton.IsVisible<UIServerNotice>());

        // The notice list is saved as a GZip-compressed JSON string under ServerNotice. The
        // EndsWith filter picks out just the two test notices, and both must be read.
        var saved = JsonConvert.DeserializeObject<NoticeItem[]>(ZipHelper.GZipDecompressString(DB.GetString("ServerNotice")));
        Assert.True(saved.Where(n => n.DialogContent.EndsWith(" notice")).All(n => n.IsRead));
    }

    [Fact]
    public void TheAreaStoryShowsTheAreaTipAndFliesOnAfterTheLastTap()
    {
        bool flew = false;
        // BirdFly is replaced with a flag, so the test can see when the story hands control back
        // to the map.
        MapController.Instance.BirdFly = () => flew = true;
        // NeedPlayArearTip=1 makes ShowMapStory play the area tip. Once the tip shows, the saved
        // pref is back to 0, so it plays only once.
        GlobalVars.NeedPlayArearTip = 1;
        (MapUI.Instance ?? MapUI.Create()).ShowMapStory();
        host.Wait(5);
        Assert.Equal(0, DB.GetInt("NeedPlayArearTip"));
        Assert.Contains("UIStory/Dialog/DialogContent text=\"欢迎来到果园", host.Screen());
        Assert.Contains("UIStory/Dialog/DialogImg sprite=head_1", host.Screen());
        Assert.False(flew);
        host.Click("UIStory/Dialog");
        Assert.True(flew);
    }

    [Fact]
    public void SelectUserWantsAChoiceAndCloseReportsNone()
    {
        int chosen = -1;
        // chosen stays -1 unless a worker is picked. With no workers unlocked, the list shows its
        // empty text, OK only shows the must-choose message, and Close hides the window without
        // calling back.
        UIWindowManager.Singleton.GetUIWindow<UISelectUser>().SelectWorker(id => chosen = id);
        host.RunFrames(1);
        string screen = host.Screen();
        Assert.Contains("UISelectUser/SelectUserName text=\"店员能力\"", screen);
        Assert.Contains("UISelectUser/Empty/EmptyInfo text=\"快去解锁新城市招募店员吧!\"", screen);
        host.Click("UISelectUser/OKBtn");
        Assert.Contains("选了店员才能开始工作", host.Screen());
        host.Click("UISelectUser/CloseBtn");
        Assert.False(UIWindowManager.Singleton.IsVisible<UISelectUser>());
        Assert.Equal(-1, chosen);
    }

    [Fact]
    public void FindDataGrantsCoinsAndItemsAndMarksTheServerRecord()
    {
        int coins = LocalUser.Current.Coins;
        int items = GameUserItemManager.Instance.GetItemCount((PurchasedItem)1);
        // For these arguments the asserts expect coins to rise by 150 and item 1's count by 2.
        // They must rise once only, even though OK is pressed twice.
        UIWindowManager.Singleton.GetUIWindow<UIFindData>().ShowFindData(50, new[] { 0, 2 });
        // A failed upload is retried with OK, and the data is given once.
        string server = File.ReadAllText(CloudServer.FilePath);
        // Replacing the server file with {} makes the recovery upload fail. The saved text is
        // written back before the second OK.
        File.WriteAllText(CloudServer.FilePath, "{}");
        host.Click("UIFindData/OKBtn");
        Until(() => UIWindowManager.Singleton.IsVisible<UIMessageBox>());
        Assert.Contains("数据恢复失败", host.Screen());
        host.Click("UIMessageBox/OKBtn");
        File.WriteAllText(CloudServer.FilePath, server);
        host.Click("UIFindData/OKBtn");
        Until(() => UIWindowManager.Singleton.IsVisible<UIMessageBox>());
        Assert.Contains("数据恢复成功!", host.Screen());
        Assert.Equal(coins + 150, LocalUser.Current.Coins);
        Assert.Equal(items + 2, GameUserItemManager.Instance.GetItemCount((PurchasedItem)1));
        // FindLoseData set to 1 on the server marks this account's recovery as used.
        Assert.Equal(1, (int)ServerUser()["FindLoseData"]);
    }

    [Fact]
    public void ASignInRegisteringAcrossAPauseSucceeds()
    {
        host.Wait(40);
        SocialLoginManager.Instance.Login(null, null, 1);
        Until(() => SocialLoginManager.Instance.CurrentLoginState == SocialLoginState.LoginingToKii);
        // The device pauses for a minute: time passes and no frame runs.
        host.Execute("pause");
        // Between pause and resume, Time's private static s_Realtime is moved 60 s forward. The
        // login therefore sees a minute pass with no frames run, and must still leave
        // LoginingToKii and end in Success.
        var realtime = typeof(Time).GetField("s_Realtime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        realtime.SetValue(null, Time.realtimeSinceStartup + 60);
        host.Execute("resume");
        Until(() => SocialLoginManager.Instance.CurrentLoginState != SocialLoginState.LoginingToKii);
        Assert.Equal(SocialLoginState.Success, SocialLoginManager.Instance.CurrentLoginState);
    }

    [Fact]
    public void AServerWaitThatFailsRunsItsOwnFailureAction()
    {
        string ran = "";
        // The first loading is hidden with its failure action unused. The later server wait that
        // fails must run only its own action, so ran ends exactly "new".
        UILoading.ShowLoading(null, 25f, () => ran += "old");
        UILoading.HideLoading();
        host.RunFrames(1);
        UILoading.ShowLoadingWaitServer(() => UILoading.LoadingResult.Failed, 0f, null, () => ran += "new");
        host.RunFrames(2);
        Assert.Equal("new", ran);
    }

    [Fact]
    public void HeadPicturesAreDownloadedFromThisMachineAndAFailureShowsTheDefaultHead()
    {
        // A 24-byte buffer that starts with the PNG signature bytes. Bytes 19 and 23 are set to 64
        // and 48, the width and height the asserts below expect.
        var png = new byte[24];
        new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }.CopyTo(png, 0);
        png[19] = 64;
        png[23] = 48;
        var listener = new HttpListener();
        int port = 0;
        // Tries ports 18760 to 18799, with a new HttpListener on each try, until one starts. port
        // stays at the first port that worked.
        for (int p = 18760; port == 0 && p < 18800; p++)
        {
            try
            {
                listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + p + "/");
                listener.Start();
                port = p;
            }
            catch (HttpListenerException)
            {
            }
        }
        // Answers /head.png with status 200 and the buffer, and every other path with 404. An
        // HttpListenerException ends the loop quietly.
        var server = new Thread(() =>
        {
            try
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    context.Response.StatusCode = context.Request.Url.AbsolutePath == "/head.png" ? 200 : 404;
                    if (context.Response.StatusCode == 200)
                        context.Response.OutputStream.Write(png, 0, png.Length);
                    context.Response.Close();
                }
            }
            catch (HttpListenerException)
            {
            }
        });
        server.Start();
        try
        {
            string url = "http://127.0.0.1:" + port + "/head.png";
            Texture2D got = null;
            // DownLoadHead calls back with the decoded texture, whose 64 by 48 size comes from the
            // buffer's bytes.
            CloudLoginManager.Instance.DownLoadHead(url, t => got = t);
            Until(() => got != null);
            Assert.Equal(64, got.width);
            Assert.Equal(48, got.height);
            // The sign-in's picture comes through WWW and is uploaded.
            bool saved = false;
            Match3Application.Singleton.StartCoroutine(CloudLoginManager.Instance.SaveHeadImg(url, () => saved = true));
            Until(() => saved);
            Assert.Equal(64, CloudLoginManager.Instance.MyHeadImg.width);
            // It is published at an address on this machine, from which the map's head shows it.
            MapController.Instance.RefreshMyHead();
            // Polls the printed screen until the map head's sprite equals the user's HeadUrl. The
            // trailing newline stops a longer address from matching.
            Until(() => host.Screen().Contains("/MyHead sprite=" + CloudLoginManager.Instance.CurrentUser.HeadUrl + "\n"));

            var head = UIWindowManager.Singleton.GetUIWindow<UIChangeName>().GetChildComponent<SocialHeadTexture>("SocialHead");
            var sprite = head.GetComponent<UISprite>();
            // A 404 address makes the head fall back to DefaultHead. The sprite is set to "none"
            // first, so the fallback is seen happening rather than read from a leftover value.
            head.TryDisplayHead("http://127.0.0.1:" + port + "/missing.png");
            sprite.spriteName = "none";
            Until(() => sprite.spriteName == SocialHeadTexture.DefaultHead);
            head.TryDisplayHead(url);
            Assert.Equal(url, sprite.spriteName);
            // A failed download is tried again on the next request.
            int answers = 0;
            // Each request for the missing picture gets its own answer, so a failure is never kept
            // as the result.
            CloudLoginManager.Instance.DownLoadHead("http://127.0.0.1:" + port + "/missing.png", t => answers++);
            Until(() => answers == 1);
            CloudLoginManager.Instance.DownLoadHead("http://127.0.0.1:" + port + "/missing.png", t => answers++);
            Until(() => answers == 2);

            // A picture the player picked in UIChangeName is uploaded and becomes the head, published
            // by address, and OK keeps it.
            UIWindowManager.Singleton.GetUIWindow<UIChangeName>().ShowChangeNameUI("", null);
            // The bytes are uploaded and published at a localhost address. That address becomes
            // LocalHead, the user's HeadUrl and the HeadUrl pref, and the server file holds the
            // bytes in Base64.
            UIWindowManager.Singleton.GetUIWindow<UIChangeHead>().UploadLocalImage(png);
            Until(() => LocalUser.Current.LocalHead.StartsWith("http://localhost:"));
            Assert.Equal(LocalUser.Current.LocalHead, CloudLoginManager.Instance.CurrentUser.HeadUrl);
            Assert.Equal(LocalUser.Current.LocalHead, DB.GetString("HeadUrl"));
            Assert.Contains(Convert.ToBase64String(png), File.ReadAllText(CloudServer.FilePath));
            host.Click("UIChangeName/OKBtn");
            Assert.Equal(CloudLoginManager.Instance.CurrentUser.HeadUrl, DB.GetString("LocalHead"));
        }
        finally
        {
            // Stopping the listener also lets the server thread leave its loop.
            listener.Stop();
        }
    }
}

/// <summary>
/// The start command with the build settings of a sign-in SDK build in developer mode: a copy of
/// Resources/ whose GameEnviroment.txt says so, named by GAME_ROOT.
/// </summary>
public class LoginHostTests : GameTest
{
    /// <summary>
    /// Runs the host process with these commands and fails the test if any exception text was
    /// printed.
    /// </summary>
    string Run(string commands, string root = null)
    {
        string output = RunHost(commands, root);
        Assert.DoesNotContain("Exception:", output);
        return output;
    }

    string Prefs()
    {
        return File.ReadAllText(DataFile("playerprefs.json"));
    }

    [Fact]
    public void TheLoginShowsTheServersQQGroupAndPlayOnANewPlayerShowsTheComic()
    {
        Directory.CreateDirectory(DataDir);
        // A notice's ServerExtend holds pipe-separated key,value pairs. The login window must show
        // the QQGroup value.
        File.WriteAllText(DataFile("cloudserver.json"),
            "{\"Buckets\":{\"GameInformation\":{\"n1\":{\"ServerExtend\":\"OpenQQ,1|QQGroup,QQ 123456\"}}}}");
        // Prints three screens: the login after 5 s, the view right after Play, and the comic 3 s
        // later, whose skip label changes in between.
        string screen = Run("wait 5\nscreen\nclick UILogin/Body/PlayBtn\nframes 1\nscreen\nwait 3\nscreen\n");
        Assert.Contains("UILogin/Body/QQGroup text=\"QQ 123456\"", screen);
        Assert.Contains("UIComic/BtSkip/SkipLabel text=\"跳过\"", screen);
        Assert.Contains("UIComic/BtSkip/SkipLabel text=\"点击任意处继续\"", screen);
    }

    [Fact]
    public void SignInDeveloperButtonsAndLogOutOnASignInBuild()
    {
        // Copies Resources into a new temp root, keeping the paths below Application.dataPath.
        // Only that copy's GameEnviroment.txt is then edited and handed to the host as its root.
        string root = Path.Combine(Path.GetTempPath(), "match3-root-" + Guid.NewGuid().ToString("N"));
        foreach (string file in Directory.GetFiles(Path.Combine(Application.dataPath, "Resources"), "*", SearchOption.AllDirectories))
        {
            string to = root + file.Substring(Application.dataPath.Length);
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(file, to);
        }
        string env = Path.Combine(root, "Resources", "Config", "GameEnviroment.txt");
        File.WriteAllText(env, File.ReadAllText(env).Replace("SDKName=default", "SDKName=ysdk").Replace("OpenDevModeOnMobile=0", "OpenDevModeOnMobile=1"));

        string first = Run("wait 5\nscreen\nclick UILogin/Body/QQBtn\nframes 1\nscreen\nwait 2\nscreen\n" +
            "click UISocialLoginConnect/OKBtn\nwait 3\nscreen\n", root);
        Assert.Contains("UILogin/Body/QQBtn [button]", first);
        Assert.Contains("UILogin/Body/DevelopWarning text=\"开发模式\"", first);
        Assert.Contains("UISocialLoginConnect/IntroduceLabel text=\"正在读取QQ账号的进度...\"", first);
        Assert.Contains("UISocialLoginConnect/IntroduceLabel text=\"QQ登录成功，欢迎Player1!\"", first);
        Assert.Contains("[UIComic]", first);
        Assert.Contains("\"standin-1-", Prefs());
        Assert.Contains("\"Account\": \"standin-1-", File.ReadAllText(DataFile("cloudserver.json")));

        // Developer buttons, a jump uploaded to the signed-in account, log out, and signing in again
        // brings the account's progress back.
        string second = Run("wait 5\nscreen\nclick UILogin/DebugBtn\nclick UILogin/DebugBtn\nscreen\nclick UILogin/DebugBtn\n" +
            "type UILogin/DebugBoard/JumpToInput 10\nclick UILogin/DebugBoard/JumpToBtn\nclick UILogin/DebugBoard/AddCoinBtn\nwait 1\n" +
            "click UILogin/Body/LoginOut\nclick UIMessageBox/ConfirmBtn\nwait 8\nscreen\nclick UILogin/Body/QQBtn\nwait 3\nscreen\n" +
            "click UISocialLoginConnect/OKBtn\nwait 5\nscreen\n", root);
        // Splitting on the screen marker leaves the text before the first screen at index 0, so
        // screens[1] is the first printed screen.
        string[] screens = second.Split("=== screen");
        Assert.Contains("UILogin/Body/LoginOut [button]", screens[1]);
        Assert.DoesNotContain("UILogin/Body/QQBtn", screens[1]);
        // The first two DebugBtn clicks open and then shut the board, so the second screen has no
        // board. The third click opens it for the jump to stage 10 and the coin button.
        Assert.DoesNotContain("DebugBoard", screens[2]);
        Assert.Contains("UILogin/Body/QQBtn [button]", screens[3]);
        Assert.Contains("UILogin/DebugBoard/JumpToBtn [button]", screens[3]);
        // Signing in again downloads the progress up to stage 10, and the map then shows the head
        // named Player1 on stage 10.
        Assert.Contains("UISocialLoginConnect/IntroduceLabel text=\"QQ登录成功，已下载进度到第10关!\"", screens[4]);
        Assert.Contains("UIMap/Stages/Stage10/MyHead/Name text=\"Player1\"", screens[5]);
    }

    [Fact]
    public void AFailedTokenLoginShowsTheReconnectButtonWhichLogsInAgain()
    {
        Directory.CreateDirectory(DataDir);
        // A bogus kiitoken, stored as a type and value pair, makes the token login fail and show
        // the reconnect button. The reconnect logs in afresh, and the bad token is then gone from
        // the prefs.
        File.WriteAllText(DataFile("playerprefs.json"), "{\"kiitoken\":[\"string\",\"bogus\"]}");
        string[] screens = Run("frames 20\nscreen\nclick UICloudConnect/ConnectFailedBtn\nwait 1\nscreen\nwait 3\nscreen\n").Split("=== screen");
        Assert.Contains("UICloudConnect/ConnectFailedBtn", screens[1]);
        Assert.Contains("UICloudConnect/Connected sprite=pic-netindicater-connected", screens[2]);
        Assert.DoesNotContain("[UICloudConnect]", screens[3]);
        Assert.DoesNotContain("bogus", Prefs());
    }
}
