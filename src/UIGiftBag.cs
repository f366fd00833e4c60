/*
 * Popup that offers gift bag id 3. OnShow shows up to three of its reward items, marking
 * time-limited ones with the second frame, and fills the old price, new price and sale ratio. OK
 * checks the paying method and buys bag 3 through UIStore; Close just closes the popup.
 */
using System.Linq;
using Analytics;
using UnityEngine;
using GameAnalyticsSDK.Wrapper;

public class UIGiftBag : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("OKBtn", () =>
        {
            Initor.CheckPayingMethod();
            // The purchase callback closes the popup through a 0.01 s Timer delay rather than at
            // once.
            UIWindowManager.Singleton.GetUIWindow<UIStore>().BuyGiftBag(3, () => { Timer.AddDelayFunc(0.01f, () => { LoginState.Instance.ClosePopUpWindow(); }); });
        });
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
        });
    }

    public override void OnHide()
    {
        base.OnHide();
    }

    public override void OnShow()
    {
        base.OnShow();
        // Bag id 3 is the same bag PopFailedGiftBag offers on a player's first failure.
        var giftbag = CapsConfig.GiftBags.FirstOrDefault(p=>p.Id == 3);
        var item = GetChildComponent<Transform>("ItemTrans");

        // Three slots, Item1..Item3; slots beyond the reward count are hidden.
        for (int i = 0; i < 3; i++)
        {
            var trans = item.FindComponent<Transform>("Item" + (i + 1));
            if (giftbag.Rewards.Items.Count > i)
            {
                trans.gameObject.SetActive(true);
                trans.FindComponent<UISprite>("ItemImg").spriteName = giftbag.Rewards.Items[i].ItemId.ToString();
                // Rewards with a TimeLimit above 0 get Frame2, the others Frame1.
                if (giftbag.Rewards.Items[i].TimeLimit > 0)
                {
                    trans.FindComponent<UISprite>("Frame1").gameObject.SetActive(false);
                    trans.FindComponent<UISprite>("Frame2").gameObject.SetActive(true);
                }
                else
                {
                    trans.FindComponent<UISprite>("Frame1").gameObject.SetActive(true);
                    trans.FindComponent<UISprite>("Frame2").gameObject.SetActive(false);
                }
            }
            else
            {
                trans.gameObject.SetActive(false);
            }
        }

        GetChildComponent<UILabel>("PriceOld").text = giftbag.Price.ToString() + "元";
        GetChildComponent<UILabel>("PriceNow").text = giftbag.PayPrice.ToString() + "元";
        // Price over PayPrice as a P0 percentage, e.g. a ratio of 3 reads 300 percent.
        GetChildComponent<UILabel>("SaleTxt1").text = (giftbag.Price/giftbag.PayPrice).ToString("P0");
        GetChildComponent<UILabel>("PriceTxt").text = giftbag.PayPrice+"元抢购";
    }
}
