/*
 * Shows today's tiered activity: a progress bar toward the current goal, up to three reward slots,
 * and a button that claims the reward that is ready now. OnCreate finds the widgets and wires the
 * buttons. OnShow and the claim callback both call Refresh, which rebuilds every label and slot
 * from ActivityManager. Refresh also fills m_rewardTrans, which decides whether OK is enabled and
 * is handed to the claim call. The claim callback refreshes again and closes the popup once the
 * day's activity is finished, while OnUpdate keeps the countdown label current each frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIActivity : UIWindow {

    private UISprite m_progress;
    private UILabel m_txt;
    private UILabel m_name;
    private UILabel m_time;
    private UILabel m_title;
    private UISprite m_targetImg;
    /// <summary>
    /// Reward slots Item1 to Item3, found once in OnCreate; Refresh shows only as many as the
    /// activity has rewards.
    /// </summary>
    private List<Transform> m_Items = new List<Transform>();
    /// <summary>
    /// Icon transforms of the rewards that can be claimed now. Refresh clears and refills this
    /// list, the OK button's enabled state follows whether it is empty, and the claim call receives
    /// it as an array.
    /// </summary>
    private List<Transform> m_rewardTrans = new List<Transform>();

    
    public override void OnCreate()
    {
        base.OnCreate();
        m_progress = GetChildComponent<UISprite>("Progress");
        m_targetImg = GetChildComponent<UISprite>("TargetImg");
        m_txt = GetChildComponent<UILabel>("ProgressTxt");
        m_name = GetChildComponent<UILabel>("ActivityName");
        m_time = GetChildComponent<UILabel>("ActivityTime");
        m_title = GetChildComponent<UILabel>("Title");
        AddChildComponentMouseClick("CancelBtn", () =>
            {
                LoginState.Instance.ClosePopUpWindow(true);
            });
        AddChildComponentMouseClick("OKBtn", () =>
            {
                // Disabled right away so the button cannot start a second claim before the
                // callback runs; the Refresh in the callback enables it again only if another
                // reward is ready.
                GetChildComponent<UIButton>("OKBtn").isEnabled = false;
                ActivityManager.Singleton.GetDailyActivityReward(m_rewardTrans.ToArray() ,()=> {
                    Refresh();
                    if(ActivityManager.Singleton.IsDailyActivityFinished())
                    {
                        LoginState.Instance.ClosePopUpWindow(true);
                    }
                });

            });

        for (int i = 0; i < 3; i++)
        {
            m_Items.Add(GetChildComponent<Transform>("Item" + (i + 1)));
        }
    }

    public override void OnShow()
    {
        base.OnShow();

        Refresh();
    }

    private void Refresh()
    {
        // Saves progress first, then reads the current activity, the index of the next unclaimed
        // tier and the progress count that the rest of Refresh uses.
        ActivityManager.Singleton.SaveDailyActivityProgress();
        ActivityManager.ActivityDailyData activityData = ActivityManager.Singleton.GetCurrentDailyActivity();
        int activeRewardIndex = ActivityManager.Singleton.DailyActivityRewardProgress;
        
        int targetProgress = 0;
        int activeProgress = 0;
        activeProgress = ActivityManager.Singleton.DailyActivityProgress;
        // An index above 2 means every tier has been claimed, so the bar is pinned to the last
        // goal and shown full. For example, with nums {10,20,30} and index 3, the index becomes 2
        // and the label reads 30/30.
        if(activeRewardIndex > 2)
        {
            activeRewardIndex = activityData.nums.Length - 1;
            targetProgress = activityData.nums[activeRewardIndex];
            activeProgress = targetProgress;
        }
        else
        {
            targetProgress = activityData.nums[activeRewardIndex];
        }

        // With nums {10,20,30}, tier index 1 and progress 15, the goal is 20, the bar is 0.75 full
        // and the label reads 15/20.
        m_progress.fillAmount = (float)activeProgress / (float)targetProgress;
        m_txt.text = activeProgress + "/" + targetProgress;
        m_name.text = string.Format(Localization.Get("ActivityDes" + activityData.id), targetProgress);
        m_title.text = Localization.Get("ActivityTitle" + activityData.id);

        m_rewardTrans.Clear();

        m_targetImg.spriteName = CapBlock.CollectColorToIcon(activityData.color);
        for (int i = 0; i < m_Items.Count; i++)
        {
            m_Items[i].gameObject.SetActive(false);

            // Slots past the number of rewards stay hidden by the SetActive(false) above.
            if (i < activityData.rewards.Count)
            {
                // Each slot shows its own tier goal next to the last tier's goal, so every slot
                // carries the final target.
                int rewardGoal = activityData.nums[i];
                int finalGoal = activityData.nums[activityData.nums.Length - 1];

                Transform itemTrans = m_Items[i];
                itemTrans.gameObject.SetActive(true);
                UISprite itemIcon = UIToolkits.FindComponent<UISprite>(itemTrans, "Item");
                UILabel numLabel = UIToolkits.FindComponent<UILabel>(itemTrans, "Num");
                UISprite stateIcon = UIToolkits.FindComponent<UISprite>(itemTrans, "State");
                UILabel rewardGoalLabel = UIToolkits.FindComponent<UILabel>(itemTrans, "P1");
                UILabel finalGoalLabel = UIToolkits.FindComponent<UILabel>(itemTrans, "P3");
                
                stateIcon.gameObject.SetActive(false);
                // Only the first entry of each reward is shown. Items use their id as the sprite
                // name and gold uses a fixed sprite, while any other type keeps whatever sprite
                // the slot already had.
                if (activityData.rewards[i].Items[0].Type == GameRewardType.Item)
                {
                    itemIcon.spriteName = activityData.rewards[i].Items[0].ItemId.ToString();
                }
                if (activityData.rewards[i].Items[0].Type == GameRewardType.Gold)
                {
                    itemIcon.spriteName = "ItemGold";
                }
                numLabel.text = "x" + activityData.rewards[i].Items[0].Value.ToString();
                rewardGoalLabel.text = rewardGoal.ToString();
                finalGoalLabel.text = finalGoal.ToString();
                itemTrans.gameObject.SetActive(true);
                // Tiers below the reward index are already claimed: the count is hidden and the
                // state icon is shown instead.
                if (ActivityManager.Singleton.DailyActivityRewardProgress > i)
                {
                    numLabel.gameObject.SetActive(false);
                    stateIcon.gameObject.SetActive(true);
                }
                // A reward is claimable only for the tier equal to the reward index, once progress
                // reaches its goal, so this list holds at most one icon per Refresh.
                if (ActivityManager.Singleton.DailyActivityRewardProgress == i && ActivityManager.Singleton.DailyActivityProgress >= rewardGoal)
                {
                    m_rewardTrans.Add(itemIcon.transform);
                }
            }
        }

        if(m_rewardTrans.Count > 0)
        {
            GetChildComponent<UIButton>("OKBtn").isEnabled = true;
        }
        else
        {
            GetChildComponent<UIButton>("OKBtn").isEnabled = false;
        }

        UILabel btnLabel = GetChildComponent<UILabel>("BtTxt");
        btnLabel.text = "领取奖励";

        // The button caption switches to its second text once the day's activity is finished.
        if(ActivityManager.Singleton.IsDailyActivityFinished())
        {
            btnLabel.text = "明日继续";
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        long second = 0;
        bool isInTime = false;
        // The label changes only while isInTime is true; outside that window it keeps its last
        // text.
        string countDown = StringHelper.GetTimeCountDownString(out second , out isInTime);

        if(isInTime)
        {
            m_time.text = "距离活动结束还有   " + countDown;
        }
    }
}
