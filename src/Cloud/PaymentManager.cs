using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The coin wallet and the shop catalogue. Purchases are handed to the billing channel
/// (PayImplement); coins or a gift bag are granted only when the channel reports the purchase as
/// paid through OnPurchaseSucceeded.
/// </summary>
public class PaymentManager
{
    /// <summary>A product of the catalogue, with one entry per payment channel.</summary>
    public class PaymentItem
    {
        public int PayIndex { get; private set; }

        public string Name { get; private set; }

        public Dictionary<PurchaseMethod, PaymentSubItem> SubItems { get; private set; }

        public PaymentItem(int payIndex, string name)
        {
            PayIndex = payIndex;
            Name = name;
            SubItems = new Dictionary<PurchaseMethod, PaymentSubItem>();
        }
    }

    /// <summary>A product as sold through one payment channel.</summary>
    public class PaymentSubItem
    {
        public PaymentItem PayItem { get; set; }

        public PurchaseMethod Method { get; set; }

        public string ProductId { get; set; }

        /// <summary>The price as displayed, e.g. "6.00元".</summary>
        public string PriceStr { get; set; }

        /// <summary>The price charged.</summary>
        public float Price { get; set; }

        /// <summary>Coins granted; 0 for gift bags.</summary>
        public int GiveCoins { get; set; }

        public int AddMaxHeartCount { get; set; }

        /// <summary>Display order in the shop.</summary>
        public int Order { get; set; }
    }

    private class PendingPurchase
    {
        public PaymentSubItem Item;
        public Action OnPaid;
    }

    private static PaymentManager s_instance;

    /// <summary>Money spent on purchases so far (kept in DB as "PurchaseInTotal").</summary>
    public static float PurchaseInTotal { get; set; }

    private readonly Dictionary<int, PaymentItem> m_items = new Dictionary<int, PaymentItem>();

    private readonly List<PendingPurchase> m_pending = new List<PendingPurchase>();

    private PayImplement m_payImplement;

    public PurchaseMethod PayingMethod { get; set; }

    /// <summary>The window that sent the player to the shop, for analytics.</summary>
    public string CartType { get; set; }

    public static PaymentManager GetInstance()
    {
        if (s_instance == null)
        {
            s_instance = new PaymentManager();
        }
        return s_instance;
    }

    private PaymentManager()
    {
        PayingMethod = PurchaseMethod.None;
        CartType = string.Empty;
    }

    /// <summary>
    /// Starts the billing channel and registers every product of the catalogue with it; purchases
    /// left with an earlier channel are dropped.
    /// </summary>
    public void Init()
    {
        m_pending.Clear();
        m_payImplement = new TestPayImplement();
        m_payImplement.InitPayment();
        foreach (PaymentItem item in m_items.Values)
        {
            foreach (PaymentSubItem sub in item.SubItems.Values)
            {
                m_payImplement.AddProduct(sub.ProductId);
            }
        }
    }

    /// <summary>Adds a product for a channel; a PayIndex already known gets one more channel.</summary>
    public PaymentItem AddPaymentItem(int payIndex, string name, string productId, string priceStr, float price, int giveCoins, PurchaseMethod method)
    {
        PaymentItem item;
        if (!m_items.TryGetValue(payIndex, out item))
        {
            item = new PaymentItem(payIndex, name);
            m_items.Add(payIndex, item);
        }
        item.SubItems[method] = new PaymentSubItem
        {
            PayItem = item,
            Method = method,
            ProductId = productId,
            PriceStr = priceStr,
            Price = price,
            GiveCoins = giveCoins,
        };
        return item;
    }

    /// <summary>
    /// The product of the current channel with that PayIndex; a product the channel doesn't sell
    /// (a gift bag in SMS mode) comes through the channel that registered it. Null if unknown.
    /// </summary>
    public PaymentSubItem GetPaymentSubItem(int payIndex)
    {
        PaymentItem item;
        if (!m_items.TryGetValue(payIndex, out item))
        {
            return null;
        }
        return GetSubItem(payIndex, PayingMethod) ?? item.SubItems.Values.FirstOrDefault();
    }

    /// <summary>The coin packages of the current channel.</summary>
    public List<PaymentSubItem> GetShopStoreCoinsPackage()
    {
        return GetCoinPackages(PayingMethod);
    }

    /// <summary>
    /// The coin rows the shop needs: the coin packages of all channels, so that rows left from a
    /// channel with more packages are hidden when the list is rebuilt for another.
    /// </summary>
    public int GetShopStoreCoinsPackageCount()
    {
        return m_items.Values.Count(p => p.SubItems.Values.Any(s => s.GiveCoins > 0));
    }

