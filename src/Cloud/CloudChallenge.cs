/// <summary>
/// One player's entry in a challenge rank list. ChallengeScore packs the reached level as
/// ChallengeLevel * 10000000 plus the score of the run.
/// </summary>
public class CloudChallenge
{
    public string UserId { get; set; }

    public string ChallengeName { get; set; }

    public string HeadUrl { get; set; }

    public int ChallengeLevel { get; set; }

    public int ChallengeScore { get; set; }

    /// <summary>Rank shown in the in-game rank column.</summary>
    public int OrderIndex { get; set; }

    /// <summary>The score without the level part, for display.</summary>
    public int TempScore { get; set; }
}
