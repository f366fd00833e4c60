/*
 * Lists the challenge rooms, grouped by city tab, and lets the player switch rooms. OnCreate
 * builds one tab per entry in CapsConfig.MapAreaEndStageArray and keys both dictionaries by the
 * tab's localized city name. Room Area1 values are matched against that same text. OnShow selects
 * the tab of the player's current room by setting UIButton.current and calling OnRoomSelected as
 * if it were clicked. That call refilters ChallengeManager.ChallengeRooms and fills a pool of room
 * items that only grows. ChangeRoom asks CloudStore to switch rooms, then waits for the ranking
 * reload before refreshing the challenge list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class UIChallengeRoomList : UIWindow
{
    Transform m_roomItem;
    Transform m_cityItem;
    List<Transform> m_roomItemList = new List<Transform>();
    List<CloudRoom> m_roomList;

    public override void OnCreate()
    {
        base.OnCreate();
        m_roomItem = this.GetChildComponent<Transform>("RoomItem1");
        m_roomItem.gameObject.SetActive(false);
        // The scale is the screen height over 1136. For example, a height of 568 gives 0.5 on x
        // and y.
        float screenRate = (float)BaseApplication.BaseSingleton.Height / 1136;
        mUIObject.transform.localScale = new Vector3(screenRate, screenRate, 1);
        m_cityItem = UIToolkits.FindChild(mUIObject.transform, "TabBtn1");
        m_noRoomLabel = this.GetChildComponent<UILabel>("NoRoomLabel");

        // Tab 0 reuses TabBtn1 and the others are clones, placed 175 units apart. Each city name
        // must be unique, or Dictionary.Add throws.
        for (int i = 0; i < CapsConfig.MapAreaEndStageArray.Length; i++)
        {
            Transform tempBtn = null;
            if (i > 0)
            {
                tempBtn = UIToolkits.Instantiate(m_cityItem.gameObject).transform;
            }
            else
            {
                tempBtn = m_cityItem;
            }
            tempBtn.FindComponent<UILabel>("TabText").text = Localization.Get("City" + (i + 1));
            tempBtn.gameObject.AddChildComponentMouseClick(new EventDelegate.Callback(OnRoomSelected));
            tempBtn.LocalPositionX(m_cityItem.localPosition.x + 175 * i);
            m_cityMaps.Add(Localization.Get("City" + (i + 1)), tempBtn.GetComponent<UIButton>());
            m_mapCodes.Add(Localization.Get("City" + (i + 1)), i + 1);
        }
        AddChildComponentMouseClick("CloseBtn", delegate
        {
            HideWindow(true);
        });
    }

    Dictionary<string, UIButton> m_cityMaps = new Dictionary<string, UIButton>();
    Dictionary<string, int> m_mapCodes = new Dictionary<string, int>();

    /// <summary>
    /// All tabs go to "Tab2" and the clicked one to "Tab1". The area is taken from the tab's label,
    /// which must equal the rooms' Area1 text.
    /// </summary>
    private void OnRoomSelected()
    {
        foreach (UIButton btn in m_cityMaps.Values)
        {
            btn.pixelSnap = true;
            btn.normalSprite = "Tab2";
        }

        UIButton.current.pixelSnap = true;
        UIButton.current.normalSprite = "Tab1";
        string area = UIButton.current.transform.FindComponent<UILabel>("TabText").text;
        // The full room list is reloaded here because RefreshRooms replaces m_roomList with its
        // filtered subset.
        m_roomList = ChallengeManager.ChallengeRooms;
        RefreshRooms(area);
    }

    private void RefreshTabs()
    {
        foreach (string city in m_cityMaps.Keys)
        {
            UIButton btn = m_cityMaps[city];
            btn.pixelSnap = true;
            btn.normalSprite = "Tab1";
            // Only rooms with State 1 count. A city with none gets a disabled tab with its label
            // hidden and its lock shown.
            List<CloudRoom> rooms = m_roomList.Where(p => p.Area1 == city && p.State == 1).ToList();
            if (rooms.Count == 0)
            {
                btn.enabled = false;
                btn.transform.FindComponent<Transform>("TabText").gameObject.SetActive(false);
                btn.transform.FindComponent<Transform>("Lock").gameObject.SetActive(true);
            }
            else
            {
                btn.enabled = true;
                btn.transform.FindComponent<Transform>("TabText").gameObject.SetActive(true);
                btn.transform.FindComponent<Transform>("Lock").gameObject.SetActive(false);
            }
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        m_roomList = ChallengeManager.ChallengeRooms;
        // The player's current room decides which tab opens first; its tab is made
        // UIButton.current so OnRoomSelected treats it as clicked.
        CloudRoom room = m_roomList.FirstOrDefault(p => p.RoomId == CloudLoginManager.Instance.CurrentUser.ChallengeRoomId);
        UIButton.current = m_cityMaps[room.Area1];
        RefreshTabs();
        OnRoomSelected();
    }

    int m_currentMapCode;

    public void RefreshRooms(string area)
    {
        // Every pooled item is hidden first, so items left over from a city with more rooms do not
        // stay visible.
        foreach (Transform item in m_roomItemList)
        {
            item.gameObject.SetActive(false);
        }
        m_roomList = m_roomList.Where(p => p.Area1 == area && p.State == 1).ToList();
        m_currentMapCode = m_mapCodes[area];
        for (int i = 0; i < m_roomList.Count; i++)
        {
            Transform item = null;
            // The pool grows only when a city has more rooms than any shown before. Each item sits
            // 205 units below the hidden template.
            if (i >= m_roomItemList.Count)
            {
                item = UIToolkits.Instantiate(m_roomItem.gameObject).transform;
                m_roomItemList.Add(item);
            }
            else
            {
                item = m_roomItemList[i];
            }
            item.gameObject.SetActive(true);
            item.transform.LocalPositionY(m_roomItem.localPosition.y - 205 * i);
            RefreshItem(item, m_roomList[i]);
        }
    }

    private void ChangeRoom(int roomID)
    {
        // The current pop-up is closed before the loading indicator is shown; the next lambda is
        // the success path and the last one the failure path.
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        UILoading.ShowLoading(null, 25f, null);
        CloudStore.Instance.ChangeChallengeRoom(roomID, () =>
        {
            // Success clears the rank cache and reloads the challenge list's cloud data, which is
            // why the refresh below waits on the loading state.
            HideWindow(true);
            RankManager.Singleton.ClearCache();
            UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().InitCloudData();
            // The first delegate is polled as a condition and the second runs once it returns
            // true, which happens when ranking loading has succeeded or failed.
            Timer.AddDelayFunc(() =>
            {
                if (RankManager.Singleton.CurLoadingState == RankManager.LoadingState.Succeed)
                {
                    return true;
                }
                else if (RankManager.Singleton.CurLoadingState == RankManager.LoadingState.Failed)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }, () =>
            {
                UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().ShowWindowRefresh();
                UILoading.HideLoading(null);
            });
        }, () =>
        {
            UILoading.HideLoading(null);
            UIMessageBox.Show(Localization.Get("TxtJoinRoomFailed"), true, null, "UIMessageTitle");
        });
    }

    UILabel m_noRoomLabel;
    private void RefreshItem(Transform roomTran, CloudRoom room)
    {
        UILabel nameLabel = roomTran.FindComponent<UILabel>("Name");
        nameLabel.text = room.RoomName;
        UIButton joinBtn = roomTran.FindComponent<UIButton>("JoinBtn");
        UISprite light = roomTran.FindComponent<UISprite>("Light");
        UISprite mapSprite = roomTran.FindComponent<UISprite>("Map");
        mapSprite.spriteName = "Map" + m_currentMapCode;
        // Handlers are cleared first because pooled items are reused for different rooms and would
        // otherwise keep the old join actions.
        joinBtn.onClick.Clear();
        joinBtn.enabled = true;
        if (room.RoomId != CloudLoginManager.Instance.CurrentUser.ChallengeRoomId)
        {
            light.gameObject.SetActive(false);
            joinBtn.gameObject.AddChildComponentMouseClick(delegate
            {
                // Once the player has challenged today, switching needs confirmation: the cancel
                // callback only closes the message box, and the confirm callback changes room.
                if (ChallengeManager.HasChallengeToday())
                {
                    UIMessageBox.ShowConfirm(Localization.Get("ChangeRoomWarning"), true, delegate
                    {
                        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
                    }, delegate
                    {
                        ChangeRoom(room.RoomId);
                    }, Localization.Get("Cancel"), Localization.Get("Confirm"), "UIMessageTitle");
                }
                else
                {
                    ChangeRoom(room.RoomId);
                }
            });
        }
        else
        {
            // For the player's own room the light is shown and Join only closes the window.
            light.gameObject.SetActive(true);
            joinBtn.gameObject.AddChildComponentMouseClick(delegate
            {
                HideWindow(true);
            });
        }

        // Top3 must hold at least three entries. An empty name hides both the name and the head
        // for that slot.
        for (int i = 0; i < 3; i++)
        {
            Transform playerBg = roomTran.FindComponent<Transform>("PlayerNameBg" + (i + 1));
            UILabel name = playerBg.FindComponent<UILabel>("PlayerName");
            SocialHeadTexture head = playerBg.FindComponent<SocialHeadTexture>("SocialHead");
            // All three state sprites are hidden in the loop, and exactly one is shown below.
            roomTran.FindComponent<UISprite>("State" + (i + 1)).gameObject.SetActive(false);
            name.gameObject.SetActive(true);
            head.gameObject.SetActive(true);
            if (!room.Top3[i].ChallengeName.Equals(string.Empty))
            {
                name.text = room.Top3[i].ChallengeName;
                head.TryDisplayHead(room.Top3[i].HeadUrl);
            }
            else
            {
                name.gameObject.SetActive(false);
                head.gameObject.SetActive(false);
            }
        }
        // The state sprite is chosen by EmptyPosition: above 500 gives State1, 201 to 500 gives
        // State2, and 200 or less gives State3. For example, 350 shows State2.
        if (room.EmptyPosition > 500)
        {
            roomTran.FindComponent<UISprite>("State1").gameObject.SetActive(true);
        }
        else if (room.EmptyPosition <= 500 && room.EmptyPosition > 200)
        {
            roomTran.FindComponent<UISprite>("State2").gameObject.SetActive(true);
        }
        else
        {
            roomTran.FindComponent<UISprite>("State3").gameObject.SetActive(true);
        }
    }
}