    /// <summary>The largest bonus (coins beyond price * 10) among a channel's coin packages.</summary>
    public int GetMaxGiveGold(PurchaseMethod method)
    {
        int max = 0;
        foreach (PaymentSubItem sub in GetCoinPackages(method))
        {
            max = Math.Max(max, sub.GiveCoins - (int)sub.Price * 10);
        }
        return max;
    }

    public void AddCoins(int coins, bool save)
    {
        LocalUser.Current.Coins += coins;
        if (save)
        {
            DB.SetInt("Coins", LocalUser.Current.Coins);
        }
    }

    /// <summary>Takes coins from the wallet; false, and nothing taken, when there are not enough.</summary>
    public bool ConsumeCoins(int coins)
    {
        if (coins < 0 || LocalUser.Current.Coins < coins)
        {
            return false;
        }
        LocalUser.Current.Coins -= coins;
        DB.SetInt("Coins", LocalUser.Current.Coins);
        return true;
    }

    /// <summary>Asks the billing channel to sell a coin package; the coins come when it is paid.</summary>
    public void BuyCoins(int payIndex, PurchaseMethod method)
    {
        StartPurchase(GetSubItem(payIndex, method == PurchaseMethod.None ? PayingMethod : method), payIndex, null);
    }

    /// <summary>Asks the billing channel to sell a gift bag; onPaid runs when it is paid.</summary>
    public void BuyGiftBag(int payIndex, Action onPaid)
    {
        StartPurchase(GetPaymentSubItem(payIndex), payIndex, onPaid);
    }

    /// <summary>
    /// Called by the billing channel when a product was paid: grants the coins of a coin package
    /// (and the larger heart cap some packages carry) or runs the gift bag's callback, and adds the
    /// price to PurchaseInTotal; past 4.8 in total the ads are removed, as at start-up.
    /// </summary>
    public void OnPurchaseSucceeded(string productID)
    {
        PendingPurchase purchase = m_pending.FirstOrDefault(p => p.Item.ProductId == productID);
        if (purchase == null)
        {
            Debug.LogWarning("[Payment] paid product without a pending purchase: " + productID);
            return;
        }
        m_pending.Remove(purchase);
        PurchaseInTotal += purchase.Item.Price;
        DB.SetFloat("PurchaseInTotal", PurchaseInTotal);
        if (PurchaseInTotal > 4.8f && GlobalVars.Ads != null)
        {
            GlobalVars.Ads.HasBuyRemoveAds = true;
        }
        if (purchase.Item.GiveCoins > 0)
        {
            AddCoins(purchase.Item.GiveCoins, true);
        }
        if (purchase.Item.AddMaxHeartCount > HeartManager.MaxHeartCount)
        {
            HeartManager.MaxHeartCount = purchase.Item.AddMaxHeartCount;
            DB.SetInt("MaxHeartCount", HeartManager.MaxHeartCount);
        }
        if (purchase.OnPaid != null)
        {
            purchase.OnPaid();
        }
    }

    /// <summary>Called by the billing channel when a purchase failed or was cancelled.</summary>
    public void OnPurchaseFailed(string productID)
    {
        m_pending.RemoveAll(p => p.Item.ProductId == productID);
    }

    private void StartPurchase(PaymentSubItem sub, int payIndex, Action onPaid)
    {
        if (sub == null || m_payImplement == null)
        {
            Debug.LogWarning("[Payment] no product " + payIndex + " for " + PayingMethod);
            return;
        }
        m_pending.Add(new PendingPurchase { Item = sub, OnPaid = onPaid });
        m_payImplement.Purchase(sub.ProductId, sub.Method, GameEnviroment.Instance.GetSDKName());
    }

    private PaymentSubItem GetSubItem(int payIndex, PurchaseMethod method)
    {
        PaymentItem item;
        PaymentSubItem sub;
        if (m_items.TryGetValue(payIndex, out item) && item.SubItems.TryGetValue(method, out sub))
        {
            return sub;
        }
        return null;
    }

    private List<PaymentSubItem> GetCoinPackages(PurchaseMethod method)
    {
        List<PaymentSubItem> list = new List<PaymentSubItem>();
        foreach (PaymentItem item in m_items.Values)
        {
            PaymentSubItem sub;
            if (item.SubItems.TryGetValue(method, out sub) && sub.GiveCoins > 0)
            {
                list.Add(sub);
            }
        }
        return list;
    }
}
