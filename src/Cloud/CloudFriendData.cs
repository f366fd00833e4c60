using System;

/// <summary>A friend of the player: the friend's progress and the heart/help request times.</summary>
public class CloudFriendData : CloudObject
{
    public CloudFriendData()
        : base("GameFriends", BucketScope.User)
    {
    }

    /// <summary>A friend record kept in another bucket (e.g. another player's friends).</summary>
    public CloudFriendData(string bucketName, BucketScope scope)
        : base(bucketName, scope)
    {
    }

    public string FriendUserId
    {
        get { return CloudFields.ToStr(this["FriendUserId"]); }
        set { this["FriendUserId"] = value; }
    }

    public string DisplayName
    {
        get { return CloudFields.ToStr(this["DisplayName"]); }
        set { this["DisplayName"] = value; }
    }

    public string HeadUrl
    {
        get { return CloudFields.ToStr(this["HeadUrl"]); }
        set { this["HeadUrl"] = value; }
    }

    public int AvailabeStage
    {
        get { return CloudFields.ToInt(this["AvailabeStage"]); }
        set { this["AvailabeStage"] = value; }
    }

    public int FinishedStage
    {
        get { return CloudFields.ToInt(this["FinishedStage"]); }
        set { this["FinishedStage"] = value; }
    }

    public int TotalStars
    {
        get { return CloudFields.ToInt(this["TotalStars"]); }
        set { this["TotalStars"] = value; }
    }

    /// <summary>Stars per stage.</summary>
    public int[] Stars
    {
        get { return CloudFields.ToIntArray(this["Stars"]); }
    }

    /// <summary>Score per stage.</summary>
    public int[] Scores
    {
        get { return CloudFields.ToIntArray(this["Scores"]); }
        set { this["Scores"] = CloudFields.FromIntList(value); }
    }

    public DateTime LastLoginTime
    {
        get { return CloudFields.ToDate(this["LastLoginTime"]); }
        set { this["LastLoginTime"] = CloudFields.FromDate(value); }
    }

    /// <summary>Until then no heart can be asked of this friend again.</summary>
    public DateTime RequestHeartTime
    {
        get { return CloudFields.ToDate(this["RequestHeartTime"]); }
        set { this["RequestHeartTime"] = CloudFields.FromDate(value); }
    }

    /// <summary>Until then no unlock help can be asked of this friend again.</summary>
    public DateTime RequestHelpTime
    {
        get { return CloudFields.ToDate(this["RequestHelpTime"]); }
        set { this["RequestHelpTime"] = CloudFields.FromDate(value); }
    }

    /// <summary>When unlock help was last asked of this friend, plus the wait.</summary>
    public DateTime SendHelpTime
    {
        get { return CloudFields.ToDate(this["SendHelpTime"]); }
        set { this["SendHelpTime"] = CloudFields.FromDate(value); }
    }
}
