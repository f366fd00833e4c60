/*
 * Sets up start-up state for a game session: it maps block colors to pets, builds the map
 * controller and its windows once, and fills PaymentManager with purchasable items. InitPayment
 * picks a branch from the build name and, for the SDK build, also from the SDK name. Each branch
 * first sets PaymentManager's PayingMethod and then calls a table method. Every AddPaymentItem
 * call in those tables passes the current PayingMethod, so items are filed under whichever method
 * was set last. The PaymentItem parameter the helpers receive is only a scratch local.
 */
using System;
using System.Linq;
using UnityEngine;

public class Initor
{
    #region InitPetScoreColor

    /// <summary>
    /// Registers four fixed pairs, one per call: Purple, Green, Blue and Yellow blocks against the
    /// four anole pets.
    /// </summary>
    public static void InitPetScoreColor()
    {
        PetManager.Singleton.AddPetScoreColorMapping(TBlockColor.Purple, PetEnum.Pet_Anole1);
        PetManager.Singleton.AddPetScoreColorMapping(TBlockColor.Green, PetEnum.Pet_Anole2);
        PetManager.Singleton.AddPetScoreColorMapping(TBlockColor.Blue, PetEnum.Pet_Anole3);
        PetManager.Singleton.AddPetScoreColorMapping(TBlockColor.Yellow, PetEnum.Pet_Anole4);
    }

    #endregion

    #region CHECK MAP INIT

    public static void CheckMapInit()
    {
        // The null check makes this a one-time setup: once a map controller exists, later calls do
        // nothing, including the loading ad.
        if (MapController.Instance == null)
        {
            // The new object is not stored here, but the next line reads MapController.Instance,
            // so the constructor is relied on to set it.
            new FruitMixMapController();
            MapController.Instance.Init();
            MapController.Instance.ShowMapObj();

            // Return values are discarded, so these two calls are made only for what the window
            // manager does when a window is requested.
            UIWindowManager.Singleton.GetUIWindow<UIStageInfo>();
            UIWindowManager.Singleton.GetUIWindow<UIInGameNotice>();

            FlyEffectManager.CheckInit();

            // Only the "wechat" SDK gets the loading ad at this point.
            if (GameEnviroment.Instance.GetSDKName() == "wechat")
            {
                WeChatBinding.Instance.ShowLoadingAd();
            }
        }
    }

    #endregion

    #region INIT PAYMENT

    public static void InitPayment()
    {
        // Stays null for the whole method: each helper receives a copy of the reference, so their
        // reassignments never reach this local.
        PaymentManager.PaymentItem item = null;

        // A build name matching none of the three branches registers no items and leaves
        // PayingMethod as it was.
        if (GameEnviroment.Instance.BuildName == "白包Test")
        {
            // PayingMethod is set before registering because every AddPaymentItem call and
            // SubItems lookup reads it as the method key.
            PaymentManager.GetInstance().PayingMethod = PurchaseMethod.Unity_IAP;
            InitClientCustomerPayment(item);
        }
        else if (GameEnviroment.Instance.BuildName == "GarvaVioIOS")
        {
            PaymentManager.GetInstance().PayingMethod = PurchaseMethod.Unity_IAP;
            InitIOSPayment(item);
        }
        else if (GameEnviroment.Instance.BuildName.Equals("众乐SDK"))
        {
            // The SDK build starts with the third-party method, then picks a table by SDK name and
            // falls back to the client table for unrecognized names.
            PaymentManager.GetInstance().PayingMethod = PurchaseMethod.GarvaVioSDK_Third;
            string sdkName = GameEnviroment.Instance.GetSDKName();
            if (sdkName == "baidu")
            {
                InitServerPayment_Baidu(item);
            }
            else if (sdkName == "cmcc")
            {
                InitSmsPayment_cmcc(item);
            }
            else if (sdkName == "cucc")
            {
                InitSmsPayment_cucc(item);
            }
            else if (sdkName == "ctcc")
            {
                InitSmsPayment_ctcc(item);
            }
            else if (sdkName == "sms")
            {
                InitSmsPayments(item);
            }
            else
            {
                InitClientCustomerPayment(item);
            }

            // In SMS mode a second table is added on top of the first. InitSmsPayments calls
            // CheckPayingMethod, which switches PayingMethod to the SMS method, so indices 0–2 are
            // registered again under that method. The "sms" name is excluded because its branch
            // already did this.
            if (GameEnviroment.Instance.IsSmsMode() && sdkName != "sms")
            {
                InitSmsPayments(item);
            }
        }
    }

