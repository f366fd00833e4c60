/// <summary>
/// Offers a heart for watching a video. No video service is reachable here, so it only closes.
/// </summary>
public class UIWatchVideo : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        });
    }
}
