using System.Collections.Generic;

/// <summary>A user of a social platform.</summary>
public class SocialUser
{
    public string Id { get; set; }

    public string Name { get; set; }

    public string ImgUrl { get; set; }
}

/// <summary>A social platform the player signed in with, and the friends found there.</summary>
public class SocialPlatform
{
    /// <summary>The player's friends on the platform who do not play the game yet.</summary>
    public List<SocialUser> FriendsOutsideGameList { get; private set; }

    public SocialPlatform()
    {
        FriendsOutsideGameList = new List<SocialUser>();
    }
}

/// <summary>
/// The social platform in use. No platform SDK is present, so the platform lists no friends
/// until one fills it.
/// </summary>
public class Social
{
    private static Social s_instance;

    public static Social Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new Social();
            }
            return s_instance;
        }
    }

    public SocialPlatform CurrentPlatform { get; private set; }

    private Social()
    {
        CurrentPlatform = new SocialPlatform();
    }
}
