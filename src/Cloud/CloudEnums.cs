/// <summary>Which cloud service the client talks to; chosen by CloudInitializing.</summary>
public enum CloudServerType
{
    LandeTro = 0,
    ZYMobile = 1,
}

/// <summary>State of the cloud login, reported through CloudLoginManager.OnLoginStateChange.</summary>
public enum KiiLoginState
{
    UnLogin = 0,
    Logining = 1,
    LoginSuccess = 2,
    LoginFailed = 3,
    OffLine = 4,
}

/// <summary>The step of the login flow, so a failed login can be retried from where it stopped.</summary>
public enum KiiLoginFlow
{
    None = 0,
    TryLoginAccount = 1,
    TryLoginWithToken = 2,
    TryRegisterUser = 3,
    TryGetShareData = 4,
    EndLogin = 5,
}

/// <summary>Kind of message sent between players; stored as a number in the message record.</summary>
public enum KiiMsgType
{
    SendFriendRequest = 0,
    AskHeart = 1,
    SendGiftHeart = 2,
    SendAskHeart = 3,
    AskUnLockHelp = 4,
    AgreeUnLockHelp = 5,
}

/// <summary>How a cloud account came to be; stored as a number under "UserType".</summary>
public enum KiiUserType
{
    NewAnonymousUser = 0,
    NameChangedUser = 1,
    SocialUser = 2,
}
