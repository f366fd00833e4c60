/// <summary>
/// Quit confirmation popup: Confirm shows the loading screen and quits the application from its
/// callback, and Cancel closes the current popup. When shown during the map flow under the wechat
/// SDK, it also has the WeChat binding show its pause ad.
/// </summary>
public class UIQuitConfirm : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();

        AddChildComponentMouseClick("ConfirmBtn", () =>
        {
            UILoading.ShowLoading(() =>
            {
                UnityEngine.Application.Quit();
            });
        });

        AddChildComponentMouseClick("CancelBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });
    }

    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
    }

    public override void OnShow()
    {
        base.OnShow();
        if (GlobalVars.CurAppFlow == TAppFlow.Map)
        {
            if (GameEnviroment.Instance.GetSDKName() == "wechat")
            {
                WeChatBinding.Instance.ShowpauseAd();
            }
        }
    }
}
