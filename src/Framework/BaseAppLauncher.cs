using UnityEngine;

/// <summary>
/// The MonoBehaviour that Unity starts: it makes the application (CreateApp) and drives it:
/// Init on Start, then Update/FixedUpdate every frame, pause and quit.
/// </summary>
public abstract class BaseAppLauncher : MonoBehaviour
{
    public BaseApplication App { get; private set; }

    protected abstract BaseApplication CreateApp();

    protected void Awake()
    {
        DontDestroyOnLoad(gameObject);
        App = CreateApp();
        App.Launcher = this;
    }

    // Init runs on Start, once every object of the first scene has had its Awake.
    protected void Start()
    {
        App.Init();
    }

    protected void Update()
    {
        App.Update();
    }

    protected void FixedUpdate()
    {
        App.FixedUpdate();
    }

    protected void OnApplicationPause(bool pauseStatus)
    {
        App.OnApplicationPause(pauseStatus);
    }

    protected void OnApplicationQuit()
    {
        App.OnApplicationQuit();
    }
}
