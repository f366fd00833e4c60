/*
 * A popup whose OK button closes it through LoginState.
 */
using UnityEngine;

public class UIComeingSoon : UIWindow
{
	public override void OnCreate()
	{
		base.OnCreate();
		AddChildComponentMouseClick("OKBtn", delegate
		{
			LoginState.Instance.ClosePopUpWindow(true);
		});
	}
}
