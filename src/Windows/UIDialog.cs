using System;

/// <summary>When a stage dialog is asked for.</summary>
public enum DialogTriggerPos
{
    StageStart,
}

/// <summary>
/// Story dialogs at points of a stage. The line for stage N at pos is the localization entry
/// "Dialog_N_pos"; with no such entry the callback runs at once, otherwise after the player taps on.
/// </summary>
public class UIDialog : UIWindow
{
    private Action m_onFinished;

    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("NextBtn", () =>
        {
            HideWindow();
            Action callback = m_onFinished;
            m_onFinished = null;
            if (callback != null)
            {
                callback();
            }
        });
    }

    public void TriggerDialog(int stageNum, DialogTriggerPos pos, Action onFinished)
    {
        string key = "Dialog_" + stageNum + "_" + pos;
        string line = Localization.Get(key);
        // Localization gives the key back for an entry it does not have.
        if (line == key)
        {
            if (onFinished != null)
            {
                onFinished();
            }
            return;
        }
        m_onFinished = onFinished;
        GetChildComponent<UILabel>("TextLabel").text = line;
        ShowWindow();
    }
}
