/*
 * Drives the game through the test host the way a player would, then checks the screen text and
 * the saved state. StartToMap logs in, skips the comic and waits until the app flow reaches the
 * map. Open clicks a HUD main-menu button and returns the whole screen. The mission tests follow
 * the chain from one mission to the next, checking progress rules, rewards and what a restart
 * brings back. The achievement and daily activity tests do the same through ArchivementManager and
 * ActivityManager. Checks made after StartToMap(true) can only see values the managers wrote
 * through DB.
 */
using System;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Missions, achievements and the daily activity: the game is started as a new player starts it
/// (login, comic, map) and their windows are opened from the HUD's main menu.
/// </summary>
public class MissionTests : GameTest
{
    /// <summary>
    /// With restart true, Restart runs first, so the managers reload from what DB holds. The comic
    /// skip's click result is not asserted, so the run continues whether or not the skip button is
    /// there. RunUntil then waits on GlobalVars.CurAppFlow rather than on a fixed delay.
    /// </summary>
    void StartToMap(bool restart = false)
    {
        if (restart)
        {
            Restart();
        }
        Assert.True(StartToLogin(null, 3));
        Assert.True(host.Click("UILogin/Body/PlayBtn"));
        host.Wait(1);
        host.Click("UIComic/BtSkip");
        Assert.True(RunUntil(() => GlobalVars.CurAppFlow == TAppFlow.Map));
        host.Wait(1);
    }

    /// <summary>
    /// Clicks a button under UIHud/MainMenu and waits one second for its window to build. It
    /// returns the full screen text, which callers search for path and label strings.
    /// </summary>
    string Open(string menuButton)
    {
        Assert.True(host.Click("UIHud/MainMenu/" + menuButton));
        host.Wait(1);
        return host.Screen();
    }

    /// <summary>Plays the open stage with the board's own possible moves until it ends.</summary>
    void PlayToTheEnd()
    {
        // FindPossibleMove is a non-public instance method of GameLogic, reached by reflection. It
        // fills the two slots of the argument array with the positions of a swap, and its bool
        // result is asserted, so a board without a move fails the test here.
        MethodInfo find = typeof(GameLogic).GetMethod("FindPossibleMove", BindingFlags.NonPublic | BindingFlags.Instance);
        // At most 30 moves are played, stopping as soon as IsMoveAble turns false, so a stage that
        // never ends cannot hang the test.
        for (int i = 0; i < 30 && GameLogic.Singleton.IsMoveAble(); i++)
        {
            object[] move = new object[2];
            Assert.True((bool)find.Invoke(GameLogic.Singleton, move));
            foreach (Position p in move)
            {
                // A move is two clicks, the first cell and then its swap partner, each named
                // Cell{x}_{y} under the board.
                host.Click("GameArea/Board/Cell" + p.x + "_" + p.y);
            }
            host.Wait(1);
        }
    }

