/*
 * Shows a gift bag offer popup and holds the static entry points that decide when a bag is offered
 * and which one. The Pop methods check the server switch in CheckCanPop and filter the configured
 * bags. They pick a bag with the shared m_seed random and write its id into the window's m_BagId.
 * They then either hand the window to the map's pending-popup slot or push it onto the current
 * game state. OnShow reads that id to fill the title, prices and reward slots. Confirm goes
 * through BuyGiftBag to UIStore, and ProcessBuyGiftBag records the purchase, grants the rewards
 * and clears analyticsPosition.
 */
using System;
using System.Linq;
using Analytics;

using static BaseApplication;
using GameAnalyticsSDK.Wrapper;
using Newtonsoft.Json;
using UnityEngine;


public class UIGift : UIWindow
{
    private Transform m_rewardBoard;
    private Transform m_rewardBoard2;
    private UILabel m_priceOld;
    private UILabel m_priceNow;
    private UILabel m_priceSale;
    private UILabel m_titletxt;
    private UISprite m_title;
    private UISprite m_limitImg;
    private UISprite m_bg;
    /// <summary>
    /// Id of the bag on display. The static Pop methods set it before showing the window, and
    /// OnShow and OnConfirm look it up in CapsConfig.GiftBags.
    /// </summary>
    private int m_BagId;

    /// <summary>
    /// Tag joined into the start and end design events as position_bagId. It is emptied when the
    /// window is backed out of or a purchase completes.
    /// </summary>
    public static string analyticsPosition;

    public override void OnCreate()
    {
        base.OnCreate();

        this.m_title = GetChildComponent<UISprite>("Title");
        this.m_limitImg = GetChildComponent<UISprite>("BuyLimit");
        this.m_bg = GetChildComponent<UISprite>("BG");

        m_rewardBoard = GetChildComponent<Transform>("RewardBoard");
        m_rewardBoard2 = GetChildComponent<Transform>("RewardBoard2");
        m_priceNow = GetChildComponent<UILabel>("PriceNow");
        m_priceOld = GetChildComponent<UILabel>("PriceOld");
        m_priceSale = GetChildComponent<UILabel>("PriceSale");
        m_limitTrans1 = GetChildComponent<Transform>("LimitImg");
        m_limitTrans2 = GetChildComponent<Transform>("TopRight");
        m_titletxt = GetChildComponent<UILabel>("TitleTxt");

        AddChildComponentMouseClick("ConfirmBtn", OnConfirm);
        AddChildComponentMouseClick("CancelBtn", OnBack);

        // Scales the whole window by screen height against a 1136 reference, e.g. a height of 568
        // gives 0.5 and 1136 gives 1.
        float rate = BaseSingleton.Height / 1136f;
        mUIObject.transform.localScale = new Vector3(rate, rate, rate);
    }


    /// <summary>
    /// Static, so it is shared by every UIGift and is also handed on to UIStore and UIVIPAd
    /// windows.
    /// </summary>
    public static System.Action m_callback;

    public void OnBack()
    {
        if (m_callback != null)
            m_callback();

        // Cleared after running, so one assigned callback fires at most once through OnBack.
        m_callback = null;
        analyticsPosition = string.Empty;

        // Closes only when this window is the current popup, so backing out cannot close a
        // different popup.
        if (BaseSingleton.mCurGameState.GetPopUpWindow() == this)
            BaseSingleton.mCurGameState.ClosePopUpWindow();
    }

    private Transform m_limitTrans1;
    private Transform m_limitTrans2;

