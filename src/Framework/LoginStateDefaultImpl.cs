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
        UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().ShowWindow();
    }

    public override void PopUpStageInfo()
    {
        PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIStageInfo>());
    }
}
