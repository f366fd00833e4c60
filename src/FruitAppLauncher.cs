/// <summary>
/// Starts the game by giving the base launcher a FruitMixApplication.
/// </summary>
public class FruitAppLauncher : BaseAppLauncher
{
    protected override BaseApplication CreateApp()
    {
        return new FruitMixApplication();
    }
}
