/// <summary>
/// The login/map state's pop-ups, opened through UIWindowManager.
/// </summary>
public class LoginStateDefaultImpl : LoginState
{
    public override void PopUpStoreUI(UIStore.StoreTab tab)
    {
        UIStore store = UIWindowManager.Singleton.GetUIWindow<UIStore>();
        store.SetTab(tab);
        PopUpWindow(store);
    }

    public override void PopChallengeListUI()
    {
        CloseAllPopUpWindow();
        UIChallengeList list = UIWindowManager.Singleton.GetUIWindow<UIChallengeList>();
        list.ShowWindow();
        // The room is joined and its rank loaded unless a fresh rank is cached.
        list.InitCloudData();
        Timer.AddDelayFunc(() => RankManager.Singleton.CurLoadingState != RankManager.LoadingState.Loading, list.ShowWindowRefresh);
    }

    public override void PopUpStageInfo()
    {
        PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIStageInfo>());
    }
}
