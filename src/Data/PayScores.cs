/// <summary>
/// Events that change LocalUser.PayScore. The int value indexes LocalUser.PayScoresCountArray
/// (25 entries).
/// </summary>
public enum PayScores
{
    NoHeartQuit = 0,
}
