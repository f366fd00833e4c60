using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds, keeps and updates the windows. A window is made once from its view
/// Resources/UIPerfab/&lt;view name&gt;.prefab (the view name is the window's class name unless
/// given), placed under its anchor object and kept, hidden, until shown.
/// Anchor objects are scene objects: "NGUIRootUI/&lt;Anchor&gt;Anchor" for UI-camera windows and
/// "NGUIRootGameArea/&lt;Anchor&gt;Anchor" for game-camera windows (e.g. NGUIRootUI/CenterAnchor).
/// </summary>
public class UIWindowManager
{
    /// <summary>
    /// Screen anchors; the value indexes UIAnchorObject and GameAnchorObject.
    /// </summary>
    public enum Anchor
    {
        Top = 0,
        Center = 1,
        Bottom = 2,
        BottomRight = 3
    }

    public static UIWindowManager Singleton { get; private set; }

    /// <summary>
    /// The anchor objects under NGUIRootUI, indexed by Anchor; an entry is null when the scene
    /// lacks it.
    /// </summary>
    public GameObject[] UIAnchorObject { get; private set; }

    /// <summary>
    /// The anchor objects under NGUIRootGameArea, indexed by Anchor.
    /// </summary>
    public GameObject[] GameAnchorObject { get; private set; }

    // Kept windows by view name.
    private readonly Dictionary<string, UIWindow> m_windows = new Dictionary<string, UIWindow>();
    // Every live window, kept or not, in creation order (for the per-frame update).
    private readonly List<UIWindow> m_allWindows = new List<UIWindow>();

    public UIWindowManager()
    {
        Singleton = this;
        int count = Enum.GetValues(typeof(Anchor)).Length;
        UIAnchorObject = new GameObject[count];
        GameAnchorObject = new GameObject[count];
        FindAnchors();
    }

    /// <summary>
    /// The kept window of type T, made (and OnCreate run) on first use.
    /// </summary>
    public T GetUIWindow<T>() where T : UIWindow, new()
    {
        return GetOrCreate<T>(typeof(T).Name, null, true);
    }

    /// <summary>
    /// Same as GetUIWindow: makes the window of type T unless it exists, and returns it.
    /// </summary>
    public T CreateWindow<T>() where T : UIWindow, new()
    {
        return GetUIWindow<T>();
    }

    /// <summary>
    /// A window of type T built from the view viewName under anchor. showNow shows it at once.
    /// keep: the window is kept under viewName and a later call returns the same one; otherwise a
    /// new window is made on every call and the caller destroys it.
    /// </summary>
    public T CreateWindow<T>(string viewName, Anchor anchor, bool showNow, bool keep) where T : UIWindow, new()
    {
        T window = GetOrCreate<T>(viewName, anchor, keep);
        if (showNow)
        {
            window.ShowWindow();
        }
        return window;
    }

    /// <summary>
    /// Forgets the window and destroys its view (at the end of the frame, as Unity does).
    /// hideFirst hides a visible window first (OnHide runs); the next GetUIWindow makes a new one.
    /// </summary>
    public void DestroyWindow(UIWindow window, bool hideFirst = true)
    {
        if (window == null)
        {
            return;
        }
        if (hideFirst)
        {
            window.HideWindow();
        }
        window.FinishPendingEffects();
        UIWindow kept;
        if (window.ViewName != null && m_windows.TryGetValue(window.ViewName, out kept) && kept == window)
        {
            m_windows.Remove(window.ViewName);
        }
        m_allWindows.Remove(window);
        if (window.mUIObject != null)
        {
            UnityEngine.Object.Destroy(window.mUIObject);
        }
    }

    /// <summary>
    /// True when the window of type T exists and is shown (does not make it).
    /// </summary>
    public bool IsVisible<T>() where T : UIWindow
    {
        UIWindow window;
        return m_windows.TryGetValue(typeof(T).Name, out window) && window.Visible;
    }

    /// <summary>
    /// Once per frame (from BaseApplication): finishes pending show/hide steps, then runs OnUpdate
    /// of every visible window.
    /// </summary>
    public void Update()
    {
        UIWindow[] windows = m_allWindows.ToArray();
        foreach (UIWindow window in windows)
        {
            window.FinishPendingEffects();
        }
        foreach (UIWindow window in windows)
        {
            if (window.Visible && m_allWindows.Contains(window))
            {
                window.OnUpdate();
            }
        }
    }

    private T GetOrCreate<T>(string viewName, Anchor? anchor, bool keep) where T : UIWindow, new()
    {
        UIWindow existing;
        if (keep && m_windows.TryGetValue(viewName, out existing))
        {
            T typed = existing as T;
            if (typed != null)
            {
                return typed;
            }
            throw new InvalidOperationException("Window '" + viewName + "' is a " + existing.GetType().Name + ", not a " + typeof(T).Name);
        }

        T window = new T();
        window.ViewName = viewName;
        GameObject view = BuildView(viewName, anchor.HasValue ? anchor.Value : window.GetDefaultAnchor(), window.GetDefaultCamera());
        window.mUIObject = view;
        if (keep)
        {
            m_windows[viewName] = window;
        }
        m_allWindows.Add(window);
        window.OnCreate();
        return window;
    }

    private GameObject BuildView(string viewName, Anchor anchor, UIWindow.WindowCamera camera)
    {
        GameObject prefab = Resources.Load("UIPerfab/" + viewName) as GameObject;
        GameObject view;
        if (prefab != null)
        {
            view = UnityEngine.Object.Instantiate(prefab) as GameObject;
        }
        else
        {
            Debug.LogError("[UIWindowManager] no view Resources/UIPerfab/" + viewName + ".prefab; the window gets an empty object");
            view = new GameObject(viewName);
        }
        view.name = viewName;
        view.SetActive(false);
        GameObject parent = GetAnchorObject(anchor, camera);
        if (parent != null)
        {
            view.transform.SetParent(parent.transform, false);
        }
        return view;
    }

    // The anchor object for a window: the game area's anchor for game-camera windows, else the
    // UI anchor; falls back to the UI centre anchor, then to no parent.
    private GameObject GetAnchorObject(Anchor anchor, UIWindow.WindowCamera camera)
    {
        FindAnchors();
        int index = (int)anchor;
        GameObject parent = null;
        if (camera == UIWindow.WindowCamera.GameCamera)
        {
            parent = GameAnchorObject[index];
        }
        if (parent == null)
        {
            parent = UIAnchorObject[index];
        }
        if (parent == null)
        {
            parent = UIAnchorObject[(int)Anchor.Center];
        }
        return parent;
    }

    private void FindAnchors()
    {
        foreach (Anchor anchor in Enum.GetValues(typeof(Anchor)))
        {
            int index = (int)anchor;
            if (UIAnchorObject[index] == null)
            {
                UIAnchorObject[index] = GameObject.Find("NGUIRootUI/" + anchor + "Anchor");
            }
            if (GameAnchorObject[index] == null)
            {
                GameAnchorObject[index] = GameObject.Find("NGUIRootGameArea/" + anchor + "Anchor");
            }
        }
    }
}
