/// <summary>
/// Level comments. The start creates it; nothing in the game asks it for anything yet.
/// </summary>
public class LevelCommentManager
{
    public LevelCommentManager()
    {
    }
}
