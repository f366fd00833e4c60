// Stand-in for the TalkingData Game Analytics SDK (TalkingDataGA, TDGAAccount, TDGAItem,
// TDGAMission, TDGAVirtualCurrency). Not the real SDK: nothing is sent; the account and
// events are kept in memory and logged.
using System.Collections.Generic;
using UnityEngine;

/// <summary>TalkingData's account kinds.</summary>
public enum AccountType
{
    ANONYMOUS = 0,
    REGISTERED = 1,
    SINA_WEIBO = 2,
    QQ = 3,
    QQ_WEIBO = 4,
    ND91 = 5,
    TYPE1 = 11,
    TYPE2 = 12
}

public static class TalkingDataGA
{
    private static readonly List<string> s_events = new List<string>();

    public static string AppId { get; private set; }

    public static string ChannelId { get; private set; }

    public static List<string> Events
    {
        get { return s_events; }
    }

    public static void OnStart(string appId, string channelId)
    {
        AppId = appId;
        ChannelId = channelId;
        Record("start app " + appId + " channel " + channelId);
    }

    /// <summary>The device's id; stable between runs.</summary>
    public static string GetDeviceId()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }

    internal static void Record(string text)
    {
        s_events.Add(text);
        Debug.Log("[TDGA] " + text);
    }
}

public class TDGAAccount
{
    private static TDGAAccount s_current;

    public string AccountId { get; private set; }

    public string AccountName { get; private set; }

    public AccountType Type { get; private set; }

    public int Level { get; private set; }

    private TDGAAccount(string accountId)
    {
        AccountId = accountId;
        Type = AccountType.ANONYMOUS;
    }

    /// <summary>The account set last; null before SetAccount.</summary>
    public static TDGAAccount Current
    {
        get { return s_current; }
    }

    public static TDGAAccount SetAccount(string accountId)
    {
        if (s_current == null || s_current.AccountId != accountId)
        {
            s_current = new TDGAAccount(accountId);
        }
        TalkingDataGA.Record("account " + accountId);
        return s_current;
    }

    public void SetAccountName(string accountName)
    {
        AccountName = accountName;
        TalkingDataGA.Record("account name " + accountName);
    }

    public void SetAccountType(AccountType type)
    {
        Type = type;
        TalkingDataGA.Record("account type " + type);
    }

    public void SetLevel(int level)
    {
        Level = level;
        TalkingDataGA.Record("level " + level);
    }
}

public static class TDGAItem
{
    public static void OnPurchase(string item, int itemNumber, double priceInVirtualCurrency)
    {
        TalkingDataGA.Record("purchase " + item + " x" + itemNumber + " price " + priceInVirtualCurrency);
    }

    public static void OnUse(string item, int itemNumber)
    {
        TalkingDataGA.Record("use " + item + " x" + itemNumber);
    }
}

public static class TDGAMission
{
    public static void OnBegin(string missionId)
    {
        TalkingDataGA.Record("mission begin " + missionId);
    }

    public static void OnCompleted(string missionId)
    {
        TalkingDataGA.Record("mission completed " + missionId);
    }
}

public static class TDGAVirtualCurrency
{
    public static void OnReward(double currencyAmount, string reason)
    {
        TalkingDataGA.Record("reward " + currencyAmount + " " + reason);
    }
}
