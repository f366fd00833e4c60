// Stand-in for NGUI (Tasharen Entertainment's UI kit): the drawable widgets (UIRect, UIWidget, UISprite,
// UILabel), UIPanel and UIAnchor. Not the real NGUI: nothing is drawn, the widgets keep the state
// the game sets and reads (a sprite is its name).
using UnityEngine;

/// <summary>Base of widgets and panels: what a TweenAlpha fades.</summary>
public abstract class UIRect : MonoBehaviour
{
    public abstract float alpha { get; set; }
}

/// <summary>A rectangle drawn with a colour and a depth.</summary>
public class UIWidget : UIRect
{
    private int mWidth = 100;
    private int mHeight = 100;

    public Color color = new Color(1f, 1f, 1f, 1f);

    /// <summary>The alpha channel of color.</summary>
    public override float alpha
    {
        get { return color.a; }
        set { color.a = value; }
    }

    public int depth { get; set; }

    public int width
    {
        get { return mWidth; }
        set { mWidth = value < 2 ? 2 : value; }
    }

    public int height
    {
        get { return mHeight; }
        set { mHeight = value < 2 ? 2 : value; }
    }

    /// <summary>Would size the widget to its art; there is no art here, so the size stays.</summary>
    public virtual void MakePixelPerfect()
    {
    }
}

/// <summary>A sprite from an atlas; here its name and the fill amount of a filled sprite.</summary>
public class UISprite : UIWidget
{
    private float mFillAmount = 1f;

    /// <summary>0..1, clamped as NGUI does.</summary>
    public float fillAmount
    {
        get { return mFillAmount; }
        set { mFillAmount = value < 0f ? 0f : (value > 1f ? 1f : value); }
    }

    public string spriteName { get; set; }
}

/// <summary>A text label.</summary>
public class UILabel : UIWidget
{
    private string mText = "";

    /// <summary>Null is stored as an empty string, as in NGUI.</summary>
    public string text
    {
        get { return mText; }
        set { mText = value ?? ""; }
    }

    public int fontSize { get; set; } = 16;
}

/// <summary>A panel: draw order (depth), alpha and a clipping rectangle for its children.</summary>
public class UIPanel : UIRect
{
    private float mAlpha = 1f;

    public override float alpha
    {
        get { return mAlpha; }
        set { mAlpha = value < 0f ? 0f : (value > 1f ? 1f : value); }
    }

    public int depth { get; set; }

    /// <summary>Offset of the clipping area (moves with the scrolled content).</summary>
    public Vector2 clipOffset { get; set; }

    /// <summary>Clipping rectangle: x, y centre, z width, w height.</summary>
    public Vector4 baseClipRegion { get; set; }
}

/// <summary>Keeps an object at a screen side as seen by uiCamera; no screen layout here.</summary>
public class UIAnchor : MonoBehaviour
{
    public Camera uiCamera;
}
