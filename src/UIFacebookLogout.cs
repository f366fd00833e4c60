/*
 * Window that adds nothing to the base UIWindow creation step.
 */
using UnityEngine;

public class UIFacebookLogout : UIWindow
{

    public override void OnCreate()
    {
        base.OnCreate();
    }
}
