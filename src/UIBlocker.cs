/*
 * Popup for a locked blocker that offers three ways through it: friends' help, spending an unlock
 * item or coins, or a direct unlock button. OnShow loads the blocker's tip and calls
 * RefreshBlocker. That method fills the star and price labels and, when cloud login has succeeded,
 * gathers the help messages for the current stage into m_listmsg. The Ask button reads that list
 * to choose between asking for more help and unlocking. Every unlocking path ends in
 * UnlockLevelAndGoToMap, which updates the map, marks the collected help messages read, uploads
 * user data and closes the popup.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class UIBlocker : UIWindow
{
    /// <summary>
    /// One slot per friend-help head; both the create loop and the refresh loop assume exactly
    /// three.
    /// </summary>
    private Transform[] m_socialHeads = new Transform[3];
    private UILabel m_needStar;
    private UILabel m_leftStar;
    private UILabel m_goldCost;
    private UILabel m_starCount;
    private UILabel m_dialogContent;
    private UILabel m_askLabel;
    private Transform m_pay;
    private Transform m_body;
    private UIButton m_askbtn;
    /// <summary>
    /// Help-agreement messages for the current stage, replaced on each refresh and left empty until
    /// login has succeeded.
    /// </summary>
    private List<CloudMessageData> m_listmsg;
    private NumberDrawer m_goldCostDrawer;
    private UISprite m_dialogImg;
    private Transform m_socialTrans;
    private Transform m_headTrans;

    public UIBlocker()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();
        // Only the social layout is used: this child is activated and the Other child is hidden,
        // and the lookups that follow search inside it.
        m_body = GetChildComponent<Transform>("Facebook");
        m_body.gameObject.SetActive(true);
        GetChildComponent<Transform>("Other").gameObject.SetActive(false);
        m_headTrans = UIToolkits.FindComponent<Transform>(m_body, "HeadTrans");
        for (int i = 0; i < 3; ++i)
        {
            m_socialHeads[i] = UIToolkits.FindComponent<Transform>(m_body, "Head" + (i + 1)); ;
        }
        m_needStar = UIToolkits.FindComponent<UILabel>(m_body, "CollectNeedLabel");
        m_leftStar = UIToolkits.FindComponent<UILabel>(m_body, "CollectLeftLabel");
        m_goldCost = UIToolkits.FindComponent<UILabel>(m_body, "CostGoldLabel");
        m_goldCostDrawer = UIToolkits.FindComponent<NumberDrawer>(m_body, "GoldCost");
        m_starCount = UIToolkits.FindComponent<UILabel>(m_body, "StarCountLabel");
        m_pay = UIToolkits.FindComponent<Transform>(m_body, "UnLockForBuy"); ;
        m_askLabel = UIToolkits.FindComponent<UILabel>(m_body, "AskBtnLabel");
        m_askbtn = UIToolkits.FindComponent<UIButton>(m_body, "AskBtn");
        m_listmsg = new List<CloudMessageData>();
        m_dialogContent = GetChildComponent<UILabel>("DialogContent");
        m_dialogImg = GetChildComponent<UISprite>("DialogImg");
        m_socialTrans = GetChildComponent<Transform>("UnLockForFacebook"); ;
        CapsConfig.Instance.LoadBlockerTips();
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        });
        UIToolkits.AddChildComponentMouseClick(m_body, "AskBtn", () =>
        {
            // With fewer agreements than this blocker requires, the friend request window opens;
            // otherwise the collected help is enough to unlock.
            if (m_listmsg.Count < CapsConfig.BlockHelpCountArray[GlobalVars.CurBlockerIndex])
            {
                UIWindowManager.Singleton.CreateWindow<UIFriendsRequest>().ShowFriendRequestUI(1);
            }
            else
            {
                UnlockLevelAndGoToMap();
            }
        });
        UIToolkits.AddChildComponentMouseClick(m_body, "BuyBtn", () =>
        {

            // An owned unlock item is spent first, and coins are charged only when UseItem returns
            // false.
            if (GameUserItemManager.Instance.UseItem(PurchasedItem.ItemPreGame_UnlockLevel))
            {
                UnlockLevelAndGoToMap();

                if (GameEnviroment.Instance.EnableTD)
                {
                    TDGAItem.OnUse(PurchasedItem.ItemPreGame_UnlockLevel.ToString(), 1);
                }
            }
            else
            {
                int price = CapsConfig.GetItemPrice(PurchasedItem.ItemPreGame_UnlockLevel);

                // With too few coins nothing is charged, and the store opens on its coin tab
                // instead.
                if (LocalUser.Current.Coins >= price)
                {
                    PaymentManager.GetInstance().ConsumeCoins(price);
                    if (GlobalVars.UseSFX)
                    {
                        AudioController.Play("Purchase");
                    }
                    if (GameEnviroment.Instance.EnableTD)
                    {
                        TDGAItem.OnPurchase(PurchasedItem.ItemPreGame_UnlockLevel.ToString(), 1, price);
                        TDGAItem.OnUse(PurchasedItem.ItemPreGame_UnlockLevel.ToString(), 1);
                    }
                    if (GameEnviroment.Instance.EnableUMeng)
                    {
                        Umeng.GA.Use(PurchasedItem.ItemPreGame_UnlockLevel.ToString(), 1, price);
                    }
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", price, "Blocker", "UnlockBlocker");
                    }
                    UnlockLevelAndGoToMap();
                }
                else
                {
                    LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
                }
            }
        });
        // Unlocks without any star, help or payment check.
        UIToolkits.AddChildComponentMouseClick(m_body, "UnlockBtn", () =>
        {
            UnlockLevelAndGoToMap();
        });
    }

    private void UnlockLevelAndGoToMap()
    {

        if (GameEnviroment.Instance.EnableTD)
        {
            GlobalVars.TDAccount.SetLevel(LocalUser.Current.StageAvailableCount);
        }
        if (GameEnviroment.Instance.EnableUMeng)
        {
            Umeng.GA.SetUserLevel(LocalUser.Current.StageAvailableCount);
        }
        // When IsAreaFirstStage is true, the area-tip flag is set to 1 and also written to DB
        // under the same name.
        if (MapController.Instance.IsAreaFirstStage())
        {
            GlobalVars.NeedPlayArearTip = 1;
            DB.SetInt("NeedPlayArearTip", GlobalVars.NeedPlayArearTip);
        }

        // The blocker is unlocked and the portals refreshed before the first upload, and the help
        // messages are marked read between the two uploads.
        MapController.Instance.UnlockBlocker();
        MapController.Instance.RefreshPortals();
        CloudLoginManager.Instance.UploadUserData(null,null);
        foreach(var msg in m_listmsg)
        {
            msg.Read(null,null);
        }
        CloudLoginManager.Instance.UploadUserData(null, null);
        LoginState.Instance.ClosePopUpWindow();
    }

    public override void OnShow()
    {
        base.OnShow();
        LoadTips();
        RefreshBlocker();
    }

    private void LoadTips()
    {
        if (CapsConfig.BlockerTips != null)
        {
            var tip = CapsConfig.BlockerTips[GlobalVars.CurBlockerIndex];
            if (tip != null)
            {
                m_dialogImg.spriteName = "BlockTip" + tip.BlockStage;
                m_dialogContent.text = tip.Content;
            }
        }
    }

    public void RefreshBlocker()
    {
        int totalStar = LocalUser.Current.TotalStar;
        m_needStar.text = string.Format(Localization.Get("UIUnlockCollectStars"), CapsConfig.BlockStarsArray[GlobalVars.CurBlockerIndex]); 
        // Remaining stars are the requirement minus the total, with no floor at zero: needing 60
        // with 45 collected shows 15, while 70 collected would show -10.
        m_leftStar.text = string.Format(Localization.Get("UIUnlockStillNeedStars"), CapsConfig.BlockStarsArray[GlobalVars.CurBlockerIndex] - totalStar);
        m_goldCost.text = string.Format(Localization.Get("UIUnlockCostGold"), CapsConfig.GetItemPrice(PurchasedItem.ItemPreGame_UnlockLevel));
        m_goldCostDrawer.SetNumberRapid(CapsConfig.GetItemPrice(PurchasedItem.ItemPreGame_UnlockLevel));
        m_starCount.text = totalStar + "/" + CapsConfig.BlockStarsArray[GlobalVars.CurBlockerIndex];

        // The loading indicator is switched off only on the logged-in branch below; without a
        // successful login it stays on and the social section is left as it was.
        WindowHelper.LoadingData(this, true);
        m_listmsg.Clear();
        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
        {
            WindowHelper.LoadingData(this, false);
            m_socialTrans.gameObject.SetActive(true);
            int count = CapsConfig.BlockHelpCountArray[GlobalVars.CurBlockerIndex];
            m_askbtn.gameObject.SetActive(true);
            m_askbtn.isEnabled = true;
            // Only messages of the help-agreement type whose data equals the current stage number
            // as text count toward this blocker.
            m_listmsg = CloudLoginManager.Instance.CurrentUser.Messages.Where(p => p.MsgType == KiiMsgType.AgreeUnLockHelp && 
                p.MsgData == GlobalVars.CurStageNum.ToString()).ToList();
            // The button label switches to unlocking once the agreements reach the required count.
            if (m_listmsg.Count >= count)
            {
                m_askLabel.text = Localization.Get("UnLockLevel");
            }
            else
            {
                m_askLabel.text = Localization.Get("UnLockAsk");
            }
            for (int i = 0; i < 3; ++i)
            {
                var trans = m_socialHeads[i];
                var socialHead = UIToolkits.FindComponent<SocialHeadTexture>(trans, "SocialHead");
                if (i < count)
                {
                    trans.gameObject.SetActive(true);
                    // This is rewritten for every visible head, so the last one wins: a count of 1
                    // leaves x at 100, 2 at 50 and 3 at 0.
                    m_headTrans.LocalPositionX((2 - i) * 50);
                    // Heads fill in message order; slots beyond the agreements received keep their
                    // frame but hide the image.
                    if (m_listmsg.Count > i)
                    {
                        var friend = CloudStore.Instance.GetFriend(m_listmsg[i].FromUserId);
                        socialHead.TryDisplayHead(friend.HeadUrl);
                    }
                    else
                    {
                        socialHead.HideImg();
                    }
                }
                else
                {
                    // Slots beyond the required count are hidden, and a count above three still
                    // shows only three heads.
                    trans.gameObject.SetActive(false);
                }
                
            }
        }
    }
}
