/*
 * Lets the player pick friends to ask for hearts (type 0) or for unlock help (type 1). Twenty head
 * slots are cloned from one template into a three-column grid. RefreshFriends fills the slots from
 * the current user's friends whose cooldown for the chosen type has run out, and m_select holds
 * one flag per slot. Send puts each selected friend on a new cooldown, saves it, and uploads the
 * matching game message when the save succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class UIFriendsRequest : UIWindow
{
    /// <summary>
    /// 0 for heart requests and 1 for help requests; it picks both the cooldown field that is
    /// filtered on and the message that is sent.
    /// </summary>
    private int m_type;
    private List<CloudFriendData> m_listFriendData = null;
    private Transform m_empty;
    private Transform m_friend;
    private UIButton m_sendBtn;
    private UILabel m_infoTxt;
    /// <summary>
    /// One flag per head slot, matched to m_listTrans by index; RefreshFriends clears the flags of
    /// slots past the friend count, so a set flag points at an entry of m_listFriendData.
    /// </summary>
    private bool[] m_select = new bool[20];
    private List<Transform> m_listTrans = new List<Transform>();

    public override void OnCreate()
    {
        base.OnCreate();
        Transform headTran = base.GetChildComponent<Transform>("Head1");
        m_empty = base.GetChildComponent<Transform>("Empty");
        m_friend = base.GetChildComponent<Transform>("Friend");
        m_empty.gameObject.SetActive(false);
        m_sendBtn = base.GetChildComponent<UIButton>("SendBtn");
        m_infoTxt = base.GetChildComponent<UILabel>("IntroText0");
        for (int i = 0; i < 20; i++)
        {
            Transform newHeadTran = null;
            if (i > 0)
                newHeadTran = UIToolkits.Instantiate(headTran.gameObject).transform;
            else
                newHeadTran = headTran;

            // Slot i sits at column i % 3 and row i / 3 from the template. For example, slot 4 is
            // at column 1, row 1, which is 150 to the right of Head1 and 160 below it. Slot 0 is
            // the template itself.
            newHeadTran.localPosition = new Vector3(headTran.transform.localPosition.x + (i % 3) * 150, headTran.transform.localPosition.y - (i / 3) * 160, 0);
            newHeadTran.gameObject.SetActive(false);
            
            // The click handler goes on the object that carries the head's UIButton, which
            // OnHeadClick finds again through UIButton.current.
            UIToolkits.AddChildComponentMouseClick(newHeadTran.GetComponent<UIButton>().gameObject, OnHeadClick);
            m_listTrans.Add(newHeadTran);
        }
        
        AddChildComponentMouseClick("CloseBtn", delegate
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });

        AddChildComponentMouseClick("AddFriendBtn", delegate
        {
            UIWindowManager.Singleton.GetUIWindow<UIAddFriend>().ShowAddFriendUI();
        });

        AddChildComponentMouseClick("SendBtn", delegate
        {
            bool hasSent = false;
            for (int i = 0; i < m_select.Length; i++)
            {
                if (m_select[i])
                {
                    // Slot i maps straight to m_listFriendData[i], because the slots are filled in
                    // list order.
                    CloudFriendData friend = m_listFriendData[i];
                    // The friend is put on a cooldown of 8 hours (28800 s) before it is saved:
                    // type 0 sets RequestHeartTime, type 1 RequestHelpTime, as the list reads them.
                    if (m_type == 0)
                        friend.RequestHeartTime = GlobalVars.ServerTime.AddSeconds(28800);
                    else
                        friend.RequestHelpTime = GlobalVars.ServerTime.AddSeconds(28800);

                    // The message is sent only after the friend record saves successfully; for
                    // type 1 the current stage number is also passed.
                    friend.Save(delegate(CloudObject d, CloudRequestState state)
                    {
                        if (state.ResponseSuccess)
                        {
                            if (m_type == 0)
                                CloudStore.Instance.UploadGameMessage(friend.FriendUserId, KiiMsgType.AskHeart);
                            else if (m_type == 1)
                                CloudStore.Instance.UploadGameMessage(friend.FriendUserId, KiiMsgType.AskUnLockHelp, null, null, GlobalVars.CurStageNum.ToString());
                        }
                    });
                    hasSent = true;
                }
            }

            // The message depends only on some slot being selected, not on how the saves turn out.
            if (hasSent)
            {
                UIMessageBox.Show(Localization.Get("UIAskFriendHeartSuccess"));
            }
        });
    }

    void OnHeadClick()
    {
        // The clicked button's transform is looked up among the slots to find its index; that
        // slot's flag is then flipped and the grid redrawn.
        int index = m_listTrans.IndexOf(UIButton.current.transform);
        m_select[index] = !m_select[index];
        RefreshFriends();
    }

    public override void OnShow()
    {
        base.OnShow();
        // Every slot starts selected on each showing; RefreshFriends then unselects the slots that
        // hold no friend.
        for (int i = 0; i < m_select.Length; i++)
        {
            m_select[i] = true;
        }
        RefreshFriends();
    }

    public void RefreshFriends()
    {
        // When the user is not logged in the list stays as it was, possibly null from earlier,
        // and no slot stays selected, so Send sends nothing.
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
        {
            Array.Clear(m_select, 0, m_select.Length);
            return;
        }
        WindowHelper.LoadingData(this);
        if (m_type == 0)
        {
            // A friend qualifies when its RequestHeartTime is at or before the server time.
            // Friends that Send has just pushed 28800 seconds ahead drop out until that time
            // passes.
            m_listFriendData = CloudLoginManager.Instance.CurrentUser.Friends.Where(p => (p.RequestHeartTime - GlobalVars.ServerTime).TotalSeconds <= 0).ToList();
        }
        else if (m_type == 1)
        {
            m_listFriendData = CloudLoginManager.Instance.CurrentUser.Friends.Where(p => (p.RequestHelpTime - GlobalVars.ServerTime).TotalSeconds <= 0).ToList();
        }
        for (int i = 0; i < 20; i++)
        {
            if (i < m_listFriendData.Count)
            {
                m_listTrans[i].gameObject.SetActive(true);
                SocialHeadTexture head = m_listTrans[i].FindComponent<SocialHeadTexture>("SocialHead");
                head.TryDisplayHead(m_listFriendData[i].HeadUrl);
                UISprite selectedSprite = m_listTrans[i].FindComponent<UISprite>("Selected");
                UILabel nameLabel = m_listTrans[i].FindComponent<UILabel>("NameLabel");
                nameLabel.text = m_listFriendData[i].DisplayName;
                if (m_select[i])
                {
                    selectedSprite.gameObject.SetActive(true);
                }
                else
                {
                    selectedSprite.gameObject.SetActive(false);
                }
            }
            else
            {
                m_listTrans[i].gameObject.SetActive(false);
                m_select[i] = false;
            }
        }

        // When no friend qualifies, the empty-state view replaces the grid.
        if (m_listFriendData.Count == 0)
        {
            m_friend.gameObject.SetActive(false);
            m_empty.gameObject.SetActive(true);
        }
        else
        {
            m_empty.gameObject.SetActive(false);
            m_friend.gameObject.SetActive(true);
        }
    }

    public void ShowFriendRequestUI(int type = 0)
    {
        // Set before the window pops up, so any refresh it triggers filters on the new type.
        m_type = type;
        BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(this);
        WindowHelper.LoadingData(this, true);
        if (type == 0)
            m_infoTxt.text = Localization.Get("MessageTip");
        else
            m_infoTxt.text = Localization.Get("MessageTip1");
    }
}
