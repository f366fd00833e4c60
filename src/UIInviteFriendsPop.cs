/*
 * Popup that lets the player tick friends from the platform's FriendsOutsideGameList. ShowFriends
 * must run after OnCreate. It clears earlier heads, picks up to limitCount distinct friends at
 * random and lays them out as toggle heads cloned from the Head1 template, loading each avatar on
 * a staggered timer. m_socialHeads and m_showedFriendsIDList are filled in the same order, so head
 * i belongs to friend ID i. Send and Close both close the popup and then run the callback passed
 * to ShowFriends.
 */
using System;
using System.Collections.Generic;
using static BaseApplication;
using UnityEngine;
using GameAnalyticsSDK.Wrapper;


public class UIInviteFriendsPop : UIWindow
{
    /// <summary>
    /// Slot 0 is the Head1 template itself; the other slots hold clones that each ShowFriends
    /// destroys and rebuilds.
    /// </summary>
    private Transform[] m_socialHeads;
    /// <summary>
    /// One flag per friend in the platform list, marking those chosen for display.
    /// </summary>
    private bool[] m_randomSelected;
    private Transform m_friendTrans;
    List<string> m_showedFriendsIDList = new List<string>();
    Action m_callBack;
    UILabel m_IntroText;
    UIToggle m_selectAllToggle;

    public override void OnCreate()
    {
        base.OnCreate();
        m_friendTrans = this.GetChildComponent<Transform>("Head1");
        m_IntroText = this.GetChildComponent<UILabel>("IntroText");
        m_selectAllToggle = this.GetChildComponent<UIToggle>("SelectAll");

        // Ticking or unticking SelectAll copies its state onto every head.
        EventDelegate.Add(m_selectAllToggle.onChange, SelectAll);

        AddChildComponentMouseClick("SendBtn", () =>
            {
                List<string> sendFriendsList = new List<string>();
                // The index into m_socialHeads matches the index into m_showedFriendsIDList
                // because both were filled together.
                for (int i = 0; i < m_socialHeads.Length; i++)
                {
                    UIToggle toggle = m_socialHeads[i].GetComponent<UIToggle>();
                    if (toggle.value)
                    {
                        sendFriendsList.Add(m_showedFriendsIDList[i]);
                    }
                }

                // Closes first, then runs the callback.
                BaseSingleton.mCurGameState.ClosePopUpWindow();
                if (m_callBack != null)
                {
                    m_callBack();
                }
            });

        AddChildComponentMouseClick("CloseBtn", () =>
            {
                BaseSingleton.mCurGameState.ClosePopUpWindow();
                if (m_callBack != null)
                {
                    m_callBack();
                }
            });

    }

    public void SelectAll()
    {
        foreach (var item in m_socialHeads)
        {
            UIToggle toggle = item.GetComponent<UIToggle>();
            toggle.value = (m_selectAllToggle.value);
        }
    }

    public override void OnShow()
    {
        base.OnShow();
    }

