/*
 * Popup whose close and back buttons both only close the current popup.
 */
using Analytics;

using UnityEngine;

public class UIHeartFull : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("CloseBtn", ()=>{LoginState.Instance.ClosePopUpWindow();});
        AddChildComponentMouseClick("BackBtn", () => { LoginState.Instance.ClosePopUpWindow(); });
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
    }
}
