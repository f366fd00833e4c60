/// <summary>
/// First-session steps, in the order a new player reaches them (GlobalVars.InvokeStarterStep).
/// </summary>
public enum StarterStep
{
    GameInited = 1,
    ShowLogin = 2,
    ClickPlayBtn = 3,
    FinishComic = 4,
    SawMap = 5,
    Stage2Clicked = 6,
}
