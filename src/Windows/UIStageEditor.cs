/// <summary>The stage editor panel opened from the game head; it has only a close button here.</summary>
public class UIStageEditor : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            HideWindow();
        });
    }
}
