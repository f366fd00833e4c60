using System;
using UnityEngine;

/// <summary>
/// Base of every window: a plain class wrapping the view object mUIObject, which UIWindowManager
/// builds from Resources/UIPerfab/&lt;view name&gt;.prefab. The view stays inactive until ShowWindow.
/// There are no show/hide animations: OnShowEffectPlayOver/OnHideEffectPlayOver and the callbacks
/// given to ShowWindow/HideWindow run on the next frame (UIWindowManager.Update), or at once
/// when the window is shown or hidden again before that.
/// </summary>
public class UIWindow
{
    /// <summary>
    /// The camera that draws the window: the UI camera, or the game area's camera.
    /// </summary>
    public enum WindowCamera
    {
        UICamera,
        GameCamera
    }

    /// <summary>
    /// Shared views that have no window class of their own; the name is the view name.
    /// </summary>
    public enum CommonNGUIPath
    {
        UIFlash
    }

    public GameObject mUIObject;

    private UIWindowStateEnum m_state = UIWindowStateEnum.Hide;
    private bool m_showOverPending;
    private Action m_showOverCallback;
    private bool m_hideOverPending;
    private bool m_hideOverEffect;
    private Action m_hideOverCallback;
    private Camera m_camera;

    /// <summary>
    /// The view name the window was built from (its class name unless given otherwise).
    /// </summary>
    public string ViewName { get; internal set; }

    public bool Visible
    {
        get { return m_state == UIWindowStateEnum.Show; }
    }

    public UIWindowStateEnum uiWindowState
    {
        get { return m_state; }
    }

    /// <summary>
    /// The camera of GetDefaultCamera(), found in the scene ("NGUIRootUI/CameraUI" or
    /// "NGUIRootGameArea/Camera"); null when the scene has none.
    /// </summary>
    public Camera CurCamera
    {
        get
        {
            if (m_camera == null)
            {
                string path = GetDefaultCamera() == WindowCamera.GameCamera ? "NGUIRootGameArea/Camera" : "NGUIRootUI/CameraUI";
                GameObject cameraObject = GameObject.Find(path);
                m_camera = cameraObject != null ? cameraObject.GetComponent<Camera>() : null;
            }
            return m_camera;
        }
    }

    public virtual UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Center;
    }

    public virtual WindowCamera GetDefaultCamera()
    {
        return WindowCamera.UICamera;
    }

    /// <summary>
    /// Once, right after the view is built (still hidden).
    /// </summary>
    public virtual void OnCreate()
    {
    }

    public virtual void OnShow()
    {
    }

    public virtual void OnHide()
    {
    }

    /// <summary>
    /// Every frame while the window is visible.
    /// </summary>
    public virtual void OnUpdate()
    {
    }

    public virtual void OnShowEffectPlayOver()
    {
    }

    public virtual void OnHideEffectPlayOver()
    {
    }

    /// <summary>
    /// When the window is closed as a pop-up (State.ClosePopUpWindow / CloseAllPopUpWindow).
    /// </summary>
    public virtual void OnCloseWindow()
    {
    }

    /// <summary>
    /// Activates the view and runs OnShow; OnShowEffectPlayOver and onShown follow on the next
    /// frame. Showing a visible window runs OnShow again.
    /// </summary>
    public void ShowWindow(Action onShown = null)
    {
        FinishPendingEffects();
        if (mUIObject != null)
        {
            mUIObject.SetActive(true);
        }
        m_state = UIWindowStateEnum.Show;
        OnShow();
        m_showOverPending = true;
        m_showOverCallback = onShown;
    }

    public void HideWindow()
    {
        HideWindow(null);
    }

    /// <summary>
    /// immediately: there is no hide animation, so both ways hide the view at once.
    /// </summary>
    public void HideWindow(bool immediately)
    {
        HideWindow(null);
    }

    /// <summary>
    /// Runs OnHide and deactivates the view; OnHideEffectPlayOver and onHidden follow on the next
    /// frame. On a hidden window only onHidden runs.
    /// </summary>
    public void HideWindow(Action onHidden)
    {
        FinishPendingEffects();
        bool wasVisible = m_state == UIWindowStateEnum.Show;
        if (wasVisible)
        {
            m_state = UIWindowStateEnum.Hide;
            OnHide();
            if (mUIObject != null)
            {
                mUIObject.SetActive(false);
            }
        }
        m_hideOverPending = wasVisible || onHidden != null;
        m_hideOverEffect = wasVisible;
        m_hideOverCallback = onHidden;
    }

    /// <summary>
    /// The component T of the descendant named name (a name anywhere below the view, or a path
    /// "A/B"), inactive ones included; null when there is none.
    /// </summary>
    public T GetChildComponent<T>(string name)
    {
        if (mUIObject == null)
        {
            return default(T);
        }
        T component = UIToolkits.FindComponent<T>(mUIObject.transform, name);
        if (component == null)
        {
            Debug.LogWarning("[UIWindow] " + ViewName + ": no " + typeof(T).Name + " at '" + name + "'");
        }
        return component;
    }

    /// <summary>
    /// Makes a click on the descendant named name run callback (replacing an earlier one).
    /// </summary>
    public void AddChildComponentMouseClick(string name, EventDelegate.Callback callback)
    {
        if (mUIObject == null)
        {
            return;
        }
        UIToolkits.AddChildComponentMouseClick(mUIObject.transform, name, callback);
    }

    /// <summary>
    /// Turns every collider in the view on or off, which blocks or allows clicks on it.
    /// </summary>
    public void EnableColliders(bool enable)
    {
        if (mUIObject == null)
        {
            return;
        }
        foreach (Collider collider in mUIObject.GetComponentsInChildren<Collider>(true))
        {
            collider.enabled = enable;
        }
    }

    /// <summary>
    /// Moves the view under another anchor object, keeping its local placement.
    /// </summary>
    public void SetAnchor(GameObject anchor)
    {
        if (mUIObject == null)
        {
            return;
        }
        mUIObject.transform.SetParent(anchor != null ? anchor.transform : null, false);
    }

    /// <summary>
    /// A copy of original with no parent (the caller places it).
    /// </summary>
    public GameObject Instantiate(GameObject original)
    {
        return UnityEngine.Object.Instantiate(original) as GameObject;
    }

    /// <summary>
    /// Runs the effect-finished steps left from the last ShowWindow/HideWindow (called each frame
    /// by UIWindowManager, and before the next show or hide).
    /// </summary>
    internal void FinishPendingEffects()
    {
        if (m_showOverPending)
        {
            m_showOverPending = false;
            Action callback = m_showOverCallback;
            m_showOverCallback = null;
            OnShowEffectPlayOver();
            if (callback != null)
            {
                callback();
            }
        }
        if (m_hideOverPending)
        {
            m_hideOverPending = false;
            Action callback = m_hideOverCallback;
            m_hideOverCallback = null;
            if (m_hideOverEffect)
            {
                OnHideEffectPlayOver();
            }
            if (callback != null)
            {
                callback();
            }
        }
    }
}
