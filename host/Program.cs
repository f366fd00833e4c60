// The host: does Unity's part and no more. It builds the few scene objects that the game finds by name,
// puts FruitAppLauncher on a GameObject, runs the frame loop, and reads commands from standard input.
using System;
using System.IO;
using System.Text;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Length of one host frame in seconds; every frame the host runs advances Time.time by this
    /// much, and Wait turns seconds into a count of these frames.
    /// </summary>
    public const float FrameTime = 1.0f / 30.0f;

    /// <summary>
    /// Runs the game as a command interpreter: builds the scene, then executes one standard-input
    /// line at a time until a quit (typed or requested by the game) or the end of input, and always
    /// returns 0.
    /// </summary>
    public static int Main(string[] args)
    {
        BuildScene();
        var session = new HostSession(Console.Out);
        // Start is only called inside a frame, so one frame runs before the first command and the
        // behaviours already in the scene have had their Start by the time commands arrive.
        session.RunFrames(1);
        string line;
        while (!session.Finished && (line = Console.In.ReadLine()) != null)
        {
            session.Execute(line);
        }
        // Input ended without a quit: quitting here still sends OnApplicationQuit and writes
        // PlayerPrefs through EngineLoop.Quit.
        if (!session.Finished)
        {
            session.Execute("quit");
        }
        return 0;
    }

    /// <summary>
    /// The scene of the game's first Unity scene: the loading panel, the NGUI roots with their anchors and
    /// cameras, the objects that the game's code finds by name, and the launcher.
    /// </summary>
    public static GameObject BuildScene()
    {
        var loadingPanel = new GameObject("LoadingPanel");
        Child(loadingPanel, "LoadingHead");
        Child(loadingPanel, "LoadingBar").AddComponent<UISprite>().spriteName = "LoadingBar";

        var uiRoot = new GameObject("NGUIRootUI");
        Child(uiRoot, "CameraUI").AddComponent<Camera>();
        // The anchors must be direct children of the root, because Screen treats every child of a
        // UI root as an anchor and lists that child's active children as windows; CameraUI is read
        // the same way but has no children to list.
        foreach (var anchor in new[] { "CenterAnchor", "TopAnchor", "BottomAnchor", "BottomRightAnchor", "LeftAnchor", "RightAnchor" })
        {
            Child(uiRoot, anchor);
        }

        var gameRoot = new GameObject("NGUIRootGameArea");
        Child(gameRoot, "Camera").AddComponent<Camera>();
        Child(gameRoot, "CenterAnchor");
        // UIBottle's scene part: the blurred camera with the three star sections.
        GameObject bottleCamera = Child(Child(gameRoot, "Bottle"), "BottleCamera");
        bottleCamera.AddComponent<UnityStandardAssets.ImageEffects.Blur>();
        for (int i = 1; i <= 3; i++)
        {
            Child(bottleCamera, "Bottle" + i).AddComponent<TweenScale>();
            Child(bottleCamera, "State" + i).AddComponent<UISprite>().spriteName = "BottleState" + i;
        }
        // Deactivated only after its children are in place, so the bottle camera and everything
        // under it are inactive in the hierarchy, and FindActive and Screen pass over them until
        // the game activates it.
        bottleCamera.SetActive(false);
        GameObject starEffect = Child(gameRoot, "GetStarEffect");
        starEffect.AddComponent<TweenPosition>();
        starEffect.AddComponent<TweenScale>();

        // Added last, so every object built above already exists when the launcher component is
        // added.
        var launcher = new GameObject("AppLauncher");
        launcher.AddComponent<FruitAppLauncher>();
        return launcher;
    }

    /// <summary>
    /// Creates a named object and parents it; the transform.parent setter keeps the world position
    /// and takes the object out of the scene roots, so only the top-level objects stay roots.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }
}

/// <summary>
/// Runs typed commands against the running game: click PATH, type PATH TEXT, wait SECONDS, frames N,
/// screen, pause, resume, back (the device's back key), link URL (a link that reaches the community
/// SDK), quit.
/// </summary>
public class HostSession
{
    readonly TextWriter output;

    public bool Finished { get; private set; }

    public HostSession(TextWriter output)
    {
        this.output = output;
    }

