using System.Linq;

/// <summary>
/// The daily reward popup shown on the map: today's reward of the cycle in DailyRewards.txt, at the
/// place LocalUser.CanGetDailyReward reports. OKBtn takes it: it is given, and the day and the
/// rewards taken in a row are saved (DailyGetRewardDay, DailyRewardedDay).
/// </summary>
public class UIDailyRewards : UIWindow
{
    private GameRewards m_rewards;
    private int m_dayIndex;

    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        });
        AddChildComponentMouseClick("OKBtn", () =>
        {
            if (m_rewards != null)
            {
                m_rewards.Give();
                LocalUser.Current.DailyGetRewardDay = LocalUser.DayNumber(GlobalVars.ServerTime);
                LocalUser.Current.DailyRewardedDay = m_dayIndex + 1;
                DB.SetInt("DailyGetRewardDay", LocalUser.Current.DailyGetRewardDay);
                DB.SetInt("DailyRewardedDay", LocalUser.Current.DailyRewardedDay);
            }
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        m_rewards = null;
        if (LocalUser.Current.CanGetDailyReward(out m_dayIndex))
        {
            CapsConfig.Instance.DailyRewardsMap.TryGetValue(m_dayIndex + 1, out m_rewards);
        }
        GetChildComponent<UILabel>("RewardLabel").text = m_rewards == null ? string.Empty : string.Join(" ", m_rewards.Items.Select(r =>
            (r.Type == GameRewardType.Item ? Localization.Get("ItemName" + r.ItemId.ToInt()) : Localization.Get("Reward" + r.Type)) + " x" + r.Value));
        GetChildComponent<UIButton>("OKBtn").gameObject.SetActive(m_rewards != null);
    }
}
