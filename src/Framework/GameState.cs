/// <summary>
/// The state while a stage is played. Instance is the last one made.
/// asSubWindow: true opens the window over the current pop-up (which stays open beneath it);
/// false opens it in place of the open pop-ups. closeOthers is the reverse choice.
/// </summary>
public abstract class GameState : BaseApplication.State
{
    public static GameState Instance { get; private set; }

    protected GameState()
    {
        Instance = this;
    }

    /// <summary>
    /// Leaves the stage for the map (the login state).
    /// </summary>
    public abstract void BackToMap();

    /// <summary>
    /// The player gives up the stage: pop-ups close and the game in play ends.
    /// </summary>
    public abstract void QuitGame();

    public abstract void PopUpStoreUI(UIStore.StoreTab tab, bool asSubWindow);

    /// <summary>
    /// The stage info pop-up, offering to play the stage again (after a loss or a quit).
    /// </summary>
    public abstract void PopUpRetryUI(bool closeOthers);

    public abstract void PopUpStageInfo();

    /// <summary>
    /// The challenge result pop-up; playAnim has it play its result animation.
    /// </summary>
    public abstract void PopUpChallengeStageUI(bool playAnim);

    /// <summary>
    /// The pop-up offering the item in GlobalVars.UsingItem.
    /// </summary>
    public abstract void PopUpGetItemUI();

    public abstract void PopUpQuitGameUI(bool asSubWindow);
}
