using System;
using UnityEngine;

/// <summary>
/// An item button on a view: the item icon (the UISprite on this object, named after the item), its
/// count (child label "Num"), a frame (child sprite "Frame") and a state shown by the children
/// "Locked" and "Checked". A click runs OnClick with this sprite while EnableBtn is true.
/// </summary>
public class ItemSprite : MonoBehaviour
{
    public enum ItemSpriteStateEnum
    {
        Normal,
        Locked,
        Checked,
    }

    public enum ItemFrameEnum
    {
        ItemFrame2,
        ItemFrame3,
        ItemFrame4,
    }

    private PurchasedItem m_item;
    private ItemSpriteStateEnum m_state = ItemSpriteStateEnum.Normal;
    private ItemFrameEnum m_frame = ItemFrameEnum.ItemFrame2;
    private bool m_enableBtn = true;
    private Action<ItemSprite> m_onClick;

    /// <summary>Runs with this sprite when it is clicked.</summary>
    public Action<ItemSprite> OnClick
    {
        get { return m_onClick; }
        set
        {
            m_onClick = value;
            Listen();
        }
    }

    /// <summary>The item shown; the icon sprite takes the item's name.</summary>
    public PurchasedItem Item
    {
        get { return m_item; }
        set
        {
            m_item = value;
            UISprite icon = GetComponent<UISprite>();
            if (icon != null)
            {
                icon.spriteName = value.ToString();
            }
        }
    }

    public ItemSpriteStateEnum State
    {
        get { return m_state; }
        set
        {
            m_state = value;
            SetChildActive("Locked", value == ItemSpriteStateEnum.Locked);
            SetChildActive("Checked", value == ItemSpriteStateEnum.Checked);
        }
    }

    public ItemFrameEnum Frame
    {
        get { return m_frame; }
        set
        {
            m_frame = value;
            Transform frame = transform.Find("Frame");
            UISprite sprite = frame != null ? frame.GetComponent<UISprite>() : null;
            if (sprite != null)
            {
                sprite.spriteName = value.ToString();
            }
        }
    }

    /// <summary>False ignores clicks (and disables a UIButton on this object).</summary>
    public bool EnableBtn
    {
        get { return m_enableBtn; }
        set
        {
            m_enableBtn = value;
            UIButton button = GetComponent<UIButton>();
            if (button != null)
            {
                button.isEnabled = value;
            }
        }
    }

    /// <summary>Shows num on the child label "Num".</summary>
    public void SetItemNum(int num)
    {
        Transform child = transform.Find("Num");
        UILabel label = child != null ? child.GetComponent<UILabel>() : null;
        if (label != null)
        {
            label.text = num.ToString();
        }
    }

    void Awake()
    {
        Listen();
    }

    // Bound again on every call, so a copy made by Instantiate answers for itself.
    private void Listen()
    {
        UIEventListener.Get(gameObject).onClick = go => HandleClick();
    }

    private void HandleClick()
    {
        if (!m_enableBtn || m_onClick == null)
        {
            return;
        }
        m_onClick(this);
    }

    private void SetChildActive(string childName, bool active)
    {
        Transform child = transform.Find(childName);
        if (child != null)
        {
            child.gameObject.SetActive(active);
        }
    }
}
