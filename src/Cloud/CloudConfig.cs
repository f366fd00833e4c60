using System.Collections.Generic;

/// <summary>Config files downloaded from the server, by file name.</summary>
public class CloudConfig
{
    public Dictionary<string, string> LocalMap { get; private set; }

    public CloudConfig()
    {
        LocalMap = new Dictionary<string, string>();
    }
}
