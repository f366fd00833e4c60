/// <summary>
/// The new-player guide layer on the map (shown by FtueManager): its hand points at the newest
/// stage, and clicking it opens that stage. MapUI asks whether it is visible.
/// </summary>
public class UIFTUENew : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("Hand", () => MapController.Instance.ClickStage(LocalUser.Current.StageAvailableCount));
    }
}
