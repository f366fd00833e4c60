/// <summary>
/// Events that change LocalUser.HardScore. The int value indexes LocalUser.HardScoresCountArray
/// (25 entries).
/// </summary>
public enum HardScores
{
    HaveyUser = 0,
    NoMoreMove = 1,
}
