/// <summary>The riddle mode screen; the stage info hides it when a riddle stage starts.</summary>
public class UIRiddle : UIWindow
{
}