    /// <summary>
    /// Three SMS coin items at indices 0–2; the last number is ten times the price, e.g. 6f gives
    /// 60 and 28f gives 280.
    /// </summary>
    private static void InitSmsPayment_cmcc(PaymentManager.PaymentItem item)
    {
        item = PaymentManager.GetInstance().AddPaymentItem(0, "sms_金币60", "005", "6.00元", 6f, 60, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(1, "sms_金币120", "006", "12.00元", 12f, 120, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(2, "sms_金币280", "007", "28.00元", 28f, 280, PaymentManager.GetInstance().PayingMethod);
    }

    /// <summary>
    /// Adds one item per configured gift bag, sorted by PayIndex ascending, each with a count of 0
    /// and an identifier equal to PayIndex + 1 as text. Example: prefix "3rd_", PayIndex 4, Name
    /// "A" and Price 36 give index 4, name "3rd_A", identifier "5" and label "36元". An empty
    /// GiftBags list adds nothing.
    /// </summary>
    private static void LoadGiftBagPayment(string extr)
    {
        var giftbags = CapsConfig.GiftBags.OrderBy(p => p.PayIndex);
        foreach (var item in giftbags)
        {
            PaymentManager.GetInstance().AddPaymentItem(item.PayIndex, extr + item.Name, (item.PayIndex + 1).ToString(), item.Price + "元", item.PayPrice, 0, PaymentManager.GetInstance().PayingMethod);
        }
    }

    /// <summary>
    /// Same indices, prices and counts as the cmcc table; only the identifier strings differ.
    /// </summary>
    private static void InitSmsPayment_ctcc(PaymentManager.PaymentItem item)
    {
        item = PaymentManager.GetInstance().AddPaymentItem(0, "sms_金币60", "TOOL9", "6.00元", 6f, 60, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(1, "sms_金币120", "TOOL10", "12.00元", 12f, 120, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(2, "sms_金币280", "TOOL11", "28.00元", 28f, 280, PaymentManager.GetInstance().PayingMethod);
    }
    /// <summary>
    /// Same layout as the other SMS tables, with its own identifier strings.
    /// </summary>
    private static void InitSmsPayment_cucc(PaymentManager.PaymentItem item)
    {
        item = PaymentManager.GetInstance().AddPaymentItem(0, "sms_金币60", "007", "6.00元", 6f, 60, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(1, "sms_金币120", "008", "12.00元", 12f, 120, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(2, "sms_金币280", "009", "28.00元", 28f, 280, PaymentManager.GetInstance().PayingMethod);
    }
    /// <summary>
    /// Indices 0–3 are coin items and the rest are gift bags with a count of 0. Indices are not
    /// added in ascending order, so 7 comes after 15.
    /// </summary>
    private static void InitServerPayment_Baidu(PaymentManager.PaymentItem item)
    {
        item = PaymentManager.GetInstance().AddPaymentItem(0, "3rd_金币60", "22281", "6.00元", 6f, 100, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(1, "3rd_金币300", "22283", "30.00元", 30f, 320, PaymentManager.GetInstance().PayingMethod);
        // Sets extra max hearts on the sub-item keyed by the current PayingMethod, which is the
        // same key passed to AddPaymentItem above. Index 0 gets none.
        item.SubItems[PaymentManager.GetInstance().PayingMethod].AddMaxHeartCount = 6;
        item = PaymentManager.GetInstance().AddPaymentItem(2, "3rd_金币600", "22284", "60.00元", 60f, 850, PaymentManager.GetInstance().PayingMethod);
        item.SubItems[PaymentManager.GetInstance().PayingMethod].AddMaxHeartCount = 6;
        item = PaymentManager.GetInstance().AddPaymentItem(3, "3rd_金币1200", "22285", "120.00元", 120f, 2400, PaymentManager.GetInstance().PayingMethod);
        item.SubItems[PaymentManager.GetInstance().PayingMethod].AddMaxHeartCount = 6;
        item = PaymentManager.GetInstance().AddPaymentItem(4, "3rd_首充惊喜礼包", "33465", "36.00元", 6f, 0, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(5, "3rd_高手进阶礼包", "33466", "52.00元", 8f, 0, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(8, "3rd_最最最超值礼包", "33467", "10.00元", 1f, 0, PaymentManager.GetInstance().PayingMethod);       
        item = PaymentManager.GetInstance().AddPaymentItem(9, "3rd_经济实用礼包", "33468", "11.00元", 6f, 0, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(10, "3rd_体力无限礼包", "33469", "33.00元", 18f, 0, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(11, "3rd_闯关冲刺礼包", "33470", "54.00元", 30f, 0, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(12, "3rd_超值限购礼包", "33471", "27.00元", 6f, 0, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(13, "3rd_必买限购礼包", "33472", "116.00元", 30f, 0, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(14, "3rd_粉丝限购礼包", "33473", "191.50元", 60f, 0, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(15, "3rd_奢华限购礼包", "33474", "368.00元", 120f, 0, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(7, "3rd_VIP礼包", "33475", "170.00元", 30f, 0, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(16, "3rd_续步礼包", "33476", "21.00元", 2f, 0, PaymentManager.GetInstance().PayingMethod);
    }


    /// <summary>
    /// Uses the same index layout and counts as the Baidu table, except that index 3 is priced 128
    /// instead of 120. Each item has its own identifier string.
    /// </summary>
    private static void InitIOSPayment(PaymentManager.PaymentItem item)
    {
        item = PaymentManager.GetInstance().AddPaymentItem(0, "ios_60金币", "net.garvavio.fruitmix.60coins", "6.00元", 6f, 100, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(1, "ios_300金币", "net.garvavio.fruitmix.300coins", "30.00元", 30f, 320, PaymentManager.GetInstance().PayingMethod);
        item.SubItems[PaymentManager.GetInstance().PayingMethod].AddMaxHeartCount = 6;
        item = PaymentManager.GetInstance().AddPaymentItem(2, "ios_600金币", "net.garvavio.fruitmix.600coins", "60.00元", 60f, 850, PaymentManager.GetInstance().PayingMethod);
        item.SubItems[PaymentManager.GetInstance().PayingMethod].AddMaxHeartCount = 6;
        item = PaymentManager.GetInstance().AddPaymentItem(3, "ios_1280金币", "net.garvavio.fruitmix.1280coins", "128.00元", 128f, 2400, PaymentManager.GetInstance().PayingMethod);
        item.SubItems[PaymentManager.GetInstance().PayingMethod].AddMaxHeartCount = 6;

        item = PaymentManager.GetInstance().AddPaymentItem(4, "ios_首充惊喜礼包", "1163675242", "36.00元", 6f, 0, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(5, "ios_高手进阶礼包", "2", "52.00元", 8f, 0, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(8, "ios_最最最超值礼包", "1", "10.00元", 1f, 0, PaymentManager.GetInstance().PayingMethod);        
        item = PaymentManager.GetInstance().AddPaymentItem(9, "ios_经济实用礼包", "33", "11.00元", 6f, 0, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(10, "ios_体力无限礼包", "44", "33.00元", 18f, 0, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(11, "ios_闯关冲刺礼包", "55", "54.00元", 30f, 0, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(12, "ios_超值限购礼包", "666", "27.00元", 6f, 0, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(13, "ios_必买限购礼包", "77", "116.00元", 30f, 0, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(14, "ios_粉丝限购礼包", "88", "191.50元", 60f, 0, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(15, "ios_奢华限购礼包", "99", "368.00元", 120f, 0, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(7, "ios_VIP礼包", "10", "170.00元", 30f, 0, PaymentManager.GetInstance().PayingMethod);
        item = PaymentManager.GetInstance().AddPaymentItem(16, "ios_续步礼包", "12", "21.00元", 2f, 0, PaymentManager.GetInstance().PayingMethod);
        
    }

    /// <summary>
    /// Registers four coin items, then adds gift bags from config unless the SDK is "wechat".
    /// </summary>
    private static void InitClientCustomerPayment(PaymentManager.PaymentItem item)
    {
        item = PaymentManager.GetInstance().AddPaymentItem(0, "3rd_60金币", "1", "6.00元", 6f, 65, PaymentManager.GetInstance().PayingMethod);
        // The Order values for indices 0–3 are 3, 1, 2 and 4, so an ascending sort by Order lists
        // index 1, then 2, 0 and 3.
        item.SubItems[PaymentManager.GetInstance().PayingMethod].Order = 3;
        item = PaymentManager.GetInstance().AddPaymentItem(1, "3rd_300金币", "2", "30.00元", 30f, 350, PaymentManager.GetInstance().PayingMethod);
        item.SubItems[PaymentManager.GetInstance().PayingMethod].Order = 1;
        item = PaymentManager.GetInstance().AddPaymentItem(2, "3rd_600金币", "3", "60.00元", 60f, 750, PaymentManager.GetInstance().PayingMethod);
        item.SubItems[PaymentManager.GetInstance().PayingMethod].Order = 2;
        item = PaymentManager.GetInstance().AddPaymentItem(3, "3rd_1200金币", "4", "120.00元", 120f, 1566, PaymentManager.GetInstance().PayingMethod);

        // Only the last coin item, index 3, gets extra max hearts in this table.
        item.SubItems[PaymentManager.GetInstance().PayingMethod].AddMaxHeartCount = 6;
        item.SubItems[PaymentManager.GetInstance().PayingMethod].Order = 4;


        // Gift bags come from CapsConfig rather than fixed lines, so under "wechat" only the four
        // coin items exist.
        if (GameEnviroment.Instance.GetSDKName() != "wechat")
        {
            LoadGiftBagPayment("3rd_");
        }
    }
    /// <summary>
    /// Reads the SMS type from TalvaTraBinding rather than from the SDK name. A type other than the
    /// three known ones registers nothing, but PayingMethod has still been reset.
    /// </summary>
    private static void InitSmsPayments(PaymentManager.PaymentItem item)
    {
        string sdkName = string.Empty;
        sdkName = TalvaTraBinding.Instance.GetSmsType();
        // Must come before the table calls so the items are keyed by the method chosen here rather
        // than by whatever the caller set.
        CheckPayingMethod();

        Debug.Log("SmsType ===========================> " + sdkName);
        if (sdkName == "cmcc")
        {
            InitSmsPayment_cmcc(item);
        }
        else if (sdkName == "cucc")
        {
            InitSmsPayment_cucc(item);
        }
        else if (sdkName == "ctcc")
        {
            InitSmsPayment_ctcc(item);
        }
    }
    /// <summary>
    /// Public, so other code can re-sync PayingMethod with the current SMS mode; it overwrites any
    /// earlier choice, including Unity_IAP.
    /// </summary>
    public static void CheckPayingMethod()
    {
        if (GameEnviroment.Instance.IsSmsMode())
            PaymentManager.GetInstance().PayingMethod = PurchaseMethod.GarvaVioSDK_Sms;
        else
            PaymentManager.GetInstance().PayingMethod = PurchaseMethod.GarvaVioSDK_Third;
    }
    #endregion
}