    /// <summary>
    /// Runs up to count frames and stops early once the session is finished; after each frame, a
    /// quit the game asked for through EngineLoop.QuitRequested ends the session, so the remaining
    /// frames are skipped.
    /// </summary>
    public void RunFrames(int count)
    {
        for (int i = 0; i < count && !Finished; i++)
        {
            EngineLoop.Frame(Program.FrameTime);
            if (EngineLoop.QuitRequested)
            {
                Quit();
            }
        }
    }

    /// <summary>
    /// Rounds up to whole frames and always runs at least one: wait 0.05 gives ceil(1.5) = 2
    /// frames, and wait 0 gives 1.
    /// </summary>
    public void Wait(float seconds)
    {
        RunFrames(Math.Max(1, (int)Math.Ceiling(seconds / Program.FrameTime)));
    }

    /// <summary>
    /// Takes one command line: blank lines and lines starting with # do nothing, the first word is
    /// the case-insensitive command, and the rest is its argument.
    /// </summary>
    public void Execute(string line)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#"))
        {
            return;
        }
        // Only the first space splits, so 'type Panel/Name hello world' gives the command type and
        // the argument 'Panel/Name hello world', which type splits again into the path Panel/Name
        // and the text 'hello world'; a path therefore can't contain a space.
        string[] parts = line.Split(new[] { ' ' }, 2);
        string arg = parts.Length > 1 ? parts[1].Trim() : "";
        switch (parts[0].ToLowerInvariant())
        {
            case "click":
                Click(arg);
                break;
            case "type":
                string[] typed = arg.Split(new[] { ' ' }, 2);
                TypeInto(typed[0], typed.Length > 1 ? typed[1] : "");
                break;
            case "wait":
                // Parsed with the invariant culture so that 0.5 reads the same in every locale;
                // text that isn't a number throws FormatException, which Execute doesn't catch,
                // and the same holds for int.Parse below.
                Wait(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture));
                break;
            case "frames":
                RunFrames(int.Parse(arg));
                break;
            case "screen":
                output.Write(Screen());
                break;
            case "pause":
                // Each of these commands runs one frame after its call, so the game has reacted
                // before the next command or screen.
                EngineLoop.Pause(true);
                RunFrames(1);
                break;
            case "resume":
                EngineLoop.Pause(false);
                RunFrames(1);
                break;
            case "back":
                // PressKey marks Escape as down for the next frame, and the frame run here is that
                // frame, so Input.GetKeyDown sees the key during its updates.
                EngineLoop.PressKey(KeyCode.Escape);
                RunFrames(1);
                break;
            case "link":
                KTPlay.OpenDeepLink(arg);
                RunFrames(1);
                break;
            case "quit":
                Quit();
                break;
            default:
                output.WriteLine("unknown command: " + parts[0] + " (click, type, wait, frames, screen, pause, resume, back, link, quit)");
                break;
        }
    }

    public void Quit()
    {
        // Finished is checked and set first, so a second call (a typed quit after a game-requested
        // one, or Main's quit at the end of input) sends nothing again.
        if (!Finished)
        {
            Finished = true;
            EngineLoop.Quit();
        }
    }

    public bool Click(string path)
    {
        GameObject go = FindActive(path);
        if (go == null)
        {
            output.WriteLine("no active object at " + path);
            return false;
        }
        // DontRequireReceiver means an object without an OnClick handler still counts as clicked;
        // the frame that follows lets the handler's results show.
        go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        RunFrames(1);
        return true;
    }

    /// <summary>
    /// Sets UIInput.value directly instead of sending keystrokes, and fails with a message when the
    /// path finds no active object or that object has no UIInput.
    /// </summary>
    public bool TypeInto(string path, string text)
    {
        GameObject go = FindActive(path);
        UIInput input = go != null ? go.GetComponent<UIInput>() : null;
        if (input == null)
        {
            output.WriteLine("no active input at " + path);
            return false;
        }
        input.value = text;
        RunFrames(1);
        return true;
    }

    /// <summary>
    /// Finds an active object by its full path from a scene root, or by a path under any active object.
    /// </summary>
    public static GameObject FindActive(string path)
    {
        // Full paths come first: GameObject.Find handles a path from a scene root, and only when
        // that fails are the roots searched depth first.
        GameObject go = GameObject.Find(path);
        if (go != null)
        {
            return go;
        }
        foreach (GameObject root in EngineLoop.SceneRoots)
        {
            GameObject found = FindUnder(root.transform, path);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// Matches path as a chain of child names starting below t, then retries from each child in
    /// order, so the first match in depth-first order wins; for example, for Panel/OK under
    /// NGUIRootUI/CenterAnchor, the walk from NGUIRootUI fails at Panel and the retry from
    /// CenterAnchor finds it. An inactive object ends the search of its whole subtree.
    /// </summary>
    static GameObject FindUnder(Transform t, string path)
    {
        if (!t.gameObject.activeInHierarchy)
        {
            return null;
        }
        Transform hit = t;
        foreach (string part in path.Split('/'))
        {
            Transform next = null;
            for (int i = 0; i < hit.childCount && next == null; i++)
            {
                // The first active one of same-named siblings (a hidden template and its clones).
                Transform c = hit.GetChild(i);
                next = c.name == part && c.gameObject.activeInHierarchy ? c : null;
            }
            // A missing step abandons this starting point, and the children are tried next.
            if ((hit = next) == null)
            {
                break;
            }
        }
        if (hit != null)
        {
            return hit.gameObject;
        }
        for (int i = 0; i < t.childCount; i++)
        {
            GameObject found = FindUnder(t.GetChild(i), path);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// The printed screen: every active window under the UI roots, with its labels' text, sprites' names,
    /// inputs, toggles and buttons' enabled state.
    /// </summary>
    public string Screen()
    {
        var sb = new StringBuilder();
        sb.AppendLine("=== screen at " + Time.time.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "s ===");
        foreach (GameObject root in EngineLoop.SceneRoots)
        {
            // Only the three roots the host built are printed; any other root is skipped.
            if (root.name != "NGUIRootUI" && root.name != "NGUIRootGameArea" && root.name != "LoadingPanel")
            {
                continue;
            }
            if (!root.activeInHierarchy)
            {
                continue;
            }
            if (root.name == "LoadingPanel")
            {
                sb.AppendLine("[LoadingPanel]");
                Describe(root.transform, root.name, sb);
                continue;
            }
            // Two levels down: each child of the root is treated as an anchor, and each active
            // child of an anchor is printed as a window with its own block.
            for (int i = 0; i < root.transform.childCount; i++)
            {
                Transform anchor = root.transform.GetChild(i);
                for (int j = 0; j < anchor.childCount; j++)
                {
                    Transform window = anchor.GetChild(j);
                    if (window.gameObject.activeInHierarchy)
                    {
                        sb.AppendLine("[" + window.name + "]");
                        Describe(window, window.name, sb);
                    }
                }
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Prints one line for each active descendant that has something to show, with its path from
    /// the window, e.g. '  Window/Buttons/Play text="Play" [button]'; an object with nothing to
    /// show gets no line, but its children are still visited.
    /// </summary>
    static void Describe(Transform t, string path, StringBuilder sb)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            Transform c = t.GetChild(i);
            // activeSelf is enough here, because the recursion only reaches children of active
            // objects; an inactive child skips its whole subtree.
            if (!c.gameObject.activeSelf)
            {
                continue;
            }
            string childPath = path + "/" + c.name;
            var parts = new StringBuilder();
            var label = c.GetComponent<UILabel>();
            if (label != null && label.enabled)
            {
                parts.Append(" text=\"" + label.text + "\"");
            }
            var sprite = c.GetComponent<UISprite>();
            if (sprite != null && sprite.enabled)
            {
                parts.Append(" sprite=" + sprite.spriteName);
                // Fill is shown only for a partly filled sprite: 0.5 prints fill=0.50, and a full
                // sprite prints no fill.
                if (sprite.fillAmount < 1)
                {
                    parts.Append(" fill=" + sprite.fillAmount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            var input = c.GetComponent<UIInput>();
            // Inputs, toggles and buttons are printed whether or not their component is enabled,
            // unlike labels and sprites.
            if (input != null)
            {
                parts.Append(" input=\"" + input.value + "\"");
            }
            var toggle = c.GetComponent<UIToggle>();
            if (toggle != null)
            {
                parts.Append(" toggle=" + (toggle.value ? "on" : "off"));
            }
            var button = c.GetComponent<UIButton>();
            if (button != null)
            {
                parts.Append(button.isEnabled ? " [button]" : " [button disabled]");
            }
            if (parts.Length > 0)
            {
                sb.AppendLine("  " + childPath + parts);
            }
            Describe(c, childPath, sb);
        }
    }
}
