using UnityEngine;

/// <summary>
/// Build and runtime settings: distribution channel and SDK, analytics switches, feature switches.
/// The values here are those of a normal build (the plain test build with the default SDK).
/// </summary>
public class GameEnviroment
{
    private static GameEnviroment s_instance;

    public static GameEnviroment Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new GameEnviroment();
            }
            return s_instance;
        }
    }

    /// <summary>Payment catalogue of this build (see Initor.InitPayment).</summary>
    public string BuildName = "白包Test";

    /// <summary>Distribution SDK name, e.g. "wechat", "oppo", "baidu", "sms".</summary>
    public string SDKName = "default";

    /// <summary>Set at start-up from GetChannelName().</summary>
    public string ChannelName = string.Empty;

    /// <summary>Channel configured for this build (GetChannelName).</summary>
    public string BuildChannel = "default";

    /// <summary>Whether payment goes through carrier SMS.</summary>
    public bool SmsMode = false;

    /// <summary>Skips cloud, payment, social and most managers during loading.</summary>
    public bool FastEnter = false;

    /// <summary>Plays without the cloud server.</summary>
    public bool OffLineMode = false;

    public bool EnableGA = true;
    public bool EnableTD = true;
    /// <summary>Off: nothing in the game starts that SDK.</summary>
    public bool EnableUMeng = false;

    /// <summary>App id for the TalkingData analytics start call.</summary>
    public string TA_AppId = "local";

    public bool UseChallenge = true;
    public bool UseRewardCode = false;
    public bool UseShaderEffects = false;
    public bool OpenDevModeOnMobile = false;

    /// <summary>0 is Chinese.</summary>
    public int CurLanguage = 0;

    /// <summary>0 on low-memory devices, 1 otherwise (set during loading).</summary>
    public int EffectLevel = 1;

    /// <summary>Address OpenMarket opens: this app's page in the device's app market.</summary>
    public string MarketUrl = "market://details";

    public string GetSDKName()
    {
        return SDKName;
    }

    public string GetChannelName()
    {
        return BuildChannel;
    }

    public bool IsSmsMode()
    {
        return SmsMode || SDKName == "sms";
    }

    /// <summary>Opens the app market page so the player can rate the game.</summary>
    public void OpenMarket()
    {
        Application.OpenURL(MarketUrl);
    }
}
