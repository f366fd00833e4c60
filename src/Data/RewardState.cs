/// <summary>
/// Result of redeeming a reward code.
/// </summary>
public enum RewardState
{
    GetRewardSuccess = 0,
    CodeNotExist = 1,
    HasBeenUsed = 2,
    SeverError = 3,
    UnLogin = 4,
}
