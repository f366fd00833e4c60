using System;

/// <summary>
/// A reward code as the server describes it: what it gives (RewardType with Value1, e.g. a coin
/// count or "item,count|item,count") and when it is valid.
/// </summary>
public class CloudRewardCode
{
    public RewardCodeGives RewardType { get; set; }
    public string Value1 { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
}
