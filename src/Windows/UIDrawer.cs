/// <summary>
/// Made once at start-up by Match3Application next to UIWindowManager and TextTable; nothing else
/// in the game uses it yet, it only registers itself.
/// </summary>
public class UIDrawer
{
    public static UIDrawer Singleton { get; private set; }

    public UIDrawer()
    {
        Singleton = this;
    }
}
