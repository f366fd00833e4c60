using System;

/// <summary>
/// Offers the VIP gift bag m_giftbag. Buying goes through the store; closing, or the purchase's
/// end, runs m_callback once (it is UIGift's pending callback).
/// </summary>
public class UIVIPAd : UIWindow
{
    public Action m_callback;
    public GiftBag m_giftbag;

    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("OKBtn", () =>
        {
            if (m_giftbag == null)
            {
                OnBack();
                return;
            }
            Initor.CheckPayingMethod();
            UIWindowManager.Singleton.GetUIWindow<UIStore>().BuyGiftBag(m_giftbag.Id, OnBack);
        });
        AddChildComponentMouseClick("CloseBtn", OnBack);
    }

    public override void OnShow()
    {
        base.OnShow();
        if (m_giftbag != null)
        {
            GetChildComponent<UILabel>("NameLabel").text = m_giftbag.Name;
            GetChildComponent<UILabel>("PriceLabel").text = m_giftbag.PayPrice + "元";
        }
    }

    private void OnBack()
    {
        Action callback = m_callback;
        m_callback = null;
        if (callback != null)
        {
            callback();
        }
        // Closes only when this window is the current popup, so one opened on top stays.
        if (BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() == this)
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        }
    }
}
