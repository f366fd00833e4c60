using UnityEngine;

/// <summary>
/// Build and runtime settings: distribution channel and SDK, analytics switches, feature switches.
/// Read from Resources/Config/GameEnviroment.txt (key = field name); fields set at run time
/// (ChannelName, UseShaderEffects, EffectLevel) are not in the file.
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
    public string BuildName = string.Empty;

    /// <summary>Distribution SDK name, e.g. "wechat", "oppo", "baidu", "sms".</summary>
    public string SDKName = string.Empty;

    /// <summary>Set at start-up from GetChannelName().</summary>
    public string ChannelName = string.Empty;

    /// <summary>Channel configured for this build (GetChannelName).</summary>
    public string BuildChannel = string.Empty;

    /// <summary>Whether payment goes through carrier SMS.</summary>
    public bool SmsMode;

    /// <summary>Skips cloud, payment, social and most managers during loading.</summary>
    public bool FastEnter;

    /// <summary>Plays without the cloud server.</summary>
    public bool OffLineMode;

    public bool EnableGA;
    public bool EnableTD;
    /// <summary>Off: nothing in the game starts that SDK.</summary>
    public bool EnableUMeng;

    /// <summary>App id for the TalkingData analytics start call.</summary>
    public string TA_AppId = string.Empty;

    public bool UseChallenge;
    public bool UseRewardCode;
    public bool UseShaderEffects;
    public bool OpenDevModeOnMobile;

    /// <summary>0 is Chinese.</summary>
    public int CurLanguage;

    /// <summary>0 on low-memory devices, 1 otherwise (set during loading).</summary>
    public int EffectLevel = 1;

    /// <summary>Address OpenMarket opens: this app's page in the device's app market.</summary>
    public string MarketUrl = string.Empty;

    public GameEnviroment()
    {
        ConfigOperator config = new ConfigOperator("GameEnviroment");
        config.Read();
        BuildName = config.GetStringValue("BuildName");
        SDKName = config.GetStringValue("SDKName");
        BuildChannel = config.GetStringValue("BuildChannel");
        SmsMode = config.GetIntValue("SmsMode") != 0;
        FastEnter = config.GetIntValue("FastEnter") != 0;
        OffLineMode = config.GetIntValue("OffLineMode") != 0;
        EnableGA = config.GetIntValue("EnableGA") != 0;
        EnableTD = config.GetIntValue("EnableTD") != 0;
        EnableUMeng = config.GetIntValue("EnableUMeng") != 0;
        TA_AppId = config.GetStringValue("TA_AppId");
        UseChallenge = config.GetIntValue("UseChallenge") != 0;
        UseRewardCode = config.GetIntValue("UseRewardCode") != 0;
        OpenDevModeOnMobile = config.GetIntValue("OpenDevModeOnMobile") != 0;
        CurLanguage = config.GetIntValue("CurLanguage");
        MarketUrl = config.GetStringValue("MarketUrl");
    }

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
