/*
 * Drives the game from a fresh start through the login window to the map, then works the settings
 * window and the features reached from it: sound, push and effect toggles that survive a restart,
 * reward codes read from a seeded cloud server file, the come-back notification written on quit,
 * ads by SDK name and server flag, the host's back key, deep links, pause and resume, the cheat
 * notice, and the channel-specific settings buttons. Checks read the rendered screen text, the
 * captured log, the saved player data and the game's globals. Log() drains the captured log, so
 * each check sees only what the steps since the previous call wrote.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The settings window from the HUD, reward codes, notifications, ads, the community's deep links,
/// pause, resume and quit, from a new player on the map.
/// </summary>
public class SettingsTests : GameTest
{
    void StartToMap(Action beforeStart = null)
    {
        // beforeStart runs before the game starts, so settings such as the SDK name or a seeded
        // server file are already in place when start-up reads them.
        StartToLogin(beforeStart);
        // A sign-in build starts a guest with QuickStartBtn.
        Assert.True(host.Click("UILogin/Body/PlayBtn") || host.Click("UILogin/Body/QuickStartBtn"));
        // The comic and daily-reward clicks are not asserted because either window may not appear;
        // only the final app flow is checked.
        host.Wait(1);
        // The comic, and later the daily rewards, come as the player's data says.
        host.Click("UIComic/BtSkip");
        host.Wait(9);
        host.Click("UIDailyRewards/CloseBtn");
        host.Wait(0.5f);
        Assert.Equal(TAppFlow.Map, GlobalVars.CurAppFlow);
    }

    void Click(string path)
    {
        Assert.True(host.Click(path), path);
        host.Wait(0.5f);
    }

    // The log written since the last call.
    string Log()
    {
        string text = log.ToString();
        // Clearing the builder makes the next call return only new text; a bare Log() call is
        // therefore used to discard output before the step under check.
        log.GetStringBuilder().Clear();
        return text;
    }

    void RestartToMap(Action beforeStart = null)
    {
        // Quitting first lets the game run its quit-time saving before the restart reads the data
        // back.
        host.Quit();
        Restart();
        StartToMap(beforeStart);
    }

    [Fact]
    public void TheSettingsAreSavedAndComeBackAfterARestart()
    {
        StartToMap();
        // A new player starts with every toggle on, so the first screen shows Radio_Open and each
        // click below turns one off.
        Click("UIHud/MainMenu/SettingBtn");
        string screen = host.Screen();
        Assert.Contains("UISetting/Android/MusicBtn sprite=Radio_Open", screen);
        Assert.Contains("UISetting/Android/Version text=\"Verion 0.5.0.4\"", screen);
        // Without the server's flag there is no reward code.
        Assert.DoesNotContain("RewordCodeBtn", screen);
        Log();
        foreach (var btn in new[] { "MusicBtn", "SoundBtn", "OpenPushBtn", "OpenEffectBtn" })
        {
            Click("UISetting/Android/" + btn);
            Assert.Contains("UISetting/Android/" + btn + " sprite=Radio_Close", host.Screen());
        }
        // All four toggles are switched before the log is read, so this one read covers every
        // click; the sound and effect toggles show in the globals, not the log.
        Assert.Contains("[Audio] music disabled", Log());
        Assert.False(GlobalVars.UseSFX);
        Assert.False(GameEnviroment.Instance.UseShaderEffects);
        Click("UISetting/Android/HelpBtn");
        Assert.True(UIWindowManager.Singleton.IsVisible<UIHowToPlay>());
        Assert.Empty(EngineLoop.Exceptions);

        RestartToMap();
        // The restart must not start music, because the music setting was saved as off.
        Assert.DoesNotContain("play music", Log());
        Assert.Equal(0, GlobalVars.UsePush);
        Click("UIHud/MainMenu/SettingBtn");
        screen = host.Screen();
        foreach (var btn in new[] { "MusicBtn", "SoundBtn", "OpenPushBtn", "OpenEffectBtn" })
        {
            Assert.Contains("UISetting/Android/" + btn + " sprite=Radio_Close", screen);
        }
        // Turning music back on while on the map starts the map's track at once.
        Click("UISetting/Android/MusicBtn");
        Assert.Contains("play music MapMusic", Log());
        Click("UISetting/Android/CloseBtn");
        Assert.False(UIWindowManager.Singleton.IsVisible<UISetting>());
    }

    string Redeem(string code)
    {
        Click("UIHud/MainMenu/SettingBtn");
        Assert.True(host.TypeInto("UISetting/Android/RewordCodeTxt", code));
        Click("UISetting/Android/RewordCodeBtn");
        host.Wait(1);
        string screen = host.Screen();
        // A code's answer is either a message box or the new-item window; the matching OK button
        // is clicked so the next redemption starts with no popup. The screen returned is the one
        // taken before that dismissal.
        host.Click(screen.Contains("[UIMessageBox]") ? "UIMessageBox/OKBtn" : "UINewItem/OKBtn");
        host.Wait(1);
        return screen;
    }

    [Fact]
    public void RewardCodesFromTheServerAreGivenOnce()
    {
        StartToMap(() =>
        {
            // The file is written before start so the game loads these buckets at login; the
            // ServerExtend value is the server flag that makes the reward-code button appear.
            Directory.CreateDirectory(DataDir);
            File.WriteAllText(DataFile("cloudserver.json"), new JObject
            {
                ["Buckets"] = new JObject
                {
                    ["GameInformation"] = new JObject { ["i"] = new JObject { ["ServerExtend"] = "RewardCode,1" } },
                    ["RewardCodes"] = new JObject
                    {
                        ["a"] = new JObject { ["Code"] = "GOLD", ["RewardType"] = 0, ["Value1"] = "100", ["StartTime"] = "2020-01-01" },
                        ["b"] = new JObject { ["Code"] = "HEART", ["RewardType"] = 2, ["Value1"] = "3", ["StartTime"] = "2020-01-01" },
                        ["c"] = new JObject { ["Code"] = "JUMP", ["RewardType"] = 4, ["Value1"] = "10", ["StartTime"] = "2020-01-01" },
                        ["d"] = new JObject { ["Code"] = "OLD", ["RewardType"] = 0, ["Value1"] = "9", ["StartTime"] = "2020-01-01", ["EndTime"] = "2021-01-01" },
                    },
                },
            }.ToString());
        });
        int coins = LocalUser.Current.Coins;
        int hearts = HeartManager.HeartCount;
        // The code is typed in lower case and still matches GOLD, so matching ignores case.
        Assert.Contains("UINewItem/Item1/ItemNum text=\"x100\"", Redeem("gold"));
        Assert.Equal(coins + 100, LocalUser.Current.Coins);
        // The same code a second time gets a message instead of coins.
        Assert.Contains("奖励码已经被使用过了。", Redeem("GOLD"));
        Assert.Contains("奖励码不存在或已过期。", Redeem("NONE"));
        // OLD has an EndTime, so it gets the same message as an unknown code.
        Assert.Contains("奖励码不存在或已过期。", Redeem("OLD"));
        Assert.Contains("获得体力3，当前体力" + (hearts + 3), Redeem("HEART"));
        // JUMP carries Value1 10: ten stages count as finished, so the eleventh is opened, and the
        // tenth stage's score at index 9 is set to 99999.
        Assert.Contains("跳关成功，已开启第11关。", Redeem("JUMP"));
        Assert.Equal(10, DB.GetInt("FinishedStageCount"));
        Assert.Equal(99999, DB.GetIntArray("StageScores", 0, 10)[9]);
        // Only the GOLD code added coins; the later codes left the coin count where it was.
        Assert.Equal(coins + 100, LocalUser.Current.Coins);
        CloudLoginManager.Instance.OffLineMode();
        // Offline, the code is not checked against the server and the connection message is shown
        // instead.
        Assert.Contains("无法连接服务器！", Redeem("HEART"));
        Assert.Empty(EngineLoop.Exceptions);
    }

    // The device's notifications file, as the stand-in keeps it.
    JArray Notifications()
    {
        return JArray.Parse(File.ReadAllText(DataFile("notifications.json")));
    }

    [Fact]
    public void QuittingSchedulesTheComeBackNoticeThatBringsThePlayerBack()
    {
        StartToMap();
        // Adding the negative of the current count leaves the player with zero hearts, which is
        // the condition that makes a quit count as NoHeartQuit.
        HeartManager.AddHeart(-HeartManager.HeartCount);
        // The key is deleted so that finding it after the restart shows the quit wrote it.
        DB.DeleteKey("GameStatistics");
        host.Quit();
        Restart();
        Assert.Equal(1, DB.GetIntArray("PayScoresCountArray", 0, 25)[(int)PayScores.NoHeartQuit]);
        Assert.True(DB.HasKey("GameStatistics"));
        JArray n = Notifications();
        Assert.Single(n);
        Assert.Equal((int)NotificationManager.NotificationType.ComeBack, (int)n[0]["Type"]);
        // The notice is scheduled about a day out: more than 23 hours from now.
        Assert.True((DateTime)n[0]["FireTime"] > DateTime.Now.AddHours(23));

        // A day later the device has shown it and the player comes back; the start cancels what is
        // still to come.
        n.Add(n[0].DeepClone());
        // The first copy is moved into the past as one the device has already fired, while the
        // clone keeps its future time as one still pending.
        n[0]["FireTime"] = DateTime.Now.AddMinutes(-1);
        File.WriteAllText(DataFile("notifications.json"), n.ToString());
        RestartToMap();
        Assert.Contains("PushBackClick:Day", Log());
        Assert.Contains(UIWindowManager.Singleton.GetUIWindow<UIInGameNotice>().mUIObject.GetComponentsInChildren<UILabel>(true),
            l => l.text.StartsWith("好久不见"));
        // Both entries are gone: the fired one was handled on start and the pending one was
        // cancelled.
        Assert.Empty(Notifications());

        // With push turned off nothing is scheduled.
        Click("UIHud/MainMenu/SettingBtn");
        // Push started on for this player, so this click turns it off.
        Click("UISetting/Android/OpenPushBtn");
        host.Quit();
        Restart();
        Assert.Empty(Notifications());
    }

    [Fact]
    public void AnOppoBuildShowsAdsUnlessTheServerClosesThemOrTheyWereRemoved()
    {
        // The SDK name is set before start because it selects the ads adapter.
        StartToMap(() => GameEnviroment.Instance.SDKName = "oppo");
        Assert.IsType<OppoAdsAdapter>(GlobalVars.Ads);
        Log();
        GlobalVars.Ads.ShowFullScreenAD(FullScreenADPos.Win);
        GlobalVars.Ads.ShowBanner();
        GlobalVars.Ads.HideBanner();
        string shown = Log();
        Assert.Contains("[TalvaTra] center ad", shown);
        Assert.Contains("[TalvaTra] banner ad", shown);
        Assert.Contains("[TalvaTra] hide banner", shown);

        // The server flag shuts every ad call: the full-screen step reports false and nothing is
        // logged.
        ServerFlag.Instance.LoadServerFlag("closeAdoppo,1");
        Assert.False(GlobalVars.Ads.ShowFullScreenADStep1(FullScreenADPos.Win));
        GlobalVars.Ads.ShowBanner();
        GlobalVars.Ads.HideBanner();
        Assert.DoesNotContain("[TalvaTra]", Log());

        // Ads bought away stay away after a restart; a banner can still be hidden.
        ServerFlag.Instance.LoadServerFlag("");
        // The removal is written to saved data, so after the restart it is read back at start-up.
        DB.SetInt("AdsRemoved", 1);
        RestartToMap(() => GameEnviroment.Instance.SDKName = "oppo");
        Assert.True(GlobalVars.Ads.HasBuyRemoveAds);
        Log();
        Assert.False(GlobalVars.Ads.ShowFullScreenADStep1(FullScreenADPos.Win));
        GlobalVars.Ads.ShowBanner();
        GlobalVars.Ads.HideBanner();
        shown = Log();
        Assert.DoesNotContain("ad (nothing shown)", shown);
        Assert.Contains("[TalvaTra] hide banner", shown);
    }

    [Fact]
    public void TheHostsBackKeyAsksToQuitOnTheMapAndItsLinksReachTheGameThereOnly()
    {
        // Each line is one host command. The store link is sent while the login window is up; back
        // on the map asks to quit; after cancelling, a stage link is sent, then back and confirm
        // end the game.
        string output = RunHost("wait 3\nlink store:coin\nscreen\nclick UILogin/Body/PlayBtn\nwait 1\nclick UIComic/BtSkip\nwait 9\n"
            + "back\nscreen\nclick UIQuitConfirm/CancelBtn\nlink stage:1\nscreen\nback\nclick UIQuitConfirm/ConfirmBtn\nwait 2\nscreen\n");
        // Splitting on the screen marker leaves the text before the first screen in element 0, so
        // elements 1 to 3 are the three screens taken before the quit.
        string[] screens = output.Split(new[] { "=== screen" }, StringSplitOptions.None);
        Assert.DoesNotContain("[UIStore]", screens[1]);
        Assert.Contains("UIQuitConfirm/ConfirmBtn", screens[2]);
        Assert.Contains("UIStageInfo/StageLabel text=\"1\"", screens[3]);
        // Confirmed, the game quits: no screen follows.
        Assert.Equal(4, screens.Length);
        Assert.DoesNotContain("Exception:", output);
    }

    string Link(string link)
    {
        // Closing popups first leaves only the window the link opens, so each screen shows one
        // link's result.
        BaseApplication.BaseSingleton.mCurGameState.CloseAllPopUpWindow();
        KTPlay.OpenDeepLink(link);
        host.Wait(1);
        return host.Screen();
    }

    [Fact]
    public void CommunityLinksOpenTheirWindowsOnlyOnTheMap()
    {
        StartToMap();
        Assert.Contains("GiftItem1/GiftBagName", Link("store:gift"));
        Assert.Contains("BuyItem1Btn/GiveGold", Link("store:10"));
        Assert.Contains("[UIHowToPlay]", Link("help:open"));
        Assert.Contains("[UIStageInfo]", Link("stage:1"));
        Assert.Contains("UIUserInfo/NameLabel text=\"" + LocalUser.Current.GetDisplayName(), Link("userinfo:me"));
        // A new player has not finished enough stages, so the pet link shows the unlock message
        // instead of the pet window.
        Assert.Contains("先努力通过20关解锁宠物吧!", Link("pet:open"));
        ChallengeManager.HasOpenChallenge = 0;
        Assert.Contains("你还没有开启挑战赛", Link("challenge:open"));

        // A room's rules: the first one the player misses is told; without a room nothing happens.
        ChallengeManager.HasOpenChallenge = 1;
        Assert.Contains("声望达到10才能参加", Link("challenge:room,5|reputation,10|stage,3"));
        Assert.Contains("要求通过3才能参加", Link("challenge:room,5|stage,3|gold,100"));
        Assert.Contains("当前拥有100金币才能参加", Link("challenge:room,5|gold,100"));
        // Rules with no room entry show no message box.
        Assert.DoesNotContain("[UIMessageBox]", Link("challenge:stage,3|gold,100"));
        // A store link with no value opens nothing.
        Assert.DoesNotContain("[UIStore]", Link("store"));
        Assert.Empty(EngineLoop.Exceptions);
        // A link that the game throws on is logged, and the game goes on.
        Assert.DoesNotContain("[UIStore]", Link("store:abc"));
        // A non-numeric store value throws a FormatException, which is recorded; the next link
        // still opens the store.
        Assert.IsType<FormatException>(Assert.Single(EngineLoop.Exceptions));
        Assert.Contains("BuyItem1Btn/GiveGold", Link("store:coin"));

        // Outside the map flow links open nothing, even a store link that works on the map.
        GlobalVars.CurAppFlow = TAppFlow.LoginScreen;
        Assert.DoesNotContain("[UIStore]", Link("store:coin"));
    }

    [Fact]
    public void PauseSavesAndStopsTheMusicAndResumePlaysIt()
    {
        StartToMap();
        // Both keys are deleted so that finding them after pause shows pause wrote them.
        DB.DeleteKey("GameStatistics");
        DB.DeleteKey("DailyActivityDay");
        Log();
        host.Execute("pause");
        Assert.Contains("[Audio] stop music", Log());
        Assert.True(DB.HasKey("GameStatistics"));
        Assert.True(DB.HasKey("DailyActivityDay"));
        host.Execute("resume");
        Assert.Contains("[Audio] play music MapMusic", Log());

        // With music off, neither pause nor resume writes any music line.
        GlobalVars.UseMusic = false;
        host.Execute("pause");
        host.Execute("resume");
        Assert.DoesNotContain("music", Log());
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void ACheatUserIsToldOnceAndTheGameQuits()
    {
        StartToMap();
        // Setting the flag while on the map is enough; within half a second the game shows the
        // cheat message box.
        CloudLoginManager.Instance.CheatUser = true;
        host.Wait(0.5f);
        Assert.Contains("检测到你是作弊用户", host.Screen());
        Click("UIMessageBox/OKBtn");
        // Confirming that message ends the game, so the host reports it finished.
        Assert.True(host.Finished);
    }

    [Fact]
    public void OnTheCarrierChannelSettingsOpenAboutAndMoreGames()
    {
        // The channel is set before start because the settings window picks its buttons by it.
        StartToMap(() => GameEnviroment.Instance.BuildChannel = "ctcc");
        Click("UIHud/MainMenu/SettingBtn");
        Assert.Contains("UISetting/Android/MoreGameBtn/HelplText text=\"更多游戏\"", host.Screen());
        Click("UISetting/Android/AboutBtn");
        Assert.True(UIWindowManager.Singleton.IsVisible<UIAbout>());
        Click("UIAbout/OKBtn");
        Assert.False(UIWindowManager.Singleton.IsVisible<UIAbout>());
        Log();
        Click("UISetting/Android/MoreGameBtn");
        Assert.Contains("Application.OpenURL: http://www.play.cn/", Log());
        // Opening more games also closes the settings window.
        Assert.False(UIWindowManager.Singleton.IsVisible<UISetting>());
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void OnASignInBuildSettingsLogTheAccountOut()
    {
        // With this SDK name the settings window puts a log-out label on the more-games button and
        // shows no About button.
        StartToMap(() => GameEnviroment.Instance.SDKName = "wechat");
        Click("UIHud/MainMenu/SettingBtn");
        string screen = host.Screen();
        Assert.Contains("UISetting/Android/MoreGameBtn/HelplText text=\"退出登录\"", screen);
        Assert.DoesNotContain("AboutBtn", screen);
        Click("UISetting/Android/MoreGameBtn");
        // Logging out returns to the login window.
        Assert.True(UIWindowManager.Singleton.IsVisible<UILogin>());
        Assert.Empty(EngineLoop.Exceptions);
    }
}
