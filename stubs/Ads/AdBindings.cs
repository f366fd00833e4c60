// Stand-in for the native ad / sign-in SDK bindings (TalvaTraBinding, WeChatBinding). Not the real
// bindings: no ad is shown; every call is logged. A login is answered by SignInStandIn below with a
// stand-in account of this device, never a real one.
using System;
using UnityEngine;

/// <summary>
/// The sign-in service behind both bindings, a plain stand-in. A login is answered on the next frame, as
/// the native SDK answers through its callback, with { id, nickname, picture address }: the id is
/// "standin-" + login type + "-" + this device's id, the nickname "Player" + login type, and the picture
/// address is the environment variable SIGNIN_HEAD_URL (an address on this machine) or empty.
/// </summary>
public class SignInStandIn : MonoBehaviour
{
    private static readonly string HeadUrl = Environment.GetEnvironmentVariable("SIGNIN_HEAD_URL") ?? string.Empty;

    private Action<string[]> m_answer;
    private string[] m_account;

    internal static void Answer(int loginType, Action<string[]> answer)
    {
        var go = new GameObject("SignInStandIn");
        var standIn = go.AddComponent<SignInStandIn>();
        standIn.m_answer = answer;
        standIn.m_account = new[] { "standin-" + loginType + "-" + SystemInfo.deviceUniqueIdentifier, "Player" + loginType, HeadUrl };
    }

    private void Update()
    {
        Destroy(gameObject);
        Action<string[]> answer = m_answer;
        m_answer = null;
        if (answer != null)
        {
            answer(m_account);
        }
    }
}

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

    /// <summary>The SDK's login callback: { id, nickname, picture address }.</summary>
    public event Action<string[]> LoginSucceeded;

    public void Login(int loginType)
    {
        Debug.Log("[TalvaTra] login type " + loginType + " (stand-in account)");
        SignInStandIn.Answer(loginType, LoginSucceeded);
    }

    public void LogOut()
    {
        Debug.Log("[TalvaTra] log out");
    }
}

public class WeChatBinding
{
    public static WeChatBinding Instance { get; } = new WeChatBinding();

    /// <summary>The SDK's login callback: { id, nickname, picture address }.</summary>
    public event Action<string[]> LoginSucceeded;

    public void Login(int loginType)
    {
        Debug.Log("[WeChat] login type " + loginType + " (stand-in account)");
        SignInStandIn.Answer(loginType, LoginSucceeded);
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
