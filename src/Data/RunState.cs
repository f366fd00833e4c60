/// <summary>
/// Phases of the "pass others" run animation (UIPassOthers).
/// </summary>
public enum RunState
{
    Outside = 0,
    Passing = 1,
    End = 2,
    FailedRunning = 3,
    Failed = 4,
}
