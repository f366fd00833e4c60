/// <summary>
/// The cloud connection settings: which server is used and the login token of the current
/// account (the token the cloud client sends its requests with). The token is kept in DB under
/// "kiitoken" once a login succeeds.
/// </summary>
public class CloudInitializing
{
    public static CloudInitializing Instance { get; private set; }

    public CloudServerType ServerType { get; set; }

    public string Token
    {
        get { return CloudServer.Token; }
        set { CloudServer.Token = value; }
    }

    public CloudInitializing(CloudServerType serverType)
    {
        Instance = this;
        ServerType = serverType;
        Token = DB.GetString("kiitoken");
    }
}
