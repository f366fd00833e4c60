/// <summary>
/// Playing a stage: entering sets up the game area, the game logic and the game's windows;
/// BackToMap undoes that and returns to the login/map state.
/// </summary>
public class GameStateDefaultImpl : GameState
{
    /// <summary>
    /// Enters play: makes a GameLogic if none exists, builds the game area, shows the head window
    /// for the mode (challenge or normal) and the bottom bar, then starts the stage, going through
    /// the start dialog in normal mode.
    /// </summary>
    public override void OnEnter()
    {
        base.OnEnter();
        if (GameLogic.Singleton == null)
        {
            // The new object is not kept here; StartStage later reads GameLogic.Singleton.
            new GameLogic();
        }
        if (Match3Application.Singleton != null)
        {
            Match3Application.Singleton.LoadGameArea();
        }
        bool challenge = GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge;
        if (challenge)
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().ShowWindow();
            // The challenge list entered the game behind a loading screen.
            UILoading.HideLoading(null);
        }
        else
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameHead>().ShowWindow();
        }
        UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().ShowWindow();

        // As when a stage is replayed from the stage info: a normal stage runs its start dialog
        // first, other modes start at once.
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
        {
            // StartStage is passed as the dialog's callback, so in normal mode the stage starts
            // only when the dialog calls back.
            UIWindowManager.Singleton.GetUIWindow<UIDialog>().TriggerDialog(GlobalVars.CurStageNum, DialogTriggerPos.StageStart, StartStage);
        }
        else
        {
            StartStage();
        }
        // The loading screen shown on the way in (UIStageInfo's play) ends with the game area built.
        if (GlobalVars.IsLoading)
        {
            UILoading.HideLoading();
        }
    }

    /// <summary>
    /// Hides only the game windows that are showing and deactivates the game area, then calls the
    /// base last, whereas OnEnter calls the base first.
    /// </summary>
    public override void OnLeave()
    {
        HideIfVisible<UIGameHead>();
        HideIfVisible<UIGameChallengeHead>();
        HideIfVisible<UIGameBottom>();
        if (Match3Application.Singleton != null)
        {
            // LoadGameArea is called here for the game area object it returns, which is then
            // deactivated.
            Match3Application.Singleton.LoadGameArea().SetActive(false);
        }
        base.OnLeave();
    }

    /// <summary>
    /// Leaves play for the map: closes the pop-ups, clears the game, and sets the flow to Map
    /// before changing to the Login state, so the flow already reads Map during the change; then it
    /// shows the map and starts the map music when music is on.
    /// </summary>
    public override void BackToMap()
    {
        CloseAllPopUpWindow();
        if (GameLogic.Singleton != null)
        {
            GameLogic.Singleton.ClearGame();
        }
        GlobalVars.CurAppFlow = TAppFlow.Map;
        BaseApplication.BaseSingleton.ChangeState((int)StateEnum.Login);
        if (MapController.Instance != null)
        {
            MapController.Instance.ShowMapObj();
        }
        if (GlobalVars.UseMusic)
        {
            AudioController.PlayMusic("MapMusic");
        }
    }

    /// <summary>
    /// Ends the game in place: unlike BackToMap, it changes neither the flow nor the state.
    /// </summary>
    public override void QuitGame()
    {
        CloseAllPopUpWindow();
        if (GameLogic.Singleton != null)
        {
            GameLogic.Singleton.PlayEndGameAnim(false);
            GameLogic.Singleton.HideUI();
            GameLogic.Singleton.ClearGame();
        }
    }

    public override void PopUpStoreUI(UIStore.StoreTab tab, bool asSubWindow)
    {
        UIStore store = UIWindowManager.Singleton.GetUIWindow<UIStore>();
        store.SetTab(tab);
        Open(store, asSubWindow);
    }

    public override void PopUpRetryUI(bool closeOthers)
    {
        // closeOthers true opens the stage info as a normal pop-up, and false opens it as a sub
        // window.
        Open(UIWindowManager.Singleton.GetUIWindow<UIStageInfo>(), !closeOthers);
    }

    public override void PopUpStageInfo()
    {
        PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIStageInfo>());
    }

    public override void PopUpChallengeStageUI(bool playAnim)
    {
        UIChallengeStage challengeStage = UIWindowManager.Singleton.GetUIWindow<UIChallengeStage>();
        if (playAnim)
        {
            challengeStage.NeedPlayAnim();
        }
        PopUpWindow(challengeStage);
    }

    public override void PopUpGetItemUI()
    {
        PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGetItem>());
    }

    public override void PopUpQuitGameUI(bool asSubWindow)
    {
        Open(UIWindowManager.Singleton.GetUIWindow<UIQuitGame>(), asSubWindow);
    }

    private void Open(UIWindow window, bool asSubWindow)
    {
        if (asSubWindow)
        {
            PopUpSubWindow(window);
        }
        else
        {
            PopUpWindow(window);
        }
    }

    /// <summary>
    /// Shared by the dialog callback and the direct start; it needs GameLogic.Singleton to exist
    /// when it runs.
    /// </summary>
    private static void StartStage()
    {
        GameLogic.Singleton.Init(-1);
        GameLogic.Singleton.PlayStartEffect();
    }

    private static void HideIfVisible<T>() where T : UIWindow, new()
    {
        // Checked first so that a window that is not showing is not hidden again.
        if (UIWindowManager.Singleton.IsVisible<T>())
        {
            UIWindowManager.Singleton.GetUIWindow<T>().HideWindow(true);
        }
    }
}
