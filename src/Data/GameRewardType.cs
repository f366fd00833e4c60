/// <summary>
/// Kind of a single reward entry (GameRewards.RewardValue.Type).
/// </summary>
public enum GameRewardType
{
    Gold = 0,
    Item = 1,
    PetPoint = 2,
}
