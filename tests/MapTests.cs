/*
 * Checks the map through saved progress. Most tests first run the host once so it writes its prefs
 * file, then overwrite chosen keys. They start the host again with commands that press Play, then
 * read the printed screens and the prefs. Each pref is a [type, value] pair, and SetPrefs also
 * deletes the key's _chk entry when it writes a value. The last tests call HeartManager and
 * DialogManager directly in this process.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The map as the player reaches it: the start command (the host, as its own process, since the game
/// starts once per process) driven by typed commands from the login window's Play button, with the
/// saved progress a test puts into the prefs file before the start. Rules below run in this process.
/// </summary>
public class MapTests : GameTest
{
    JObject Prefs
    {
        get { return JObject.Parse(File.ReadAllText(DataFile("playerprefs.json"))); }
    }

    /// <summary>
    /// Reads element 1 of the key's [type, value] pair as an int, or 0 when the key is absent.
    /// </summary>
    int Pref(string key)
    {
        JToken value = Prefs[key];
        return value == null ? 0 : (int)value[1];
    }

    // A player who has played before, with this saved progress, on the map straight from Play.
    string OnMap(string commands, params string[] prefs)
    {
        Prepare(prefs);
        return RunHost(PlayToMap + commands);
    }

    const string PlayToMap = "wait 3\nclick UILogin/Body/PlayBtn\nwait 3\n";

    // A first run, then the saved progress.
    void Prepare(string[] prefs)
    {
        // A run of only "wait 1" is enough for the host to write the prefs file that SetPrefs then
        // edits.
        RunHost("wait 1");
        SetPrefs(prefs);
    }

    void SetPrefs(params string[] prefs)
    {
        JObject saved = Prefs;
        foreach (string pref in prefs)
        {
            string[] kv = pref.Split('=');
            int number;
            // Only the text between the first and second = is kept. A value that parses as an int
            // is typed "int", anything else "string", so Coins=10 becomes ["int","10"].
            saved[kv[0]] = new JArray(int.TryParse(kv[1], out number) ? "int" : "string", kv[1]);
            saved.Remove(kv[0] + "_chk");
        }
        File.WriteAllText(DataFile("playerprefs.json"), saved.ToString());
    }

    /// <summary>
    /// Builds 60 comma-separated star counts: 3 for each of the first threeStarStages stages and 0
    /// for the rest. Stars(15) therefore totals 45 stars.
    /// </summary>
    static string Stars(int threeStarStages)
    {
        var stars = new string[60];
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i] = i < threeStarStages ? "3" : "0";
        }
        return string.Join(",", stars);
    }

    /// <summary>
    /// Returns the text from the last screen marker onward, which is the final printed screen.
    /// </summary>
    static string Last(string output)
    {
        return output.Substring(output.LastIndexOf("=== screen"));
    }

    [Fact]
    public void TheDailyRewardIsGivenWhenTakenPopsOnceADayAndGoesOnThroughTheCycle()
    {
        // With 10 finished stages and no reward yet taken, the daily reward pops up on the map.
        Prepare(new[] { "StageAvailableCount=10", "FinishedStageCount=10" });
        int coins = Pref("Coins");
        string output = RunHost(PlayToMap + "screen\nclick UIDailyRewards/OKBtn\nwait 1");
        Assert.Contains("UIDailyRewards/RewardLabel text=\"金币 x20\"", output);
        // Taking the reward adds 20 coins and records cycle day 1 along with the day it was taken.
        // A second start on the same day shows no pop-up.
        Assert.Equal(coins + 20, Pref("Coins"));
        Assert.Equal(1, Pref("DailyRewardedDay"));
        int today = Pref("DailyGetRewardDay");
        Assert.DoesNotContain("[UIDailyRewards]", RunHost(PlayToMap + "screen"));
        // Taken yesterday: today is the cycle's next day.
        SetPrefs("DailyGetRewardDay=" + (today - 1));
        // Moving the taken day back by one makes today the next day of the cycle, which gives 30
        // coins.
        Assert.Contains("UIDailyRewards/RewardLabel text=\"金币 x30\"", RunHost(PlayToMap + "screen"));
    }

    [Fact]
    public void NewPlayerGoesThroughTheComicToTheMapAndOpensStageOne()
    {
        // A new player skips the comic and lands on the map with only stage 1 open and the
        // tutorial hand showing. The hand opens stage 1, and Play enters it.
        string output = RunHost("wait 3\nclick UILogin/Body/PlayBtn\nwait 1\nclick UIComic/BtSkip\nwait 8\nscreen\n"
            + "click UIFTUENew/Hand\nwait 1\nscreen\nclick UIStageInfo/PlayBtn\nwait 1");
        string map = output.Substring(output.IndexOf("=== screen"));
        Assert.Contains("UIMap/Stages/Stage1 sprite=StageOpen [button]", map);
        Assert.Contains("UIMap/Stages/Stage2 sprite=StageLocked [button disabled]", map);
        Assert.Contains("UIMap/Stages/Stage1/MyHead sprite=Head1", map);
        Assert.DoesNotContain("UIMap/Stages/Stage16", map);
        foreach (string button in new[] { "StoreBtn", "ChallengeBtn", "MyInfoBtn", "SocialBtn", "MissionBtn", "PetBtn", "SettingBtn", "ArchivementBtn", "ActivityBtn" })
        {
            Assert.Contains("UIHud/MainMenu/" + button + " [button]", map);
        }
        Assert.Contains("UIHud/Items/Heart/Num text=\"5/5\"", map);
        // The first stage's tutorial points at it; its hand opens the stage.
        Assert.Contains("UIFTUENew/Hand", map);
        string info = Last(output);
        Assert.Contains("UIStageInfo/StageLabel text=\"1\"", info);
        Assert.Contains("UIStageInfo/PlayBtn [button]", info);
        // Exceptions are checked only in the output before the last screen.
        Assert.DoesNotContain("Exception:", output.Substring(0, output.LastIndexOf("=== screen")));
        // Entering the stage used a heart and ended the tutorial for good.
        Assert.Equal(4, Pref("HeartCount"));
        Assert.Equal(1, Pref("FtueFinishedStage0"));
    }

    [Fact]
    public void AWonStageMovesTheHeadOnAndGivesTheItemUnlockedThere()
    {
        // NeedMoveHeadToNextStage=1 with 5 finished stages moves the head from stage 5 to stage 6.
        // That opens stage 6 and shows the item unlocked there.
        string output = OnMap("screen\nclick UIUnlockItem/OKBtn\nwait 1\nscreen",
            "StageAvailableCount=5", "FinishedStageCount=5", "NeedMoveHeadToNextStage=1");
        string map = output.Substring(output.IndexOf("=== screen"));
        Assert.Contains("UIMap/Stages/Stage6 sprite=StageOpen [button]", map);
        Assert.Contains("UIMap/Stages/Stage6/MyHead", map);
        Assert.Contains("UIUnlockItem/UnlockitemImg sprite=ItemPreGame_PlusStep", map);
        Assert.Contains("UIUnlockItem/UnlockitemCount text=\"x 1\"", map);
        Assert.Contains("UIUnlockItem/MessageLabel text=\"解锁了新道具：加步数！\"", map);
        // Closing grants the item and opens the newest stage.
        string info = Last(output);
        Assert.Contains("UIStageInfo/StageLabel text=\"6\"", info);
        Assert.Contains("UIStageInfo/Item1/ItemSprite1/Num text=\"1\"", info);
        Assert.DoesNotContain("Exception:", output);
        Assert.Equal(6, Pref("StageAvailableCount"));
        Assert.Equal(0, Pref("NeedMoveHeadToNextStage"));

        // A win saved with the next stage already open (as the game saves it) opens no further stage.
        SetPrefs("StageAvailableCount=7", "FinishedStageCount=6", "NeedMoveHeadToNextStage=1");
        // Stage 7 is already open here, so the move leaves StageAvailableCount at 7 rather than
        // raising it to 8.
        output = RunHost(PlayToMap + "screen");
        Assert.Contains("UIMap/Stages/Stage7/MyHead", output);
        Assert.Contains("UIUnlockItem/UnlockitemImg sprite=ItemInGame_Exchange", output);
        Assert.Equal(7, Pref("StageAvailableCount"));
        Assert.Equal(0, Pref("NeedMoveHeadToNextStage"));
    }

    [Fact]
    public void TheHeadWaitsAtALockedBlockerThatCoinsOpen()
    {
        // At 15 finished stages the next stage lies behind a blocker that asks for 30 stars. With
        // 0 stars and 10 coins the head stays on stage 15, and stage 16 cannot be clicked.
        string output = OnMap("click UIDailyRewards/CloseBtn\nscreen\nclick UIMap/Blocker\nwait 1\nscreen\n"
            + "click UIBlocker/CloseBtn\nclick UIMap/Stages/Stage16\nscreen",
            "StageAvailableCount=15", "FinishedStageCount=15", "NeedMoveHeadToNextStage=1", "Coins=10");
        string map = output.Substring(output.IndexOf("=== screen"));
        Assert.Contains("UIMap/Stages/Stage15/MyHead", map);
        Assert.Contains("UIMap/Blocker sprite=Blocker [button]", map);
        Assert.Contains("UIMap/Blocker/StarLabel text=\"0/30\"", map);
        Assert.DoesNotContain("UIMap/NextPortal", map);
        Assert.Contains("UIBlocker/Facebook/StarCountLabel text=\"0/30\"", output);
        Assert.Contains("UIBlocker/Facebook/CollectLeftLabel text=\"还需要30颗星星\"", output);
        // The coin price is 60, which is why 500 coins later become 500 - 60 = 440.
        Assert.Contains("UIBlocker/Facebook/UnLockForBuy/GoldCost text=\"60\"", output);
        // A stage of the next area is not on the map yet.
        Assert.Contains("no active object at UIMap/Stages/Stage16", output);
        Assert.DoesNotContain("Exception:", output);
        // The next stage is open but waits behind the blocker, with the head.
        Assert.Equal(16, Pref("StageAvailableCount"));
        // The move still opens stage 16 but keeps NeedMoveHeadToNextStage set, so the head moves
        // on once the blocker opens.
        Assert.Equal(1, Pref("NeedMoveHeadToNextStage"));
        Assert.Equal(0, Pref("BlockerUnlocked0"));

        // Coins: too few send the player to the store; enough open the blocker, and the next start
        // tells of the new area once.
        output = RunHost(PlayToMap + "click UIDailyRewards/CloseBtn\nclick UIMap/Blocker\nwait 1\nclick UIBlocker/Facebook/UnLockForBuy/BuyBtn\nwait 1\nscreen");
        // With only 10 coins, the buy button opens the store and the blocker stays locked.
        Assert.Contains("[UIStore]", Last(output));
        Assert.Equal(0, Pref("BlockerUnlocked0"));
        SetPrefs("Coins=500");
        output = RunHost(PlayToMap + "click UIDailyRewards/CloseBtn\nclick UIMap/Blocker\nwait 1\nclick UIBlocker/Facebook/UnLockForBuy/BuyBtn\nwait 2\n"
            + "click UIStory/Dialog\nwait 3\nscreen");
        Assert.Contains("UIMap/Stages/Stage16/MyHead", Last(output));
        Assert.Equal(440, Pref("Coins"));
        Assert.Equal(1, Pref("BlockerUnlocked0"));
        // Buying sets NeedPlayArearTip, so the next start plays the area tip story once and then
        // clears it to 0.
        Assert.Equal(1, Pref("NeedPlayArearTip"));
        output = RunHost(PlayToMap + "screen\nclick UIStory/Dialog\nwait 1\nscreen");
        // Index 1 is the first screen after the split, showing the tip before it is tapped away.
        Assert.Contains("UIStory/Dialog/DialogContent text=\"这里的水果更多了，注意剩下的步数！\"", output.Split(new[] { "=== screen" }, StringSplitOptions.None)[1]);
        Assert.DoesNotContain("[UIStory]", Last(output));
        Assert.Equal(0, Pref("NeedPlayArearTip"));
        Assert.DoesNotContain("Exception:", output);
    }

    [Fact]
    public void EnoughStarsOpenTheBlockerAndTheHeadGoesOnIntoTheNextArea()
    {
        // Stars(15) gives 45 stars, more than the 30 the blocker asks for, so the blocker opens by
        // stars with no coins spent.
        string output = OnMap("click UIDailyRewards/CloseBtn\nclick UIMap/Blocker\nwait 1\nscreen\nclick UIBlockComplete/ConfirmBtn\nwait 2\nscreen\n"
            + "click UIStory/Dialog\nwait 3\nscreen",
            "StageAvailableCount=16", "FinishedStageCount=15", "NeedMoveHeadToNextStage=1", "StageStars=" + Stars(15));
        string[] screens = output.Split(new[] { "=== screen" }, StringSplitOptions.None);
        Assert.Contains("UIBlockComplete/StarCount text=\"[88ff88]45[-]/30\"", screens[1]);
        // The blocker's story, then the blocker opens and the head goes on into the next area.
        Assert.Contains("UIStory/Dialog/DialogContent text=\"大门打开了，新的果园在等着你！\"", screens[2]);
        Assert.Contains("UIMap/Blocker ", screens[2]);
        Assert.DoesNotContain("[UIStory]", screens[3]);
        Assert.Contains("UIMap/Stages/Stage16 sprite=StageOpen [button]", screens[3]);
        Assert.Contains("UIMap/Stages/Stage16/MyHead", screens[3]);
        Assert.Contains("UIUnlockItem/UnlockitemImg sprite=ItemInGame_TimeStoper", screens[3]);
        Assert.DoesNotContain("Exception:", output);
        Assert.Equal(1, Pref("BlockerUnlocked0"));
        Assert.Equal(0, Pref("NeedMoveHeadToNextStage"));

        // After a restart the portals and the area selector lead between the areas.
        output = RunHost(PlayToMap + "click UIDailyRewards/CloseBtn\nscreen\nclick UIMap/PrevPortal\nscreen\n"
            + "click UIMap/AreaBtn\nwait 1\nscreen");
        // After a restart the head starts on stage 16. PrevPortal shows area one with its
        // NextPortal and no blocker, and AreaBtn lists the area with 45 of 45 stars.
        screens = output.Split(new[] { "=== screen" }, StringSplitOptions.None);
        Assert.Contains("UIMap/Stages/Stage16/MyHead", screens[1]);
        Assert.Contains("UIMap/Stages/Stage1 sprite=StageOpen", screens[2]);
        Assert.Contains("UIMap/NextPortal [button]", screens[2]);
        Assert.DoesNotContain("UIMap/Blocker ", screens[2]);
        Assert.Contains("UIBlockerSelector/BlockerList/MapItem/StarNum text=\"45/45\"", screens[3]);
        Assert.Contains("UIBlockerSelector/BlockerList/MapItem/Lock sprite=Lock", screens[3]);
        Assert.DoesNotContain("Exception:", output);
    }

    [Fact]
    public void FriendsStandOnTheirStagesAndRankWithThePlayerInTheStageInfo()
    {
        // Substring(6) drops the first three "0," entries, so "0,0,900," keeps the list at 60
        // scores with 900 on stage 3.
        Prepare(new[] { "StageAvailableCount=4", "FinishedStageCount=3", "StageScores=0,0,900," + Stars(0).Substring(6) });
        string serverFile = DataFile("cloudserver.json");
        JObject server = JObject.Parse(File.ReadAllText(serverFile));
        // The first user in the server file is the player. A GameFriends@ bucket keyed by that id
        // adds Bob, finished at stage 3 with a score of 1500 there.
        string userId = ((JProperty)server["Users"].First).Name;
        server["Buckets"]["GameFriends@" + userId] = JObject.Parse(
            "{'f1':{'FriendUserId':'bob','DisplayName':'Bob','HeadUrl':'2','FinishedStage':3,'Scores':'0,0,1500," + Stars(0).Substring(6) + "'}}");
        File.WriteAllText(serverFile, server.ToString());

        string output = RunHost(PlayToMap + "screen\nclick UIMap/Stages/Stage3\nwait 1\nscreen");
        Assert.Contains("UIMap/Stages/Stage3/FriendHead sprite=Head2", output);
        Assert.Contains("UIMap/Stages/Stage3/FriendHead/Name text=\"Bob\"", output);
        string info = Last(output);
        int bob = info.IndexOf("RankItem1/PlayerName text=\"Bob\"");
        int me = info.IndexOf("RankItem1/PlayerName text=\"User\"");
        // Bob's 1500 must rank above the player's 900, which shows as his row appearing first in
        // the stage info.
        Assert.True(bob > 0 && me > bob, info);
        Assert.Contains("RankItem1/Score text=\"1500\"", info);
        Assert.Contains("RankItem1/Score text=\"900\"", info);
        Assert.DoesNotContain("Exception:", output);
    }

    [Fact]
    public void AWorldRankArrivingAfterTheFriendTabShowsLeavesTheFriendRows()
    {
        // Runs in process: progress is set before login, and Carol is a copy of the player's own
        // server record with a higher stage 3 score.
        Assert.True(StartToLogin(() =>
        {
            DB.SetInt("FinishedStageCount", 3);
            DB.SetInt("StageAvailableCount", 4);
        }));
        // Carol, not a friend, ranks on stage 3 in the world list only.
        JObject server = JObject.Parse(File.ReadAllText(DataFile("cloudserver.json")));
        JObject carol = (JObject)((JProperty)server["Users"].First).Value.DeepClone();
        carol["Fields"]["DisplayName"] = "Carol";
        carol["Fields"]["Scores"] = "0,0,2000," + Stars(0).Substring(6);
        server["Users"]["carol"] = carol;
        File.WriteAllText(DataFile("cloudserver.json"), server.ToString());
        host.Click("UILogin/Body/PlayBtn");
        host.Wait(3);
        host.Click("UIMap/Stages/Stage3");
        host.Wait(1);

        // The world tab, then the friend tab before the world rank arrives.
        HostSession.FindActive("UIStageRankBottom/TabBtn2").SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        // Both tab clicks are sent at once, so the friend tab is chosen before the world rank
        // loads. The late world rank must not replace the friend rows, and the world tab then
        // shows Carol first.
        HostSession.FindActive("UIStageRankBottom/TabBtn1").SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        host.Wait(1);
        string screen = host.Screen();
        Assert.Contains("RankItem1/PlayerName text=\"User\"", screen);
        Assert.DoesNotContain("Carol", screen);
        host.Click("UIStageRankBottom/TabBtn2");
        Assert.Contains("RankItem1/PlayerName text=\"Carol\"", host.Screen());
    }

    [Fact]
    public void WithoutHeartsAStageOffersMoreAndFullHeartsSayFull()
    {
        // The last heart time was 100 s ago and no hearts are left, so stage 3 offers more hearts
        // instead of its info. The next heart is 1800 - 100 = 1700 s away, which shows as
        // 00:28:xx.
        string output = OnMap("click UIMap/Stages/Stage3\nwait 1\nscreen\nclick UINoMoreHearts/CloseBtn\n",
            "StageAvailableCount=3", "FinishedStageCount=2", "HeartCount=0", "HeartTime=" + DateTime.UtcNow.AddSeconds(-100).Ticks);
        string hearts = Last(output);
        Assert.Contains("[UINoMoreHearts]", hearts);
        Assert.DoesNotContain("[UIStageInfo]", hearts);
        Assert.Contains("UINoMoreHearts/CountLabel text=\"00:28:", hearts);
        Assert.Contains("UIHud/Items/Heart/Num text=\"0/5\"", hearts);
        Assert.DoesNotContain("Exception:", output);

        // With full hearts, the heart button opens UIHeartFull, and Back closes it.
        output = OnMap("click UIHud/Items/Heart\nwait 1\nscreen\nclick UIHeartFull/BackBtn\nscreen", "HeartCount=5");
        Assert.Contains("[UIHeartFull]", output);
        Assert.DoesNotContain("[UIHeartFull]", Last(output));
    }

    [Fact]
    public void TheHudsItemsAndMainMenuOpenTheirWindows()
    {
        string output = OnMap("click UIHud/Items/Gold\nwait 1\nscreen\nclick UIHud/MainMenu/MyInfoBtn\nwait 1\nscreen\n"
            + "click UIHud/MainMenu/PetBtn\nwait 1\nscreen", "StageAvailableCount=3", "FinishedStageCount=2", "Coins=77");
        string[] screens = output.Split(new[] { "=== screen" }, StringSplitOptions.None);
        Assert.Contains("UIHud/Items/Gold/Num text=\"77\"", screens[1]);
        Assert.Contains("[UIStore]", screens[1]);
        Assert.Contains("[UIUserInfo]", screens[2]);
        // Pets open at 20 finished stages.
        Assert.Contains("UIMessageBox/TitleLabel text=\"提示\"", screens[3]);
        Assert.DoesNotContain("[UIPetList]", screens[3]);
        Assert.DoesNotContain("Exception:", output);
    }

    [Fact]
    public void HeartsComeBackOnePerIntervalUpToTheMaximum()
    {
        DB.SetInt("HeartCount", 1);
        // Hearts return one per 1800 s. Starting from 1 heart, two intervals plus 10 s ago gives
        // 3. AddHeart can go past 5, reaching 12.
        DB.SetString("HeartTime", DateTime.UtcNow.AddSeconds(-1800 * 2 - 10).Ticks.ToString());
        HeartManager.ReadHeart();
        Assert.Equal(3, HeartManager.HeartCount);
        HeartManager.UseHeart();
        Assert.Equal(2, HeartManager.HeartCount);
        HeartManager.AddHeart(10);
        Assert.Equal(12, HeartManager.HeartCount);
        // From full, using a heart restarts the clock: nothing comes back at once.
        DB.SetInt("HeartCount", 5);
        // HeartTime still holds the old stamp from above. From full, that stamp must not count
        // toward a refill.
        HeartManager.ReadHeart();
        HeartManager.UseHeart();
        Assert.Equal(4, HeartManager.HeartCount);
    }

    [Fact]
    public void DialogBubblesFollowTheirRowsAndSayThePetsLine()
    {
        var window = new GameObject("W");
        var bubbles = new System.Collections.Generic.List<Transform>();
        for (int i = 0; i < 3; i++)
        {
            GameObject bubble = Child(window, "DialogItem");
            Child(bubble, "Content").AddComponent<UILabel>();
            bubbles.Add(bubble.transform);
        }
        var dialog = new DialogManager("ChallengeDialog");
        // The same three bubbles serve as both lists. ShowDialog(5) with the rabbit's pet id makes
        // bubble 0 show that pet's PetDialog line.
        dialog.SetDialogTrans(bubbles, bubbles, null);
        dialog.SetPetId(PetEnum.Pet_Rabbit);
        dialog.ShowDialog(5);
        // Rows step down 65 each from 145, so bubble 2 lands at x -115 and y 145 - 2 * 65 = 15.
        dialog.UpdateDialogPos(-115, 65, 160, -15);
        Assert.Equal(new Vector3(-115, 145 - 2 * 65, 0), bubbles[2].localPosition);
        Assert.Equal(Localization.Get("PetDialog" + (int)PetEnum.Pet_Rabbit), bubbles[0].Find("Content").GetComponent<UILabel>().text);
        Assert.Equal(DialogManager.DialogManagerState.Showing, dialog.GetState());
    }
}
