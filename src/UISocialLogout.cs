/*
 * Shows a logout confirmation popup. Pressing OK uploads the user data and logs out only if that
 * upload succeeds. On failure, the OK button comes back with an error message. The close button
 * just dismisses the popup.
 */
using UnityEngine;

public class UISocialLogout : UIWindow {
	UILabel m_messageLabel;
	UISprite m_socialLoading;
	UIButton m_okBtn;

	public override void OnCreate ()
	{
		base.OnCreate ();
		m_messageLabel = GetChildComponent<UILabel> ("MessageLabel");
		m_okBtn = GetChildComponent<UIButton> ("OKBtn");
		m_socialLoading = GetChildComponent<UISprite> ("SocialLoading");
		UIToolkits.AddChildComponentMouseClick (m_okBtn.gameObject, () => {
			Debug.Log("Logout clicked");
			// OK stays hidden during the upload until the failure callback brings it back.
			m_okBtn.gameObject.SetActive(false);
			m_socialLoading.gameObject.SetActive(true);
			m_messageLabel.text = Localization.Get("WaitUploading");
			CloudLoginManager.Instance.UploadUserData(()=> {
				SocialLoginManager.Instance.LogOut();
			}, ()=> {
				m_socialLoading.gameObject.SetActive(false);
				m_okBtn.gameObject.SetActive(true);
				m_messageLabel.text = Localization.Get("UploadFailed");
			});
		});
		AddChildComponentMouseClick ("CloseBtn", () => {
			LoginState.Instance.ClosePopUpWindow(true);
		});
	}

	public override void OnShow ()
	{
		base.OnShow ();
		Debug.Log ("Logout UI Showed");
		// Every showing starts in the idle state, whatever state the last attempt left behind.
		m_okBtn.gameObject.SetActive (true);
		m_socialLoading.gameObject.SetActive (false);
	}

}
