/*
 * Closes this popup through the current game state when the OK button is clicked.
 */
using UnityEngine;

public class UIAbout: UIWindow {

    public override void OnCreate()
    {
        base.OnCreate();

        AddChildComponentMouseClick("OKBtn" , ()=>{
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);

        });
    }
}
