using UnityEngine;
using System.Collections.Generic;

public class UIActivity : UIWindow {

    private UISprite m_progress;
    private UILabel m_txt;
    private UILabel m_name;
    private UILabel m_time;
    private UILabel m_title;
    private UISprite m_targetImg;
    private List<Transform> m_Items = new List<Transform>();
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
                // Disabled before the request so repeated taps cannot claim twice. Refresh
                // re-enables it only if another reward is claimable.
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
        // Progress is saved before reading, so the counts shown match the stored values.
        ActivityManager.Singleton.SaveDailyActivityProgress();
        ActivityManager.ActivityDailyData activityData = ActivityManager.Singleton.GetCurrentDailyActivity();
        int activeRewardIndex = ActivityManager.Singleton.DailyActivityRewardProgress;
        
        int targetProgress = 0;
        int activeProgress = 0;
        activeProgress = ActivityManager.Singleton.DailyActivityProgress;
        // An index past 2 means all three rewards are taken. The display is pinned to the last
        // goal and shown as full.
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

        // targetProgress comes from nums. A zero entry would make this division produce a
        // non-finite fill.
        m_progress.fillAmount = (float)activeProgress / (float)targetProgress;
        m_txt.text = activeProgress + "/" + targetProgress;
        m_name.text = string.Format(Localization.Get("ActivityDes" + activityData.id), targetProgress);
        m_title.text = Localization.Get("ActivityTitle" + activityData.id);

        m_rewardTrans.Clear();

        m_targetImg.spriteName = CapBlock.CollectColorToIcon(activityData.color);
        for (int i = 0; i < m_Items.Count; i++)
        {
            m_Items[i].gameObject.SetActive(false);

            if (i < activityData.rewards.Count)
            {
                int add = activityData.nums[i];
                int all = activityData.nums[activityData.nums.Length - 1];

                Transform temp = m_Items[i];
                temp.gameObject.SetActive(true);
                UISprite tempItem = UIToolkits.FindComponent<UISprite>(temp, "Item");
                UILabel tempNum = UIToolkits.FindComponent<UILabel>(temp, "Num");
                UISprite tempState = UIToolkits.FindComponent<UISprite>(temp, "State");
                UILabel tempTxt1 = UIToolkits.FindComponent<UILabel>(temp, "P1");
                UILabel tempTxt3 = UIToolkits.FindComponent<UILabel>(temp, "P3");
                
                tempState.gameObject.SetActive(false);
                if (activityData.rewards[i].Items[0].Type == GameRewardType.Item)
                {
                    tempItem.spriteName = activityData.rewards[i].Items[0].ItemId.ToString();
                }
                if (activityData.rewards[i].Items[0].Type == GameRewardType.Gold)
                {
                    tempItem.spriteName = "ItemGold";
                }
                tempNum.text = "x" + activityData.rewards[i].Items[0].Value.ToString();
                tempTxt1.text = add.ToString();
                tempTxt3.text = all.ToString();
                temp.gameObject.SetActive(true);
                // Rewards with an index below the claimed count show the claimed-state icon
                // instead of the amount.
                if (ActivityManager.Singleton.DailyActivityRewardProgress > i)
                {
                    tempNum.gameObject.SetActive(false);
                    tempState.gameObject.SetActive(true);
                }
                // Only the current unclaimed reward, once its goal is reached, is handed to the
                // claim request.
                if (ActivityManager.Singleton.DailyActivityRewardProgress == i && ActivityManager.Singleton.DailyActivityProgress >= add)
                {
                    m_rewardTrans.Add(tempItem.transform);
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

        UILabel tempBtTxt = GetChildComponent<UILabel>("BtTxt");
        tempBtTxt.text = "领取奖励";

        if(ActivityManager.Singleton.IsDailyActivityFinished())
        {
            tempBtTxt.text = "明日继续";
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        long second = 0;
        bool isInTime = false;
        string countDown = StringHelper.GetTimeCountDownString(out second , out isInTime);

        // The label is updated only while the event is running. Otherwise it keeps its last text.
        if(isInTime)
        {
            m_time.text = "距离活动结束还有   " + countDown;
        }
    }
}
