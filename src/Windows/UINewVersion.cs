/// <summary>
/// Tells that a newer version is out. OK opens the store page; close dismisses the popup.
/// </summary>
public class UINewVersion : UIWindow
{
    private int m_serverVersion;
    private int m_clientVersion;

    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("OKBtn", () =>
        {
            GameEnviroment.Instance.OpenMarket();
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        });
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        });
    }

    /// <summary>The version numbers to show: the server's newest and this client's.</summary>
    public void SetNewVersion(int serverVersion, int clientVersion)
    {
        m_serverVersion = serverVersion;
        m_clientVersion = clientVersion;
    }

    public override void OnShow()
    {
        base.OnShow();
        GetChildComponent<UILabel>("VersionLabel").text = m_clientVersion + " -> " + m_serverVersion;
    }
}
