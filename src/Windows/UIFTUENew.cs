/// <summary>The new-player guide layer on the map; MapUI only asks whether it is visible.</summary>
public class UIFTUENew : UIWindow
{
}
