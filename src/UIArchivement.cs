/*
 * Shows achievements in two tabs, Normal and Special, on a pool holding one row per entry in
 * ArchivementManager's list. ChangeTab highlights a tab and calls RefreshAchivements, which
 * filters that type, sorts it by state in descending order, lays the rows out and binds each row's
 * reward button to the achievement it shows. A successful claim applies its gold, pet point or
 * item reward and sets m_needRefreshList, and OnUpdate then redraws that type on the next update.
 * RefreshCount puts the number of claimable achievements of each type on the tab badges.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class UIArchivement : UIWindow
{
    UIScrollView m_scrollview;

    UIButton m_tab1;
    UIButton m_tab2;

    /// <summary>
    /// Sized in OnCreate to the full achievement count, so any one type's filtered list fits in it.
    /// </summary>
    List<Transform> m_list = new List<Transform>();
    Transform m_item;
    TweenPosition m_slidePos;
    UILabel m_count;
    List<UIButton> m_tabs = new List<UIButton>();

    UIButton m_currentTap;

    int m_selectTabIndex = -1;

    /// <summary>
    /// Set by a successful claim; OnUpdate consumes it and redraws the list for m_ArchivementType.
    /// </summary>
    bool m_needRefreshList;
    ArchivementType m_ArchivementType;

    public override void OnCreate()
    {
        base.OnCreate();
        m_scrollview = this.GetChildComponent<UIScrollView>("List");
        m_item = this.GetChildComponent<Transform>("Item");
        m_tab1 = this.GetChildComponent<UIButton>("TabBtn1");
        m_tab2 = this.GetChildComponent<UIButton>("TabBtn2");
        m_count = this.GetChildComponent<UILabel>("Count");

        // Row 0 is the template; each clone is placed beside it with the template's parent, scale
        // and position, and RefreshAchivements later moves every row to its slot.
        for (int i = 0; i < ArchivementManager.Instance.ArchivementList.Count; ++i)
        {
            GameObject itemObj = null;
            if (i == 0)
            {
                itemObj = m_item.gameObject;
            }
            else
            {
                var trans = GameObject.Instantiate(m_item.gameObject).transform;
                trans.parent = m_item.parent;
                trans.localScale = m_item.localScale;
                trans.localPosition = m_item.localPosition;
                itemObj = trans.gameObject;
            }
            m_list.Add(itemObj.transform);
        }
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
        });

        for (int i = 0; i < 2; i++)
        {
            m_tabs.Add(this.GetChildComponent<UIButton>("TabBtn" + (i + 1)));
        }
        AddChildComponentMouseClick("TabBtn1", () =>
        {
            ChangeTab(0);
        });
        AddChildComponentMouseClick("TabBtn2", () =>
        {
            ChangeTab(1);
        });

        m_slidePos = this.GetChildComponent<TweenPosition>("SlideBtn");
    }

    public void ChangeTab(int tabindex = 0)
    {
        foreach (var tab in m_tabs)
        {
            tab.pixelSnap = true;
            tab.normalSprite = "Tab2";
            // Badges are hidden here and turned back on by RefreshCount when their count is above
            // zero.
            UIToolkits.FindComponent<UILabel>(tab.transform, "Num").gameObject.SetActive(false);
        }

        UIButton selectedTab = null;
        if (tabindex == 0)
        {
            selectedTab = m_tab1;
            RefreshAchivements(ArchivementType.Normal, selectedTab);
        }
        else
        {
            selectedTab = m_tab2;
            RefreshAchivements(ArchivementType.Special, selectedTab);
        }
        m_currentTap = selectedTab;
        m_selectTabIndex = tabindex;
        m_currentTap.normalSprite = "Tab1";
        RefreshCount();

    }

    private void RefreshCount()
    {
        // Counts claimable Normal achievements for the first tab's badge; 3 claimable shows a
        // badge reading 3, while 0 hides it.
        var achivements = ArchivementManager.Instance.ArchivementList.Where(p => p.type == ArchivementType.Normal).OrderByDescending(p => p.state == ArchivementState.CanGetReward).ToList();
        int count = achivements.Count(p => p.state == ArchivementState.CanGetReward);
        var countLabel = UIToolkits.FindComponent<UILabel>(m_tab1.transform, "Num");
        countLabel.text = count.ToString();
        countLabel.gameObject.SetActive(count > 0);

        achivements = ArchivementManager.Instance.ArchivementList.Where(p => p.type == ArchivementType.Special).OrderByDescending(p => p.state == ArchivementState.CanGetReward).ToList();
        count = achivements.Count(p => p.state == ArchivementState.CanGetReward);
        countLabel = UIToolkits.FindComponent<UILabel>(m_tab2.transform, "Num");
        countLabel.text = count.ToString();
        countLabel.gameObject.SetActive(count > 0);
    }

    void RefreshAchivements(ArchivementType type, UIButton tab)
    {
        // The scroll position is reset on every redraw so the sorted list starts at the top.
        m_scrollview.ResetPosition();
        // Sorting uses the state enum's underlying order, highest first.
        var achivements = ArchivementManager.Instance.ArchivementList.Where(p => p.type == type).OrderByDescending(p => p.state).ToList();
        // Walks the whole pool; rows past the filtered count are hidden.
        for (int i = 0; i < ArchivementManager.Instance.ArchivementList.Count; ++i)
        {
            if (achivements.Count > i)
            {
                var btn = UIToolkits.FindComponent<UIButton>(m_list[i], "GetRewardBtn");
                // Copied per iteration so each handler claims the achievement and redraws the type
                // of its own row.
                ArchivementData dataCopy = achivements[i];
                var saveType = type;
                // Each refresh replaces the row's handler, so a click claims only the achievement
                // the row shows now.
                UIToolkits.AddChildComponentMouseClick(btn.gameObject, () =>
                {
                    // A claim needs connectivity; without it only a notice is shown.
                    if (Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        InGameNoticeManager.Instance.AddNotice(Localization.Get("NoticeNeedInternet"));
                        return;
                    }
                    GameRewards.RewardValue reward;
                    if (ArchivementManager.Instance.GetArchivementReward(dataCopy.id, out reward))
                    {
                        // The clicked button's parent is the row, whose RewardImg sprite is where
                        // the fly effect starts.
                        var trans = UIButton.current.transform.parent;
                        var spr = UIToolkits.FindComponent<UISprite>(trans, "RewardImg");
                        if (reward.Type == GameRewardType.Gold)
                        {
                            HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, spr, reward.Value);
                        }

                        if (reward.Type == GameRewardType.PetPoint)
                        {
                            HudManager.Instance.PlayFlyEffect(HudFlyEffect.PetPoint, spr, reward.Value);
                        }

                        if (reward.Type == GameRewardType.Item)
                        {
                            GameUserItemManager.Instance.AddItem(reward.ItemId, reward.Value, reward.TimeLimit);
                        }
                        // Rather than redrawing here, the flag makes OnUpdate redraw this type on
                        // the next update.
                        m_needRefreshList = true;
                        m_ArchivementType = saveType;
                    }
                    // Badge counts refresh after every click, whether or not the claim succeeded.
                    RefreshCount();
                });
                // Rows sit 122 units apart below the template's position, so row 2 is 244 units
                // down.
                m_list[i].LocalPositionY((m_item.localPosition.y - 122 * i));
                RefreshItem(achivements[i], m_list[i]);
            }
            else
            {
                m_list[i].gameObject.SetActive(false);
            }

        }
    }

    public override void OnShow()
    {
        base.OnShow();
        // Both types are drawn, then ChangeTab(0) redraws Normal and leaves the first tab
        // selected.
        RefreshAchivements(ArchivementType.Special, m_tab2);
        RefreshAchivements(ArchivementType.Normal, m_tab1);
        ChangeTab(0);
        RefreshCount();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (m_needRefreshList)
        {
            RefreshAchivements(m_ArchivementType, m_currentTap);
            m_needRefreshList = false;
        }
    }


    /// <summary>
    /// Fills one row from the achievement's current stage; currentProgress indexes both targets and
    /// rewards.Items.
    /// </summary>
    void RefreshItem(ArchivementData data, Transform item)
    {
        item.gameObject.SetActive(true);
        item.gameObject.SetActive(true);
        var rewardBtn = UIToolkits.FindComponent<UIButton>(item, "GetRewardBtn");
        var rewardBtnTxt = UIToolkits.FindComponent<UILabel>(item, "BtTxt");
        var progress = UIToolkits.FindComponent<UISprite>(item, "Progress");
        var progressTxt = UIToolkits.FindComponent<UILabel>(item, "ProgressTxt");
        var state = UIToolkits.FindComponent<UILabel>(item, "State");

        var collectlLab = UIToolkits.FindComponent<UILabel>(item, "CollectInfo");
        collectlLab.text = string.Format(Localization.Get("Archivement" + data.id.ToInt()), data.targets[data.currentProgress]);
        // Progress is capped at the stage target: with a target of 10, getNum 15 shows 10/10 and a
        // full bar, and getNum 4 shows 4/10 and a fill of 0.4.
        var currentProgress = System.Math.Min(data.getNum, data.targets[data.currentProgress]);
        progressTxt.text = string.Format("{0}/{1}", currentProgress, data.targets[data.currentProgress]);
        progress.fillAmount = (float)currentProgress / (float)data.targets[data.currentProgress];

        var name = string.Empty;
        var reward = data.rewards.Items[data.currentProgress];
        switch (reward.Type)
        {
            // Gold and pet points use fixed sprite names, while an item uses its item id's string
            // as the sprite name.
            case GameRewardType.Gold: name = "StoreGold2"; UIToolkits.FindComponent<UISprite>(item, "RewardImg").spriteName = name; UIToolkits.FindComponent<UILabel>(item, "RewardCount").text = reward.Value.ToString(); break;
            case GameRewardType.PetPoint: name = "UserInfoIcon1"; UIToolkits.FindComponent<UISprite>(item, "RewardImg").spriteName = name; UIToolkits.FindComponent<UILabel>(item, "RewardCount").text = reward.Value.ToString(); break;
            case GameRewardType.Item: name = reward.ItemId.ToString(); UIToolkits.FindComponent<UISprite>(item, "RewardImg").spriteName = name; UIToolkits.FindComponent<UILabel>(item, "RewardCount").text = reward.Value.ToString(); break;
        }

        // An unfinished stage shows the button, enabled only when claimable; a finished one hides
        // it, shows the State label and forces a full bar.
        if (data.state != ArchivementState.Finished)
        {
            state.gameObject.SetActive(false);
            rewardBtn.gameObject.SetActive(true);
            rewardBtn.gameObject.SetActive(true);

            if (data.state == ArchivementState.CanGetReward)
            {
                rewardBtn.isEnabled = true;
                rewardBtnTxt.text = "领取";
            }
            else
            {
                rewardBtn.isEnabled = false;
                rewardBtnTxt.text = "未完成";
            }
        }
        else
        {
            rewardBtn.gameObject.SetActive(false);
            state.gameObject.SetActive(true);
            progress.fillAmount = 1;
            progressTxt.text = string.Format("{0}/{1}", data.targets[data.currentProgress], data.targets[data.currentProgress]);
        }
    }
}
