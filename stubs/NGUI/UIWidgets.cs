// Stand-in for NGUI (Tasharen Entertainment's UI kit): the drawable widgets (UIRect, UIWidget, UIBasicSprite,
// UISprite, UILabel), UIPanel and UIAnchor. Not the real NGUI: nothing is drawn, the widgets keep the state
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
    private Color mColor = new Color(1f, 1f, 1f, 1f);
    private int mDepth;
    private int mWidth = 100;
    private int mHeight = 100;

    public Color color
    {
        get { return mColor; }
        set { mColor = value; }
    }

    /// <summary>The alpha channel of color.</summary>
    public override float alpha
    {
        get { return mColor.a; }
        set { mColor = new Color(mColor.r, mColor.g, mColor.b, value); }
    }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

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

/// <summary>Common base of sprites and textures: the fill amount of filled sprites.</summary>
public abstract class UIBasicSprite : UIWidget
{
    private float mFillAmount = 1f;

    /// <summary>0..1, clamped as NGUI does.</summary>
    public float fillAmount
    {
        get { return mFillAmount; }
        set { mFillAmount = value < 0f ? 0f : (value > 1f ? 1f : value); }
    }
}

/// <summary>A sprite from an atlas; here only its name.</summary>
public class UISprite : UIBasicSprite
{
    private string mSpriteName;

    public string spriteName
    {
        get { return mSpriteName; }
        set { mSpriteName = value; }
    }
}

/// <summary>A text label.</summary>
public class UILabel : UIWidget
{
    private string mText = "";
    private int mFontSize = 16;

    /// <summary>Null is stored as an empty string, as in NGUI.</summary>
    public string text
    {
        get { return mText; }
        set { mText = value ?? ""; }
    }

    public int fontSize
    {
        get { return mFontSize; }
        set { mFontSize = value; }
    }
}

/// <summary>A panel: draw order (depth), alpha and a clipping rectangle for its children.</summary>
public class UIPanel : UIRect
{
    private float mAlpha = 1f;
    private int mDepth;
    private Vector2 mClipOffset = Vector2.zero;
    private Vector4 mBaseClipRegion = Vector4.zero;

    public override float alpha
    {
        get { return mAlpha; }
        set { mAlpha = value < 0f ? 0f : (value > 1f ? 1f : value); }
    }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    /// <summary>Offset of the clipping area (moves with the scrolled content).</summary>
    public Vector2 clipOffset
    {
        get { return mClipOffset; }
        set { mClipOffset = value; }
    }

    /// <summary>Clipping rectangle: x, y centre, z width, w height.</summary>
    public Vector4 baseClipRegion
    {
        get { return mBaseClipRegion; }
        set { mBaseClipRegion = value; }
    }
}

/// <summary>Keeps an object at a screen side as seen by uiCamera; no screen layout here.</summary>
public class UIAnchor : MonoBehaviour
{
    public Camera uiCamera;
}
