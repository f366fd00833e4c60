/// <summary>
/// The login state, which also covers the map. Instance is the last one made (it stays set while
/// the game state runs, for windows that reach it from there).
/// </summary>
public abstract class LoginState : BaseApplication.State
{
    public static LoginState Instance { get; private set; }

    protected LoginState()
    {
        Instance = this;
    }

    /// <summary>
    /// Opens the store pop-up on the given tab.
    /// </summary>
    public abstract void PopUpStoreUI(UIStore.StoreTab tab);

    /// <summary>
    /// Opens the challenge list screen (pop-ups are closed).
    /// </summary>
    public abstract void PopChallengeListUI();

    /// <summary>
    /// Opens the stage info pop-up for GlobalVars.CurStageNum.
    /// </summary>
    public abstract void PopUpStageInfo();
}
