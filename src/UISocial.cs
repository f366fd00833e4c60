/*
 * Runs a two-tab social popup over the signed-in cloud user's Friends and Messages. OnCreate wires
 * every click handler once, and the handlers resolve their data by finding the clicked button's
 * parent row in the pool. ShowSocialUI takes a snapshot of the messages and picks a tab. ChangeTab
 * then calls RefreshFriends or RefreshMessage, which fill and stack the pooled rows by index.
 * Received and sent hearts are capped through the user's FriendHeart (5) and SendFriendHeart (10)
 * counters. OnUpdate ticks the heart countdown labels and closes a one-key batch once its Read
 * callbacks are all counted or 10 seconds have passed.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Social window with two tabs. Tab 0 ranks up to 20 friends by stage progress; tab 1 is an inbox
/// of up to 50 messages. Row objects are pooled once in OnCreate, and a row's index in
/// m_friendRows or m_messageRows is also its index in m_listFriend or m_listMsg.
/// </summary>
public class UISocial : UIWindow
{
    /// <summary>
    /// Scroll view of the friend rows; its position is reset in OnShow and after a delete.
    /// </summary>
    UIScrollView m_friendList;
    UIScrollView m_messageList;
    TweenPosition m_slidePos;

    /// <summary>
    /// Container for the friend tab; RefreshFriends and RefreshMessage toggle it against m_message
    /// so only one tab's content is visible.
    /// </summary>
    Transform m_friend;
    Transform m_message;

    /// <summary>
    /// BtnGroup1 holds the normal-mode buttons and BtnGroup2 the delete-mode ones. RefreshFriends
    /// reads m_btnGroup2.activeSelf to decide whether rows show checkboxes or heart buttons.
    /// </summary>
    Transform m_btnGroup1;
    Transform m_btnGroup2;

    int m_getHeartCount = 0;

    /// <summary>
    /// m_tab2 also carries the "Num" unread badge and is the target of the flying-heart animation
    /// in the one-key handler.
    /// </summary>
    UIButton m_tab1;
    UIButton m_tab2;

    /// <summary>
    /// One flag per pooled friend row, indexed like m_friendRows and m_listFriend. Its length of 20
    /// must match the friend pool size and the Take(20) in RefreshFriends.
    /// </summary>
    bool[] m_friendSelects = new bool[20];
    /// <summary>
    /// Fixed pools of 20 friend rows and 50 message rows, filled once in OnCreate and never
    /// resized.
    /// </summary>
    List<Transform> m_friendRows = new List<Transform>();
    List<Transform> m_messageRows = new List<Transform>();

    List<CloudMessageData> m_listMsg = new List<CloudMessageData>();
    List<CloudFriendData> m_listFriend = new List<CloudFriendData>();


    /// <summary>
    /// Parallel lists: m_updateLbls[i] shows the countdown to m_sendLifeTime[i]. Both are cleared
    /// together at the start of RefreshFriends and read by index in OnUpdate.
    /// </summary>
    List<UILabel> m_updateLbls = new List<UILabel>();
    List<System.DateTime> m_sendLifeTime = new List<System.DateTime>();

    /// <summary>
    /// The same two buttons as m_tab1 and m_tab2, looked up by name, so ChangeTab can reset both to
    /// the unselected look.
    /// </summary>
    List<UIButton> m_tabs = new List<UIButton>();

    Transform m_myinfo;

    Transform m_emptyMsg;
    Transform m_emptyFriend;

    UIButton m_oneKeyBtn;

    UIButton m_closeBtn;

    /// <summary>
    /// Time of the last one-key press, or 0 when no batch is pending. OnUpdate ends a batch after
    /// 10 seconds even if not every Read callback has arrived.
    /// </summary>
    float m_oneKeyStartTime = 0;

    /// <summary>
    /// m_oneKeyNeedDealCount is the number of Read calls a batch issued; m_oneKeyDealCount counts
    /// their callbacks as they come in.
    /// </summary>
    int m_oneKeyDealCount = 0;
    int m_oneKeyNeedDealCount = 0;

    /// <summary>
    /// Set to -1 by ShowSocialUI. ChangeTab treats every value other than 0 as the message tab, so
    /// OnShow with -1 opens messages. OnUpdate runs countdowns only when this is 0.
    /// </summary>
    int m_selectTabIndex = -1;

    UIButton m_currentTap;

    /// <summary>
    /// The user's own place among friends, computed by RefreshMyInfo. RefreshFriends reads it to
    /// shift friend ranks, so RefreshMyInfo must run before the row loop.
    /// </summary>
    int m_myrank;

    public UISocial()
    {
    }

    /// <summary>
    /// One-time setup: looks up the child widgets, builds both row pools and attaches every click
    /// handler. The refresh methods index m_friendRows and m_messageRows directly, so this must run
    /// before any of them.
    /// </summary>
    public override void OnCreate()
    {
        base.OnCreate();

        m_myinfo = GetChildComponent<Transform>("MyInfo");

        m_friendList = GetChildComponent<UIScrollView>("FriendList");
        m_messageList = GetChildComponent<UIScrollView>("MessageList");

        m_friend = GetChildComponent<Transform>("Friend");
        m_message = GetChildComponent<Transform>("Message");

        // Template rows from the layout. They become row 0 of their pools, and every other row is
        // placed relative to row 0's local Y.
        var frienditemcopy = GetChildComponent<Transform>("FriendItem");
        var msgitemcopy = GetChildComponent<Transform>("MessageItem");

        m_btnGroup1 = GetChildComponent<Transform>("BtnGroup1");

        m_btnGroup2 = GetChildComponent<Transform>("BtnGroup2");

        m_tab1 = GetChildComponent<UIButton>("TabBtn1");
        m_tab2 = GetChildComponent<UIButton>("TabBtn2");

        m_emptyMsg = GetChildComponent<Transform>("EmptyMsg");

        m_emptyFriend = GetChildComponent<Transform>("EmptyFriend");

        m_oneKeyBtn = GetChildComponent<UIButton>("OneKeyBtn");

        m_closeBtn = GetChildComponent<UIButton>("CloseBtn");

        UIToolkits.AddChildComponentMouseClick(UIToolkits.FindComponent<Transform>(m_myinfo, "SocialHead").gameObject,
            () =>
            {
                UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(string.Empty);
            });

        // Builds m_tabs from the children named TabBtn1 and TabBtn2.
        for (int i = 0; i < 2; i++)
        {
            m_tabs.Add(GetChildComponent<UIButton>("TabBtn" + (i + 1)));
        }

        // Row 0 reuses the template and rows 1–19 are copies. All start hidden until
        // RefreshFriends shows as many as there are friends.
        for (int i = 0; i < 20; i++)
        {
            GameObject itemobj = null;
            if (i == 0)
            {
                itemobj = frienditemcopy.gameObject;
            }
            else
            {
                itemobj = UIToolkits.Instantiate(frienditemcopy.gameObject);
            }
            itemobj.gameObject.SetActive(false);

            // Each row's button handlers find their data by looking up the clicked button's parent
            // in m_friendRows. This relies on the buttons being direct children of the row root.
            UIToolkits.AddChildComponentMouseClick(UIToolkits.FindComponent<UIButton>(itemobj.transform, "HeartBtn").gameObject,
                () =>
                {
                    var friend = m_listFriend[m_friendRows.IndexOf(UIButton.current.transform.parent)];
                    // Puts the friend's request time 28800 seconds (eight hours) past server time.
                    // RefreshFriends then sees a future time and swaps the heart button for a
                    // countdown.
                    friend.RequestHeartTime = GlobalVars.ServerTime.AddSeconds(28800);
                    // The AskHeart message is uploaded only when the save succeeds. RefreshFriends
                    // below runs at once and does not wait for the save.
                    friend.Save((d, state) =>
                        {
                            if (state.ResponseSuccess)
                            {
                                CloudStore.Instance.UploadGameMessage(friend.FriendUserId, KiiMsgType.AskHeart, null, null, string.Empty);
                            }
                        });
                    RefreshFriends();
                });

            UIToolkits.AddChildComponentMouseClick(UIToolkits.FindComponent<UIButton>(itemobj.transform, "ChatBtn").gameObject,
                () =>
                {
                    var friend = m_listFriend[m_friendRows.IndexOf(UIButton.current.transform.parent)];
                    // Opens a deep link to a chat with this friend's user id.
                    KTPlay.OpenDeepLink("ktplay://chat/message?game_user_id=" + friend.FriendUserId);
                });

            UIToolkits.AddChildComponentMouseClick(UIToolkits.FindComponent<UIButton>(itemobj.transform, "State").gameObject,
                () =>
                {
                    // Toggles this row's entry in m_friendSelects and the checkbox sprite
                    // together. DelBtn1 later reads the flags by the same index.
                    var btn = UIButton.current;
                    var index = m_friendRows.IndexOf(btn.transform.parent);
                    if (!m_friendSelects[index])
                    {
                        btn.pixelSnap = false;
                        btn.normalSprite = "Checked";
                        m_friendSelects[index] = true;
                    }
                    else
                    {
                        btn.pixelSnap = false;
                        btn.normalSprite = "CheckBoxBg";
                        m_friendSelects[index] = false;
                    }
                });

            UIToolkits.AddChildComponentMouseClick(UIToolkits.FindComponent<UIButton>(itemobj.transform, "SocialHead").gameObject,
                () =>
                {
                    var btn = UIButton.current;
                    var index = m_friendRows.IndexOf(btn.transform.parent);
                    // Opens the profile for the friend in this row's slot of m_listFriend.
                    UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(m_listFriend[index].FriendUserId);
                });

            m_friendRows.Add(itemobj.transform);
        }

        // Row 0 reuses the template. Btn1 of each row goes to OnReadMessage and Btn2 to
        // OnIgnoreMessage, and both find their message by row index.
        for (int i = 0; i < 50; i++)
        {
            GameObject itemobj = null;
            if (i == 0)
            {
                itemobj = msgitemcopy.gameObject;
            }
            else
            {
                itemobj = UIToolkits.Instantiate(msgitemcopy.gameObject);
            }
            itemobj.gameObject.SetActive(false);

            UIToolkits.AddChildComponentMouseClick(UIToolkits.FindComponent<UIButton>(itemobj.transform, "Btn1").gameObject,
                OnReadMessage);

            UIToolkits.AddChildComponentMouseClick(UIToolkits.FindComponent<UIButton>(itemobj.transform, "Btn2").gameObject,
                OnIgnoreMessage);
            m_messageRows.Add(itemobj.transform);
        }

        // Clearing m_listMsg matters because RefreshMessage reloads from the user's Messages only
        // when the list is empty.
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            for (int i = 0; i < m_friendSelects.Length; i++)
            {
                m_friendSelects[i] = false;
            }

            m_listMsg.Clear();
            m_listFriend.Clear();

            LoginState.Instance.ClosePopUpWindow(true, false);
        });

        // A user who still has the default name is sent to the rename window instead of the
        // add-friend window. AddFriendBtn1 below does the same.
        AddChildComponentMouseClick("AddFriendBtn", () =>
        {
            if (LocalUser.Current.IsDefaultName())
            {
                UIWindowManager.Singleton.GetUIWindow<UIChangeName>().ShowChangeNameUI(Localization.Get("UIChangeNameTitle1"), null);
            }
            else
            {
                UIWindowManager.Singleton.GetUIWindow<UIAddFriend>().ShowAddFriendUI();
            }
        });

        AddChildComponentMouseClick("AddFriendBtn1", () =>
        {
            if (LocalUser.Current.IsDefaultName())
            {
                UIWindowManager.Singleton.GetUIWindow<UIChangeName>().ShowChangeNameUI(Localization.Get("UIChangeNameTitle1"), null);
            }
            else
            {
                UIWindowManager.Singleton.GetUIWindow<UIAddFriend>().ShowAddFriendUI();
            }
        });

        // Enters delete mode by swapping the button groups, then re-renders so the rows show
        // checkboxes and last-login text.
        AddChildComponentMouseClick("DelFriendBtn", () =>
            {
                m_btnGroup2.gameObject.SetActive(true);
                m_btnGroup1.gameObject.SetActive(false);

                RefreshFriends();
            });

        AddChildComponentMouseClick("DelBtn1", () =>
            {
                // Counts the checked rows; with none checked the button does nothing.
                int delcount = m_friendSelects.Count(p => p);
                if (delcount == 0)
                {
                    return;
                }
                // The first callback only closes the popup. The second performs the deletion and
                // also closes the popup at its end.
                UIMessageBox.ShowConfirm(Localization.Get("DeleteFriendAlert"),
                    true,
                    () =>
                    {
                        LoginState.Instance.ClosePopUpWindow(true, false);
                    },
                    () =>
                    {
                        LocalUser.Current.GameStatistics.DeleteFriendCount += delcount;

                        // Walks m_listFriend using the same index into m_friendSelects, which
                        // works because flags, rows and friends share indexes.
                        for (int i = 0; i < m_listFriend.Count; i++)
                        {
                            if (m_friendSelects[i])
                            {
                                // The friend is removed from the local Friends list before the
                                // asynchronous Delete, so the RefreshFriends at the end no longer
                                // shows it. On success, map stages are refreshed and every message
                                // from that friend is deleted.
                                CloudLoginManager.Instance.CurrentUser.Friends.Remove(m_listFriend[i]);
                                // Copied to a local so the callbacks use this friend. The loop
                                // variable i is shared by the closures and will have moved on by
                                // the time they run.
                                var deletedFriend = m_listFriend[i];
                                m_listFriend[i].Delete((d, state) =>
                                    {
                                        if (state.ResponseSuccess)
                                        {
                                            //delete friend stage map
                                            MapController.Instance.RefreshMapStages();
                                            //delete friend messages
                                            foreach (var msg in CloudLoginManager.Instance.CurrentUser.Messages.Where(p => p.FromUserId == deletedFriend.FriendUserId))
                                            {
                                                msg.Delete(null);
                                            }
                                        }
                                    });

                                // Loads the other user's data and, if this user is in their friend
                                // list, removes that entry and deletes this user's messages to
                                // them.
                                CloudStore.Instance.GetOtherUserInfo(m_listFriend[i].FriendUserId, friend =>
                                    {
                                        //delete me from his friend list
                                        var myfrienddata = friend.Friends.FirstOrDefault(p => p.FriendUserId == CloudLoginManager.Instance.CurrentUser.UserId);
                                        if (myfrienddata != null)
                                        {
                                            friend.Friends.RemoveAll(p => p.FriendUserId == CloudLoginManager.Instance.CurrentUser.UserId);
                                            myfrienddata.Delete(null);
                                            foreach (var msg in friend.Messages.Where(p => p.FromUserId == CloudLoginManager.Instance.CurrentUser.UserId))
                                            {
                                                msg.Delete(null);
                                            }
                                        }
                                    });
                            }
                        }

                        // Clears the selections only after the loop has used them, so the next
                        // delete mode starts with none checked.
                        for (int i = 0; i < m_friendSelects.Length; i++)
                        {
                            m_friendSelects[i] = false;
                        }

                        // Resets the scroll position and returns to normal mode. After closing the
                        // popup, it re-renders from the shortened Friends list.
                        m_friendList.ResetPosition();

                        m_btnGroup2.gameObject.SetActive(false);
                        m_btnGroup1.gameObject.SetActive(true);

                        LoginState.Instance.ClosePopUpWindow(true, false);
                        RefreshFriends();
                    }, Localization.Get("Cancel"), Localization.Get("Confirm"), "UIMessageTitle");
            });

        AddChildComponentMouseClick("DelBtn2", () =>
            {
                for (int i = 0; i < m_friendSelects.Length; i++)
                {
                    m_friendSelects[i] = false;
                }

                m_btnGroup2.gameObject.SetActive(false);
                m_btnGroup1.gameObject.SetActive(true);

                RefreshFriends();
            });

        // Processes every unread message that fits within the heart limits in one batch. The batch
        // is closed later by OnUpdate.
        AddChildComponentMouseClick("OneKeyBtn", () =>
            {
                if (m_listMsg != null && m_listMsg.Count > 0)
                {
                    // Records the start time and disables the button until the batch is over.
                    m_oneKeyStartTime = Timer.GetSysTimeSinceStartUp();
                    m_oneKeyBtn.isEnabled = false;

                    // Takes at most 5 minus FriendHeart heart gifts. With FriendHeart 3 that is up
                    // to 2; at 5 or more, Take gets zero or less and returns nothing.
                    var heartGifts = m_listMsg.Where(p => !p.IsRead && (p.MsgType == KiiMsgType.SendGiftHeart || p.MsgType == KiiMsgType.SendAskHeart)).Take(5 - CloudLoginManager.Instance.CurrentUser.FriendHeart).ToList();

                    // Takes at most 10 minus SendFriendHeart heart requests. With 7 already sent,
                    // up to 3 are taken.
                    var heartRequests = m_listMsg.Where(p => !p.IsRead && p.MsgType == KiiMsgType.AskHeart).Take(10 - CloudLoginManager.Instance.CurrentUser.SendFriendHeart).ToList();

                    // Every other unread type is taken without a limit.
                    var otherMsgs = m_listMsg.Where(p => !p.IsRead && p.MsgType != KiiMsgType.SendGiftHeart && p.MsgType != KiiMsgType.SendAskHeart && p.MsgType != KiiMsgType.AskHeart).ToList();

                    // The number of Read callbacks OnUpdate waits for before it closes the batch.
                    m_oneKeyNeedDealCount = heartGifts.Count + heartRequests.Count + otherMsgs.Count;
                    int index = 0;
                    for (int i = 0; i < heartGifts.Count; i++)
                    {
                        var msg = heartGifts[i];

                        // Finds the pooled row for this message. This relies on m_listMsg and
                        // m_messageRows sharing indexes.
                        index = m_listMsg.IndexOf(msg);

                        // Shows the row's spinner and hides both buttons so the row cannot be
                        // handled twice during the batch.
                        FramedSprite loadingdata = UIToolkits.FindComponent<FramedSprite>(m_messageRows[index], "LoadingData");
                        loadingdata.gameObject.SetActive(true);

                        UIToolkits.FindComponent<UIButton>(m_messageRows[index], "Btn2").gameObject.SetActive(false);
                        UIToolkits.FindComponent<UIButton>(m_messageRows[index], "Btn1").gameObject.SetActive(false);

                        // Each callback counts one finished message. FriendHeart is raised right
                        // away rather than in the callback.
                        msg.Read(() =>
                            {
                                m_oneKeyDealCount++;
                            }, null);

                        CloudLoginManager.Instance.CurrentUser.FriendHeart++;
                    }

                    // Plays one flying heart per claimed gift toward the tab badge. The close
                    // button stays disabled until the animation's callback re-enables it.
                    if (heartGifts.Count > 0)
                    {
                        var heartnum = UIToolkits.FindComponent<UILabel>(m_tab2.transform, "Num");
                        m_closeBtn.enabled = false;
                        HudManager.Instance.PlayFlyItem(PurchasedItem.Item_AddOneHeart, heartnum.transform, heartGifts.Count, () =>
                            {
                                m_closeBtn.enabled = true;
                            });
                    }

                    for (int i = 0; i < heartRequests.Count; i++)
                    {
                        var msg = heartRequests[i];
                        index = m_listMsg.IndexOf(msg);
                        FramedSprite loadingdata = UIToolkits.FindComponent<FramedSprite>(m_messageRows[index], "LoadingData");
                        loadingdata.gameObject.SetActive(true);

                        UIToolkits.FindComponent<UIButton>(m_messageRows[index], "Btn2").gameObject.SetActive(false);
                        UIToolkits.FindComponent<UIButton>(m_messageRows[index], "Btn1").gameObject.SetActive(false);

                        msg.Read(() =>
                            {
                                m_oneKeyDealCount++;
                            }, null);

                        // Raises the sent-heart counter once for each request answered in this
                        // batch.
                        CloudLoginManager.Instance.CurrentUser.SendFriendHeart++;
                    }
                    for (int i = 0; i < otherMsgs.Count; i++)
                    {
                        var msg = otherMsgs[i];
                        index = m_listMsg.IndexOf(msg);
                        FramedSprite loadingdata = UIToolkits.FindComponent<FramedSprite>(m_messageRows[index], "LoadingData");
                        loadingdata.gameObject.SetActive(true);

                        UIToolkits.FindComponent<UIButton>(m_messageRows[index], "Btn2").gameObject.SetActive(false);
                        UIToolkits.FindComponent<UIButton>(m_messageRows[index], "Btn1").gameObject.SetActive(false);

                        msg.Read(() =>
                            {
                                m_oneKeyDealCount++;
                            }, null);
                    }

                    // Updates the unread badge from the IsRead flags in m_listMsg.
                    RefreshMsgCount();
                }
            });

        AddChildComponentMouseClick("TabBtn1", () =>
            {
                ChangeTab(0);
            });

        AddChildComponentMouseClick("TabBtn2", () =>
            {
                ChangeTab(1);
            });

        m_slidePos = GetChildComponent<TweenPosition>("SlideBtn");
    }


    /// <summary>
    /// Runs the same three queries as the one-key handler. Returns false only when the list has
    /// messages but none of them can be processed. An empty list returns true, and RefreshMessage
    /// then hides the button anyway.
    /// </summary>
    bool CanBeOneKeyDeal()
    {
        var heartGifts = m_listMsg.Where(p => !p.IsRead && (p.MsgType == KiiMsgType.SendGiftHeart || p.MsgType == KiiMsgType.SendAskHeart)).Take(5 - CloudLoginManager.Instance.CurrentUser.FriendHeart).ToList();
        var heartRequests = m_listMsg.Where(p => !p.IsRead && p.MsgType == KiiMsgType.AskHeart).Take(10 - CloudLoginManager.Instance.CurrentUser.SendFriendHeart).ToList();
        var otherMsgs = m_listMsg.Where(p => !p.IsRead && p.MsgType != KiiMsgType.SendGiftHeart && p.MsgType != KiiMsgType.SendAskHeart && p.MsgType != KiiMsgType.AskHeart).ToList();
        if (heartGifts.Count == 0 && heartRequests.Count == 0 && otherMsgs.Count == 0 && m_listMsg.Count > 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// First resets every tab to the "Tab2" sprite with its badge hidden, then refreshes the chosen
    /// tab and marks it "Tab1". RefreshMsgCount runs last so the unread badge can reappear after
    /// the reset hid it.
    /// </summary>
    public void ChangeTab(int tabindex = 0)
    {
        foreach (var tab in m_tabs)
        {
            tab.pixelSnap = true;
            tab.normalSprite = "Tab2";
            UILabel num = UIToolkits.FindComponent<UILabel>(tab.transform, "Num");
            if (num != null)
            {
                num.gameObject.SetActive(false);
            }
        }

        UIButton selectedTab = null;
        if (tabindex == 0)
        {
            selectedTab = m_tab1;
            RefreshFriends();
        }
        else
        {
            selectedTab = m_tab2;
            RefreshMessage();
        }

        m_currentTap = selectedTab;
        m_selectTabIndex = tabindex;

        m_currentTap.normalSprite = "Tab1";

        RefreshMsgCount();
    }

    /// <summary>
    /// Counts only the messages in m_listMsg, so the badge shows at most 50.
    /// </summary>
    void RefreshMsgCount()
    {
        int unreadCount = m_listMsg.Count(p => !p.IsRead);
        UILabel numLabel = UIToolkits.FindComponent<UILabel>(m_tab2.transform, "Num");
        numLabel.gameObject.SetActive(unreadCount > 0);
        numLabel.text = unreadCount.ToString();
    }

    /// <summary>
    /// Fills the user's own summary row and computes m_myrank. Friends with a lower AvailabeStage
    /// count as behind the user; ties count as ahead. Example: 5 friends with 2 behind gives 5 - 2
    /// + 1 = 4; with none behind it gives 6.
    /// </summary>
    void RefreshMyInfo()
    {
        m_myinfo.gameObject.SetActive(true);

        var head = UIToolkits.FindComponent<SocialHeadTexture>(m_myinfo, "SocialHead");

        UIToolkits.FindComponent<UILabel>(m_myinfo, "StageNum").text = LocalUser.Current.StageAvailableCount.ToString();
        UIToolkits.FindComponent<UILabel>(m_myinfo, "StarNum").text = LocalUser.Current.StageStars.Sum().ToString();
        UIToolkits.FindComponent<UILabel>(m_myinfo, "UserName").text = LocalUser.Current.GetDisplayName();

        // Shows the friend count against the fixed limit of 20.
        UIToolkits.FindComponent<UILabel>(m_myinfo, "FriendCount").text = string.Format(Localization.Get("TxtFriendLimit"),
            CloudLoginManager.Instance.CurrentUser.Friends.Count + "/20");

        head.TryDisplayHead(CloudLoginManager.Instance.CurrentUser.HeadUrl);

        int friendsBehind = 0;

        foreach (var friend in CloudLoginManager.Instance.CurrentUser.Friends)
        {
            if (friend.AvailabeStage < LocalUser.Current.StageAvailableCount)
            {
                friendsBehind++;
            }
        }

        if (friendsBehind > 0)
        {
            m_myrank = CloudLoginManager.Instance.CurrentUser.Friends.Count - friendsBehind + 1;
        }
        else
        {
            m_myrank = CloudLoginManager.Instance.CurrentUser.Friends.Count + 1;
        }

        UIToolkits.FindComponent<UILabel>(m_myinfo, "Rank").text = m_myrank.ToString();
    }

    /// <summary>
    /// Rebuilds the friend tab from the user's Friends each time it is called. The countdown lists
    /// are cleared first so OnUpdate's indexes match the new rows.
    /// </summary>
    void RefreshFriends()
    {
        WindowHelper.LoadingData(this, false, null);
        m_emptyMsg.gameObject.SetActive(false);
        m_emptyFriend.gameObject.SetActive(false);
        RefreshMyInfo();
        m_sendLifeTime.Clear();
        m_updateLbls.Clear();

        m_friend.gameObject.SetActive(true);
        m_friendList.gameObject.SetActive(true);
        m_message.gameObject.SetActive(false);

        m_listFriend.Clear();

        // Keeps the 20 friends with the highest AvailabeStage, in descending order, to match the
        // 20 pooled rows.
        m_listFriend = CloudLoginManager.Instance.CurrentUser.Friends.OrderByDescending(p => p.AvailabeStage).Take(20).ToList();
        m_listFriend = m_listFriend.OrderByDescending(p => p.AvailabeStage).ToList();

        // BtnGroup1 is shown exactly when BtnGroup2 is not.
        m_btnGroup1.gameObject.SetActive(!m_btnGroup2.gameObject.activeSelf);

        for (int i = 0; i < 20; i++)
        {
            var itemobj = m_friendRows[i];

            if (i < m_listFriend.Count)
            {
                var data = m_listFriend[i];
                var rank = UIToolkits.FindComponent<UILabel>(itemobj, "Rank");
                itemobj.gameObject.SetActive(true);

                // Stacks rows 123 units apart below row 0; row 3 sits at row 0's Y minus 369.
                itemobj.LocalPositionY(m_friendRows[0].transform.localPosition.y - i * 123);
                var head = UIToolkits.FindComponent<SocialHeadTexture>(itemobj, "SocialHead");

                UIToolkits.FindComponent<UILabel>(itemobj, "StageNum").text = data.AvailabeStage.ToString();
                // Uses TotalStars when it is positive and otherwise sums the per-stage Stars.
                UIToolkits.FindComponent<UILabel>(itemobj, "StarNum").text = data.TotalStars > 0 ? data.TotalStars.ToString() : data.Stars.Sum().ToString();
                UIToolkits.FindComponent<UILabel>(itemobj, "UserName").text = data.DisplayName;

                // Leaves the user's own rank free. With m_myrank 3, rows 0 and 1 show 1 and 2, and
                // rows 2 onward show 4, 5 and so on.
                if (m_myrank <= (i + 1))
                {
                    rank.text = (i + 2).ToString();
                }
                else
                {
                    rank.text = (i + 1).ToString();
                }

                UIButton heartbtn = UIToolkits.FindComponent<UIButton>(itemobj, "HeartBtn");
                UIButton state = UIToolkits.FindComponent<UIButton>(itemobj, "State");

                UILabel countdown = UIToolkits.FindComponent<UILabel>(itemobj, "TimeCount");

                UILabel lastlogintime = UIToolkits.FindComponent<UILabel>(itemobj, "LastLoginTime");

                UISprite bg = UIToolkits.FindComponent<UISprite>(itemobj, "ItemBg");

                head.TryDisplayHead(data.HeadUrl);

                // Delete mode hides the rank and heart controls and shows the checkbox plus the
                // days since the friend's last login.
                if (m_btnGroup2.gameObject.activeSelf)
                {
                    countdown.gameObject.SetActive(false);
                    heartbtn.gameObject.SetActive(false);
                    state.gameObject.SetActive(true);
                    lastlogintime.gameObject.SetActive(true);

                    // Whole days between server time and the friend's last login, truncated. A
                    // result of 0 or less shows the "today" text.
                    var daysSinceLogin = (int)(GlobalVars.ServerTime - data.LastLoginTime).TotalDays;
                    if (daysSinceLogin > 0 && daysSinceLogin != 736191)
                    {
                        lastlogintime.text = "最近登录:" + daysSinceLogin + "天前";
                    }
                    else
                    {
                        lastlogintime.text = "最近登录:今天";
                    }
                    rank.gameObject.SetActive(false);
                }
                else
                {
                    rank.gameObject.SetActive(true);
                    lastlogintime.gameObject.SetActive(false);

                    heartbtn.gameObject.SetActive(true);
                    state.gameObject.SetActive(false);
                    // Resets the checkbox sprite in normal mode so the next delete mode starts
                    // unchecked, matching the cleared flags.
                    state.normalSprite = "CheckBoxBg";

                    // While the heart request cooldown is still running, the pair is recorded for
                    // OnUpdate and the countdown replaces the heart button.
                    if ((data.RequestHeartTime - GlobalVars.ServerTime).TotalSeconds > 0)
                    {
                        m_sendLifeTime.Add(data.RequestHeartTime);

                        m_updateLbls.Add(countdown);
                        heartbtn.gameObject.SetActive(false);
                        countdown.gameObject.SetActive(true);
                    }
                    else
                    {
                        heartbtn.gameObject.SetActive(true);
                        countdown.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                itemobj.gameObject.SetActive(false);
            }
        }

        // With no friends, the summary, list and both button groups are hidden and the empty
        // placeholder is shown.
        if (m_listFriend.Count == 0)
        {
            m_myinfo.gameObject.SetActive(false);
            m_friendList.gameObject.SetActive(false);
            m_btnGroup1.gameObject.SetActive(false);
            m_btnGroup2.gameObject.SetActive(false);
            m_emptyFriend.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Reloads from the user's Messages only when m_listMsg is empty. Otherwise it re-renders the
    /// current list, so IsRead flags set locally survive.
    /// </summary>
    public void RefreshMessage()
    {
        WindowHelper.LoadingData(this, false, null);
        m_friend.gameObject.SetActive(false);
        m_message.gameObject.SetActive(true);

        m_emptyMsg.gameObject.SetActive(false);
        m_emptyFriend.gameObject.SetActive(false);

        if (m_listMsg.Count == 0)
        {
            // Skips AgreeUnLockHelp messages and keeps up to 50, the size of the row pool.
            m_listMsg = CloudStore.Instance.CurrentUser.Messages.Where(p => p.MsgType != KiiMsgType.AgreeUnLockHelp).Take(50).ToList();
        }

        m_oneKeyBtn.gameObject.SetActive(true);
        // The one-key button is enabled only while CanBeOneKeyDeal finds something to process.
        m_oneKeyBtn.isEnabled = CanBeOneKeyDeal();

        for (int i = 0; i < m_messageRows.Count; i++)
        {
            if (i < m_listMsg.Count)
            {
                var data = m_listMsg[i];
                var itemobj = m_messageRows[i];

                UIButton btn1 = null;
                UIButton btn2 = null;
                UILabel message = null;
                SocialHeadTexture head = null;

                itemobj.gameObject.SetActive(true);

                // Stacks rows 175 units apart; row 2 sits at row 0's Y minus 350.
                itemobj.LocalPositionY(m_messageRows[0].localPosition.y - 175 * i);
                btn1 = UIToolkits.FindComponent<UIButton>(itemobj, "Btn1");
                btn1.gameObject.SetActive(true);

                btn2 = UIToolkits.FindComponent<UIButton>(itemobj, "Btn2");
                btn2.gameObject.SetActive(false);

                message = UIToolkits.FindComponent<UILabel>(itemobj, "Content");
                head = UIToolkits.FindComponent<SocialHeadTexture>(itemobj, "SocialHead");

                UIToolkits.FindComponent<UILabel>(itemobj, "UserName").text = data.DisplayName;

                UISprite state = UIToolkits.FindComponent<UISprite>(itemobj, "State");

                UISprite heart = UIToolkits.FindComponent<UISprite>(itemobj, "Heart");

                FramedSprite loadingdata = UIToolkits.FindComponent<FramedSprite>(itemobj, "LoadingData");

                // Every shown row starts with both buttons visible and enabled. The checks below
                // then adjust them for the message type, read state and finished state.
                btn2.gameObject.SetActive(true);
                btn2.isEnabled = true;
                btn1.isEnabled = true;
                heart.gameObject.SetActive(false);
                state.gameObject.SetActive(false);

                var btn1Label = UIToolkits.FindComponent<UILabel>(btn1.transform);
                btn1Label.text = "同意";

                // Heart gifts show only Btn1, labelled "领取", with the heart icon.
                if (data.MsgType == KiiMsgType.SendGiftHeart || data.MsgType == KiiMsgType.SendAskHeart)
                {
                    btn2.gameObject.SetActive(false);
                    btn1Label.text = "领取";
                    heart.gameObject.SetActive(true);
                }
                else if (data.MsgType == KiiMsgType.AskUnLockHelp ||
                         data.MsgType == KiiMsgType.AskHeart)
                {
                    // For an AskHeart after 10 hearts have been sent, Btn2 is disabled.
                    if (data.MsgType == KiiMsgType.AskHeart && CloudLoginManager.Instance.CurrentUser.SendFriendHeart >= 10)
                    {
                        btn2.isEnabled = false;
                    }
                }

                // Read messages lose both buttons; only their text and state remain.
                if (data.IsRead)
                {
                    btn1.gameObject.SetActive(false);
                    btn2.gameObject.SetActive(false);
                }

                // Finished messages show the state sprite and hide the row spinner.
                if (data.IsFinished)
                {
                    state.gameObject.SetActive(true);
                    loadingdata.gameObject.SetActive(false);
                }

                // The text key is "MessageType" plus the numeric type, so type value 3 reads
                // "MessageType3".
                message.text = Localization.Get("MessageType" + data.MsgType.ToInt());

                head.TryDisplayHead(data.HeadUrl);
            }
            else
            {
                m_messageRows[i].gameObject.SetActive(false);
            }
        }

        // With no messages, the one-key button and message container are hidden and the empty
        // placeholder is shown.
        if (m_listMsg.Count == 0)
        {
            GetChildComponent<Transform>("OneKeyBtn").gameObject.SetActive(false);
            m_message.gameObject.SetActive(false);
            m_emptyMsg.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Marks the message read only in memory, with no server call here. The re-render then hides
    /// its buttons, and OnHide later deletes read messages from the user's Messages.
    /// </summary>
    void OnIgnoreMessage()
    {
        var msg = m_listMsg[m_messageRows.IndexOf(UIButton.current.transform.parent)];
        msg.IsRead = true;

        RefreshMessage();
        RefreshMsgCount();
    }

    /// <summary>
    /// Handles Btn1 for one message. Heart limits are checked first; if one is hit, a notice is
    /// shown and the row stays unchanged. Otherwise the buttons are hidden, the spinner is
    /// restarted and Read is called, and its callback re-renders the list.
    /// </summary>
    void OnReadMessage()
    {
        FramedSprite loadingdata = UIToolkits.FindComponent<FramedSprite>(UIButton.current.transform.parent, "LoadingData");
        UISprite heart = UIToolkits.FindComponent<UISprite>(UIButton.current.transform.parent, "Heart");
        UIButton btn = UIButton.current;
        CloudMessageData removeMsgdata = m_listMsg[m_messageRows.IndexOf(btn.transform.parent)];

        bool needUpdate = false;
        if (removeMsgdata.MsgType == KiiMsgType.SendGiftHeart ||
            removeMsgdata.MsgType == KiiMsgType.SendAskHeart)
        {
            // Claiming a gift needs FriendHeart below 5. The counter is raised at once and a
            // single heart flies from the row.
            if (CloudLoginManager.Instance.CurrentUser.FriendHeart >= 5)
            {
                InGameNoticeManager.Instance.AddNotice(Localization.Get("MessageGetHeartLimit"), 1.5f);
                return;
            }
            else
            {
                needUpdate = true;
                CloudLoginManager.Instance.CurrentUser.FriendHeart++;

                m_closeBtn.enabled = false;
                HudManager.Instance.PlayFlyItem(PurchasedItem.Item_AddOneHeart, heart.transform, 1, () => m_closeBtn.enabled = true);
            }
        }
        if (removeMsgdata.MsgType == KiiMsgType.AskHeart)
        {
            // Answering a heart request needs SendFriendHeart below 10.
            if (CloudLoginManager.Instance.CurrentUser.SendFriendHeart >= 10)
            {
                InGameNoticeManager.Instance.AddNotice(Localization.Get("MessageHeartLimit"), 1.5f);
                return;
            }
            else
            {
                needUpdate = true;
                CloudLoginManager.Instance.CurrentUser.SendFriendHeart++;
            }
        }

        UIToolkits.FindComponent<UIButton>(UIButton.current.transform.parent, "Btn2").gameObject.SetActive(false);

        UIButton.current.gameObject.SetActive(false);
        loadingdata.gameObject.SetActive(true);
        loadingdata.ResetToBeginningPos();

        removeMsgdata.Read(() =>
            {
                // An accepted friend request also refreshes the map stages.
                if (removeMsgdata.MsgType == KiiMsgType.SendFriendRequest)
                {
                    MapController.Instance.RefreshMapStages();
                }
                RefreshMessage();
                RefreshMsgCount();
            }, null);

        // When analytics is enabled, the design event is sent for every message read through this
        // button, whatever its type.
        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Social:Fill A Heart From Inbox");
        }

        // User data is uploaded only when a heart counter changed. Public data is refreshed in
        // every case.
        if (needUpdate)
        {
            CloudLoginManager.Instance.UploadUserData(null, null);
        }
        CloudLoginManager.Instance.RefreshMyPublicData();
    }

    /// <summary>
    /// Entry point for opening the window. It reloads the message snapshot and opens the message
    /// tab if there are any messages, or the friend tab if there are none.
    /// </summary>
    public void ShowSocialUI()
    {
        m_selectTabIndex = -1;

        LoginState.Instance.PopUpWindow(this);

        m_friend.gameObject.SetActive(false);
        m_message.gameObject.SetActive(false);

        m_listMsg = CloudStore.Instance.CurrentUser.Messages.Where(p => p.MsgType != KiiMsgType.AgreeUnLockHelp).Take(50).ToList();

        if (m_listMsg.Count > 0)
        {
            ChangeTab(1);
        }
        else
        {
            ChangeTab(0);
        }
    }

    /// <summary>
    /// Flushes any pending one-key batch, then deletes every message of the user that is marked
    /// read.
    /// </summary>
    public override void OnHide()
    {
        base.OnHide();

        ResetMsgState();

        //Delete already read
        foreach (var msg in CloudLoginManager.Instance.CurrentUser.Messages.Where(p => p.IsRead))
        {
            msg.Delete(null);
        }
    }

    /// <summary>
    /// Uploads user data only if at least one batch Read callback was counted. It then zeroes the
    /// batch counters and start time so OnUpdate's finish condition goes false, and hides every row
    /// spinner.
    /// </summary>
    void ResetMsgState()
    {
        if (m_oneKeyDealCount > 0)
        {
            CloudLoginManager.Instance.UploadUserData(null, null);
            CloudLoginManager.Instance.RefreshMyPublicData();
        }

        m_oneKeyDealCount = 0;
        m_oneKeyNeedDealCount = 0;
        m_oneKeyStartTime = 0;

        foreach (var row in m_messageRows)
        {
            FramedSprite loadingdata = UIToolkits.FindComponent<FramedSprite>(row, "LoadingData");
            loadingdata.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// Returns to normal mode once the hide effect finishes, so the window next opens with
    /// BtnGroup1.
    /// </summary>
    public override void OnHideEffectPlayOver()
    {
        base.OnHideEffectPlayOver();

        m_btnGroup2.gameObject.SetActive(false);
        m_btnGroup1.gameObject.SetActive(true);
    }

    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
    }

    /// <summary>
    /// Reopens the last tab; -1 from ShowSocialUI opens the message tab.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();
        m_messageList.ResetPosition();
        m_friendList.ResetPosition();
        ChangeTab(m_selectTabIndex);
        m_getHeartCount = 0;
    }

    /// <summary>
    /// Runs every frame. On the friend tab it updates the heart cooldowns, and on either tab it
    /// watches for the end of a one-key batch.
    /// </summary>
    public override void OnUpdate()
    {
        base.OnUpdate();

        if (m_selectTabIndex == 0)
        {
            for (int i = 0; i < m_updateLbls.Count; i++)
            {
                var ts = m_sendLifeTime[i] - GlobalVars.ServerTime;
                if (ts.TotalSeconds > 0)
                {
                    // Keeps the first 8 characters of the TimeSpan text, so 07:59:58.1234567 shows
                    // as 07:59:58.
                    m_updateLbls[i].text = string.Format(Localization.Get("FriendHeartCountDown"), ts.ToString().Substring(0, 8));
                }
                else
                {
                    // An expired countdown rebuilds the lists without that entry. The i-- makes
                    // the loop revisit the same index, which now holds the next entry.
                    RefreshFriends();
                    i--;
                }
            }
        }

        // A batch ends when all its expected callbacks have arrived (and at least one was
        // expected), or when 10 seconds have passed since the press. Here && binds tighter than
        // ||.
        if (m_oneKeyNeedDealCount == m_oneKeyDealCount && m_oneKeyNeedDealCount > 0 ||
            (m_oneKeyStartTime > 0 && Timer.GetSysTimeSinceStartUp() - m_oneKeyStartTime > 10))
        {
            ResetMsgState();
            RefreshMessage();
            RefreshMsgCount();
        }
    }
}
