/*
 * Pop-up whose cancel button closes the current game state's pop-up; it also caches a social login
 * button and keeps a flag set through SetPopAsSub.
 */
using UnityEngine;

public class UINeedLogin : UIWindow {

	private UIButton m_socialLoginBtn;

	private bool m_bPopAsSub;


	public UINeedLogin(){
	
	}

	override public void OnCreate(){
		base.OnCreate();

		AddChildComponentMouseClick("CancelBtn",()=>{
			BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true,false);
		});

    
        m_socialLoginBtn = GetChildComponent<UIButton>("SocialLoginBtn");
	}

	override public void OnShow()
	{
		base.OnShow();
	}

	public void SetPopAsSub(bool popAsSub)
	{
		m_bPopAsSub = popAsSub;
	}

}
