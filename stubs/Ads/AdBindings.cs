// Stand-in for the native ad / sign-in SDK bindings (TalvaTraBinding, WeChatBinding). Not the real
// bindings: no ad is shown and nobody signs in; every call is logged. A real binding answers a
// login through a native callback; here no answer comes, so the player stays not signed in.
using UnityEngine;

public class TalvaTraBinding
{
    public static TalvaTraBinding Instance { get; } = new TalvaTraBinding();

    /// <summary>The phone carrier's SMS payment type ("cmcc", "cucc", "ctcc"); no SIM here: empty.</summary>
    public string GetSmsType()
    {
        return string.Empty;
    }

    public void ShowBanner()
    {
        Debug.Log("[TalvaTra] banner ad (nothing shown)");
    }

    public void HideBanner()
    {
        Debug.Log("[TalvaTra] hide banner ad");
    }

    public void ShowCenterAd()
    {
        Debug.Log("[TalvaTra] center ad (nothing shown)");
    }

    public void Login(int loginType)
    {
        Debug.Log("[TalvaTra] login type " + loginType + ": no sign-in service, not signed in");
    }

    public void LogOut()
    {
        Debug.Log("[TalvaTra] log out");
    }
}

public class WeChatBinding
{
    public static WeChatBinding Instance { get; } = new WeChatBinding();

    public void Login(int loginType)
    {
        Debug.Log("[WeChat] login type " + loginType + ": no sign-in service, not signed in");
    }

    public void LoginOut()
    {
        Debug.Log("[WeChat] log out");
    }

    public void ShowLoadingAd()
    {
        Debug.Log("[WeChat] loading ad (nothing shown)");
    }

    public void ShowpauseAd()
    {
        Debug.Log("[WeChat] pause ad (nothing shown)");
    }
}
