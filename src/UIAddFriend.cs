/*
 * Drives a two-tab friend window: one tab lists recommended users with a button to send each a
 * friend request, and the other takes a numeric user id and sends a request to that user.
 * ShowAddFriendUI opens the window and fetches recommendations into m_friendNominations. It then
 * picks a tab through ChangeTab, which swaps tab sprites and calls RefreshNominationFriends or
 * RefreshAddFriend. Row buttons are wired once in OnCreate and find their data at click time from
 * the row's index in m_list, so m_list and m_friendNominations must stay index-aligned. Both send
 * paths refuse when the current user already has 20 friends.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

public class UIAddFriend : UIWindow
{
    UIButton m_tab1;
    UIButton m_tab2;
    UIButton m_addBtn;
    Transform m_item;
    /// <summary>
    /// Pooled row transforms built in OnCreate; position i in this list is the index into
    /// m_friendNominations that every row click handler uses.
    /// </summary>
    List<Transform> m_list = new List<Transform>();
    /// <summary>
    /// Recommendations from the last successful fetch, replaced wholesale by ShowAddFriendUI; each
    /// entry's HasSendRequest flag sets its row's button state.
    /// </summary>
    List<CloudFriendNomination> m_friendNominations = new List<CloudFriendNomination>();
    UILabel m_userId;
    UIInput m_numberIdTxt;

    Transform m_addFriendTrans;
    Transform m_userTrans;

    List<UIButton> m_tabs = new List<UIButton>();
    UIButton m_currentTap;
    /// <summary>
    /// -1 until ChangeTab first runs, then 0 for the recommendation tab and 1 for the id tab.
    /// </summary>
    int m_selectTabIndex = -1;

    public override void OnCreate()
    {
        base.OnCreate();
        m_userTrans = this.GetChildComponent<Transform>("User");
        m_item = this.GetChildComponent<Transform>("UserItem");
        m_tab1 = this.GetChildComponent<UIButton>("TabBtn1");
        m_tab2 = this.GetChildComponent<UIButton>("TabBtn2");
        m_numberIdTxt = this.GetChildComponent<UIInput>("NumberIdTxt");
        m_userId = this.GetChildComponent<UILabel>("UserID");
        m_addFriendTrans = this.GetChildComponent<Transform>("AddFriend");
        m_addBtn = this.GetChildComponent<UIButton>("AddBtn");

        // Collects both tabs by name so ChangeTab can reset their sprites before highlighting one.
        for (int i = 0; i < 2; i++)
        {
            m_tabs.Add(this.GetChildComponent<UIButton>("TabBtn" + (i + 1)));
        }

        // Builds a pool of 20 rows: the template itself is reused as row 0 and the other 19 are
        // clones of it, all hidden until a refresh fills them.
        for (int i = 0; i < 20; ++i)
        {
            GameObject itemObj = null;
            if (i == 0)
            {
                itemObj = m_item.gameObject;
            }
            else
            {
                itemObj = UIToolkits.Instantiate(m_item.gameObject);
            }
            itemObj.gameObject.SetActive(false);
            var sendBtn = UIToolkits.FindComponent<UIButton>(itemObj.transform, "SendBtn");
            UIToolkits.AddChildComponentMouseClick(sendBtn.gameObject, () =>
            {
                if (CloudLoginManager.Instance.CurrentUser.Friends.Count >= 20)
                {
                    UIMessageBox.Show("你的好友已经满了！");
                    return;
                }
                // The send button's parent is the row, so the row's position in m_list picks the
                // nomination; rows are shown only for indexes below the nomination count, so a
                // visible row maps to an entry.
                CloudFriendNomination sendUser = m_friendNominations[m_list.IndexOf(UIButton.current.transform.parent)];
                // Marking the entry before the redraw makes this row show a disabled button with
                // the invited label, and the flag stays until a new fetch replaces the list.
                sendUser.HasSendRequest = true;

                CloudStore.Instance.UploadGameMessage(sendUser.UserId, KiiMsgType.SendFriendRequest, null, null, string.Empty);
                RefreshNominationFriends();
            });
            UIToolkits.AddChildComponentMouseClick(itemObj.gameObject, () =>
            {
                // Here the clicked object is the row itself, while the head handler below is on a
                // child and so looks up its parent.
                int index = m_list.IndexOf(UIButton.current.transform);
                UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(m_friendNominations[index].UserId);
            });
            var headBtn = UIToolkits.FindComponent<UIButton>(itemObj.transform, "SocialHead");
            UIToolkits.AddChildComponentMouseClick(headBtn.gameObject, () =>
            {
                int index = m_list.IndexOf(UIButton.current.transform.parent);
                UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(m_friendNominations[index].UserId);
            });
            m_list.Add(itemObj.transform);
        }
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        });
        AddChildComponentMouseClick("AddBtn", () =>
        {
            if (CloudLoginManager.Instance.CurrentUser.Friends.Count >= 20)
            {
                InGameNoticeManager.Instance.AddNotice("好友数量达到上限!");
                return;
            }
            // A user still on the default name is sent to the rename window instead of sending a
            // request.
            if (LocalUser.Current.IsDefaultName())
            {
                UIWindowManager.Singleton.GetUIWindow<UIChangeName>().ShowChangeNameUI(Localization.Get("UIChangeNameTitle1"));
                return;
            }
            // Only a non-negative numeric string that fits an int gets through; anything else
            // falls to AddFriendMsg4 below.
            int numberid;
            if (RegexHelper.IsNotNagtive(m_numberIdTxt.value) && int.TryParse(m_numberIdTxt.value, out numberid))
            {
                // Entering one's own number id is rejected before any network call.
                if (numberid == CloudLoginManager.Instance.CurrentUser.NumberId)
                {
                    InGameNoticeManager.Instance.AddNotice(Localization.Get("AddFriendMsg5"));
                    return;
                }

                InGameNoticeManager.Instance.AddNotice(Localization.Get("AddFriendMsg1"));
                // The button stays disabled until one of the callbacks below re-enables it, so
                // further taps do nothing while the lookup is pending.
                m_addBtn.isEnabled = false;
                CloudStore.Instance.GetOtherUserInfo(numberid, (user) =>
                {
                    // The target user's friend list is checked against the same limit of 20 before
                    // the request goes out.
                    if (user.Friends.Count >= 20)
                    {
                        InGameNoticeManager.Instance.AddNotice("对方的好友满了!");
                        m_addBtn.isEnabled = true;
                        return;
                    }
                    CloudStore.Instance.SendAddGameFriendRequest(numberid, () =>
                    {
                        // Success and failure both clear the input and re-enable the button; they
                        // differ only in the notice shown.
                        m_numberIdTxt.value = string.Empty;
                        InGameNoticeManager.Instance.AddNotice(Localization.Get("AddFriendMsg2"));
                        m_addBtn.isEnabled = true;
                    },
                    (error) =>
                    {
                        m_numberIdTxt.value = string.Empty;
                        InGameNoticeManager.Instance.AddNotice(Localization.Get("AddFriendMsg3"));
                        m_addBtn.isEnabled = true;
                    });
                });
            }
            else
            {
                InGameNoticeManager.Instance.AddNotice(Localization.Get("AddFriendMsg4"));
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
    }

    /// <summary>
    /// Resets every tab to the Tab2 sprite, refreshes the chosen panel, then gives the chosen tab
    /// the Tab1 sprite; any index other than 0 selects the second tab.
    /// </summary>
    public void ChangeTab(int tabindex = 0)
    {
        foreach (var tab in m_tabs)
        {
            tab.pixelSnap = true;
            tab.normalSprite = "Tab2";
        }

        UIButton selectedTab = null;
        if (tabindex == 0)
        {
            selectedTab = m_tab1;
            RefreshNominationFriends();
        }
        else
        {
            selectedTab = m_tab2;
            RefreshAddFriend();
        }
        m_currentTap = selectedTab;
        m_selectTabIndex = tabindex;
        m_currentTap.normalSprite = "Tab1";
    }

    /// <summary>
    /// Opens on the recommendation tab, as a sub-window of the current game state.
    /// </summary>
    public void ShowFriendUI(int tabindex = 0)
    {
        ChangeTab(0);
        BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(this);
    }

    /// <summary>
    /// Shows the id-entry panel with the user's own number id formatted into the MyIdTxt string,
    /// and clears the input.
    /// </summary>
    void RefreshAddFriend()
    {
        m_userTrans.gameObject.SetActive(false);
        m_addFriendTrans.gameObject.SetActive(true);

        m_userId.text = string.Format(Localization.Get("MyIdTxt"), CloudLoginManager.Instance.CurrentUser.NumberId.ToString());
        m_numberIdTxt.value = string.Empty;
    }

    public override void OnShow()
    {
        base.OnShow();
    }

    /// <summary>
    /// Both panels are hidden and a loading indicator shown during the fetch; success stores the
    /// list and opens the recommendation tab, while failure opens the id tab and keeps the previous
    /// list.
    /// </summary>
    public void ShowAddFriendUI()
    {
        m_numberIdTxt.value = string.Empty;
        m_addBtn.isEnabled = true;
        m_userTrans.gameObject.SetActive(false);
        m_addFriendTrans.gameObject.SetActive(false);
        WindowHelper.LoadingData(this, true);

        BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(this);
        CloudStore.Instance.GetNominationFriends((list) =>
        {
            m_friendNominations = list;
            WindowHelper.LoadingData(this, false);
            ChangeTab();
        }, () =>
         {
             WindowHelper.LoadingData(this, false);
             ChangeTab(1);
         });
    }

    /// <summary>
    /// 刷新推荐好友
    /// </summary>
    void RefreshNominationFriends()
    {
        m_userTrans.gameObject.SetActive(true);
        m_addFriendTrans.gameObject.SetActive(false);

        // Fills at most the first ten pooled rows, each 130 units below the one before; row 3, for
        // example, sits 390 units below row 0. Rows at or past the nomination count are hidden.
        for (int i = 0; i < 10; i++)
        {
            Transform item = m_list[i];
            if (i < m_friendNominations.Count)
            {
                item.gameObject.SetActive(true);
                CloudFriendNomination sendUser = m_friendNominations[i];
                item.LocalPositionY(m_list[0].transform.localPosition.y - i * 130);
                var head = UIToolkits.FindComponent<SocialHeadTexture>(item, "SocialHead");
                UIToolkits.FindComponent<UILabel>(item, "StageNum").text = sendUser.AvailabeStage.ToString();
                UIToolkits.FindComponent<UILabel>(item, "StarNum").text = sendUser.TotalStar.ToString();
                UIToolkits.FindComponent<UILabel>(item, "UserName").text = sendUser.DisplayName;
                // Rank is the 1-based position in the fetched list.
                UIToolkits.FindComponent<UILabel>(item, "Rank").text = (i + 1).ToString();
                var sendTxt = UIToolkits.FindComponent<UILabel>(item, "SendTxt");
                var btn = UIToolkits.FindComponent<UIButton>(item, "SendBtn");
                // A row whose request was already sent gets a disabled button with the invited
                // look; otherwise it gets the enabled add look.
                btn.isEnabled = !sendUser.HasSendRequest;
                if (sendUser.HasSendRequest)
                {
                    btn.normalSprite = "Button3";
                    sendTxt.text = "已邀请";
                }
                else
                {
                    btn.normalSprite = "ButtonSmall";
                    sendTxt.text = "添加";
                }

                head.TryDisplayHead(sendUser.HeadUrl);

            }
            else
            {
                item.gameObject.SetActive(false);
            }
        }
    }
}