    public void ShowFriends(int limitCount = 50, Action callback = null)
    {
        if (GameEnviroment.Instance.EnableGA == true)
        { 
            GA_Wrapper.AddDesignEvent("Social:Show Invite Friends Pop Window");
        }
        m_selectAllToggle.value = true;
        var scrollView = mUIObject.transform.FindComponent<UIScrollView>("DragPanel");
        scrollView.ResetPosition();

        // Stores the day of year of the latest showing, both in GlobalVars and in DB.
        if (GlobalVars.LastInvitedFriendsDay != DateTime.Now.DayOfYear)
        {
            GlobalVars.LastInvitedFriendsDay = DateTime.Now.DayOfYear;
            DB.SetInt("LastInvitedFriendsDay", GlobalVars.LastInvitedFriendsDay);
        }


        m_callBack = callback;

        m_showedFriendsIDList.Clear();

        // Destroys the clones from the last showing but keeps the template, which is reused as
        // slot 0.
        if (m_socialHeads != null)
        {
            foreach (var item in m_socialHeads)
            {
                if (item != m_friendTrans)
                {
                    UnityEngine.Object.Destroy(item.gameObject);
                }
            }
            m_socialHeads = null;
        }

        // Clamps the request to the number of friends, e.g. a limit of 50 with 12 friends shows
        // 12.
        if (limitCount > Social.Instance.CurrentPlatform.FriendsOutsideGameList.Count)
        {
            limitCount = Social.Instance.CurrentPlatform.FriendsOutsideGameList.Count;
        }
        m_socialHeads = new Transform[limitCount];
        // With no friends there are no heads to fill.
        if (limitCount > 0)
        {
            m_socialHeads[0] = m_friendTrans;
        }
        m_randomSelected = new bool[Social.Instance.CurrentPlatform.FriendsOutsideGameList.Count];

        // For each wanted head, it starts at a random friend and steps forward, wrapping, to the
        // first unchosen one. This gives distinct picks: with 5 friends, a start of 3 and friends
        // 3 and 4 already taken, friend 0 is picked.
        if (limitCount!= Social.Instance.CurrentPlatform.FriendsOutsideGameList.Count)
        {
            MyRandom random = new MyRandom(DateTime.Now.Millisecond);
            for (int i = 0; i < limitCount; ++i)
            {
                int randomPos = random.Next(0, Social.Instance.CurrentPlatform.FriendsOutsideGameList.Count);
                for (int j = 0; j < Social.Instance.CurrentPlatform.FriendsOutsideGameList.Count; j++)
                {
                    if (!m_randomSelected[(randomPos + j) % Social.Instance.CurrentPlatform.FriendsOutsideGameList.Count])
                    {
                        m_randomSelected[(randomPos + j) % Social.Instance.CurrentPlatform.FriendsOutsideGameList.Count] = true;
                        break;
                    }
                }

            }
        }
        else
        {
            // When every friend fits, all are selected without drawing.
            for (int i = 0; i < Social.Instance.CurrentPlatform.FriendsOutsideGameList.Count; ++i)
            {
                m_randomSelected[i] = true;
            }
        }

        // friendIndex walks all friends, and headCount counts the heads placed.
        int friendIndex = 0;
        int headCount = 0;

        foreach (var item in Social.Instance.CurrentPlatform.FriendsOutsideGameList)
        {
            // Unchosen friends only advance friendIndex, so it stays aligned with
            // m_randomSelected.
            if (!m_randomSelected[friendIndex])
            {
                ++friendIndex;
                continue;
            }
            Transform targetFriendTranform;
            // The first head reuses the template; later heads are clones parented beside it at
            // unit scale.
            if (headCount == 0)
            {
                targetFriendTranform = m_socialHeads[0];
            }
            else
            {
                var go = UnityEngine.Object.Instantiate(m_friendTrans.gameObject);
                m_socialHeads[headCount] = go.transform;
                targetFriendTranform = m_socialHeads[headCount];
                targetFriendTranform.parent = m_friendTrans.parent;
                targetFriendTranform.localScale = Vector3.one;
            }
            // Four-column grid 120 apart, rows 135 apart. Head 5 sits in column 1, row 1, at x =
            // -71, y = 80.
            targetFriendTranform.localPosition = new Vector3(-191 + headCount % 4 * 120, 215 - headCount / 4 * 135, 0);



            // Locals declared inside the loop, so each delayed call works on its own head and
            // user.
            Transform friendTranform = targetFriendTranform;
            SocialUser friendSocialUser = item;
            // Avatars load in turn 0.15 s apart after 0.2 s, so head 5 loads at 0.95 s.
            Timer.AddDelayFunc(0.2f + headCount * 0.15f, () =>
                {
                    SocialHeadTexture friendHeadTexture = friendTranform.FindComponent<SocialHeadTexture>("SocialHead");
                    friendHeadTexture.TryDisplayHead(friendSocialUser.ImgUrl);
            });


            UILabel nameLabel = targetFriendTranform.FindComponent<UILabel>("NameLabel");
            nameLabel.text = item.Name;
            m_showedFriendsIDList.Add(item.Id);
            headCount++;
            ++friendIndex;
        }
    }
}
