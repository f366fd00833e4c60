/*
 * Drives the store and related item windows through the host's screen text and clicks, from a game
 * started to the login window. OpenStore clicks StoreBtn and a tab, then returns the screen dump
 * that tests search for paths and texts. Click asserts that every click found its target. A money
 * purchase starts with a click or a BuyCoins call, but grants nothing until Paid reports success
 * for a product id through OnPurchaseSucceeded. Each test therefore checks coins, items and totals
 * before and after that report. Many tests end with Restart and read DB or a new
 * GameUserItemManager to show the result was saved.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The store from the login window's StoreBtn: its three tabs, buying with coins, and money
/// purchases that stay unpaid until the test itself reports them paid.
/// </summary>
public class StoreTests : GameTest
{
    string OpenStore(string tab)
    {
        // The login window's StoreBtn must be on screen, so callers start to the login window
        // first.
        Click("UILogin/Body/StoreBtn");
        // The channel buttons show in SMS mode only.
        Assert.Equal(GameEnviroment.Instance.IsSmsMode(), host.Screen().Contains("SmsBtn"));
        Click("UIStore/" + tab);
        return host.Screen();
    }

    void Click(string path)
    {
        // The path is the assert message, so a failed click names the control that was not found.
        Assert.True(host.Click(path), path);
    }

    static void Paid(string productId)
    {
        PaymentManager.GetInstance().OnPurchaseSucceeded(productId);
    }

    [Fact]
    public void TheCoinTabListsThePackagesAndOnlyAPaidPurchaseGivesCoins()
    {
        StartToLogin();
        string screen = OpenStore("TabBtn3");
        Assert.Contains("BuyItem1Btn/Price text=\"¥30.00元\"", screen);
        Assert.Contains("BuyItem1Btn/GiveGold text=\"300金币\"", screen);
        Assert.Contains("BuyItem1Btn/LargessGold text=\"50\"", screen);
        Assert.Contains("BuyItem1Btn/SaleFlag/Label text=\"最畅销\"", screen);
        // Both 50 and 366 appear as LargessGold under BuyItem1Btn, so every package row shares
        // that name, and Contains searches the whole list.
        Assert.Contains("BuyItem1Btn/LargessGold text=\"366\"", screen);
        Assert.DoesNotContain("SmsBtn", screen);

        // The first row (Order 1) is the 300 coins package, product "2".
        Click("BuyItem1Btn/CoinBtn1");
        // Waiting lets the purchase start. Without a success report, coins, total and the ad flag
        // stay unchanged.
        host.Wait(1);
        Assert.Equal(0, LocalUser.Current.Coins);
        Assert.Equal(0f, PaymentManager.PurchaseInTotal);
        Assert.False(GlobalVars.Ads.HasBuyRemoveAds);

        Paid("2");
        // 300 coins plus the 50 extra makes 350. The 30 yuan price goes into the total, and a paid
        // purchase also removes ads while the heart cap stays 5.
        Assert.Equal(350, LocalUser.Current.Coins);
        Assert.Equal(30f, PaymentManager.PurchaseInTotal);
        Assert.True(GlobalVars.Ads.HasBuyRemoveAds);
        Assert.Equal(5, HeartManager.MaxHeartCount);
        // Reported again, the same purchase grants nothing more.
        Paid("2");
        Assert.Equal(350, LocalUser.Current.Coins);
        Assert.Empty(EngineLoop.Exceptions);

        // After Restart the asserted values come from saved data, not from memory.
        Restart();
        Assert.Equal(350, DB.GetInt("Coins"));
        Assert.Equal(30f, DB.GetFloat("PurchaseInTotal"));
    }

    [Fact]
    public void PaidResultsFollowTheProductAndNeedAPurchaseTheGameStarted()
    {
        StartToLogin();
        // As the map's windows open the store.
        LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
        // Opened this way, the coin tab shows the 1200 coins row without any click on StoreBtn.
        Assert.Contains("BuyItem1Btn/GiveGold text=\"1200金币\"", host.Screen());
        // Not started by the player: nothing is granted.
        Paid("4");
        Assert.Equal(0, LocalUser.Current.Coins);

        // The 1200 coins package (Order 4) also raises the heart cap to 6.
        PaymentManager.GetInstance().BuyCoins(3, PurchaseMethod.None);
        // The failure ends the started purchase, so the next success report for "4" grants
        // nothing, and a new BuyCoins is needed.
        PaymentManager.GetInstance().OnPurchaseFailed("4");
        Paid("4");
        Assert.Equal(0, LocalUser.Current.Coins);
        PaymentManager.GetInstance().BuyCoins(3, PurchaseMethod.None);
        Paid("4");
        // 1200 coins plus the 366 extra makes 1566. The cap change is also saved under
        // MaxHeartCount.
        Assert.Equal(1566, LocalUser.Current.Coins);
        Assert.Equal(6, HeartManager.MaxHeartCount);
        Assert.Equal(6, DB.GetInt("MaxHeartCount"));

        // 6 yuan buy 65 coins; 120 + 6 in total.
        PaymentManager.GetInstance().BuyCoins(0, PurchaseMethod.None);
        Paid("1");
        // 1566 + 65 = 1631.
        Assert.Equal(1631, LocalUser.Current.Coins);
        Assert.Equal(126f, PaymentManager.PurchaseInTotal);
    }

    [Fact]
    public void TheItemTabBuysItemsWithCoinsThroughUIGetItem()
    {
        StartToLogin();
        // With 100 coins, two hammers at 40 each leave 20.
        PaymentManager.GetInstance().AddCoins(100, true);
        string screen = OpenStore("TabBtn2");
        Assert.Contains("StoreItemTrans/Item0/ItemName text=\"无敌锤子\"", screen);
        Assert.Contains("StoreItemTrans/Item0/ItemPrice text=\"40\"", screen);
        Assert.Contains("StoreItemTrans/Item6/ItemIcon sprite=ItemPreGame_AddBomb", screen);
        Assert.DoesNotContain("StoreItemTrans/Item7", screen);

        Click("StoreItemTrans/Item0/ItemBtn");
        host.Wait(0.5f);
        // Up twice and down once leave a count of 2, so the price is 2 × 40 = 80.
        Click("UIGetItem/BtUp");
        Click("UIGetItem/BtUp");
        Click("UIGetItem/BtDown");
        screen = host.Screen();
        Assert.Contains("UIGetItem/ItemName text=\"无敌锤子\"", screen);
        Assert.Contains("UIGetItem/ItemCount text=\"x2\"", screen);
        Assert.Contains("UIGetItem/NeedGold text=\"80\"", screen);
        Click("UIGetItem/OKBtn");
        host.Wait(0.5f);
        screen = host.Screen();
        Assert.DoesNotContain("[UIGetItem]", screen);
        // The bought hammers show as a count on the store row, and the window has closed.
        Assert.Contains("StoreItemTrans/Item0/ItemIcon/Num text=\"2\"", screen);
        Assert.Equal(20, LocalUser.Current.Coins);

        // 20 coins buy one 重排 (20) but not two: nothing is taken, the coin question comes.
        Click("StoreItemTrans/Item3/ItemBtn");
        host.Wait(0.5f);
        Click("UIGetItem/BtUp");
        // One step up makes two at 20 each, so 40 is asked for and only 20 is held.
        Click("UIGetItem/OKBtn");
        host.Wait(0.5f);
        screen = host.Screen();
        Assert.Contains("UIMessageBox/TextLabel text=\"金币不足，去买金币吗？\"", screen);
        Assert.Equal(20, LocalUser.Current.Coins);
        Assert.Equal(0, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Resort));
        // Confirming the question switches the store to the coin packages.
        Click("UIMessageBox/ConfirmBtn");
        Assert.Contains("BuyItem1Btn/GiveGold", host.Screen());
        Assert.Empty(EngineLoop.Exceptions);

        Restart();
        Assert.Equal(20, DB.GetInt("Coins"));
        // A new GameUserItemManager reads items from saved data, not from the shared Instance.
        Assert.Equal(2, new GameUserItemManager().GetItemCount(PurchasedItem.ItemInGame_Hammer));
    }

    [Fact]
    public void APaidGiftBagGivesItsContentsAndASoldOutBagLeavesTheList()
    {
        StartToLogin();
        string screen = OpenStore("TabBtn1");
        Assert.Contains("GiftItem1/GiftBagName text=\"首充惊喜礼包\"", screen);
        Assert.Contains("GiftItem1/Price text=\"6元\"", screen);
        Assert.Contains("GiftItem1/SalePrice text=\"36元\"", screen);
        Assert.Contains("GiftItem1/List/Item2 sprite=ItemInGame_Hammer", screen);
        Assert.Contains("GiftItem1/GiftBagName text=\"经济实用礼包\"", screen);
        // The steps bag is absent from this list, and while online the offline notice does not
        // show.
        Assert.DoesNotContain("续步礼包", screen);
        Assert.DoesNotContain("WifiTrans", screen);

        // The first row is bag 1 (product "5").
        Click("GiftItem1/Texture");
        host.Wait(1);
        Assert.Equal(0, LocalUser.Current.HasBuyGiftBags[1]);
        Assert.Equal(0, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Hammer));

        Paid("5");
        screen = host.Screen();
        // After payment a UINewItem window lists the contents, and the bag, bought once, leaves
        // the list.
        Assert.Contains("UINewItem/Item1 sprite=ItemGold", screen);
        Assert.Contains("UINewItem/Item2/ItemNum text=\"x2\"", screen);
        Assert.DoesNotContain("首充惊喜礼包", screen);
        Assert.Equal(2, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Hammer));
        Assert.Equal(2, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemPreGame_PlusStep));
        Assert.Equal(1, LocalUser.Current.HasBuyGiftBags[1]);
        Assert.Equal(6f, PaymentManager.PurchaseInTotal);
        Assert.Empty(EngineLoop.Exceptions);

        Restart();
        // The bag's 200 coins were saved.
        Assert.Equal(200, DB.GetInt("Coins"));
        Assert.Equal(1, DB.GetIntArray("HasBuyGiftBags", 0, 100)[1]);
    }

    [Fact]
    public void TheVipBagRaisesTheHeartCapAndStartsVip()
    {
        StartToLogin();
        OpenStore("TabBtn1");
        // The gift bag is bought through the window's method rather than a click, and product "8"
        // completes it.
        UIWindowManager.Singleton.GetUIWindow<UIStore>().BuyGiftBag(2);
        Paid("8");
        // The cap rises to 6, the VIP start day is saved, one timed hearts item is added and 600
        // coins are saved.
        Assert.Equal(6, HeartManager.MaxHeartCount);
        Assert.Equal(LocalUser.Current.VipStartDay, DB.GetInt("VipStartDay"));
        Assert.Equal(1, GameUserItemManager.Instance.GetItemCountByItemType(PurchasedItem.Item_Hearts, GameUserItemManager.UserItemType.Time));
        Assert.Equal(600, DB.GetInt("Coins"));
    }

    [Fact]
    public void AVipPlayerIsNotOfferedTheVipBagAmongTheNormalBags()
    {
        StartToLogin();
        // The flag, the stage progress and StartVIP set up a VIP player who has finished
        // CustomConfig.OpenGiftStage stages.
        ServerFlag.Instance.LoadServerFlag("OpenGiftBag,1");
        LocalUser.Current.StageAvailableCount = 2;
        LocalUser.Current.FinishedStageCount = CustomConfig.OpenGiftStage;
        LocalUser.Current.StartVIP();
        // A config whose only normal bag is the VIP bag (pay index 7): there is nothing to offer.
        CapsConfig.GiftBags.RemoveAll(p => p.type == 0 && p.PayIndex != 7);
        // Nothing is popped: PopNormalGitBag returns false and no VIP ad window opens.
        Assert.False(UIGift.PopNormalGitBag());
        Assert.DoesNotContain("[UIVIPAd]", host.Screen());
    }

    [Fact]
    public void OfflineTheStoreShowsTheWifiNoticeAndItsCloseButtonHidesIt()
    {
        StartToLogin();
        CloudLoginManager.Instance.OffLineMode();
        string screen = OpenStore("TabBtn1");
        Assert.Contains("UIStore/WifiTrans/CloseWifiBtn [button]", screen);
        // Offline a click on a bag starts no purchase.
        Click("GiftItem1/Texture");
        Paid("5");
        // A success report for a purchase that never started grants nothing, so bag 1 stays
        // unbought.
        Assert.Equal(0, LocalUser.Current.HasBuyGiftBags[1]);

        Click("UIStore/WifiTrans/CloseWifiBtn");
        host.Wait(1);
        Assert.DoesNotContain("WifiTrans", host.Screen());
    }

    [Fact]
    public void InSmsModeTheChannelButtonsSwitchTheCoinListAndGiftBagsStillSell()
    {
        StartToLogin();
        // SmsMode is restored in finally, so a failing assert does not leave it on in
        // GameEnviroment.Instance.
        GameEnviroment.Instance.SmsMode = true;
        try
        {
            SmsAndThirdButtons();
        }
        finally
        {
            GameEnviroment.Instance.SmsMode = false;
        }
    }

    void SmsAndThirdButtons()
    {
        string screen = OpenStore("TabBtn3");
        // No SIM here: the SMS channel sells nothing, the third-party one its four packages.
        Assert.Contains("ThirdBtn/GiftGold text=\"最多送366\"", screen);
        // The SMS channel is the one selected when the coin tab opens.
        Assert.Equal(PurchaseMethod.GarvaVioSDK_Sms, PaymentManager.GetInstance().PayingMethod);
        Assert.DoesNotContain("BuyItem1Btn/Price", screen);
        Assert.Contains("SmsBtn/State sprite=StoreBtn1", screen);

        Click("UIStore/Other/GoldTrans/ThirdBtn");
        screen = host.Screen();
        Assert.Equal(PurchaseMethod.GarvaVioSDK_Third, PaymentManager.GetInstance().PayingMethod);
        Assert.Contains("ThirdBtn/State sprite=StoreBtn1", screen);
        // Counting lines shows four package rows under the third-party channel.
        Assert.Equal(4, screen.Split('\n').Count(l => l.Contains("BuyItem1Btn/Price")));

        Click("UIStore/Other/GoldTrans/SmsBtn");
        Assert.DoesNotContain("BuyItem1Btn/Price", host.Screen());

        Click("UIStore/TabBtn1");
        Assert.Contains("GiftItem1/Price text=\"6元\"", host.Screen());
        // Bags sell in SMS mode the same way: a click starts product "5" and its success marks bag
        // 1 bought.
        Click("GiftItem1/Texture");
        Paid("5");
        Assert.Equal(1, LocalUser.Current.HasBuyGiftBags[1]);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void TheBaggageShowsTheItemsAndUsingAHeartItemAddsAHeart()
    {
        StartToLogin();
        GameUserItemManager.Instance.AddItem(PurchasedItem.Item_AddOneHeart, 2);
        // The hammer is added with a third argument and shows with ItemFrame3; clicked, it shows a
        // TimeCount and no UseBtn.
        GameUserItemManager.Instance.AddItem(PurchasedItem.ItemInGame_Hammer, 1, 24);
        HeartManager.UseHeart();
        // HeartCount is read after one heart is spent, and using the item must add exactly one to
        // that value.
        int hearts = HeartManager.HeartCount;
        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIBaggage>());
        string screen = host.Screen();
        Assert.Contains("UIBaggage/Item0/ItemName text=\"小生命\"", screen);
        Assert.Contains("UIBaggage/Item0/Num text=\"2\"", screen);
        Assert.Contains("UIBaggage/Item1/Frame sprite=ItemFrame3", screen);
        Assert.DoesNotContain("UIBaggage/Empty", screen);

        Click("UIBaggage/Item1");
        host.Wait(1.5f);
        screen = host.Screen();
        Assert.Contains("IntroBoard/TimeCount", screen);
        Assert.DoesNotContain("UseBtn", screen);

        Click("UIBaggage/Item0");
        host.Wait(0.5f);
        Click("UIBaggage/IntroBoard/UseBtn");
        host.Wait(0.5f);
        Assert.Equal(hearts + 1, HeartManager.HeartCount);
        // Using the item takes one from its count of 2. After Restart a new manager reads 1 from
        // saved data.
        Assert.Contains("UIBaggage/Item0/Num text=\"1\"", host.Screen());
        Assert.Empty(EngineLoop.Exceptions);

        Restart();
        Assert.Equal(1, new GameUserItemManager().GetItemCount(PurchasedItem.Item_AddOneHeart));
    }

    [Fact]
    public void TheBirthdayPackageAndTheStepsGiftBagOpenAsTheLoginStatePopsThem()
    {
        StartToLogin();
        // As UILogin pops it on the birthday.
        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIBirthdayPackage>());
        // OK grants two after-game plus-steps, two hearts items and 100 coins, and saves the
        // reward as taken.
        Click("UIBirthdayPackage/OKBtn");
        Assert.Equal(2, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemAfterGame_PlusStep));
        Assert.Equal(2, GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart));
        Assert.Equal(100, DB.GetInt("Coins"));
        Assert.Equal(1, DB.GetInt("GetBirthdayReward"));
        // The birthday window is closed so the gift bag window opens on its own.
        LoginState.Instance.CloseAllPopUpWindow();

        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGiftBag>());
        string screen = host.Screen();
        Assert.Contains("UIGiftBag/ItemTrans/Item1/ItemImg sprite=ItemAfterGame_PlusStep", screen);
        // Frame2 marks the third item but not the first.
        Assert.Contains("UIGiftBag/ItemTrans/Item3/Frame2", screen);
        Assert.DoesNotContain("UIGiftBag/ItemTrans/Item1/Frame2", screen);
        Assert.Contains("UIGiftBag/PriceOld text=\"21元\"", screen);
        Assert.Contains("UIGiftBag/PriceTxt text=\"2元抢购\"", screen);
        Click("UIGiftBag/OKBtn");
        // OK alone does not mark bag 3 bought. Success for product "17" does and raises the
        // plus-steps from 2 to 5.
        Assert.Equal(0, LocalUser.Current.HasBuyGiftBags[3]);
        Paid("17");
        Assert.Equal(1, LocalUser.Current.HasBuyGiftBags[3]);
        Assert.Equal(5, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemAfterGame_PlusStep));
        Assert.Contains("[UINewItem]", host.Screen());
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void AStartItemBoughtInThePopUpModeClosesItOrSendsShortCoinsToTheCoinTab()
    {
        StartToLogin();
        // 30 coins match the item's price, so the first buy leaves 0 and the second is short.
        PaymentManager.GetInstance().AddCoins(30, true);
        // As the stage window offers a start item.
        GlobalVars.UsingItem = PurchasedItem.ItemPreGame_PlusStep;
        LoginState.Instance.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIGetItem>());
        host.Wait(0.5f);
        Assert.Contains("UIGetItem/NeedGold text=\"30\"", host.Screen());
        // In this pop-up mode a successful buy closes the window.
        Click("UIGetItem/OKBtn");
        Assert.DoesNotContain("[UIGetItem]", host.Screen());
        Assert.Equal(1, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemPreGame_PlusStep));
        Assert.Equal(0, DB.GetInt("Coins"));

        LoginState.Instance.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIGetItem>());
        host.Wait(0.5f);
        // With 0 coins, OK opens the store's coin packages instead of buying, and the item count
        // stays 1.
        Click("UIGetItem/OKBtn");
        string screen = host.Screen();
        Assert.Contains("BuyItem1Btn/GiveGold text=\"300金币\"", screen);
        Assert.Equal(1, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemPreGame_PlusStep));
        Assert.Empty(EngineLoop.Exceptions);
    }
}
