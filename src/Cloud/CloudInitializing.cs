/// <summary>
/// The cloud connection settings: which server is used and the login token of the current
/// account. The token is kept in DB under "kiitoken" once a login succeeds.
/// </summary>
public class CloudInitializing
{
    public static CloudInitializing Instance { get; private set; }

    public CloudServerType ServerType { get; set; }

    public string Token { get; set; }

    public CloudInitializing(CloudServerType serverType)
    {
        Instance = this;
        ServerType = serverType;
        Token = DB.GetString("kiitoken");
    }
}
