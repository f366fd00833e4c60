/// <summary>A player suggested as a new friend.</summary>
public class CloudFriendNomination
{
    public string UserId { get; set; }

    public string DisplayName { get; set; }

    public string HeadUrl { get; set; }

    public int AvailabeStage { get; set; }

    public int TotalStar { get; set; }

    /// <summary>Set once a friend request was sent to this player.</summary>
    public bool HasSendRequest { get; set; }
}