    [Fact]
    public void AMissionIsWonInAStageClaimedFromUIMissionAndTheNextOneIsKept()
    {
        StartToMap();
        string screen = Open("MissionBtn");
        // A new player starts on the first mission with no progress, and its button offers a jump
        // to the stage.
        Assert.Contains("UIMission/MissionTitle text=\"初次冒险\"", screen);
        Assert.Contains("ProgressLabel text=\"0/1\"", screen);
        Assert.Contains("OKBtnLabel text=\"前往\"", screen);

        // OK jumps to the mission's stage, whose play button starts it.
        host.Click("UIMission/OKBtn");
        host.Wait(2);
        Assert.Contains("UIStageInfo/StageLabel text=\"1\"", host.Screen());
        host.Click("UIStageInfo/PlayBtn");
        host.Wait(5);
        PlayToTheEnd();
        // The stage must count as finished before its notice is read; the notice appears after a
        // short wait.
        Assert.True(GameLogic.Singleton.IsStageFinish());
        host.Wait(1.5f);
        Assert.Contains("UIInGameNotice/MissionBoard/Content text=\"任务完成！\"", host.Screen());
        // Six seconds let the notice and the return to the map finish before the menu is clicked
        // again.
        host.Wait(6);

        // Coins and hammers are read just before the claim, so the reward can be checked as a
        // difference: 20 coins and one hammer.
        int coins = LocalUser.Current.Coins;
        int hammers = GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Hammer);
        screen = Open("MissionBtn");
        Assert.Contains("ProgressLabel text=\"1/1\"", screen);
        Assert.Contains("OKBtnLabel text=\"领取奖励\"", screen);
        host.Click("UIMission/OKBtn");
        host.Wait(2);
        screen = host.Screen();
        Assert.Equal(coins + 20, LocalUser.Current.Coins);
        Assert.Equal(hammers + 1, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Hammer));
        // After the claim, the same window shows the next mission and a CancelBtn to close it.
        Assert.Contains("UIMission/MissionTitle text=\"水果收集\"", screen);
        Assert.Contains("UIMission/CancelBtn [button]", screen);
        host.Click("UIMission/CancelBtn");
        Assert.DoesNotContain("[UIMission]", host.Screen());
        Assert.Empty(EngineLoop.Exceptions);

        // After a restart the second mission is still current, so the position in the chain was
        // saved.
        StartToMap(true);
        Assert.Contains("UIMission/MissionBoard/MissionContent text=\"收集30个红色水果\"", Open("MissionBtn"));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void MissionsCountOnlyTheirOwnCaseAndValuesAndTheChainEnds()
    {
        StartToMap();
        MissionManager missions = MissionManager.Instance;
        // From mission 0 this moves to the collect-red mission. It returns true while a next
        // mission exists.
        Assert.True(missions.StartNewMission());
        // Collect 30 red: other colours and other cases add nothing.
        Assert.False(missions.InvokeMissionCumulative(MissionManager.MissionCase.CollectColors, 5, (int)TBlockColor.Blue));
        Assert.False(missions.InvokeMissionCumulative(MissionManager.MissionCase.UseItem, 5, (int)TBlockColor.Red));
        // Cumulative adds its value, so red progress goes from 0 to 20; the blue value and the
        // UseItem case were ignored.
        Assert.False(missions.InvokeMissionCumulative(MissionManager.MissionCase.CollectColors, 20, (int)TBlockColor.Red));
        // Once takes the best single result: 15 after 20 adds nothing, 29 brings it to 29.
        Assert.False(missions.InvokeMissionOnce(MissionManager.MissionCase.CollectColors, 15, (int)TBlockColor.Red));
        Assert.Equal(20, missions.GetCurMissionProgress());
        // Once raises progress to the larger of 20 and 29, which is 29, and 29 is still short of
        // 30.
        Assert.False(missions.InvokeMissionOnce(MissionManager.MissionCase.CollectColors, 29, (int)TBlockColor.Red));
        // One cumulative red makes 29 + 1 = 30 and returns true as the mission completes. A second
        // call returns false because the mission is already done, and the saved progress stays at
        // 30.
        Assert.True(missions.InvokeMissionCumulative(MissionManager.MissionCase.CollectColors, 1, (int)TBlockColor.Red));
        Assert.False(missions.InvokeMissionCumulative(MissionManager.MissionCase.CollectColors, 1, (int)TBlockColor.Red));
        Assert.Equal(30, DB.GetInt("CurMissionProgress"));
        // The in-game notice for the completed mission shows after half a second.
        host.Wait(0.5f);
        Assert.Contains("UIInGameNotice/MissionBoard/MissionTitle text=\"水果收集\"", host.Screen());

        // A stage-star mission reads the saved stars; its jump needs the stage to be open.
        missions.StartNewMission();
        Assert.True(missions.StartNewMission());
        int stage;
        // With only stage 1 open there is nowhere to jump. Once stage 2 is open, the jump goes to
        // stage 2, the mission's stage.
        LocalUser.Current.StageAvailableCount = 1;
        Assert.Equal(MissionManager.MissionJumpTo.None, missions.GetCurMissionJumpTo(out stage));
        LocalUser.Current.StageAvailableCount = 2;
        Assert.Equal(MissionManager.MissionJumpTo.Stage, missions.GetCurMissionJumpTo(out stage));
        Assert.Equal(2, stage);
        // StageStars is zero-based, so index 1 is stage 2. Three stars saved there let
        // InvokeMission complete the mission without playing.
        LocalUser.Current.StageStars[1] = 3;
        Assert.True(missions.InvokeMission(MissionManager.MissionCase.FinishStageWithStar));

        // The last mission claimed ends the chain: UIMission shows the finished board.
        Assert.True(missions.StartNewMission());
        Assert.True(missions.StartNewMission());
        // Two more claims reach the end of the chain. The next call returns false and
        // MissionAvailable turns false.
        Assert.False(missions.StartNewMission());
        Assert.False(missions.MissionAvailable());
        string screen = Open("MissionBtn");
        Assert.Contains("UIMission/MissionTitle text=\"任务全部完成\"", screen);
        // The finished board shows no reward slots.
        Assert.DoesNotContain("RewardBoard", screen);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void AMissionWithOneRewardShowsOneSlotAndItsClaimAdvancesAndGivesTheButtonsBack()
    {
        StartToMap();
        // Mission 0 (pass stage 1) with its gold alone, and stage 1 passed.
        MissionManager.Instance.CurMission.Rewards.Items.RemoveAt(1);
        LocalUser.Current.FinishedStageCount = 1;
        string screen = Open("MissionBtn");
        Assert.Contains("ProgressLabel text=\"1/1\"", screen);
        Assert.Contains("Reward0/CountLabel text=\"x20\"", screen);
        // Only one reward slot is built for a single reward item.
        Assert.DoesNotContain("Reward1", screen);

        int coins = LocalUser.Current.Coins;
        host.Click("UIMission/OKBtn");
        host.Wait(2);
        Assert.Equal(coins + 20, LocalUser.Current.Coins);
        // The claim advances the current mission to ID 1.
        Assert.Equal(1, MissionManager.Instance.GetCurMissionID());
        Assert.Contains("UIMission/CancelBtn [button]", host.Screen());
        host.Click("UIMission/CancelBtn");
        Assert.DoesNotContain("[UIMission]", host.Screen());
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void AMissionChangedToStartsFromNoProgress()
    {
        StartToMap();
        MissionManager missions = MissionManager.Instance;
        LocalUser.Current.FinishedStageCount = 1;
        // Passing stage 1 completes mission 0 at once.
        Assert.True(missions.InvokeMission(MissionManager.MissionCase.FinishStage));
        // Mission 1 collects 30 red, mission 5 is one challenge.
        missions.ChangeMission(1);
        // Twenty red collected for mission 1 stay short of its target of 30.
        Assert.False(missions.InvokeMissionCumulative(MissionManager.MissionCase.CollectColors, 20, (int)TBlockColor.Red));
        Assert.Equal(20, missions.GetCurMissionProgress());
        // ChangeMission clears progress both in memory and in DB. A single cumulative Challenge
        // call with default values then completes mission 5.
        missions.ChangeMission(5);
        Assert.Equal(0, missions.GetCurMissionProgress());
        Assert.Equal(0, DB.GetInt("CurMissionProgress"));
        Assert.True(missions.InvokeMissionCumulative(MissionManager.MissionCase.Challenge));
    }

    [Fact]
    public void AnAchievementBecomesClaimableShowsItsBannerAndIsClaimedStepByStep()
    {
        StartToMap();
        // What GameEnd counts when five more steps are bought, then what a won stage refreshes.
        LocalUser.Current.GameStatistics.MaxUse5MoreStepInGame = 1;
        // RefreshArchivement sees the statistic reach the first target of 1 and raises the
        // UIGetArchivement banner, which closes itself within about three seconds.
        ArchivementManager.Instance.RefreshArchivement();
        host.Wait(0.5f);
        Assert.Contains("UIGetArchivement/ArchivementContent text=\"购买1次+5步\"", host.Screen());
        host.Wait(3);
        Assert.DoesNotContain("[UIGetArchivement]", host.Screen());

        Open("ArchivementBtn");
        // The badge on TabBtn2 reads 1, the one achievement that can now be claimed.
        Assert.Contains("UIArchivement/TabBtn2/Num text=\"1\"", host.Screen());
        host.Click("UIArchivement/TabBtn2");
        string screen = host.Screen();
        Assert.Contains("UIArchivement/List/Item/ProgressTxt text=\"1/1\"", screen);
        Assert.Contains("UIArchivement/List/Item/GetRewardBtn [button]", screen);
        int coins = LocalUser.Current.Coins;
        host.Click("UIArchivement/List/Item/GetRewardBtn");
        host.Wait(0.5f);
        // The first step pays 50 coins and moves the item on to its next target of 3, so it shows
        // 1/3.
        Assert.Equal(coins + 50, LocalUser.Current.Coins);
        screen = host.Screen();
        Assert.Contains("UIArchivement/List/Item/CollectInfo text=\"购买3次+5步\"", screen);
        Assert.Contains("UIArchivement/List/Item/ProgressTxt text=\"1/3\"", screen);
        // Claiming again before the next target pays nothing.
        GameRewards.RewardValue reward;
        // 4 is the achievement's id, the same number that appears in its DB key Archivement4.
        Assert.False(ArchivementManager.Instance.GetArchivementReward(4, out reward));

        // The last step claimed finishes the achievement; step and count come back after a restart.
        LocalUser.Current.GameStatistics.MaxUse5MoreStepInGame = 3;
        LocalUser.Current.GameStatistics.Save();
        ArchivementManager.Instance.RefreshArchivement();
        int rainbows = GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Rainbow);
        Assert.True(ArchivementManager.Instance.GetArchivementReward(4, out reward));
        Assert.Equal(PurchasedItem.ItemInGame_Rainbow, reward.ItemId);
        // The reward reports a rainbow, but the held rainbow count is unchanged right after
        // GetArchivementReward returns.
        Assert.Equal(rainbows, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Rainbow));
        // The saved entry is compared as a whole string; after the restart, the list rebuilds the
        // last target and the finished state from it.
        Assert.Equal("1,3,1", DB.GetString("Archivement4"));

        StartToMap(true);
        Open("ArchivementBtn");
        host.Click("UIArchivement/TabBtn2");
        screen = host.Screen();
        // Items shown after the restart are instantiated clones, which is why the path contains
        // Item(Clone).
        Assert.Contains("UIArchivement/List/Item(Clone)/CollectInfo text=\"购买3次+5步\"", screen);
        Assert.Contains("UIArchivement/List/Item(Clone)/State text=\"已完成\"", screen);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void TheDailyActivityCountsTodaysColourPaysItsStepsAndStartsOverOnANewDay()
    {
        StartToMap();
        ActivityManager activity = ActivityManager.Singleton;
        ActivityManager.ActivityDailyData today = activity.GetCurrentDailyActivity();
        // A colour other than today's is picked, to check that it adds nothing.
        TBlockColor other = today.color == TBlockColor.Red ? TBlockColor.Green : TBlockColor.Red;
        activity.AddDailyActivityProgress(other);
        // nums holds the targets of the reward steps. nums[0] adds of today's colour reach the
        // first target exactly.
        for (int i = 0; i < today.nums[0]; i++)
        {
            activity.AddDailyActivityProgress(today.color);
        }
        Assert.Equal(today.nums[0], DB.GetInt("DailyActivityProgress"));

        string screen = Open("ActivityBtn");
        Assert.Contains("UIActivity/ProgressTxt text=\"" + today.nums[0] + "/" + today.nums[0] + "\"", screen);
        Assert.Contains("UIActivity/OKBtn [button]", screen);
        int coins = LocalUser.Current.Coins;
        host.Click("UIActivity/OKBtn");
        host.Wait(1);
        // The first item of the first reward is paid in coins.
        Assert.Equal(coins + today.rewards[0].Items[0].Value, LocalUser.Current.Coins);
        screen = host.Screen();
        Assert.Contains("UIActivity/Item1/State sprite=Received", screen);
        // After the claim, Item1 is marked received and progress is shown against the second
        // target. OKBtn stays disabled until that target is reached.
        Assert.Contains("UIActivity/ProgressTxt text=\"" + today.nums[0] + "/" + today.nums[1] + "\"", screen);
        Assert.Contains("UIActivity/OKBtn [button disabled]", screen);
        Assert.Empty(EngineLoop.Exceptions);

        StartToMap(true);
        // On a restart the same day, both the reward step and the count are read back from DB.
        Assert.Equal(1, ActivityManager.Singleton.DailyActivityRewardProgress);
        Assert.Equal(today.nums[0], ActivityManager.Singleton.DailyActivityProgress);

        // Counts saved on another day are not today's.
        DB.SetInt("DailyActivityDay", DB.GetInt("DailyActivityDay") - 1);
        StartToMap(true);
        Assert.Equal(0, ActivityManager.Singleton.DailyActivityRewardProgress);
        Assert.Contains("UIActivity/ProgressTxt text=\"0/" + today.nums[0] + "\"", Open("ActivityBtn"));
        Assert.Empty(EngineLoop.Exceptions);
    }
}
