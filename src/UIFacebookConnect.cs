/*
 * Window that clears its IsFinished flag when created and calls RefreshState each time it is
 * shown.
 */
using UnityEngine;

public class UIFacebookConnect : UIWindow
{
    public bool IsFinished
    {
        get;
        set;
    }
    public override void OnCreate()
    {
        base.OnCreate();
        IsFinished = false;
    }

    public override void OnShow()
    {
        base.OnShow();
        RefreshState();
    }

    public void RefreshState()
    {
    }

    public override void OnHide()
    {
        base.OnHide();
    }
}
