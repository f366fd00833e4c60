/// <summary>
/// Config of one gift bag (a priced bundle of rewards).
/// </summary>
public class GiftBag
{
    public int Id;
    public string Name = string.Empty;
    /// <summary>0: normal pop-up bag, 2: limited bag (see UIGift).</summary>
    public int type;
    /// <summary>Payment catalogue index (PaymentManager).</summary>
    public int PayIndex;
    /// <summary>0 pays with coins; any other value goes through the payment channel.</summary>
    public int PayType;
    /// <summary>List price (coins when PayType is 0).</summary>
    public float Price;
    /// <summary>Price actually charged by the payment channel.</summary>
    public float PayPrice;
    /// <summary>How many times one player may buy it; -1 means unlimited.</summary>
    public int BuyCount = -1;
    public string ImgBg = string.Empty;
    public bool ShowInStore;
    public int Order;
    public bool IsOpen = true;
    public GameRewards Rewards = new GameRewards();
}
