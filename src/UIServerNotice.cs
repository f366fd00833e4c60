/*
 * Shows server notices from the local notice list one at a time. ShowNotice takes the first unread
 * notice and marks it read. It sizes the message label to the text, saves the whole list and pops
 * the window unless asked not to. OK acts on the notice's OKType: "url" opens OKContent and "ui"
 * with "UIStore" opens the coin store. After those, or for other types, the next unread notice is
 * shown in place. For other types the window closes once none are unread.
 */
using System;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

public class UIServerNotice : UIWindow
{
    private UIScrollView m_scrollview;
    private UILabel m_message;

    private NoticeItem m_notice;
    /// <summary>
    /// Label height in pixels for notices of up to 250 weighted characters.
    /// </summary>
    private int baseheaight = 300;

    public UIServerNotice()
        : base()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
        });
        AddChildComponentMouseClick("OKBtn", () =>
        {
            // m_notice stays null until ShowNotice has run, so OK just closes.
            if (m_notice == null)
            {
                LoginState.Instance.ClosePopUpWindow();
                return;
            }

            if (m_notice.OKType == "url")
            {
                Application.OpenURL(m_notice.OKContent);
                if (CloudStore.Instance.LocalNotice.Count(x => x.IsRead == false) > 0)
                {
                    this.ShowNotice(false);
                }
            }
            else if (m_notice.OKType == "ui")
            {
                if (m_notice.OKContent == "UIStore")
                {
                    if (GameEnviroment.Instance.EnableGA)
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("OpenShop:Notice");
                    LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
                    if (CloudStore.Instance.LocalNotice.Count(x => x.IsRead == false) > 0)
                    {
                        this.ShowNotice(false);
                    }
                }
            }
            else
            {
                if (CloudStore.Instance.LocalNotice.Count(x => x.IsRead == false) > 0)
                {
                    this.ShowNotice(false);
                }
                else
                {
                    LoginState.Instance.ClosePopUpWindow();
                }
            }

        });
        m_scrollview = GetChildComponent<UIScrollView>("Scroll View");
        m_message = GetChildComponent<UILabel>("MessageLabel");
    }

    public void ShowNotice(bool pop = true)
    {

        this.m_notice = CloudStore.Instance.LocalNotice.FirstOrDefault(p => p.IsRead == false);
        // The notice is marked read before the list is saved below, so the saved copy records it
        // as read.
        m_notice.IsRead = true;
        m_message.text = m_notice.DialogContent;
        var lineBreaks = m_notice.DialogContent.Count(p => p == '\n');
        // Each line break counts as 20 extra characters, since it takes a whole line of height.
        var weightedLength = m_notice.DialogContent.Length + lineBreaks * 20;
        if (weightedLength > 250)
        {
            // Example: 300 characters with 2 line breaks weigh 340; (340 - 250) / 18 is 5 in
            // integer division, times 30 gives 150, so the height is 450.
            m_message.height = baseheaight + (weightedLength - 250) / 18 * 30;
        }
        else
        {
            m_message.height = baseheaight;
        }

        // Scrolls back to the top after the label height changes.
        m_scrollview.ResetPosition();

        // The whole list is stored compressed as JSON under "ServerNotice", so read flags persist.
        DB.SetString("ServerNotice", ZipHelper.GZipCompressString(JsonConvert.SerializeObject(CloudStore.Instance.LocalNotice)));
        if (pop)
            LoginState.Instance.PopUpWindow(this);
    }

    public override void OnShow()
    {
        base.OnShow();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
    }
}
