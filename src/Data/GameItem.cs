/// <summary>
/// Config of one item: its price in coins, the stage that unlocks it and its place in the store.
/// CapsConfig.GameItems holds one per PurchasedItem, indexed by the item's int value.
/// </summary>
public class GameItem
{
    public PurchasedItem Item;
    public int Price;
    public int UnLockStage;
    /// <summary>Whether the store lists it (with StoreOrder above 0).</summary>
    public bool IsStore;
    public int StoreOrder;
    /// <summary>Whether the player can use it from the bag (e.g. heart items).</summary>
    public bool UseInBag;
}
