/*
 * Buy dialog for the item in GlobalVars.UsingItem. OnShow loads its price, name and description
 * with a quantity of one, and the up and down buttons change the quantity and the cost. OK spends
 * the coins, adds the items and reports the purchase. Whether the window is the current popup,
 * checked after the show effect, decides how it closes and how a lack of coins is handled.
 * ShowItems is the other way in: it shows the window directly with the dark backdrop.
 */
using UnityEngine;

public class UIGetItem :UIWindow
{
    private UILabel m_needGold;
    private UILabel m_itemName;
    private UILabel m_itemDes;
    private UISprite m_dark;
    /// <summary>
    /// Total coins for the purchase; RefreshItem and the two quantity buttons keep it equal to
    /// m_buyItem.Price times m_buycount.
    /// </summary>
    private int m_useGold;
    private GameItem m_buyItem;
    private ItemSprite m_itemSprite;
    private int m_buycount = 1;
    private UILabel m_itemCount;
    /// <summary>
    /// True only when this window is the current game state's popup; set in OnShowEffectPlayOver
    /// and cleared in OnHide.
    /// </summary>
    private bool m_canPopStore;

    public override void OnCreate()
    {
        base.OnCreate();
        m_needGold = GetChildComponent<UILabel>("NeedGold");
        m_itemSprite = GetChildComponent<ItemSprite>("ItemIcon");
        m_itemName = GetChildComponent<UILabel>("ItemName");
        m_itemDes = GetChildComponent<UILabel>("ItemDes");
        m_dark = GetChildComponent<UISprite>("Dark");
        m_itemCount = GetChildComponent<UILabel>("ItemCount");
        AddChildComponentMouseClick("BtUp", delegate
            {
                // There is no upper limit here; at a price of 30, going from 2 to 3 raises the
                // cost from 60 to 90.
                m_buycount++;
                m_itemSprite.SetItemNum(m_buycount);
                m_useGold = m_buyItem.Price * m_buycount;
                m_needGold.text = m_useGold.ToString();
                m_itemCount.text = "x" + m_buycount;
                
            });

        AddChildComponentMouseClick("BtDown", delegate
            {
                // The quantity never drops below 1.
                if (m_buycount > 1)
                {
                    m_buycount--;
                    m_itemSprite.SetItemNum(m_buycount);
                    m_itemCount.text = "x" + m_buycount;
                    m_useGold = m_buyItem.Price * m_buycount;
                    m_needGold.text = m_useGold.ToString();
                }
            });

        AddChildComponentMouseClick("OKBtn", OnConfirmClicked);
        AddChildComponentMouseClick("CloseBtn", delegate()
            {
                // As a popup, closing also resets GlobalVars.UsingItem to None; otherwise the
                // window is only hidden and UsingItem stays as it is.
                if (m_canPopStore)
                {
                    BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true,false);
                    GlobalVars.UsingItem = PurchasedItem.None;
                }
                else
                {
                    HideWindow(true);
                }
            });
    }

    public void ShowItems()
    {
        m_dark.gameObject.SetActive(true);
        ShowWindow();
    }
    void RefreshItem()
    {
        // The item is taken from CapsConfig.GameItems at the index of GlobalVars.UsingItem, and
        // the quantity resets to 1 on every showing.
        m_buyItem = CapsConfig.GameItems[GlobalVars.UsingItem.ToInt()];
        m_buycount = 1;
        m_useGold = m_buycount*m_buyItem.Price;
        GetChildComponent<UISprite>("ItemIcon").spriteName = m_buyItem.Item.ToString();
        m_itemName.text = Localization.Get("ItemName" + m_buyItem.Item.ToInt());
        m_itemDes.text = Localization.Get("Intro_" + m_buyItem.Item.ToString());
        m_itemSprite.SetItemNum(m_buycount);
        m_itemCount.text = "x" + m_buycount;
        m_itemSprite.Item = m_buyItem.Item;
        m_needGold.text = m_useGold.ToString();
    }

    public override void OnShow()
    {
        base.OnShow();
        RefreshItem();
    }

    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
        if (BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() is UIGetItem)
        {
            m_canPopStore = true;
        }
        else
        {
            m_canPopStore = false;
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        m_canPopStore = false;
        // Turns off the backdrop that ShowItems switched on.
        m_dark.gameObject.SetActive(false);
    }

    public override void OnHideEffectPlayOver()
    {
        base.OnHideEffectPlayOver();
    }

    void OnConfirmClicked()
    {
        // ConsumeCoins decides the branch: when it reports the coins as spent the purchase goes
        // through, and otherwise the player is sent toward buying coins.
        if (PaymentManager.GetInstance().ConsumeCoins(m_useGold))
        {
            if (GlobalVars.UseSFX)
                AudioController.Play("Purchase");
            if (GameEnviroment.Instance.EnableGA)
            {
                // Normal mode gets its own stage events. Every other flow, not only challenges, is
                // reported under Challenge and adds the cost to
                // ChallengeManager.CostCoinsInChallenge.
                if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
                {
                    string ButtonClickStage = string.Format("{0}Stage",GlobalVars.CurStageNum);
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("BuyItemByItem:" + GlobalVars.UsingItem, (float)m_useGold);
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("BuyItemByStage:" + ButtonClickStage, (float)m_useGold);
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", m_useGold, "BoosterInChallenge", GlobalVars.UsingItem.ToString());
                }
                else
                {
                    ChallengeManager.CostCoinsInChallenge += m_useGold;
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:BuyItem" + GlobalVars.UsingItem, (float)m_useGold);
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:BuyItemInStage" + (ChallengeManager.CurrChallengeProgress + 1), (float)m_useGold);
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", m_useGold, "Booster", GlobalVars.UsingItem.ToString());
                }
            }
            // The items are added whether or not analytics are enabled; the TD and Umeng reports
            // that follow are each switched on separately.
            GameUserItemManager.Instance.AddItem(GlobalVars.UsingItem, m_buycount);
            if (GameEnviroment.Instance.EnableTD)
            {
                TDGAItem.OnPurchase(GlobalVars.UsingItem.ToString(), m_buycount, m_buyItem.Price);
            }
            if (GameEnviroment.Instance.EnableUMeng)
            {
                Umeng.GA.Use(GlobalVars.UsingItem.ToString(),m_buycount,m_buyItem.Price);
            }
            
            // The window closes the same way it was opened; when it is only hidden, a visible
            // store is switched to its item tab.
            if (m_canPopStore)
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            }
            else
            {
                HideWindow(true);
                if(UIWindowManager.Singleton.IsVisible<UIStore>())
                    UIWindowManager.Singleton.GetUIWindow<UIStore>().SetTab(UIStore.StoreTab.ITEM);
            }

            // During play, buying one of the six in-game items refreshes the bottom bar and
            // selects the item for use at once; other items and other flows skip this step.
            if((GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle))
            {
                switch(GlobalVars.UsingItem)
                {
                    case PurchasedItem.ItemInGame_Resort:
                    case PurchasedItem.ItemInGame_Hammer:
                    case PurchasedItem.ItemInGame_ChocoStoper:
                    case PurchasedItem.ItemInGame_TimeStoper:
                    case PurchasedItem.ItemInGame_Exchange:
                    case PurchasedItem.ItemInGame_Rainbow:
                        var bottomui = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
                        bottomui.UpdateItemButtons();
                        bottomui.ChooseUseItem(GlobalVars.UsingItem);
                        break;
                }
            }
        }
        else
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("OpenShop:NotEnoughMoney");
            }
            // As a popup, the store's coin tab opens through GameState while in the Game state and
            // through LoginState otherwise.
            if (m_canPopStore)
            {
                if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Game)
                {
                    GameState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
                }
                else
                {
                    LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
                }
            }
            else
            {
                // Otherwise the window hides first and then asks whether to buy coins; both
                // callbacks close the current popup, and only the second also switches the store
                // to the coin tab.
                HideWindow(delegate
                    {
                        UIMessageBox.ShowConfirm(Localization.Get("BuyGoldConfirm"), true,
                                                 delegate
                                                     {
                                                         BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(
                                                             true);
                                                     },
                                                 delegate
                                                     {
                                                         BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(
                                                             true);
                                                         UIWindowManager.Singleton.GetUIWindow<UIStore>().SetTab(
                                                             UIStore.StoreTab.COIN);
                                                     }, Localization.Get("Cancel"),
                                                 Localization.Get("Confirm"));
                    });
            }
        }
    }
    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
    }
}
