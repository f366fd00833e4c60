/*
 * Drives challenge mode end to end in one process. StartToMap clears the game's singletons, writes
 * playerprefs.json and cloudserver.json into the test's data folder, builds the scene and clicks
 * through the login and the comic to the map. The tests then click paths through HostSession, read
 * host.Screen() text, and read the server file back through Server and MyRecord. PlayUntilEnd,
 * Moves and Lines find and play swaps that make a line of three. The class carries a Collection
 * attribute, so GameTest.Dispose skips NewProcess, and DropApplication is what resets the game
 * between tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Challenge mode: the game is started as the host starts it, from a data folder whose cloud server
/// file holds two rooms and other players' results, and driven to the map, the challenge list and a
/// challenge run by clicks.
/// </summary>
[Collection("Started game")]
public class ChallengeTests : GameTest, IDisposable
{
    /// <summary>
    /// This field hides GameTest's host of the same name, so base helpers such as RunUntil and
    /// StartToLogin read the other field. StartToMap therefore runs its own frame loop on this one.
    /// </summary>
    HostSession host;

    /// <summary>
    /// Year, month and day joined by underscores, in local time. It is the form Player writes into
    /// ChallengeDay and the form compared with record["ChallengeDay"].
    /// </summary>
    static string Today
    {
        get { return DateTime.Now.ToString("yyyy_MM_dd"); }
    }

    /// <summary>
    /// Players stamped with this day are left out of today's room list, as Old is, and give the
    /// reward test a finished day to claim.
    /// </summary>
    static string Yesterday
    {
        get { return DateTime.Now.AddDays(-1).ToString("yyyy_MM_dd"); }
    }

    /// <summary>
    /// DropApplication runs first and clears the singletons. GameTest.Dispose (the public method,
    /// not this one) then restores stderr, resets the engine and deletes the data folder.
    /// </summary>
    void IDisposable.Dispose()
    {
        DropApplication();
        Dispose();
    }

    // A new process holds none of the last game's singletons (as StoreTests does).
    static void DropApplication()
    {
        // The queue is static but is not of its own class's type, so the loop below never reaches
        // it. Windows a previous test queued would otherwise pop on this test's map, and one test
        // dequeues from it.
        GlobalVars.InMapNeedPopWindowQueue.Clear();
        // Scans every type of the game's assembly and resets only the singleton-shaped statics.
        foreach (var t in typeof(Match3Application).Assembly.GetTypes())
        {
            foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Only a class's static field of that same class is cleared. Readonly, const, and
                // fields whose names contain "<" are skipped.
                if (t.IsClass && f.FieldType == t && !f.IsInitOnly && !f.IsLiteral && !f.Name.Contains("<"))
                {
                    f.SetValue(null, null);
                }
            }
            // Instance is tried before Singleton, so a type with both has only Instance reset. The
            // property must return its own type and have a setter, which may be private, and it is
            // invoked with null.
            var p = t.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public) ?? t.GetProperty("Singleton", BindingFlags.Static | BindingFlags.Public);
            if (p != null && p.PropertyType == t && p.GetSetMethod(true) != null)
            {
                p.GetSetMethod(true).Invoke(null, new object[] { null });
            }
        }
    }

    /// <summary>
    /// Builds one member of the Users object, keyed by name. ChallengeScore packs the level above
    /// the score as level * 10000000 + score: Ann at level 2 with 4000 gives 20004000, which ranks
    /// above Bob's 10000500, while the list shows 4000.
    /// </summary>
    static string Player(string name, int room, string day, int level, int score)
    {
        return "\"" + name + "\":{\"Account\":\"acc" + name + "\",\"Password\":\"x\",\"Token\":\"t" + name + "\",\"Fields\":{\"DisplayName\":\"" + name
            + "\",\"HeadUrl\":\"2\",\"ChallengeRoomId\":" + room + ",\"ChallengeDay\":\"" + day + "\",\"ChallengeLevel\":" + level + ",\"ChallengeScore\":" + (level * 10000000 + score) + "}}";
    }

    /// <summary>
    /// Starts the game on a server with rooms 1 and 2 and the players given, the challenge open, a
    /// name chosen and the saved prefs given, and goes from the login window to the map.
    /// </summary>
    void StartToMap(string prefs, params string[] players)
    {
        // Clears the singletons again before anything is built, in case a test earlier in the
        // collection left some.
        DropApplication();
        Directory.CreateDirectory(DataDir);
        // prefs is spliced in ahead of the fixed keys, so it must be empty or end with a comma.
        // Each value is a [type, value] pair. The fixed keys open the challenge and name the
        // player Tom.
        File.WriteAllText(Path.Combine(DataDir, "playerprefs.json"), "{" + prefs + "\"HasOpenChallenge\":[\"int\",\"1\"],\"DisplayName\":[\"string\",\"Tom\"]}");
        // Both rooms have State 1 and the same Area1. Bodies is left empty.
        File.WriteAllText(Path.Combine(DataDir, "cloudserver.json"), "{\"Users\":{" + string.Join(",", players) + "},\"Buckets\":{\"ChallengeRooms\":{"
            + "\"r1\":{\"RoomId\":1,\"RoomName\":\"Room 1\",\"Area1\":\"北京\",\"State\":1},\"r2\":{\"RoomId\":2,\"RoomName\":\"Room 2\",\"Area1\":\"北京\",\"State\":1}}},\"Bodies\":{}}");
        // The reset comes after the files are written, because a reset reads the prefs back from
        // the file, as GameTest.Restart relies on.
        EngineLoop.Reset();
        Program.BuildScene();
        host = new HostSession(TextWriter.Null);
        // Runs at most 900 one-frame steps until the application has loaded and the login window
        // is visible. Unlike StartToLogin, the outcome is not checked: a login that never shows
        // uses all 900 frames and the clicks below follow anyway.
        for (int i = 0; i < 30 * 30 && !(Match3Application.Singleton != null && Match3Application.Singleton.LoadingFinished
            && UIWindowManager.Singleton.IsVisible<UILogin>()); i++)
        {
            host.RunFrames(1);
        }
        host.Wait(1);
        // The clicks here are not asserted, unlike PetTests.Click. The 9-second wait lets the map
        // come up.
        host.Click("UILogin/Body/PlayBtn");
        host.Wait(1);
        host.Click("UIComic/BtSkip");
        host.Wait(9);
    }

    static JObject Server()
    {
        // Reads the file each time, so it sees what the game last saved.
        return JObject.Parse(File.ReadAllText(CloudServer.FilePath));
    }

    static JToken MyRecord()
    {
        // The player's own record is keyed by the id the game's login gave them, not by a name as
        // Player keys the others. A missing id makes the indexer chain fail.
        return Server()["Users"][CloudLoginManager.Instance.CurrentUser.UserId]["Fields"];
    }

    /// <summary>Plays line-making swaps until the game stops taking moves.</summary>
    void PlayUntilEnd()
    {
        // At most 99 moves, stopping once the stage takes no more. First() throws when no
        // line-making swap exists. The 2-second wait lets the board settle before the next search.
        for (int i = 0; i < 99 && GameLogic.Singleton.IsMoveAble(); i++)
        {
            var move = Moves().First();
            host.Click("GameArea/Board/Cell" + move.Item1.x + "_" + move.Item1.y);
            host.Click("GameArea/Board/Cell" + move.Item2.x + "_" + move.Item2.y);
            host.Wait(2);
        }
    }

    static System.Collections.Generic.IEnumerable<Tuple<Position, Position>> Moves()
    {
        // Rows are scanned from y 0 and columns from x 0. Each cell tries its right neighbour
        // before the one below, so First() gets the lowest such pair and the lazy iterator stops
        // there.
        for (int y = 0; y < GameLogic.BoardHeight; y++)
        {
            for (int x = 0; x < GameLogic.BoardWidth; x++)
            {
                foreach (var b in new[] { new Position(x + 1, y), new Position(x, y + 1) })
                {
                    if (b.x < GameLogic.BoardWidth && b.y < GameLogic.BoardHeight && Lines(new Position(x, y), b))
                    {
                        yield return Tuple.Create(new Position(x, y), b);
                    }
                }
            }
        }
    }

    static bool Lines(Position a, Position b)
    {
        // Reads a cell's colour as if a and b had already been swapped.
        Func<Position, TBlockColor> at = p => GameLogic.Singleton.GetBlock(p.Equals(a) ? b : p.Equals(b) ? a : p).color;
        // For each of the two moved cells, counts the same-coloured run through it in each
        // direction, itself included. Example: colours R R G R at x 0..3 with (2,y) and (3,y)
        // swapped: (2,y) reads R, the left walk adds x1 and x0, h = 3, so the result is true.
        foreach (var p in new[] { a, b })
        {
            var c = at(p);
            int h = 1, v = 1;
            for (int x = p.x - 1; x >= 0 && at(new Position(x, p.y)) == c; x--) h++;
            for (int x = p.x + 1; x < GameLogic.BoardWidth && at(new Position(x, p.y)) == c; x++) h++;
            for (int y = p.y - 1; y >= 0 && at(new Position(p.x, y)) == c; y--) v++;
            for (int y = p.y + 1; y < GameLogic.BoardHeight && at(new Position(p.x, y)) == c; y++) v++;
            if (h >= 3 || v >= 3)
            {
                return true;
            }
        }
        return false;
    }

    [Fact]
    public void TheListFromTheHudJoinsARoomAndRanksItsPlayersByTheirStoredResults()
    {
        // In room 1 only Bob and Ann played today: Old is from yesterday and Cat is in room 2.
        // That gives the count of 2, with Ann first on her packed score.
        StartToMap("", Player("Bob", 1, Today, 1, 500), Player("Ann", 1, Today, 2, 4000), Player("Old", 1, Yesterday, 5, 9000), Player("Cat", 2, Today, 3, 100));
        host.Click("UIHud/MainMenu/ChallengeBtn");
        host.Wait(3);
        string screen = host.Screen();
        Assert.Contains("UIChallengeList/SectionLabel text=\"Room 1\"", screen);
        Assert.Contains("UIChallengeList/UserCountText text=\"2名玩家\"", screen);
        Assert.Contains("UIChallengeList/ClipPanel/RankItem1/Name text=\"Ann\"", screen);
        Assert.Contains("UIChallengeList/ClipPanel/RankItem1/Score text=\"4000\"", screen);
        Assert.Contains("UIChallengeList/ClipPanel/RankItem2/Name text=\"Bob\"", screen);
        Assert.DoesNotContain("Old", screen);
        // One chance comes from the day's first login. Opening the list put the player in room 1
        // on the server.
        Assert.Contains("UIChallengeList/ChanceTxt text=\"1\"", screen);
        Assert.Equal(1, (int)MyRecord()["ChallengeRoomId"]);

        // The rules list the reward of each bracket.
        host.Click("UIChallengeList/RewardBtn");
        host.Wait(1);
        // Item 1's 300 gold matches the first bracket checked in the last test.
        Assert.Contains("UIChallengeRuleAndReward/item1/GoldTxt text=\"300\"", host.Screen());
        // Brackets past the room's two players too.
        Assert.Contains("GoldTxt text=\"10\"", host.Screen());
        Assert.DoesNotContain("GoldTxt text=\"0\"", host.Screen());
        host.Click("UIChallengeRuleAndReward/CancelBtn");
        host.Wait(1);

        // Another room: the player moves there on the server and sees its rank.
        host.Click("UIChallengeList/RoomBtn");
        host.Wait(1);
        // The row is picked by its Name label "Room 2", and First throws if there is none. Its
        // JoinBtn gets OnClick through SendMessage, as a click would.
        var joinRoom2 = UIWindowManager.Singleton.GetUIWindow<UIChallengeRoomList>().mUIObject.GetComponentsInChildren<UIButton>(false)
            .Where(b => b.name == "JoinBtn").Select(b => b.transform.parent).First(r => r.FindComponent<UILabel>("Name").text == "Room 2");
        joinRoom2.FindComponent<Transform>("JoinBtn").gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        host.Wait(4);
        screen = host.Screen();
        Assert.Equal(2, (int)MyRecord()["ChallengeRoomId"]);
        // Joining closes the room list and shows room 2, where only Cat played today.
        Assert.DoesNotContain("[UIChallengeRoomList]", screen);
        Assert.Contains("UIChallengeList/UserCountText text=\"1名玩家\"", screen);
        Assert.Contains("UIChallengeList/ClipPanel/RankItem1/Name text=\"Cat\"", screen);

        // No week rank yet: a notice instead of the list.
        host.Click("UIChallengeList/WeekRankBtn");
        host.Wait(2);
        screen = host.Screen();
        Assert.DoesNotContain("[UIWeekRankList]", screen);
        // With no week rank the message box appears, and the week list does not open.
        Assert.Contains("本周排行还没有开始。", screen);
        host.Click("UIMessageBox/OKBtn");
        host.Click("UIChallengeList/CancelBtn");
        host.Wait(3);
        Assert.DoesNotContain("[UIChallengeList]", host.Screen());
        Assert.Equal(TAppFlow.Map, GlobalVars.CurAppFlow);
        // Any exception the engine loop caught during the frames fails the test.
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void TheRoomButtonWaitsForTheRoomToBeJoined()
    {
        StartToMap("", Player("Bob", 1, Today, 1, 500));
        // The list as the HUD's button opens it, its room button tapped before the join answers.
        LoginState.Instance.PopChallengeListUI();
        // The room button gets its click right after the list pops, before any frame runs the
        // join. The next assertion shows that this tap opens nothing, while a tap after the join
        // opens the room list.
        HostSession.FindActive("UIChallengeList/RoomBtn").SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        host.Wait(3);
        Assert.DoesNotContain("[UIChallengeRoomList]", host.Screen());
        host.Click("UIChallengeList/RoomBtn");
        host.Wait(1);
        Assert.Contains("UIChallengeRoomList/RoomItem1/Name text=\"Room 1\"", host.Screen());
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void TheRunOfHeadsEndsAFallOnceAndCountsDownToTheRivalsStillAhead()
    {
        StartToMap("");
        // As UIChallengeStage runs it after a lost stage: the player falls, and the fall ends.
        UIPassOthers run = UIWindowManager.Singleton.GetUIWindow<UIPassOthers>();
        run.ShowWindow();
        run.SetMyPos(3, 3);
        run.ChangeRunState(RunState.FailedRunning);
        host.Wait(4.5f);
        // Then after a won stage: from 5th to 1st, passing two, one of them far ahead yet.
        run.HideWindow(true);
        run.ShowWindow();
        run.SetMyPos(5, 1);
        run.AddCompetitor("Bob");
        // Ann's head is moved 3000 units out, so the count stops at No.2 rather than No.1.
        run.AddCompetitor("Ann").transform.parent.LocalPositionX(3000);
        run.ChangeRunState(RunState.Passing);
        host.Wait(7);
        Assert.Contains("UIPassOthers/Cinima/Dog/NoLabel text=\"No.2\"", host.Screen());
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void TheDaysFirstLoginGivesAChanceAndItsNoticeOpensTheList()
    {
        StartToMap("");
        // The day's first login gave one challenge chance.
        Assert.Equal(1, GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Challenge));
        // As the map pops the windows queued for it.
        if (!UIWindowManager.Singleton.IsVisible<UIChallengeNotice>())
        {
            // The notice may already be up. Otherwise the first queued window is popped as the map
            // would pop it; Dequeue throws on an empty queue.
            LoginState.Instance.PopUpWindow(GlobalVars.InMapNeedPopWindowQueue.Dequeue());
        }
        Assert.Contains("[UIChallengeNotice]", host.Screen());
        host.Click("UIChallengeNotice/OKBtn");
        host.Wait(3);
        string screen = host.Screen();
        Assert.DoesNotContain("[UIChallengeNotice]", screen);
        Assert.Contains("UIChallengeList/SectionLabel text=\"Room 1\"", screen);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void ARunPassesOthersInTheHeadAndItsResultIsRankedInTheRoom()
    {
        // The bear at level 2 is in the first challenge slot.
        StartToMap("\"PetLevels\":[\"string\",\"1:2\"],\"PetsUsedInChallenge\":[\"string\",\"1,0,0\"],", Player("Bob", 1, Today, 1, 500), Player("Ann", 1, Today, 2, 4000));
        host.Click("UIHud/MainMenu/ChallengeBtn");
        host.Wait(3);
        Assert.Contains("UIChallengeList/Pets/PetTrans1/PetIcon sprite=User1", host.Screen());
        Assert.Contains("UIChallengeList/Pets/PetTrans1/PetLevel text=\"2\"", host.Screen());
        host.Click("UIChallengeList/ChallengeBtn");
        host.Wait(8);
        string screen = host.Screen();
        Assert.Equal(TAppFlow.GameMode_Challenge, GlobalVars.CurAppFlow);
        // In challenge mode the challenge head takes the place of the usual game head.
        Assert.DoesNotContain("[UIGameHead]", screen);
        // Bob, the player of this level ahead, is shown above the player, who is third in the room.
        Assert.Contains("UIGameChallengeHead/Body/Me/Rank text=\"3\"", screen);
        Assert.Contains("Others/OtherUser/Score text=\"500\"", screen);
        Assert.Contains("UIGameChallengeHead/Body/User1 sprite=User1", screen);
        Assert.Contains("UIGameChallengeHead/Body/User1/ProgressTxt text=\"0/27\"", screen);
        // Starting the run used up the day's chance.
        Assert.Equal(0, GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Challenge));

        // The day's stage (drawn from the date) is played with steps enough and no goal but its score.
        GameLogic.Singleton.PlayingStageData.StepLimit = 99;
        // Clears CollectSlotCount entries of the goal counts.
        Array.Clear(GameLogic.Singleton.PlayingStageData.CollectCount, 0, StageData.CollectSlotCount);
        PlayUntilEnd();
        // More than Bob's 500 puts Tom second, behind Ann.
        Assert.True(ChallengeManager.CurrChallengeScore > 500);
        Assert.Contains("UIGameChallengeHead/Body/Me/Rank text=\"2\"", host.Screen());
        // The others' list has scrolled to the player's new place at the top, -130 (its last step
        // of one unit is not drawn).
        Assert.InRange(UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().mUIObject.transform.FindComponent<UIPanel>("Others").transform.localPosition.y, -130f, -129f);
        // Bob's head runs by at a random speed from a random start, so it is looked for all along.
        bool bobRanBy = false;
        // Samples the screen eight times, half a second apart, over four seconds. The OR keeps any
        // sighting.
        for (int i = 0; i < 8; i++)
        {
            host.Wait(0.5f);
            bobRanBy |= host.Screen().Contains("UIPassOthers/Cinima/Dog(Clone)/SocialHead");
        }
        screen = host.Screen();
        Assert.Contains("UIChallengeStage/Body/ConfirmBtn/BtTxt text=\"继续挑战\"", screen);
        // The run of heads: the player, now second, passes Bob.
        Assert.Contains("UIPassOthers/Cinima/Dog/NoLabel text=\"No.2\"", screen);
        Assert.True(bobRanBy);
        // Progress counts stages passed: one so far.
        Assert.Equal(1, ChallengeManager.CurrChallengeProgress);
        int firstStageScore = ChallengeManager.CurrChallengeScore;

        // The second stage is lost: its end offers more steps, giving up ends the run.
        host.Click("UIChallengeStage/Body/ConfirmBtn");
        host.Wait(3);
        // One step left, so the single move below ends the stage out of steps and brings up the
        // end window. Cancel gives the run up.
        GameLogic.Singleton.PlayingStageData.StepLimit = 1;
        var move = Moves().First();
        host.Click("GameArea/Board/Cell" + move.Item1.x + "_" + move.Item1.y);
        host.Click("GameArea/Board/Cell" + move.Item2.x + "_" + move.Item2.y);
        host.Wait(3);
        Assert.Contains("[UIChallengeGameEnd]", host.Screen());
        host.Click("UIChallengeGameEnd/CancelBtn");
        host.Wait(3);
        screen = host.Screen();
        Assert.Contains("UIChallengeStage/Body/PassInfo text=\"本次挑战您通过了1关!请再接再厉!\"", screen);
        // The player falls in the run of heads.
        host.Wait(1);
        Assert.Contains("UIPassOthers/Cinima/Dog/Failed sprite=DogFailed", host.Screen());
        host.Click("UIChallengeStage/Body/ConfirmBtn");
        host.Wait(4);

        // The stored record packs level 1 with the score: at least 10000000 plus the first stage's
        // score.
        var record = MyRecord();
        Assert.Equal(Today, (string)record["ChallengeDay"]);
        Assert.Equal(1, (int)record["ChallengeLevel"]);
        Assert.True((int)record["ChallengeScore"] >= 10000000 + firstStageScore);
        Assert.Equal(1, (int)record["ChallengeCount"]);
        screen = host.Screen();
        // Tom now counts in the room. On the packed scores he is second, behind Ann's 20004000 and
        // ahead of Bob's 10000500.
        Assert.Contains("UIChallengeList/UserCountText text=\"3名玩家\"", screen);
        Assert.Contains("UIChallengeList/ClipPanel/RankItem2/Name text=\"Tom\"", screen);
        Assert.Contains("UIChallengeList/ClipPanel/RankItem3/Name text=\"Bob\"", screen);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void ACollectingPetFillsItsPowerFromItsColourAndTheClownsSkillGivesTwoStepsAndItsItem()
    {
        // The clown at level 5 (18 yellow blocks) is in the first challenge slot.
        StartToMap("\"PetLevels\":[\"string\",\"4:5\"],\"PetsUsedInChallenge\":[\"string\",\"4,0,0\"],", Player("Bob", 1, Today, 1, 500));
        host.Click("UIHud/MainMenu/ChallengeBtn");
        host.Wait(3);
        host.Click("UIChallengeList/ChallengeBtn");
        host.Wait(8);
        StageData stage = GameLogic.Singleton.PlayingStageData;
        stage.StepLimit = 99;
        // A first star score out of reach keeps the stage from ending on score while the skill is
        // worked.
        stage.StarScore[0] = 999999;
        Array.Clear(stage.CollectCount, 0, StageData.CollectSlotCount);
        PetObj clown = PetManager.Singleton.GetInGamePetByColor(TBlockColor.Yellow);
        // Power one short of the 18 yellow blocks named above. The loop plays until it falls below
        // 17, which is taken as the skill having fired, for at most 40 moves.
        clown.collectPower = 17;
        int steps = GlobalVars.CurStageData.StepLimit;
        for (int i = 0; i < 40 && clown.collectPower >= 17; i++)
        {
            var move = Moves().First();
            host.Click("GameArea/Board/Cell" + move.Item1.x + "_" + move.Item1.y);
            host.Click("GameArea/Board/Cell" + move.Item2.x + "_" + move.Item2.y);
            host.Wait(1);
        }
        Assert.True(clown.collectPower < 17);
        Assert.Contains("UIGameChallengeHead/Body/User1/ProgressTxt text=\"" + clown.collectPower + "/18\"", host.Screen());
        host.Wait(3);
        // After the skill's effects the stage has two more steps than before.
        Assert.Equal(steps + 2, GlobalVars.CurStageData.StepLimit);
        // Its row's item, a resort, is the stage's pet item in the bottom bar, and is used from there.
        Assert.Equal(1, GameUserItemManager.Instance.GetItemCountByItemType(PurchasedItem.ItemInGame_Resort, GameUserItemManager.UserItemType.PetItem));
        Assert.Contains("UIGameBottom/UseItem3Btn/Frame sprite=ItemFrame4", host.Screen());
        host.Click("UIGameBottom/UseItem3Btn");
        host.Wait(0.5f);
        // Confirming the item's use takes it out of the pet items.
        host.Click("UIGameBottom/ItemAlertBoard/BtnUseItem");
        Assert.Equal(0, GameUserItemManager.Instance.GetItemCountByItemType(PurchasedItem.ItemInGame_Resort, GameUserItemManager.UserItemType.PetItem));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void TheDaysRewardIsTakenOnceAndItsReputationEntersTheWeekRank()
    {
        StartToMap("", Player("Bob", 1, Yesterday, 1, 500), Player("Ann", 1, Yesterday, 2, 4000));
        host.Click("UIHud/MainMenu/ChallengeBtn");
        host.Wait(3);
        var me = CloudLoginManager.Instance.CurrentUser;
        // Sets yesterday's result on the current user and uploads it. Packed as level 1 with score
        // 900, that makes Tom second of three: Ann at 20004000, Tom at 10000900, Bob at 10000500.
        me.ChallengeDay = Yesterday;
        me.ChallengeLevel = 1;
        me.ChallengeScore = 10000900;
        CloudLoginManager.Instance.UploadUserData();
        host.Wait(1);
        int coins = LocalUser.Current.Coins;

        // As the list does when the day ends for a ranked player.
        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIChallengeReward>());
        host.Wait(2);
        string screen = host.Screen();
        Assert.Contains("UIChallengeReward/TimeTxt text=\"" + Yesterday.Replace("_", ".") + "挑战赛\"", screen);
        Assert.Contains("UIChallengeReward/Other/GoldNum text=\"200\"", screen);
        Assert.Contains("UIChallengeReward/Other/PetPointNum text=\"80\"", screen);
        Assert.Contains("UIChallengeReward/List/RankItemMySelf/Name text=\"Tom\"", screen);
        host.Click("UIChallengeReward/OKBtn");
        host.Wait(3);
        Assert.Equal(coins + 200, LocalUser.Current.Coins);
        // The claim pays 200 coins and stores 80 reputation. It also clears the rank and the day
        // on the server, which the second claim below runs into.
        Assert.Equal(80, DB.GetInt("Reputation"));
        Assert.Equal(0, (int)MyRecord()["ChallengeRank"]);
        Assert.Equal(string.Empty, (string)MyRecord()["ChallengeDay"]);

        // A second claim finds no rank left.
        bool failed = false;
        // The failure callback must run before the call returns, since the assertion follows at
        // once.
        CloudStore.Instance.GetChallengeReward(() => { }, () => failed = true);
        Assert.True(failed);

        host.Click("UIChallengeList/WeekRankBtn");
        host.Wait(2);
        screen = host.Screen();
        Assert.Contains("UIWeekRankList/RankItemMySelf/Name text=\"Tom\"", screen);
        // The week rank lists the 80 reputation just taken.
        Assert.Contains("UIWeekRankList/RankItemMySelf/Score text=\"80\"", screen);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void RewardsFollowTheRankBracketsAndTheNextBetterOne()
    {
        int gold, rep, nextRank, nextGold, nextRep;
        // Rank 1 is the best bracket, so the next better one is the same: 300 gold and 100
        // reputation.
        ChallengeManager.GetChallengeReward(100, 1, out gold, out rep, out nextRank, out nextGold, out nextRep);
        Assert.Equal(new[] { 300, 100, 1, 300, 100 }, new[] { gold, rep, nextRank, nextGold, nextRep });
        ChallengeManager.GetChallengeReward(100, 7, out gold, out rep, out nextRank, out nextGold, out nextRep);
        // Rank 7 gets 80 gold and 30 reputation. The next better bracket starts at rank 5, with
        // 100 and 40.
        Assert.Equal(new[] { 80, 30, 5, 100, 40 }, new[] { gold, rep, nextRank, nextGold, nextRep });
        ChallengeManager.GetChallengeReward(1000, 500, out gold, out rep, out nextRank, out nextGold, out nextRep);
        Assert.Equal(new[] { 10, 2, 200 }, new[] { gold, rep, nextRank });
        // Unranked: nothing.
        ChallengeManager.GetChallengeReward(100, 0, out gold, out rep, out nextRank, out nextGold, out nextRep);
        Assert.Equal(0, gold + rep);
    }
}
