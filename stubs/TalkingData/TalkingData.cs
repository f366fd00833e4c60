// Stand-in for the TalkingData Game Analytics SDK (TalkingDataGA, TDGAAccount, TDGAItem,
// TDGAMission, TDGAVirtualCurrency). Not the real SDK: nothing is sent; the account's changes and
// the events are logged.
using UnityEngine;

/// <summary>TalkingData's account kinds.</summary>
public enum AccountType
{
    ANONYMOUS = 0,
    REGISTERED = 1
}

public static class TalkingDataGA
{
    public static void OnStart(string appId, string channelId)
    {
        Record("start app " + appId + " channel " + channelId);
    }

    /// <summary>The device's id; stable between runs.</summary>
    public static string GetDeviceId()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }

    internal static void Record(string text)
    {
        Debug.Log("[TDGA] " + text);
    }
}

public class TDGAAccount
{
    private TDGAAccount()
    {
    }

    public static TDGAAccount SetAccount(string accountId)
    {
        TalkingDataGA.Record("account " + accountId);
        // The returned object keeps no account id, so later calls are not tied to this account as
        // they are in the real SDK; each call is only logged.
        return new TDGAAccount();
    }

    public void SetAccountName(string accountName)
    {
        TalkingDataGA.Record("account name " + accountName);
    }

    public void SetAccountType(AccountType type)
    {
        TalkingDataGA.Record("account type " + type);
    }

    public void SetLevel(int level)
    {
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
