/// <summary>
/// One player's result on a stage in the world rank. Score packs the stars as Star * 10000000
/// plus the stage score.
/// </summary>
public class CloudLevelData
{
    public string UserId { get; set; }

    public string DisplayName { get; set; }

    public string Head { get; set; }

    public int Score { get; set; }

    public int Star { get; set; }
}
