/// <summary>
/// A server notice kept locally (CloudStore.LocalNotice). OKType "url" opens OKContent as a link,
/// "ui" opens the window named by OKContent.
/// </summary>
public class NoticeItem
{
    public string DialogContent = string.Empty;
    public string OKType = string.Empty;
    public string OKContent = string.Empty;
    public bool IsRead;
}
