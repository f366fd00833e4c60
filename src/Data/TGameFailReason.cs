/// <summary>
/// Why a stage was lost; None while it is not lost.
/// </summary>
public enum TGameFailReason
{
    None = 0,
    StepLimit = 1,
    TimeBombIsBombed = 2,
    StepLimitAndTimeBombIsBombed = 3,
    ScoreNotEnough = 4,
    CanNotRestore = 5,
}
