/// <summary>
/// Phase of a running stage, in order: callers test "before the end animation" with
/// (int)flow &lt; (int)EGameState_SugarCrushAnim.
/// </summary>
public enum TGameFlow
{
    EGameState_FTUE = 0,
    EGameState_Playing = 1,
    EGameState_SugarCrushAnim = 2,
    EGameState_End = 3,
}
