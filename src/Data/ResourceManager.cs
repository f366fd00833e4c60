using UnityEngine;

/// <summary>
/// Loads the game's text data files from Resources/Config/.
/// </summary>
public class ResourceManager
{
    public const string ConfigFolder = "Config/";

    private static ResourceManager s_singleton;

    public static ResourceManager Singleton
    {
        get
        {
            if (s_singleton == null)
            {
                s_singleton = new ResourceManager();
            }
            return s_singleton;
        }
    }

    /// <summary>
    /// Text of Resources/Config/&lt;name&gt;.&lt;ext&gt;, or string.Empty when there is no such file.
    /// </summary>
    public string LoadTextFile(string name)
    {
        TextAsset asset = Resources.Load(ConfigFolder + name) as TextAsset;
        if (asset == null)
        {
            return string.Empty;
        }
        return asset.text ?? string.Empty;
    }
}
