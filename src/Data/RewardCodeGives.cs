/// <summary>
/// What a redeemed reward code gives.
/// </summary>
public enum RewardCodeGives
{
    Gold = 0,
    CP = 1,
    Heart = 2,
    Prop = 3,
    JumpStage = 4,
}
