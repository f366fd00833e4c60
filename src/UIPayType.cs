/*
 * Payment-type window that only runs the base window creation.
 */
using UnityEngine;

public class UIPayType : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
    }
}
