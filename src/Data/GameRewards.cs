using System.Collections.Generic;

/// <summary>
/// A bundle of rewards (gold, pet points, items). Built from text by
/// CapsConfig.TranslateStrToRewards.
/// </summary>
public class GameRewards
{
    /// <summary>
    /// One reward entry: Value gold or pet points, or Value pieces of ItemId.
    /// </summary>
    public class RewardValue
    {
        public GameRewardType Type;
        public PurchasedItem ItemId = PurchasedItem.None;
        public int Value;
        /// <summary>Time limit handed to GameUserItemManager.AddItem; 0 means no limit.</summary>
        public int TimeLimit;
    }

    public List<RewardValue> Items = new List<RewardValue>();

    /// <summary>Gives every entry: gold and pet points are added and saved, items go to the bag.</summary>
    public void Give()
    {
        foreach (RewardValue value in Items)
        {
            switch (value.Type)
            {
                case GameRewardType.Gold:
                    PaymentManager.GetInstance().AddCoins(value.Value, true);
                    break;
                case GameRewardType.PetPoint:
                    if (PetManager.Singleton != null)
                    {
                        PetManager.Singleton.AddPetPoint(value.Value);
                    }
                    break;
                case GameRewardType.Item:
                    GameUserItemManager.Instance.AddItem(value.ItemId, value.Value, value.TimeLimit);
                    break;
            }
        }
    }
}