    public override void OnShow()
    {
        base.OnShow();
        var gift = CapsConfig.GiftBags.Find(p => p.Id == this.m_BagId);
        m_titletxt.text = gift.Name;

        // The limit markers show only for type 2 bags, the kind PopLimitGiftBag offers.
        m_limitTrans1.gameObject.SetActive(gift.type == 2);
        m_limitTrans2.gameObject.SetActive(gift.type == 2);

        Transform board;
        // Four or fewer rewards use RewardBoard2; five or more use RewardBoard. For example, 3
        // items fill RewardBoard2 and hide RewardBoard.
        if (gift.Rewards.Items.Count <= 4)
        {
            board = m_rewardBoard2;
            m_rewardBoard.gameObject.SetActive(false);
            m_rewardBoard2.gameObject.SetActive(true);
        }
        else
        {
            board = m_rewardBoard;
            m_rewardBoard.gameObject.SetActive(true);
            m_rewardBoard2.gameObject.SetActive(false);
        }

        m_priceNow.text = gift.PayPrice.ToString() + "元";
        m_priceOld.text = gift.Price.ToString() + "元";

        // Price divided by PayPrice, formatted with P0 as a whole percentage, so a ratio of 2
        // shows as 200 percent.
        m_priceSale.text = (gift.Price / gift.PayPrice).ToString("P0");

        // Walks the five slots RewardItem1..RewardItem5. It fills one slot per reward in order and
        // hides any slot past the reward count.
        for (int i = 0; i < 5; i++)
        {
            var item = board.FindChild("RewardItem" + (i + 1));
            if (i < gift.Rewards.Items.Count)
            {
                item.gameObject.SetActive(true);
                var image = item.FindChild<UISprite>("RewardIcon");
                // Reward types not listed here keep whatever sprite the slot already had.
                switch (gift.Rewards.Items[i].Type)
                {
                    case GameRewardType.Gold:
                        image.spriteName = "ItemGold";
                        break;
                    case GameRewardType.PetPoint:

                        image.spriteName = "BigPetPoint";
                        break;
                    case GameRewardType.Item:
                        // Item rewards use a sprite named after the item id.
                        image.spriteName = gift.Rewards.Items[i].ItemId.ToString();
                        break;
                }
                // Shows the amount as "x" plus the value, e.g. x3.
                item.FindChild<UILabel>("Num").text = "x" + gift.Rewards.Items[i].Value;
            }
            else
            {
                if (item != null)
                    item.gameObject.SetActive(false);
            }
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        this.m_isPop = true;
    }

    private string GetImageByType()
    {
        string result = this.m_BagId.ToString();
        if (result.StartsWith("Pop_"))
            result = result.Substring(4);

        if (result.StartsWith("Quit_"))
            result = result.Substring(5);


        return result;
    }

    private bool m_isPop = true;

    private void OnConfirm()
    {
        // If the id is not found in the config, the click does nothing.
        var bag = CapsConfig.GiftBags.Find(p => p.Id == TypeExtend.ToInt(m_BagId));
        if (bag != null)
        {
            // PayType 0 charges Price in coins through PaymentManager. When ConsumeCoins returns
            // false, the coin tab of the store opens and nothing is bought. Any other PayType goes
            // straight to the store purchase.
            if (bag.PayType == 0)
            {
                if (PaymentManager.GetInstance().ConsumeCoins((int)bag.Price))
                {
                    BuyGiftBag(bag);
                }
                else
                    LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
            }
            else
                BuyGiftBag(bag);
        }
    }

    //限购特价大礼包
    public static void PopLimitGiftBag()
    { 
        if (!CheckCanPop())
            return;

        if (LocalUser.Current.StageAvailableCount == 1) return;

        // Limited bags are type 2 bags the player has bought fewer than BuyCount times. A bag with
        // BuyCount 1 that was bought once drops out.
        var limitBags = CapsConfig.GiftBags.Where(p => p.type == 2
            && LocalUser.Current.HasBuyGiftBags[p.Id] < p.BuyCount).ToList();
        if (limitBags.Count == 0) return;
        // The bag is drawn before the stage gate below, so a player under OpenGiftStage finished
        // stages gets no popup.
        var giftbag = limitBags[m_seed.Next(0, limitBags.Count)];
        if (limitBags != null && limitBags.Count > 0 && LocalUser.Current.FinishedStageCount >= CustomConfig.OpenGiftStage)
        {
            UIGift window = UIWindowManager.Singleton.GetUIWindow<UIGift>();
            window.m_BagId = giftbag.Id;

            // In map flow the window is handed to SetPopWindowInMap instead of being popped
            // straight away.
            if (GlobalVars.CurAppFlow == TAppFlow.Map)
                GlobalVars.SetPopWindowInMap(window);
            else
                BaseSingleton.mCurGameState.PopUpSubWindow(window);
        }
    }

    //充值界面弹出大礼包
    public static void PopVipGiftBag()
    {
        if (!CheckCanPop())
            return;

        // Always offers bag id 2 through the VIP ad window and passes it UIGift's callback. There
        // is no stage or purchase-count check here.
        var window = UIWindowManager.Singleton.GetUIWindow<UIVIPAd>();
        window.m_giftbag = CapsConfig.GiftBags.FirstOrDefault(p => p.Id == 2);
        window.m_callback = UIGift.m_callback;

        if (GlobalVars.CurAppFlow == TAppFlow.Map)
            GlobalVars.SetPopWindowInMap(window);
        else
            BaseSingleton.mCurGameState.PopUpSubWindow(window);
    }

    /// <summary>
    /// An SDK-specific flag, when present, overrides the generic OpenGiftBag flag. For example,
    /// OpenGiftBag plus the SDK name set to 0 blocks popups even if OpenGiftBag is 1. Without that
    /// key the generic flag decides, and any nonzero value allows the popup.
    /// </summary>
    public static bool CheckCanPop()
    {
        //是否可弹出礼包
        if (ServerFlag.Instance.ContainsKey("OpenGiftBag" + GameEnviroment.Instance.GetSDKName()))
        {
            if (ServerFlag.Instance.GetIntFlag("OpenGiftBag" + GameEnviroment.Instance.GetSDKName()) == 0)
                return false;
        }
        else
        {
            if (ServerFlag.Instance.GetIntFlag("OpenGiftBag") == 0)
                return false;
        }

        return true;
    }

    //挑战失败弹出的礼包
    public static bool PopFailedGiftBag()
    {
        if (!CheckCanPop())
            return false;

        //第一次弹出ID=3的，之后随机弹出
        if (LocalUser.Current.HasBuyGiftBags[3] == 0)
            return PopBagImmediate(CapsConfig.GiftBags.FirstOrDefault(p => p.Id == 3));
        else
            return PopNormalGitBag();
    }

    /// <summary>
    /// Returns false for a null bag or below the stage gate. Otherwise it always uses
    /// PopUpSubWindow, whatever the app flow.
    /// </summary>
    private static bool PopBagImmediate(GiftBag bag)
    {
        if (bag != null && LocalUser.Current.FinishedStageCount >= CustomConfig.OpenGiftStage)
        {
            UIGift window = UIWindowManager.Singleton.GetUIWindow<UIGift>();
            window.m_BagId = bag.Id;

            BaseSingleton.mCurGameState.PopUpSubWindow(window);
            return true;
        }
        return false;
    }

    //普通大礼包
    public static bool PopNormalGitBag()
    {
        if (!CheckCanPop())
            return false;

        if (LocalUser.Current.StageAvailableCount == 1) return false;

        // Normal pops draw only from type 0 bags, the VIP bag (pay index 7) only while the player
        // has no VIP days, so a VIP player's draw never comes back to it.
        var normalBags = CapsConfig.GiftBags.Where(p => p.type == 0 && (p.PayIndex != 7 || LocalUser.Current.GetVipDays() < 0)).ToList();
        if (normalBags.Count == 0) return false;
        // Uniform pick among the eligible bags, using the shared m_seed.
        var giftbag = normalBags[m_seed.Next(0, normalBags.Count)];
        if (normalBags != null && normalBags.Count > 0 && LocalUser.Current.FinishedStageCount >= CustomConfig.OpenGiftStage)
        {
            //购买VIP，弹出VIP出售
            if (giftbag.PayIndex == 7)
            {
                if (LocalUser.Current.GetVipDays() < 0)
                {
                    UIVIPAd window = UIWindowManager.Singleton.GetUIWindow<UIVIPAd>(); ;
                    window.m_giftbag = giftbag;
                    window.m_callback = UIGift.m_callback;

                    if (GlobalVars.CurAppFlow == TAppFlow.Map)
                        GlobalVars.SetPopWindowInMap(window);
                    else
                        BaseSingleton.mCurGameState.PopUpSubWindow(window);

                    return true;
                }
                else
                    return PopNormalGitBag();
            }
            else
            {
                // Every non-VIP bag opens in this UIGift window with its id stored for OnShow.
                UIGift window = UIWindowManager.Singleton.GetUIWindow<UIGift>();
                window.m_BagId = giftbag.Id;

                if (GlobalVars.CurAppFlow == TAppFlow.Map)
                    GlobalVars.SetPopWindowInMap(window);
                else
                    BaseSingleton.mCurGameState.PopUpSubWindow(window);

                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// One Random shared by every static pop method, created once with the class.
    /// </summary>
    private static System.Random m_seed = new System.Random();

    /// <summary>
    /// Logs the start event, then hands the bag id and the static callback to UIStore to perform
    /// the purchase.
    /// </summary>
    private void BuyGiftBag(GiftBag bag)
    {
        GA_Wrapper.AddDesignEvent("BuyPopGiftBagStart:"+ UIGift.analyticsPosition+"_"+bag.Id);
        var window = UIWindowManager.Singleton.GetUIWindow<UIStore>();
        window.BuyGiftBag(bag.Id,m_callback);
        
    }

    /// <summary>
    /// HasBuyGiftBags is indexed by bag id and counts purchases. It is saved locally and uploaded,
    /// so the BuyCount filter in PopLimitGiftBag and the bag 3 check in PopFailedGiftBag see the
    /// new count.
    /// </summary>
    public void ProcessBuyGiftBag(GiftBag bag)
    {
        LocalUser.Current.HasBuyGiftBags[bag.Id]++;
        DB.SetIntArray("HasBuyGiftBags", LocalUser.Current.HasBuyGiftBags);
        CloudLoginManager.Instance.UploadUserData();

        // Hides this window and closes the popup before the reward popup opens.
        HideWindow();
        LoginState.Instance.ClosePopUpWindow();

        UIGetGiftBag.Pop(bag.Rewards, null);
        if (GlobalVars.UseSFX)
            AudioController.Play("Purchase");

        GA_Wrapper.AddDesignEvent("BuyPopGiftBagEnd:" + UIGift.analyticsPosition + "_" + bag.Id);
        analyticsPosition = string.Empty; 
    }
}
