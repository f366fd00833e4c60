/// <summary>
/// Where the player is in the application: GlobalVars.CurAppFlow holds one of these.
/// </summary>
public enum TAppFlow
{
    LoginScreen = 0,
    Map = 1,
    GameMode_Normal = 2,
    GameMode_Challenge = 3,
    GameMode_Riddle = 4,
    ChallengeScreen = 5,
}
