/// <summary>
/// Where a window is in its show/hide cycle (UIWindow.uiWindowState).
/// </summary>
public enum UIWindowStateEnum
{
    Hide,
    Show
}
