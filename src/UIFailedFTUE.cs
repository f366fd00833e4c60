/*
 * Failure prompt whose two buttons call the RestartFunc and NeedHelpFunc delegates set by the
 * caller; a button whose delegate is unset does nothing.
 */
using System;

public class UIFailedFTUE : UIWindow
{
    public System.Action RestartFunc;
    public System.Action NeedHelpFunc;
    public override void OnCreate()
    {
        base.OnCreate();

        base.AddChildComponentMouseClick("NeedHelpBtn", delegate()
        {
            if( null != NeedHelpFunc )
                NeedHelpFunc();
        });

        base.AddChildComponentMouseClick("TryAgainBtn", delegate()
        {
            if (null != RestartFunc)
                RestartFunc();
        });
    }
}
