/*
 * Runs two players against one shared cloud server file, each in a data folder of its own, so what
 * one does through the social windows can be checked from the other. Start switches player by
 * restarting the game with that player's folder, which links to the shared file, and logs in,
 * naming a new player after the folder. Most checks alternate Start calls: one player sends, the
 * next Start loads the other, who reads the message from the server file. Server() reads that file
 * directly for checks on its buckets, and Dispose fails the test if any exception reached the log.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// Two players, each with a data folder of their own and one cloud server file between them, as two
/// devices would share the server: what one sends through the social windows, the other receives.
/// </summary>
public class SocialTests : GameTest, IDisposable
{
    static CloudGameUser Me
    {
        get { return CloudLoginManager.Instance.CurrentUser; }
    }

    /// <summary>
    /// A start of the game as that player, up to the login window with the cloud user logged in (a
    /// new player takes a name as UIChangeName gives it), then on to the map.
    /// </summary>
    void Start(string player, bool toMap = true)
    {
        // Every player's folder links to this one file, so both read and write the same server
        // data.
        string shared = DataFile("cloudserver.json");
        string dir = Path.Combine(DataDir, player);
        // Restart comes before the environment change, and the variable is set before StartToLogin
        // so the new start reads this player's folder.
        Restart();
        // A folder is set up only on a player's first start; later starts reuse it with its saved
        // data and link.
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
            if (!File.Exists(shared))
            {
                // An empty object gives the game a readable server file before anyone has written
                // to it.
                File.WriteAllText(shared, "{}");
            }
            File.CreateSymbolicLink(Path.Combine(dir, "cloudserver.json"), shared);
        }
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
        StartToLogin();
        // Login is awaited before the name check, because the name comes from the logged-in user's
        // data.
        RunUntil(() => CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess);
        if (LocalUser.Current.IsDefaultName())
        {
            // A player named ann becomes Ann; the upload puts the name on the server where the
            // other player sees it.
            CloudLoginManager.Instance.ChangeName(char.ToUpper(player[0]) + player.Substring(1));
            CloudLoginManager.Instance.UploadUserData();
            host.Wait(0.5f);
        }
        if (toMap)
        {
            // Play waits 2 seconds; the comic click is not asserted because the comic shows only
            // until seen once.
            Click("UILogin/Body/PlayBtn", 2);
            // The comic shows until it was seen once.
            host.Click("UIComic/BtSkip");
            host.Wait(4);
        }
    }

    /// <summary>
    /// The class names IDisposable itself, so this method, not the base one, is the one the test
    /// runner calls; it runs the base clean-up first, then fails the test if any exception reached
    /// the log.
    /// </summary>
    public new void Dispose()
    {
        base.Dispose();
        Assert.DoesNotContain("Exception:", log.ToString());
    }

    /// <summary>The social window from the HUD's button.</summary>
    string ShowSocial()
    {
        Click("UIHud/MainMenu/SocialBtn");
        return host.Screen();
    }

    void Click(string path, float wait = 0.5f)
    {
        // The failure message carries the path, the whole screen and the recorded exceptions, so a
        // missing element can be found from the test output.
        Assert.True(host.Click(path), path + "\n" + host.Screen() + string.Join("\n", UnityEngine.EngineLoop.Exceptions));
        host.Wait(wait);
    }

    JObject Server()
    {
        return JObject.Parse(File.ReadAllText(DataFile("cloudserver.json")));
    }

    [Fact]
    public void AFriendRequestByIdMakesBothPlayersFriends()
    {
        Start("ann");
        // Ann must be started first so she has a number id before Bob asks for her.
        int annId = Me.NumberId;
        Start("bob");
        Assert.Contains("UISocial/EmptyFriend/AddFriendBtn1", ShowSocial());
        Click("UISocial/EmptyFriend/AddFriendBtn1");
        Click("UIAddFriend/TabBtn2");
        // Bob is the second player started, so his id shows as 2.
        Assert.Contains("UIAddFriend/AddFriend/UserID text=\"我的ID：2\"", host.Screen());
        Assert.True(host.TypeInto("UIAddFriend/AddFriend/NumberIdTxt", annId.ToString()));
        Click("UIAddFriend/AddFriend/AddBtn", 1);

        Start("ann");
        string screen = ShowSocial();
        Assert.Contains("MessageItem/UserName text=\"Bob\"", screen);
        Assert.Contains("MessageItem/Content text=\"请求加你为好友\"", screen);
        // Btn1 on a friend request accepts it, and the item turns to Finished.
        Click("UISocial/Message/MessageList/MessageItem/Btn1", 1);
        Assert.Contains("MessageItem/State sprite=Finished", host.Screen());
        Assert.Equal("Bob", Assert.Single(Me.Friends).DisplayName);

        Start("bob");
        // Bob is friends with Ann after his next start, though he did nothing since sending.
        Assert.Equal("Ann", Assert.Single(Me.Friends).DisplayName);
        screen = ShowSocial();
        Assert.Contains("FriendItem/UserName text=\"Ann\"", screen);
        Assert.Contains("MyInfo/FriendCount text=\"好友：1/20\"", screen);
    }

    /// <summary>Bob asks Ann by her number id; Ann opens her social window.</summary>
    void BobAsksAnn()
    {
        Start("ann");
        int annId = Me.NumberId;
        Start("bob");
        // The request is sent by the cloud store directly, skipping the add-friend window, with no
        // callbacks.
        CloudStore.Instance.SendAddGameFriendRequest(annId, null, null);
        host.Wait(0.5f);
        Start("ann");
        ShowSocial();
    }

    /// <summary>Ann and Bob become friends: Bob asks by Ann's number id, Ann agrees. Ann plays on.</summary>
    void BeFriends()
    {
        BobAsksAnn();
        Click("UISocial/Message/MessageList/MessageItem/Btn1");
        Click("UISocial/CloseBtn");
    }

    int Hearts
    {
        get { return GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart); }
    }

    [Fact]
    public void AHeartAskedOfAFriendIsSentBackAndClaimed()
    {
        BeFriends();
        Start("bob");
        ShowSocial();
        Click("UISocial/Friend/FriendList/FriendItem/HeartBtn");
        // Asking for a heart starts a cooldown on that friend; the shown timer starts just under
        // eight hours.
        Assert.Contains("FriendItem/TimeCount text=\"07:59:5", host.Screen());

        Start("ann");
        Assert.Contains("MessageItem/Content text=\"向你索要体力\"", ShowSocial());
        Click("UISocial/Message/MessageList/MessageItem/Btn1");
        // Btn1 on a heart request sends a heart, which counts in Ann's sent-hearts total.
        Assert.Equal(1, Me.SendFriendHeart);

        Start("bob");
        Assert.Contains("MessageItem/Btn1/Label text=\"领取\"", ShowSocial());
        int hearts = Hearts;
        // The same button now reads as a claim button; claiming adds one heart item.
        Click("UISocial/Message/MessageList/MessageItem/Btn1", 1);
        Assert.Equal(hearts + 1, Hearts);
        Assert.Equal(1, Me.FriendHeart);
        Click("UISocial/TabBtn1");
        Assert.Contains("FriendItem/TimeCount", host.Screen());
        Start("bob");
        // After another restart the heart count and received total stay at one, so a claim is not
        // repeated.
        Assert.Equal(hearts + 1, Hearts);
        Assert.Equal(1, Me.FriendHeart);
    }

    [Fact]
    public void ARefusedRequestIsDeletedOnCloseAndMakesNoFriends()
    {
        BobAsksAnn();
        // Btn2 refuses the request, and the item's accept button goes away.
        Click("UISocial/Message/MessageList/MessageItem/Btn2");
        Assert.DoesNotContain("MessageItem/Btn1", host.Screen());
        Click("UISocial/CloseBtn");
        Assert.Empty(Me.Friends);
        // The refused message is deleted from the server when the window closes, leaving no
        // messages.
        Assert.Empty((JObject)Server()["Buckets"]["GameMessages"]);
    }

    [Fact]
    public void DeletingAFriendRemovesThemOnBothSides()
    {
        BeFriends();
        Start("bob");
        Assert.Contains("FriendItem/UserName text=\"Ann\"", ShowSocial());
        // Past 20 s of play no one-key batch is pending: the friends tab stays.
        host.Wait(20);
        // The delete button puts the list into selection mode, where each friend shows their last
        // login.
        Click("UISocial/Friend/BtnGroup1/DelFriendBtn");
        Assert.Contains("FriendItem/LastLoginTime text=\"最近登录:今天\"", host.Screen());
        Click("UISocial/Friend/FriendList/FriendItem/State");
        Assert.Contains("FriendItem/State sprite=Checked", host.Screen());
        Click("UISocial/Friend/BtnGroup2/DelBtn1");
        // The delete needs confirmation in a message box.
        Click("UIMessageBox/ConfirmBtn", 1);
        Assert.Empty(Me.Friends);
        Assert.Equal(1, LocalUser.Current.GameStatistics.DeleteFriendCount);
        Assert.Contains("UISocial/EmptyFriend", host.Screen());
        Start("ann");
        // The friendship is gone on Ann's side too after her next start.
        Assert.Empty(Me.Friends);
    }

    [Fact]
    public void OneKeyClaimsHeartsUpToTheDailyLimitAndAnswersTheRest()
    {
        BeFriends();
        Start("bob");
        string ann = Me.Friends.Single().FriendUserId;
        // Six hearts are sent, one more than the daily claim limit, plus one unlock-help request
        // whose data is 12.
        for (int i = 0; i < 6; i++)
        {
            CloudStore.Instance.UploadGameMessage(ann, KiiMsgType.SendGiftHeart);
        }
        CloudStore.Instance.UploadGameMessage(ann, KiiMsgType.AskUnLockHelp, null, null, "12");
        host.Wait(0.5f);

        Start("ann");
        int hearts = Hearts;
        ShowSocial();
        Click("UISocial/Message/OneKeyBtn", 1);
        // Only five hearts are claimed; the sixth stays unread, and the one-key button turns off
        // once nothing more can be done.
        Assert.Equal(hearts + 5, Hearts);
        Assert.Equal(5, Me.FriendHeart);
        Assert.Single(Me.Messages, p => !p.IsRead);
        Assert.Contains("UISocial/Message/OneKeyBtn [button disabled]", host.Screen());

        Start("bob");
        // The help request is answered automatically, and the answer echoes the request's data,
        // 12.
        Assert.Equal("12", Me.Messages.Single(p => p.MsgType == KiiMsgType.AgreeUnLockHelp).MsgData);
    }

    [Fact]
    public void AskingFriendsForHeartsOrHelpPutsThemOnACooldown()
    {
        BeFriends();
        // As UINoMoreHearts asks for more hearts (0), and UIBlocker for help (1).
        foreach (int type in new[] { 0, 1 })
        {
            // With Bob the only friend, he is listed and selected by default.
            UIWindowManager.Singleton.GetUIWindow<UIFriendsRequest>().ShowFriendRequestUI(type);
            host.Wait(0.5f);
            Assert.Contains("UIFriendsRequest/Friend/Head1/NameLabel text=\"Bob\"", host.Screen());
            Assert.Contains("Head1/Selected", host.Screen());
            Click("UIFriendsRequest/Friend/SendBtn", 1);
            Assert.Contains("[UIMessageBox]", host.Screen());
            Click("UIMessageBox/OKBtn");
            Click("UIFriendsRequest/CloseBtn");
            // Reopened at once for the same type, the list is empty because Bob is now on that
            // type's cooldown.
            UIWindowManager.Singleton.GetUIWindow<UIFriendsRequest>().ShowFriendRequestUI(type);
            host.Wait(0.5f);
            Assert.Contains("UIFriendsRequest/Empty", host.Screen());
            Click("UIFriendsRequest/CloseBtn");
        }
        Start("bob");
        // Bob got one message of each type; sorting makes the comparison independent of arrival
        // order.
        Assert.Equal(new[] { KiiMsgType.AskHeart, KiiMsgType.AskUnLockHelp }, Me.Messages.Select(m => m.MsgType).OrderBy(t => t));
    }

    [Fact]
    public void AskingFriendsInAnOfflineBuildSendsNothing()
    {
        // A copy of Resources/ whose settings say offline; the player is out of hearts.
        string root = DataFile("root");
        string from = UnityEngine.Application.dataPath;
        foreach (string file in Directory.GetFiles(Path.Combine(from, "Resources"), "*", SearchOption.AllDirectories))
        {
            // Cutting the source path off each file keeps its path under Resources, so the copy
            // keeps the same layout under root.
            Directory.CreateDirectory(Path.GetDirectoryName(root + file.Substring(from.Length)));
            File.Copy(file, root + file.Substring(from.Length));
        }
        string env = Path.Combine(root, "Resources", "Config", "GameEnviroment.txt");
        File.WriteAllText(env, File.ReadAllText(env).Replace("OffLineMode=0", "OffLineMode=1"));
        // The saved data gives one finished stage and no hearts, so clicking the heart opens the
        // no-more-hearts window.
        File.WriteAllText(DataFile("playerprefs.json"), "{\"FinishedStageCount\":[\"int\",\"1\"],\"HeartCount\":[\"int\",\"0\"]}");
        string output = RunHost("wait 3\nclick UILogin/Body/PlayBtn\nwait 1\nclick UIComic/BtSkip\nwait 9\nclick UIHud/Items/Heart\nclick UINoMoreHearts/GetMoreHeartBtn\n"
            + "screen\nclick UIFriendsRequest/Friend/SendBtn\nwait 1\nscreen\n", root);
        // In the offline build the send button is still enabled, yet clicking it sends nothing and
        // shows no message box.
        Assert.Contains("UIFriendsRequest/Friend/SendBtn [button]", output);
        Assert.DoesNotContain("Exception:", output);
        Assert.DoesNotContain("[UIMessageBox]", output);
    }

    [Fact]
    public void ASuggestedPlayerGetsARequestFromTheAddFriendWindow()
    {
        Start("ann");
        // Someone who has finished a stage is suggested to others, once a day at login.
        LocalUser.Current.FinishedStageCount = 3;
        // The nomination refresh returns true once the player has finished a stage; each player
        // refreshes so both are published and Bob's window can list Ann.
        Assert.True(CloudLoginManager.Instance.RefreshFriendsNomination());
        host.Wait(0.5f);
        Start("bob");
        LocalUser.Current.FinishedStageCount = 3;
        Assert.True(CloudLoginManager.Instance.RefreshFriendsNomination());
        ShowSocial();
        Click("UISocial/EmptyFriend/AddFriendBtn1");
        Assert.Contains("UIAddFriend/User/UserItem/UserName text=\"Ann\"", host.Screen());
        // The suggestions never include the player looking at them.
        Assert.DoesNotContain("UserName text=\"Bob\"", host.Screen());
        Click("UIAddFriend/User/UserItem/SendBtn");
        // After sending, the button is disabled and its text changes, so the same player cannot be
        // asked twice.
        Assert.Contains("UserItem/SendBtn sprite=ButtonSmall [button disabled]", host.Screen());
        Assert.Contains("SendBtn/SendTxt text=\"已邀请\"", host.Screen());
        Start("ann");
        Assert.Equal(KiiMsgType.SendFriendRequest, Me.Messages.Single().MsgType);
    }

    [Fact]
    public void RatingTheGameIsAskedOnceOnTheMap()
    {
        Start("ann");
        // Stage 27 has just been won: the head moves on to stage 28.
        LocalUser.Current.StageAvailableCount = 27;
        LocalUser.Current.FinishedStageCount = 27;
        LocalUser.Current.NeedMoveHeadToNextStage = 1;
        // After the head moves to stage 28, the rating window appears within 3 seconds.
        host.Wait(3);
        // OK with no star chosen leaves the window open and the button enabled.
        Click("UIComment/OKBtn");
        Assert.Contains("UIComment/OKBtn [button]", host.Screen());
        // Choosing the third star lights stars 1 to 3 and leaves star 4 dark.
        Click("UIComment/Comment/Star3");
        Assert.Contains("Star3 sprite=Star2", host.Screen());
        Assert.Contains("Star4 sprite=StarDark2", host.Screen());
        Click("UIComment/OKBtn", 1);
        Assert.Contains("UIComment/Loading", host.Screen());
        host.Wait(3);
        Assert.DoesNotContain("[UIComment]", host.Screen());
        Start("ann");
        // After the rating was sent and the game restarted, CheckRatePop returns false, so the map
        // does not ask again.
        Assert.False(MapUI.Create().CheckRatePop(42));
    }

    [Fact]
    public void AFailedGameOffersTheGiftBagOfMoreSteps()
    {
        // No map is needed: the gift bag is popped directly from the login window.
        Start("ann", false);
        // The server's flags, as GetGameInformation loads them.
        ServerFlag.Instance.LoadServerFlag("OpenGiftBag,1");
        // With the flag on and the player at the gift-bag stage count, PopFailedGiftBag agrees to
        // show the bag.
        LocalUser.Current.FinishedStageCount = CustomConfig.OpenGiftStage;
        bool closed = false;
        UIGift.m_callback = () => closed = true;
        Assert.True(UIGift.PopFailedGiftBag());
        host.Wait(0.5f);
        string screen = host.Screen();
        Assert.Contains("UIGift/TitleTxt text=\"续步礼包\"", screen);
        Assert.Contains("UIGift/PriceNow text=\"2元\"", screen);
        Assert.Contains("UIGift/RewardBoard2/RewardItem1/RewardIcon sprite=ItemAfterGame_PlusStep", screen);
        Assert.Contains("UIGift/RewardBoard2/RewardItem1/Num text=\"x3\"", screen);
        // The bag has three reward items at most; a fourth slot has no count.
        Assert.DoesNotContain("RewardItem4/Num", screen);
        // The billing stand-in leaves the purchase unpaid: nothing is bought.
        Click("UIGift/ConfirmBtn", 1);
        // The purchase stays unpaid, so bag 3 is not marked bought.
        Assert.Equal(0, LocalUser.Current.HasBuyGiftBags[3]);
        Click("UIGift/CancelBtn");
        // Cancelling runs the callback set above and closes the window.
        Assert.True(closed);
        Assert.DoesNotContain("[UIGift]", host.Screen());
    }

    [Fact]
    public void AddingByIdRefusesTheOwnIdAndWhatIsNoId()
    {
        Start("ann");
        ShowSocial();
        Click("UISocial/EmptyFriend/AddFriendBtn1");
        Click("UIAddFriend/TabBtn2");
        Assert.True(host.TypeInto("UIAddFriend/AddFriend/NumberIdTxt", Me.NumberId.ToString()));
        Click("UIAddFriend/AddFriend/AddBtn");
        Assert.Contains("NoticeMap/Content text=\"不能添加自己为好友。\"", host.Screen());
        // The waits let each notice clear before the next input, so the second message is read on
        // its own.
        host.Wait(2);
        Assert.True(host.TypeInto("UIAddFriend/AddFriend/NumberIdTxt", "12a"));
        Click("UIAddFriend/AddFriend/AddBtn");
        Assert.Contains("NoticeMap/Content text=\"请输入正确的ID。\"", host.Screen());
        host.Wait(1);
        // Neither attempt wrote a message to the server.
        Assert.Empty((JObject)Server()["Buckets"]["GameMessages"]);
    }
}
