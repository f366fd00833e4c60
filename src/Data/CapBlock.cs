/// <summary>
/// A block on the board (its colour), and the sprite names of collect goals.
/// </summary>
public class CapBlock
{
    public TBlockColor color;

    /// <summary>
    /// Sprite of a collect goal's colour: "Collect" + colour name, with "_Big" for the large
    /// version, e.g. "CollectRed" or "CollectRed_Big".
    /// </summary>
    public static string CollectColorToIcon(TBlockColor color, bool big = false)
    {
        string name = "Collect" + color;
        if (big)
        {
            name += "_Big";
        }
        return name;
    }
}
