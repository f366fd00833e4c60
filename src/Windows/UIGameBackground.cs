/// <summary>
/// The game's backdrop: Background1 for the normal mode, Background2 for the others. ShowDark fades
/// the current one dark (its tween forward); playing the tween back lightens it again.
/// </summary>
public class UIGameBackground : UIWindow
{
    public void ShowDark()
    {
        bool normal = GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal;
        UITweener main = GetChildComponent<UITweener>(normal ? "Background1" : "Background2");
        UITweener other = GetChildComponent<UITweener>(normal ? "Background2" : "Background1");
        other.gameObject.SetActive(false);
        main.gameObject.SetActive(true);
        main.PlayForward();
    }
}
