/*
 * Window subclass with only an empty constructor; all behaviour is inherited from UIWindow.
 */
using UnityEngine;

public class UINewInviteFriends : UIWindow {


	public UINewInviteFriends(){
	
	}
}
