/// <summary>
/// The daily reward popup shown on the map. It shows what LocalUser.CanGetDailyReward reports.
/// </summary>
public class UIDailyRewards : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        int reward;
        bool canGet = LocalUser.Current.CanGetDailyReward(out reward);
        GetChildComponent<UILabel>("RewardLabel").text = canGet ? reward.ToString() : string.Empty;
    }
}
