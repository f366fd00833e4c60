/// <summary>
/// Application state ids passed to BaseApplication.ChangeStateNextFrame (states are ints,
/// as in Match3Application.DoCreateState).
/// </summary>
public static class TAppState
{
    public const int Game = (int)StateEnum.Game;
}
