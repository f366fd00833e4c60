/// <summary>
/// Report popup: OK starts the UIWait indicator with 10 and the localized upload-wait message, and
/// Close closes the popup through LoginState. Hiding clears InputLabel so the next opening starts
/// empty.
/// </summary>
public class UIReport : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();

        //确认按钮,点击显示上传等待
        AddChildComponentMouseClick("OKBtn", () =>
        {          
            UIWindowManager.Singleton.GetUIWindow<UIWait>().StartWait(10, Localization.Get("WaitUploadReport"));            
        });

        //取消按钮,点击关闭窗口
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
        });
    }

    public override void OnHide()
    {
        base.OnHide();
        GetChildComponent<UIInput>("InputLabel").value = string.Empty;
    }
}
