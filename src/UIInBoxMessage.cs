

/// <summary>
/// Window type that adds nothing to UIWindow.
/// </summary>
public class UIInBoxMessage : UIWindow
{
}
