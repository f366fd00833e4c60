// Stand-in for the KTPlay community SDK (KTPlay, KTAccountManager, KTUser, KTError). Not the real
// SDK: there is no community service here, so sign-in answers with an error and nothing is shown;
// the game's own deep links opened through OpenDeepLink reach the game's deep-link delegate.
using System;
using UnityEngine;

public class KTUser
{
}

public class KTError
{
    public int code;
    public string description;

    public KTError(int code, string description)
    {
        this.code = code;
        this.description = description;
    }

    /// <summary>The error every call answers with: the service is not available here.</summary>
    internal static KTError NotAvailable()
    {
        return new KTError(-1, "KTPlay service not available");
    }
}

public static class KTPlay
{
    public enum KTInterstitialNotificationEvent
    {
    }

    public static void SetNotificationEnabled(bool enabled)
    {
        Debug.Log("[KTPlay] notifications " + (enabled ? "on" : "off"));
    }

    /// <summary>No community service sends activity news, so the callback is never called.</summary>
    public static void SetActivityStatusChangedDelegate(Action<bool> callback)
    {
    }

    private static Action<string> s_deepLinkDelegate;

    /// <summary>Kept: the game's own links opened through OpenDeepLink are handed to it.</summary>
    public static void SetDeepLinkDelegate(Action<string> callback)
    {
        s_deepLinkDelegate = callback;
    }

    /// <summary>
    /// A community link ("ktplay://...") would open the community window, which does not exist here:
    /// it is only logged. Any other link is one of the game's own, which the community hands back to
    /// the game through the deep-link delegate, as when a player taps it on a community page.
    /// </summary>
    public static void OpenDeepLink(string link)
    {
        if (link != null && !link.StartsWith("ktplay://", StringComparison.Ordinal) && s_deepLinkDelegate != null)
        {
            Debug.Log("[KTPlay] deep link to the game: " + link);
            try
            {
                s_deepLinkDelegate(link);
            }
            catch (Exception e)
            {
                // As in Unity, an exception from the game's callback is logged and the game goes on.
                EngineLoop.Report(e);
            }
            return;
        }
        Debug.Log("[KTPlay] not available, deep link ignored: " + link);
    }

    public static bool HasInterstitialNotification(string identifier)
    {
        return false;
    }

    public static void RequestInterstitialNotification(string identifier)
    {
        Debug.Log("[KTPlay] not available, no interstitial for " + identifier);
    }

    /// <summary>No interstitial exists, so nothing is shown and the callback is not called.</summary>
    public static void ShowInterstitialNotification(string identifier, Action<string, KTInterstitialNotificationEvent> callback)
    {
        Debug.Log("[KTPlay] not available, no interstitial shown for " + identifier);
    }
}

public static class KTAccountManager
{
    /// <summary>Answers at once: no user, and a "not available" error.</summary>
    public static void LoginWithGameUser(string gameUserId, Action<KTUser, KTError> callback)
    {
        Debug.Log("[KTPlay] not available, login of game user " + gameUserId + " failed");
        if (callback != null)
        {
            callback(null, KTError.NotAvailable());
        }
    }

    /// <summary>Answers at once: not updated, with a "not available" error.</summary>
    public static void UpdateProfile(string nickname, string avatarPath, int gender, Action<bool, KTUser, KTError> callback)
    {
        Debug.Log("[KTPlay] not available, profile not updated");
        if (callback != null)
        {
            callback(false, null, KTError.NotAvailable());
        }
    }
}
