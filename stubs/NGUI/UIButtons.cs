// Stand-in for NGUI (Tasharen Entertainment's UI kit): the clickable controls (UIButtonColor, UIButton,
// UIEventListener, UIToggle, UIInput). Not the real NGUI: a click is
// GameObject.SendMessage("OnClick"), which the host sends; no collider is needed.
using System.Collections.Generic;
using UnityEngine;

/// <summary>Button states; the colour tinting itself is not drawn here.</summary>
public class UIButtonColor : MonoBehaviour
{
    public enum State
    {
        Normal,
        Hover,
        Pressed,
        Disabled,
    }

    protected State mState = State.Normal;

    /// <summary>Sets the visual state; instant has no meaning without drawing.</summary>
    public virtual void SetState(State state, bool instant)
    {
        mState = state;
    }
}

/// <summary>
/// A button: onClick runs when clicked while isEnabled; normalSprite is shown by the UISprite on the same
/// object while the button is in the Normal state.
/// </summary>
public class UIButton : UIButtonColor
{
    /// <summary>The button whose onClick list is running, null otherwise.</summary>
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    /// <summary>Would snap the sprite to its pixel size; kept as set.</summary>
    public bool pixelSnap;

    private bool mIsEnabled = true;
    private string mNormalSprite;
    private bool mNormalSpriteRead;

    /// <summary>
    /// False blocks clicks and shows the Disabled state; code can still use the button.
    /// </summary>
    public bool isEnabled
    {
        get { return mIsEnabled; }
        set
        {
            if (mIsEnabled == value)
            {
                return;
            }
            mIsEnabled = value;
            SetState(value ? State.Normal : State.Disabled, false);
        }
    }

    /// <summary>Sprite shown in the Normal state; defaults to the sprite's name at start.</summary>
    public string normalSprite
    {
        get
        {
            ReadNormalSprite();
            return mNormalSprite;
        }
        set
        {
            mNormalSpriteRead = true;
            mNormalSprite = value;
            if (mState == State.Normal)
            {
                SetSprite(value);
            }
        }
    }

    protected void Awake()
    {
        ReadNormalSprite();
    }

    public override void SetState(State state, bool instant)
    {
        ReadNormalSprite();
        base.SetState(state, instant);
        if (state == State.Normal)
        {
            SetSprite(mNormalSprite);
        }
    }

    /// <summary>Reached through SendMessage("OnClick") when the button is clicked.</summary>
    public void OnClick()
    {
        if (!isEnabled || !enabled)
        {
            return;
        }
        UIButton before = current;
        current = this;
        try
        {
            EventDelegate.Execute(onClick);
        }
        finally
        {
            current = before;
        }
    }

    private void ReadNormalSprite()
    {
        if (mNormalSpriteRead)
        {
            return;
        }
        mNormalSpriteRead = true;
        UISprite sprite = GetComponent<UISprite>();
        if (sprite != null)
        {
            mNormalSprite = sprite.spriteName;
        }
    }

    private void SetSprite(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        UISprite sprite = GetComponent<UISprite>();
        if (sprite != null)
        {
            sprite.spriteName = name;
        }
    }
}

/// <summary>Per-object event hooks: UIEventListener.Get(go).onClick = ...</summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public VoidDelegate onClick;

    /// <summary>Returns the object's listener, adding one when it has none.</summary>
    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null)
        {
            listener = go.AddComponent<UIEventListener>();
        }
        return listener;
    }

    /// <summary>
    /// Reached through SendMessage("OnClick"). A button on the same object with isEnabled false blocks
    /// the click, as its disabled collider does in NGUI.
    /// </summary>
    public void OnClick()
    {
        UIButton button = GetComponent<UIButton>();
        if (button != null && !button.isEnabled)
        {
            return;
        }
        if (onClick != null)
        {
            onClick(gameObject);
        }
    }
}

/// <summary>A check box: a click flips value; a change runs onChange.</summary>
public class UIToggle : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();

    private bool mValue;

    public bool value
    {
        get { return mValue; }
        set
        {
            if (mValue == value)
            {
                return;
            }
            mValue = value;
            EventDelegate.Execute(onChange);
        }
    }

    /// <summary>Reached through SendMessage("OnClick").</summary>
    public void OnClick()
    {
        if (enabled)
        {
            value = !value;
        }
    }
}

/// <summary>
/// A text input: value holds the typed text and is shown by the UILabel on the same object or below it;
/// a change runs onChange.
/// </summary>
public class UIInput : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();

    private string mValue = "";

    public string value
    {
        get { return mValue; }
        set
        {
            if (value == null)
            {
                value = "";
            }
            if (mValue == value)
            {
                return;
            }
            mValue = value;
            UILabel label = GetComponentInChildren<UILabel>();
            if (label != null)
            {
                label.text = value;
            }
            EventDelegate.Execute(onChange);
        }
    }
}
