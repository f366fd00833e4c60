/// <summary>
/// The application's text table, created once at start-up (Match3Application.Init). Texts are read
/// through Localization; nothing else is asked of this table yet.
/// </summary>
public class TextTable
{
    public TextTable()
    {
    }
}
