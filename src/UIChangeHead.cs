/*
 * Bottom-anchored popup for changing the player's head image. Its two buttons call static Java
 * methods to take a photo or pick a local image, and UploadLocalImage takes image bytes, uploads
 * them and, on completion, updates the stored head.
 */
using UnityEngine;


public class UIChangeHead : UIWindow
{
    public UIChangeHead()
    {
    }

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Bottom;
    }


    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("TakePhotoBtn", OnTakePhoto);
        AddChildComponentMouseClick("SelectBtn", OnSelect);
        AddChildComponentMouseClick("CancleBtn", () =>
        {
            HideWindow();
        });
    }

    public override void OnShow()
    {
        base.OnShow();
    }

    private void OnSelect()
    {
        AndroidJavaClass jc = new AndroidJavaClass("net.landetro.fruitmix.LocalHead");
        jc.CallStatic("SelectLocalHead");
    }

    private void OnTakePhoto()
    {
        AndroidJavaClass jc = new AndroidJavaClass("net.landetro.fruitmix.LocalHead");
        jc.CallStatic("TakePhotoLocalHead");
    }

    public void UploadLocalImage(byte[] data)
    {
        HideWindow();
        // Without a cloud manager the window still closes, but nothing is uploaded.
        if(CloudLoginManager.Instance == null)
        {
            return;
        }
        CloudLoginManager.Instance.UploadHeadImage(data, () =>
        {
            // The name window's head is refreshed only while that window is visible; then the new
            // head URL is saved locally and user data is uploaded.
            if(UIWindowManager.Singleton.IsVisible<UIChangeName>())
            {
                UIWindowManager.Singleton.GetUIWindow<UIChangeName>().RefreshHead();
            }
            LocalUser.Current.LocalHead = CloudLoginManager.Instance.CurrentUser.HeadUrl;
            CloudLoginManager.Instance.UploadUserData();
        });
    }
}
