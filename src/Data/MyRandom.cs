/// <summary>
/// Seeded random numbers.
/// </summary>
public class MyRandom
{
    private readonly System.Random m_random;

    public MyRandom(int seed)
    {
        m_random = new System.Random(seed);
    }

    /// <summary>
    /// A number from min (inclusive) to max (exclusive); min when max &lt;= min.
    /// </summary>
    public int Next(int min, int max)
    {
        if (max <= min)
        {
            return min;
        }
        return m_random.Next(min, max);
    }
}
