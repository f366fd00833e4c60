/// <summary>
/// Riddle mode: riddle levels of three sub-levels each, and the riddle being played.
/// </summary>
public class RiddleManager
{
    /// <summary>Number of riddle levels; stars and scores are kept for MAX_LEVEL * 3 sub-levels.</summary>
    public const int MAX_LEVEL = 4;

    public static RiddleManager Singleton;

    /// <summary>Sub-level being played (index into LocalUser.Current.RiddleStars), saved as "CurRiddleId".</summary>
    int m_currentRiddleId;

    public RiddleManager()
    {
        Singleton = this;
        m_currentRiddleId = DB.GetInt("CurRiddleId");
    }

    public int GetCurrentRiddleId()
    {
        return m_currentRiddleId;
    }
}
