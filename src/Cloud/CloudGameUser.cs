using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// The game's cloud account: the user record's fields as typed properties, plus the friends and
/// messages read with the public data.
/// </summary>
public class CloudGameUser : CloudUser
{
    public CloudGameUser()
    {
        Friends = new List<CloudFriendData>();
        Messages = new List<CloudMessageData>();
        PublicData = new CloudPublicData();
    }

    /// <summary>Another player, as the server described them.</summary>
    public CloudGameUser(string userId, string account, JObject fields)
        : this()
    {
        UserId = userId;
        Account = account;
        foreach (JProperty field in fields.Properties())
        {
            this[field.Name] = field.Value;
        }
    }

    public List<CloudFriendData> Friends { get; set; }

    public List<CloudMessageData> Messages { get; set; }

    /// <summary>The record other players may change (e.g. praise count).</summary>
    public CloudPublicData PublicData { get; set; }

    /// <summary>The connection settings the user's requests are sent with.</summary>
    public CloudInitializing HeadPars
    {
        get { return CloudInitializing.Instance; }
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

    public KiiUserType UserType
    {
        get { return (KiiUserType)CloudFields.ToInt(this["UserType"]); }
        set { this["UserType"] = (int)value; }
    }

    public int AvailabeStage
    {
        get { return CloudFields.ToInt(this["AvailabeStage"]); }
        set { this["AvailabeStage"] = value; }
    }

    /// <summary>Stars per stage.</summary>
    public int[] Stars
    {
        get { return CloudFields.ToIntArray(this["Stars"]); }
    }

    public int CheatUser
    {
        get { return CloudFields.ToInt(this["CheatUser"]); }
        set { this["CheatUser"] = value; }
    }

    public DateTime LoginTime
    {
        get { return CloudFields.ToDate(this["LoginTime"]); }
        set { this["LoginTime"] = CloudFields.FromDate(value); }
    }

    /// <summary>Hearts received from friends today.</summary>
    public int FriendHeart
    {
        get { return CloudFields.ToInt(this["FriendHeart"]); }
        set { this["FriendHeart"] = value; }
    }

    /// <summary>Hearts sent to friends today.</summary>
    public int SendFriendHeart
    {
        get { return CloudFields.ToInt(this["SendFriendHeart"]); }
        set { this["SendFriendHeart"] = value; }
    }

    /// <summary>The challenge room joined; 0 for none.</summary>
    public int ChallengeRoomId
    {
        get { return CloudFields.ToInt(this["ChallengeRoomId"]); }
        set { this["ChallengeRoomId"] = value; }
    }

    /// <summary>Number of challenge runs played.</summary>
    public int ChallengeCount
    {
        get { return CloudFields.ToInt(this["ChallengeCount"]); }
        set { this["ChallengeCount"] = value; }
    }

    /// <summary>The day of the last challenge result, e.g. "2024_05_01".</summary>
    public string ChallengeDay
    {
        get { return CloudFields.ToStr(this["ChallengeDay"]); }
        set { this["ChallengeDay"] = value; }
    }

    /// <summary>Level reached on ChallengeDay; -1 for none.</summary>
    public int ChallengeLevel
    {
        get { return CloudFields.ToInt(this["ChallengeLevel"]); }
        set { this["ChallengeLevel"] = value; }
    }

    /// <summary>Best result on ChallengeDay: level * 10000000 + score.</summary>
    public int ChallengeScore
    {
        get { return CloudFields.ToInt(this["ChallengeScore"]); }
        set { this["ChallengeScore"] = value; }
    }

    public int ChallengeRank
    {
        get { return CloudFields.ToInt(this["ChallengeRank"]); }
        set { this["ChallengeRank"] = value; }
    }

    public int ChallengeReputation
    {
        get { return CloudFields.ToInt(this["ChallengeReputation"]); }
        set { this["ChallengeReputation"] = value; }
    }
}

/// <summary>A user's public record, which other players may change.</summary>
public class CloudPublicData : CloudObject
{
    public CloudPublicData()
        : base("UserPublicData", BucketScope.Application)
    {
    }

    /// <summary>Praise received from other players.</summary>
    public int Sentiment
    {
        get { return CloudFields.ToInt(this["Sentiment"]); }
        set { this["Sentiment"] = value; }
    }
}
