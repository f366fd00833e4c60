using System;

/// <summary>
/// The shared message popup. Show offers one OK button; ShowConfirm offers two buttons, each running
/// its own callback. The box goes through the current game state's popup stack, so callers close it
/// with ClosePopUpWindow.
/// </summary>
public class UIMessageBox : UIWindow
{
    // Font size asked for by SetFontSize; used by the next Show/ShowConfirm only. Zero: the view's size.
    private static int s_nextFontSize;

    private UILabel m_titleLabel;
    private UILabel m_textLabel;
    private UIButton m_okBtn;
    private UIButton m_cancelBtn;
    private UIButton m_confirmBtn;
    private int m_defaultFontSize;

    private Action m_onOk;
    private Action m_onCancel;
    private Action m_onConfirm;

    public override void OnCreate()
    {
        base.OnCreate();

        m_titleLabel = GetChildComponent<UILabel>("TitleLabel");
        m_textLabel = GetChildComponent<UILabel>("TextLabel");
        m_okBtn = GetChildComponent<UIButton>("OKBtn");
        m_cancelBtn = GetChildComponent<UIButton>("CancelBtn");
        m_confirmBtn = GetChildComponent<UIButton>("ConfirmBtn");
        m_defaultFontSize = m_textLabel.fontSize;

        // Without a callback a button just closes the box; a given callback does its own closing.
        AddChildComponentMouseClick("OKBtn", () => RunOrClose(m_onOk));
        AddChildComponentMouseClick("CancelBtn", () => RunOrClose(m_onCancel));
        AddChildComponentMouseClick("ConfirmBtn", () => RunOrClose(m_onConfirm));
    }

    private void RunOrClose(Action callback)
    {
        if (callback != null)
        {
            callback();
        }
        else
        {
            Close();
        }
    }

    /// <summary>Text size of the next message box shown.</summary>
    public static void SetFontSize(int size)
    {
        s_nextFontSize = size;
    }

    /// <summary>
    /// Shows text with an OK button. popAsSub keeps the current popup open underneath (as a sub
    /// window); false replaces it. title is a localization key for the title line.
    /// </summary>
    public static void Show(string text, bool popAsSub = true, Action onOk = null, string title = null)
    {
        UIMessageBox box = UIWindowManager.Singleton.GetUIWindow<UIMessageBox>();
        box.m_onOk = onOk;
        box.m_onCancel = null;
        box.m_onConfirm = null;
        box.SetTexts(text, title);
        box.m_okBtn.gameObject.SetActive(true);
        box.m_cancelBtn.gameObject.SetActive(false);
        box.m_confirmBtn.gameObject.SetActive(false);
        UIToolkits.FindComponent<UILabel>(box.m_okBtn.transform, "Label").text = Localization.Get("Confirm");
        box.Pop(popAsSub);
    }

    /// <summary>
    /// Shows text with two buttons: the first (left) runs onCancel under cancelText, the second runs
    /// onConfirm under confirmText. The callbacks close the box themselves.
    /// </summary>
    public static void ShowConfirm(string text, bool popAsSub, Action onCancel, Action onConfirm,
        string cancelText, string confirmText, string title = null)
    {
        UIMessageBox box = UIWindowManager.Singleton.GetUIWindow<UIMessageBox>();
        box.m_onOk = null;
        box.m_onCancel = onCancel;
        box.m_onConfirm = onConfirm;
        box.SetTexts(text, title);
        box.m_okBtn.gameObject.SetActive(false);
        box.m_cancelBtn.gameObject.SetActive(true);
        box.m_confirmBtn.gameObject.SetActive(true);
        UIToolkits.FindComponent<UILabel>(box.m_cancelBtn.transform, "Label").text =
            cancelText != null ? cancelText : Localization.Get("Cancel");
        UIToolkits.FindComponent<UILabel>(box.m_confirmBtn.transform, "Label").text =
            confirmText != null ? confirmText : Localization.Get("Confirm");
        box.Pop(popAsSub);
    }

    private void SetTexts(string text, string title)
    {
        m_textLabel.text = text;
        m_textLabel.fontSize = s_nextFontSize > 0 ? s_nextFontSize : m_defaultFontSize;
        s_nextFontSize = 0;
        m_titleLabel.text = string.IsNullOrEmpty(title) ? string.Empty : Localization.Get(title);
    }

    private void Pop(bool popAsSub)
    {
        BaseApplication app = BaseApplication.BaseSingleton;
        if (app == null || app.mCurGameState == null)
        {
            ShowWindow();
            return;
        }
        // Already the current popup: the new texts and buttons are in place, nothing to push.
        if (app.mCurGameState.GetPopUpWindow() == this)
        {
            return;
        }
        if (popAsSub)
        {
            app.mCurGameState.PopUpSubWindow(this);
        }
        else
        {
            app.mCurGameState.PopUpWindow(this);
        }
    }

    private void Close()
    {
        BaseApplication app = BaseApplication.BaseSingleton;
        if (app != null && app.mCurGameState != null && app.mCurGameState.GetPopUpWindow() == this)
        {
            app.mCurGameState.ClosePopUpWindow();
        }
        else
        {
            HideWindow();
        }
    }
}
