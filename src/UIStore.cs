/*
 * Builds a three-tab store popup for gift bags, coin-priced items and coin packages, filling each
 * tab from config and payment data by cloning one hidden template row per entry. OnCreate caches
 * child widgets, keeps the templates and wires the buttons; SetTab then switches the visible panel
 * and calls the matching Refresh method. Gift bag purchases go through BuyGiftBag, which stores
 * the chosen bag and callback in fields that the payment callback ProcessBuyGiftBag reads to grant
 * rewards, count the purchase and redraw the list. A fading network overlay is shown while the
 * cloud login state is not LoginSuccess and is faded out once it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIStore : UIWindow
{
    private float m_lastConnectTime;
    private Transform m_reconnect;
    private Transform m_itemTrans;
    private Transform m_goldTrans;
    private Transform m_giftTrans;
    private Transform m_body;
    /// <summary>
    /// Tab buttons in the order TabBtn1 to TabBtn3, indexed by the StoreTab value, so GIFT, ITEM
    /// and COIN map to 0, 1 and 2.
    /// </summary>
    private List<UIButton> m_tabs = new List<UIButton>();
    private UIButton m_tab1;
    private UIButton m_tab2;
    private UIButton m_tab3;
	private TweenPosition m_slidePos;
	/// <summary>
	/// Store items with IsStore set and a positive StoreOrder, sorted by StoreOrder; built once in
	/// OnCreate.
	/// </summary>
	private List<GameItem> m_storeItems;
	private TweenAlpha m_wifiAlpha;
    private ShowSimpleUIEffect m_startPackageAlert;
    /// <summary>
    /// Bag being paid for; set by BuyGiftBag, then read and cleared by ProcessBuyGiftBag.
    /// </summary>
    private GiftBag m_curBuyingGiftBag;
    /// <summary>
    /// Coin package rows cloned from m_goldItem; reused by index on later refreshes rather than
    /// rebuilt.
    /// </summary>
    private List<Transform> m_goldList = new List<Transform>();
    /// <summary>
    /// Gift bag rows; entry 0 is both the first row and the template the others are cloned from.
    /// </summary>
    private List<Transform> m_giftBagList = new List<Transform>();
    /// <summary>
    /// Callback given to BuyGiftBag, passed on to UINewItem.ShowItems once the purchase is
    /// processed.
    /// </summary>
    private Action m_buyGiftCallback;
    private Transform m_goldItem;
	/// <summary>
	/// Item grid cells; entry 0 is the authored cell and the origin of the grid layout.
	/// </summary>
	private List<Transform> m_items = new List<Transform>();

    private UIButton m_smsBtn;
    private UIButton m_thirdBtn;


    private UIButton m_currentTap;
    private UIScrollView scrollview;
    public UIStore()
    {

    }

    public override void OnCreate()
    {
        base.OnCreate();

        // Lets a successful login fade out the network overlay.
        CloudLoginManager.Instance.OnLoginStateChange += Instance_OnLoginStateChange; ;
        // Items with a StoreOrder of 0 or less stay out of the store even when IsStore is set.
        this.m_storeItems = CapsConfig.GameItems.Where(p => p.IsStore && p.StoreOrder > 0).OrderBy(p => p.StoreOrder).ToList();

        m_startPackageAlert = GetChildComponent<ShowSimpleUIEffect>("StartPackDialog");
        m_body= this.GetChildComponent<Transform>("Other");
        m_body.gameObject.SetActive(true);
        this.m_itemTrans = m_body.FindComponent<Transform>("StoreItemTrans");
        m_goldItem = GetChildComponent<Transform>("BuyItem1Btn");
        // The coin row stays hidden as a template; RefreshGold clones it and places the copies
        // relative to its y position.
        m_goldItem.gameObject.SetActive(false);
        m_smsBtn = GetChildComponent<UIButton>("SmsBtn");
        m_thirdBtn = GetChildComponent<UIButton>("ThirdBtn");
        // The payment channel buttons show only in SMS mode.
        m_smsBtn.gameObject.SetActive(GameEnviroment.Instance.IsSmsMode());
        m_thirdBtn.gameObject.SetActive(GameEnviroment.Instance.IsSmsMode());
        for (int i = 0; i < 3; i++)
        {
            m_tabs.Add(GetChildComponent<UIButton>("TabBtn" + (i + 1)));
        }
        this.m_giftTrans = m_body.FindComponent<Transform>("GiftBagTrans");
        this.m_goldTrans = m_body.FindComponent<Transform>("GoldTrans");
        m_goldTrans.gameObject.SetActive(true);
        m_giftTrans.gameObject.SetActive(true);

        // The same three buttons fetched again by name; m_tab1 is the one OnShow may hide.
        m_tab1 = GetChildComponent<UIButton>("TabBtn1");
        m_tab2 = GetChildComponent<UIButton>("TabBtn2");
        m_tab3 = GetChildComponent<UIButton>("TabBtn3");
        // Fades the overlay out and deactivates it only when the reverse tween ends, so the fade
        // stays visible.
        this.AddChildComponentMouseClick("CloseWifiBtn", () =>
        {
            if (m_wifiAlpha.gameObject.activeSelf)
            {
                m_wifiAlpha.PlayReverse();
                m_wifiAlpha.onFinished.Clear();
                EventDelegate.Set(m_wifiAlpha.onFinished, () =>
                {
                    m_wifiAlpha.gameObject.SetActive(false);
                });
            }

        });

        m_body.AddChildComponentMouseClick("CloseBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });

        this.AddChildComponentMouseClick("TabBtn1", () =>
        {
            SetTab(StoreTab.GIFT);
        });

        this.AddChildComponentMouseClick("TabBtn2", () =>
        {
            SetTab(StoreTab.ITEM);
        });

        this.AddChildComponentMouseClick("TabBtn3", () =>
        {
            SetTab(StoreTab.COIN);
        });

        // Tapping the start pack dialog itself dismisses it.
        AddChildComponentMouseClick("StartPackDialog", HideStartPackAlert);


        // The authored cell seeds m_items; RefreshItems clones it for the remaining store items.
        this.m_items.Add(m_itemTrans.FindComponent<Transform>("Item"));
		this.m_slidePos = GetChildComponent<TweenPosition>("SlideBtn");
        this.m_wifiAlpha = GetChildComponent<TweenAlpha>("WifiTrans");
        AddChildComponentMouseClick("SmsBtn",OnSmsClick);
        AddChildComponentMouseClick("ThirdBtn", OnThirdClick);
        this.m_giftBagList.Add(m_giftTrans.FindComponent<Transform>("GiftItem1"));
        // Hidden until RefreshGiftBag finds an open, not sold-out bag for this first slot.
        m_giftBagList[0].gameObject.SetActive(false);
        

    }

    /// <summary>
    /// Selects the third-party payment channel: the gold scroll view moves to -270, the third
    /// button moves to -50, and the State sprites swap so this button shows StoreBtn1 as the
    /// selected one. RefreshGold then rebuilds the coin rows.
    /// </summary>
    private void OnThirdClick()
    {
        PaymentManager.GetInstance().PayingMethod = PurchaseMethod.GarvaVioSDK_Third;

        var goldScroll = m_goldTrans.FindComponent<UIScrollView>("GoldScrollView");
        goldScroll.ResetPosition();
        goldScroll.LocalPositionY(-270);
        m_thirdBtn.transform.LocalPositionY(-50);

        m_smsBtn.transform.FindComponent<UISprite>("State").spriteName = "StoreBtn2";
        m_thirdBtn.transform.FindComponent<UISprite>("State").spriteName = "StoreBtn1";

        RefreshGold();
    }
    /// <summary>
    /// Counterpart of OnThirdClick for the SMS channel: the scroll view goes to -220, the third
    /// button drops to -445 and the State sprites swap back. SetTab calls this each time the coin
    /// tab opens in SMS mode, so that tab always starts on the SMS channel.
    /// </summary>
    private void OnSmsClick()
    {
        PaymentManager.GetInstance().PayingMethod = PurchaseMethod.GarvaVioSDK_Sms;

        var goldScroll = m_goldTrans.FindComponent<UIScrollView>("GoldScrollView");
        goldScroll.ResetPosition();
        goldScroll.LocalPositionY(-220);
        m_thirdBtn.transform.LocalPositionY(-445);

        m_smsBtn.transform.FindComponent<UISprite>("State").spriteName = "StoreBtn1";
        m_thirdBtn.transform.FindComponent<UISprite>("State").spriteName = "StoreBtn2";

        RefreshGold();

    }

    /// <summary>
    /// Does nothing when the dialog is inactive; every gift bag tap calls it first.
    /// </summary>
    private void HideStartPackAlert()
    {
        if (m_startPackageAlert.gameObject.activeSelf )
        {
            m_startPackageAlert.HideEffect(null);
        }

    }
    /// <summary>
    /// Unlike CheckNetState, this only fades the overlay out and does not redraw the current tab.
    /// </summary>
    private void Instance_OnLoginStateChange(KiiLoginState state)
    {
        if (state == KiiLoginState.LoginSuccess)
        {
            if (m_wifiAlpha.gameObject.activeSelf)
            {
                m_wifiAlpha.PlayReverse();
                m_wifiAlpha.onFinished.Clear();
                EventDelegate.Set(m_wifiAlpha.onFinished, () =>
                {
                    m_wifiAlpha.gameObject.SetActive(false);
                });
            }
        }

    }

    /// <summary>
    /// Lays out store bags in Order, showing only open bags not yet bought up to their limit, and
    /// stacks the visible rows 270 apart from y = 17, so three visible bags land at 17, -253 and
    /// -523; hidden bags take no space. Ends with CheckNetState, so opening the gift tab also
    /// checks the login.
    /// </summary>
    private void RefreshGiftBag()
    {
        Initor.CheckPayingMethod();
        var storeBags = CapsConfig.GiftBags.Where(p => p.ShowInStore).OrderBy(p => p.Order).ToList();

        int y = 17;

        for (int i = 0, bagCount = storeBags.Count; i < bagCount; i++)
        {
            Transform child = null;
            // Rows are reused by index; a row past the list is cloned from the first and kept for
            // later refreshes.
            if (i < m_giftBagList.Count)
            {
                child = m_giftBagList[i];
            }
            else if (m_giftBagList.Count < bagCount && m_giftBagList.Count <= i)
            {
                child = m_giftBagList[0].gameObject.Instantiate().transform;
                m_giftBagList.Add(child);
            }
            else
            {
                continue;
            }


            GiftBag bag = storeBags[i];
            // A BuyCount of -1 never hides the bag; otherwise it hides once the stored count for
            // its Id reaches BuyCount, e.g. BuyCount 1 after one purchase. The counts array is
            // indexed by bag Id.
            if ((bag.BuyCount != -1) && bag.BuyCount <= LocalUser.Current.HasBuyGiftBags[storeBags[i].Id])
            {
                child.gameObject.SetActive(false);
            }
            else
            {
                if (!storeBags[i].IsOpen)
                {
                    child.gameObject.SetActive(false);
                }
                else
                {
                    child.gameObject.SetActive(true);
                    child.LocalPositionY(y);
                    y -= 270;

                    UIButton childTexture = child.FindComponent<UIButton>("Texture");
                    UILabel lbSalePrice = child.FindComponent<UILabel>("SalePrice");
                    UILabel lbPrice = child.FindComponent<UILabel>("Price");
                    UILabel lbSmallTitle = child.FindComponent<UILabel>("SmallTitle");
                    UILabel lbGiftBagName = child.FindComponent<UILabel>("GiftBagName");

                    PaymentManager.PaymentSubItem subItem = PaymentManager.GetInstance().GetPaymentSubItem(bag.PayIndex);
                    // The price is cast to int before the suffix is added, dropping any fraction;
                    // SalePrice shows the payment item's own price string.
                    lbPrice.text = ((int)subItem.Price).ToString() + "元";
                    lbSalePrice.text = subItem.PriceStr;
                    lbGiftBagName.text = bag.Name;


                    var itemParent = child.FindComponent<Transform>("List");

                    // Each row has five reward slots; slots past the bag's reward count are
                    // hidden, and rewards beyond the fifth are not shown.
                    for (int j = 0; j < 5; j++)
                    {
                        UISprite itemIcon = itemParent.FindComponent<UISprite>("Item" + (j + 1));

                        if (j >= bag.Rewards.Items.Count)
                        {
                            itemIcon.gameObject.SetActive(false);
                        }
                        else
                        {
                            itemIcon.gameObject.SetActive(true);
                            UILabel lbItemCount = itemIcon.transform.FindComponent<UILabel>("ItemNum");
                            // Gold uses a fixed sprite and items use their ItemId as sprite name;
                            // other reward types keep the slot's previous sprite.
                            if (bag.Rewards.Items[j].Type == GameRewardType.Gold)
                            {
                                itemIcon.spriteName = "ItemGold";
                            }
                            else if (bag.Rewards.Items[j].Type == GameRewardType.Item)
                            {
                                itemIcon.spriteName = bag.Rewards.Items[j].ItemId.ToString();
                            }
                            lbItemCount.text = "x" + bag.Rewards.Items[j].Value.ToString();
                        }
                    }

                    // Shifts the list right by 30 per empty slot, e.g. three rewards give -50 + 30
                    // * 2 = 10.
                    itemParent.LocalPositionX(-50 + 30 * (5 - bag.Rewards.Items.Count));
                    childTexture.normalSprite = bag.ImgBg;
                    UIToolkits.AddChildComponentMouseClick(childTexture.gameObject, () =>
                    {
                        HideStartPackAlert();
                        // Taps are ignored until the cloud login has succeeded.
                        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
                        {
                            return;
                        }

                        // PayType 0 bags cost coins and need a confirmation; any other type calls
                        // BuyGiftBag at once.
                        if (bag.PayType == 0)
                        {
                            // With too few coins the dialog instead offers to switch to the coin
                            // tab.
                            if (LocalUser.Current.Coins >= bag.Price)
                            {

                                string msgStr = string.Format(Localization.Get("PurchaseGiftConfirm"), bag.Name);

                                // Language 0 gets the larger message font, 40 against 30.
                                if (GameEnviroment.Instance.CurLanguage == 0)
                                {
                                    UIMessageBox.SetFontSize(40);
                                }
                                else
                                {
                                    UIMessageBox.SetFontSize(30);
                                }

                                UIMessageBox.ShowConfirm(msgStr, false, () =>
                                {
                                    BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
                                }
                                , () =>
                                {

                                    // The popup is closed before BuyGiftBag starts the payment.
                                    BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);


                                    BuyGiftBag(bag.Id);

                                }
                                , Localization.Get("Cancel"), Localization.Get("Confirm"), "UIMessageTitle");
                            }
                            else
                            {
                                UIMessageBox.ShowConfirm(Localization.Get("BuyGoldConfirm"), true, () =>
                                {
                                    BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
                                }, () =>
                                {

                                    BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
                                    SetTab(StoreTab.COIN);
                                }, Localization.Get("Cancel"), Localization.Get("Confirm"), "UIMessageTitle");
                            }
                        }

                        else
                        {
                            BuyGiftBag(bag.Id);
                        }
                    });

                }
            }
        }

        CheckNetState();

    }

    /// <summary>
    /// Finds the bag by Id in config, stores it and the callback, and starts the payment with
    /// ProcessBuyGiftBag as its completion handler. An unknown Id starts nothing.
    /// </summary>
    public void BuyGiftBag(int giftBagID,Action callback=null)
    {
        foreach (var item in CapsConfig.GiftBags)
        {
            if (item.Id == giftBagID)
            {
                this.m_curBuyingGiftBag = item;
                this.m_buyGiftCallback = callback;
                PaymentManager.GetInstance().BuyGiftBag(m_curBuyingGiftBag.PayIndex, ProcessBuyGiftBag);
            }
        }
    }

    /// <summary>
    /// Non-null only between BuyGiftBag and the end of ProcessBuyGiftBag.
    /// </summary>
    public GiftBag GetCurrentBuyingGift()
    {
        return m_curBuyingGiftBag;
    }
    /// <summary>
    /// Payment completion handler; needs m_curBuyingGiftBag set by BuyGiftBag. Grants each reward
    /// by type (gold, pet points, items), queueing gold and items for the UINewItem display, then
    /// counts the purchase, saves and uploads it, and redraws the gift list so a bag at its limit
    /// disappears.
    /// </summary>
    public void ProcessBuyGiftBag()
    {
        foreach (var item in m_curBuyingGiftBag.Rewards.Items)
        {
            if (item.Type == GameRewardType.Gold)
            {
                PaymentManager.GetInstance().AddCoins(item.Value, true);
                UINewItem.AppendGold(item.Value);
            }
            if (item.Type == GameRewardType.PetPoint)
            {
                PetManager.Singleton.AddPetPoint(item.Value);
            }
            if (item.Type == GameRewardType.Item)
            {
                GameUserItemManager.Instance.AddItem(item.ItemId, item.Value, item.TimeLimit);
                UINewItem.AppendItem(item.ItemId, item.Value);
            }
        }
        // Counted before RefreshGiftBag so the redraw sees the new total.
        LocalUser.Current.HasBuyGiftBags[m_curBuyingGiftBag.Id]++;
        DB.SetIntArray("HasBuyGiftBags", LocalUser.Current.HasBuyGiftBags);
        CloudLoginManager.Instance.UploadUserData();
        RefreshGiftBag();
       
        UINewItem.ShowItems(m_buyGiftCallback);
        if (GlobalVars.UseSFX)
        {
            AudioController.Play("Purchase");
        }
        // Bag Id 2 also raises MaxHeartCount to 6, stores it and starts VIP.
        if (m_curBuyingGiftBag.Id == 2)
        {
            HeartManager.MaxHeartCount = 6;
            DB.SetInt("MaxHeartCount", HeartManager.MaxHeartCount);
            LocalUser.Current.StartVIP();
        }
        // Cleared last because the steps above still read it.
        m_curBuyingGiftBag = null;
    }


    /// <summary>
    /// Last tab chosen in SetTab; CheckNetState re-applies it after the overlay fades out.
    /// </summary>
    private StoreTab m_selectTabIndex;

    /// <summary>
    /// When logged out, retries auto login and fades the overlay in. When logged in, a visible
    /// overlay fades out and only then is hidden and SetTab re-run, refreshing the current tab; the
    /// index is read when the fade ends, after SetTab has stored it.
    /// </summary>
    private void CheckNetState()
    {
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
        {
            CloudLoginManager.Instance.RetryAutoLogin();

            m_wifiAlpha.gameObject.SetActive(true);
            // Drops any pending hide-and-refresh so the fade-in is not followed by a hide.
            m_wifiAlpha.onFinished.Clear();
            m_wifiAlpha.PlayForward();
        }
        else
        {

            if (m_wifiAlpha.gameObject.activeSelf)
            {
                m_wifiAlpha.PlayReverse();
                m_wifiAlpha.onFinished.Clear();
                EventDelegate.Set(m_wifiAlpha.onFinished, () =>
                {
                    m_wifiAlpha.gameObject.SetActive(false); SetTab(m_selectTabIndex);
                });
            }
           
        }
    }


    /// <summary>
    /// Order matches TabBtn1 to TabBtn3; only the first three values have a button.
    /// </summary>
    public enum StoreTab
    {
        GIFT,
        ITEM,
        COIN,
        NONE
    }
    /// <summary>
    /// Resets every tab to the Tab2 sprite, shows the chosen panel, hides the other two and
    /// rebuilds its content, then marks the chosen tab with Tab1. The default is the coin tab.
    /// </summary>
    public void SetTab(StoreTab tabindex = StoreTab.COIN)
    {
        foreach (var tab in m_tabs)
        {
            tab.pixelSnap = true;
            tab.normalSprite = "Tab2";
            var head = tab.transform.FindComponent<UISprite>("HeadBg");
            head.GetComponent<UISprite>().width = 110;
        }
        UIButton selectedTab = null;
        // The index comes from the enum value, so tabindex must be GIFT, ITEM or COIN to land
        // inside m_tabs.
        selectedTab = m_tabs[TypeExtend.ToInt(tabindex)];
        if (tabindex == StoreTab.COIN)
        {
            m_itemTrans.gameObject.SetActive(false);
            m_giftTrans.gameObject.SetActive(false);
            m_goldTrans.gameObject.SetActive(true);
            this.scrollview = m_goldTrans.GetComponent<UIScrollView>();
            // In SMS mode OnSmsClick ends with RefreshGold, so both paths rebuild the coin rows.
            if (GameEnviroment.Instance.IsSmsMode())
            {
                OnSmsClick();
            }
            else
            {
                RefreshGold();
            }
            
        }
        else if (tabindex == StoreTab.ITEM)
        {
            m_itemTrans.gameObject.SetActive(true);
            m_giftTrans.gameObject.SetActive(false);
            m_goldTrans.gameObject.SetActive(false);
            this.scrollview = m_itemTrans.GetComponent<UIScrollView>();

            RefreshItems();
        }
        else
        {
            // Any value other than COIN or ITEM shows the gift panel.
            m_itemTrans.gameObject.SetActive(false);
            m_giftTrans.gameObject.SetActive(true);
            m_goldTrans.gameObject.SetActive(false);
            this.scrollview = m_giftTrans.GetComponent<UIScrollView>();
            RefreshGiftBag();
        }

        m_currentTap = selectedTab;
        m_selectTabIndex = tabindex;
        m_currentTap.normalSprite = "Tab1";
        var selectedHead = m_currentTap.transform.FindComponent<UISprite>("HeadBg");
        selectedHead.GetComponent<UISprite>().width = 110;
        if (scrollview!=null)
        {
            scrollview.ResetPosition();
        }
    }


    /// <summary>
    /// The dialog appears after a 0.4 second delay.
    /// </summary>
    public void ShowStartPackage()
    {
        Timer.AddDelayFunc(0.4f, () =>
        {
            m_startPackageAlert.gameObject.SetActive(true);
            m_startPackageAlert.ShowEffect();
        });
    }

    /// <summary>
    /// Fills one row per coin package in Order, 122 apart below the template, e.g. row 2 sits 244
    /// below it. Base gold is the whole price times 10 and LargessGold shows GiveCoins minus that,
    /// so price 6 with GiveCoins 66 shows 60 and 6. Rows from the list size up to packageCount are
    /// hidden; rows past packageCount are left as they are.
    /// </summary>
    private void RefreshGold()
    {
        InitGoldList();
        var coinPackages = PaymentManager.GetInstance().GetShopStoreCoinsPackage().OrderBy(p => p.Order).ToList();
        // The count comes from a separate call and can differ from the list size.
        int packageCount = PaymentManager.GetInstance().GetShopStoreCoinsPackageCount();

        Debug.Log("[UIStore] Paying Method =" + PaymentManager.GetInstance().PayingMethod + "  gold count =" + packageCount);

        for (int i = 0; i < packageCount; i++)
        {


            Transform child = null;
            if (coinPackages.Count > i)
            {
                PaymentManager.PaymentSubItem item = coinPackages[i];
                if (m_goldList.Count <= i)
                {
                    child = m_goldItem.gameObject.Instantiate().transform;
                    m_goldList.Add(child);
                }
                else
                {
                    child = m_goldList[i];
                }
                child.LocalPositionY(m_goldItem.transform.localPosition.y - 122 * i);
                child.gameObject.SetActive(true);
                UILabel lbPrice = child.FindComponent<UILabel>("Price");
                UILabel lbGiveGold = child.FindComponent<UILabel>("GiveGold");
                UILabel lbLargessGold = child.FindComponent<UILabel>("LargessGold");

                int gold = ((int)coinPackages[i].Price) * 10;

                lbPrice.text = "¥" + coinPackages[i].PriceStr;
                lbGiveGold.text = gold + "金币";
                lbLargessGold.text = (coinPackages[i].GiveCoins - gold).ToString();
                UIButton btnGold = child.FindComponent<UIButton>("CoinBtn1");
                UIToolkits.AddChildComponentMouseClick(btnGold.gameObject, () =>
                {
                    // item is declared inside the loop, so each button buys its own package.
                    PaymentManager.GetInstance().BuyCoins(item.PayItem.PayIndex, PurchaseMethod.None);

                });

                UISprite sprSaleFlag = child.FindComponent<UISprite>("SaleFlag");
                UILabel lbSaleFlag = sprSaleFlag.transform.FindComponent<UILabel>("Label");
                sprSaleFlag.gameObject.SetActive(true);
                // Only the 300 and 1200 gold rows keep the sale flag, each with its own fixed
                // text.
                if (gold == 300)
                {
                    lbSaleFlag.text = "最畅销";
                }
                else if (gold == 1200)
                {
                    lbSaleFlag.text = "最优惠";
                }
                else
                {
                    sprSaleFlag.gameObject.SetActive(false);
                }
            }
            else
            {
                if (m_goldList.Count > i)
                {
                    if (m_goldList[i] != null)
                    {
                        m_goldList[i].gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Places store items in a three-column grid from the first cell, 155 across and 220 down, e.g.
    /// index 4 is column 1, row 1, at +155 and -220. Cells are cloned only while m_items is shorter
    /// than the store list, so later calls reuse them and refresh name, price, icon and owned
    /// count.
    /// </summary>
    private void RefreshItems()
    {
        for (int i = 0; i < m_storeItems.Count; i++)
        {
            Transform itemTrans = null;
            // Index 0 uses the authored cell; each later index clones it while cells are short,
            // and the clone is appended so m_items[i] below is that new cell.
            if (i > 0&&m_items.Count<m_storeItems.Count)
            {
                itemTrans = m_items[0].gameObject.Instantiate().transform;
				this.m_items.Add (itemTrans);
            }
            int itemCount = GameUserItemManager.Instance.GetItemCount(m_storeItems[i].Item);
            itemTrans = m_items[i];
            itemTrans.name = "Item" + i;
            itemTrans.LocalPositionX(this.m_items[0].localPosition.x + i % 3 * 155);
            itemTrans.LocalPositionY(this.m_items[0].localPosition.y - i / 3 * 220);
            itemTrans.FindComponent<UILabel>("ItemName").text = Localization.Get("ItemName" + m_storeItems[i].Item.ToInt());
			ItemSprite iconSpr=itemTrans.FindComponent<ItemSprite>("ItemIcon");
            var itemPrice = itemTrans.FindComponent<UILabel>("ItemPrice");
            itemPrice.text = m_storeItems[i].Price.ToString();
            var bindItem = m_storeItems[i];
            var itemBtn = itemTrans.FindComponent<UIButton>("ItemBtn");
			iconSpr.Item = bindItem.Item;
			iconSpr.SetItemNum (itemCount);
            UIToolkits.AddChildComponentMouseClick(itemBtn.gameObject, () =>
            {
                // With enough coins, sets GlobalVars.UsingItem and opens UIGetItem; otherwise
                // offers to switch to the coin tab.
                if (LocalUser.Current.Coins >= bindItem.Price)
                {
                    GlobalVars.UsingItem = bindItem.Item;
                    UIWindowManager.Singleton.GetUIWindow<UIGetItem>().ShowItems();

                }
                else
                {
                    UIMessageBox.ShowConfirm(Localization.Get("BuyGoldConfirm"), true, () =>
                    {
                        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
                    }, () =>
                    {


                        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
                        SetTab(StoreTab.COIN);
                    }, Localization.Get("Cancel"), Localization.Get("Confirm"), "UIMessageTitle");
                }
            });
        }
    }

    /// <summary>
    /// Resets the scroll view chosen by the last SetTab; the gift tab button is hidden for one SDK
    /// name.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();
        if (scrollview !=null)
        {
            scrollview.ResetPosition();
        }

        if (GameEnviroment.Instance.GetSDKName()=="wechat")
        {
            this.m_tab1.gameObject.SetActive(false);
        }
    }

    public override void OnHide()
    {
        base.OnHide();
    }

    /// <summary>
    /// Sets the coin list layout for the current mode before rows are placed. SMS mode writes each
    /// channel's largest bonus on its button when above 0, puts the template at y 190 and clips the
    /// panel to 395 high; otherwise the template goes to 250, the scroll to -220, the channel
    /// buttons are hidden and the clip is 500 high. The clip offset is zeroed either way.
    /// </summary>
    private void InitGoldList()
    {
        var scroll = m_goldTrans.FindComponent<UIScrollView>("GoldScrollView");
        if (GameEnviroment.Instance.IsSmsMode())
        {

            var sms = PaymentManager.GetInstance().GetMaxGiveGold(PurchaseMethod.GarvaVioSDK_Sms);
            if (sms > 0)
            {
                m_smsBtn.transform.FindComponent<UILabel>("GiftGold").text = "最多送" + sms;
            }
            var third = PaymentManager.GetInstance().GetMaxGiveGold(PurchaseMethod.GarvaVioSDK_Third);
            if (third>0)
            {
                m_thirdBtn.transform.FindComponent<UILabel>("GiftGold").text = "最多送" + third;
            }
            scroll.ResetPosition();
            // Set before RefreshGold reads the template y to place the rows.
            m_goldItem.transform.LocalPositionY(190);
            scroll.panel.baseClipRegion = new Vector4(scroll.panel.baseClipRegion.x, scroll.panel.baseClipRegion.y, scroll.panel.baseClipRegion.z, 395);

        }
        else
        {
            scroll.ResetPosition();
            scroll.LocalPositionY( -220);
            m_goldItem.transform.LocalPositionY(250);
            m_smsBtn.gameObject.SetActive(false);
            m_thirdBtn.gameObject.SetActive(false);
            scroll.panel.baseClipRegion = new Vector4(scroll.panel.baseClipRegion.x, scroll.panel.baseClipRegion.y, scroll.panel.baseClipRegion.z, 500);

        }
      
        scroll.panel.clipOffset = new Vector2(0,0);
    }
    public override void OnUpdate()
    {
        base.OnUpdate();
    }
}
