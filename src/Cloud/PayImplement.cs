/// <summary>How a purchase is paid: the app store, or the SDK's SMS or third-party channel.</summary>
public enum PurchaseMethod
{
    None = 0,
    Unity_IAP = 1,
    GarvaVioSDK_Sms = 2,
    GarvaVioSDK_Third = 3,
}

/// <summary>State of a billing implementation's start-up.</summary>
public enum PayImplementState
{
    NotInit = 0,
    InitSuccess = 1,
}

/// <summary>
/// A billing channel. PaymentManager registers the products and hands each purchase to it; the
/// channel reports the outcome through PaymentManager.OnPurchaseSucceeded / OnPurchaseFailed.
/// </summary>
public interface PayImplement
{
    void InitPayment();

    PayImplementState GetInitState();

    /// <summary>True when a waiting window should cover the screen during a purchase.</summary>
    bool IsShowWaitUI();

    void AddProduct(string productID);

    /// <summary>The store's price text for a product, empty when the store gives none.</summary>
    string GetProductPrice(string productID);

    void Purchase(string productID, PurchaseMethod payType, string sdkPayType);

    void RestorePurchases();

    void RenewSubscriptions();
}
