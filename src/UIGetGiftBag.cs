/*
 * Reward popup. Pop or Show stores the rewards and a callback, then opens the window as a popup or
 * directly. OnShow clones one Reward template per item into a grid of up to three columns and
 * sizes the glow effect to match. OK flies the rewards to the HUD before closing, and OnHide
 * destroys the clones and runs the callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGetGiftBag : UIWindow
{
    /// <summary>
    /// Grid cell width and height in local units; they also set the size of the effect.
    /// </summary>
    private const int W = 160;
    private const int H = 160;
    private Action m_cb;
    private List<Transform> m_items = new List<Transform>();
    protected GameRewards m_rewards;
    private Transform m_item;
    private Transform m_giftEffect;
    private UIButton m_okBtn;
    /// <summary>
    /// True when the window was opened through Pop; OnOk uses it to choose between closing the
    /// popup and hiding the window.
    /// </summary>
    private bool m_isPop;
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("OkBtn", OnOk);
        m_okBtn = GetChildComponent<UIButton>("OkBtn");
        m_item = GetChildComponent<Transform>("Reward");
        m_giftEffect = GetChildComponent<Transform>("GiftEffect");
    }

    public override void OnShow()
    {
        base.OnShow();
        m_okBtn.isEnabled = true;
        for (int i = 0; i < m_rewards.Items.Count; i++)
        {
            GameObject go = GameObject.Instantiate(m_item.gameObject);
            go.SetActive(true);

            go.transform.parent = m_item.parent;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            go.name = "Item" + (i + 1);

            m_items.Add(go.transform);
            UIMission.RefreshReward(go.transform,m_rewards.Items[i]);
        }

        // Rows needed at three items per row, rounded up: 5 items give 2 rows, 6 give 2, and 7
        // give 3.
        int rowCount = m_rewards.Items.Count % 3 == 0 ? m_rewards.Items.Count / 3 : m_rewards.Items.Count / 3 + 1;
        // 单独布局2个和1个的UI,尽可能的参照图片的排版
        if(m_rewards.Items.Count == 2)
        {
            // Two items sit half a cell either side of the centre, at x = -80 and 80; a single
            // item keeps the zero position it was given when cloned.
            m_items[0].transform.localPosition = new Vector3(-W / 2f,0);
            m_items[1].transform.localPosition = new Vector3(W / 2f,0);
        }
        else if(m_rewards.Items.Count == 1)
        {
        }
        else
        {
            // 第一行开始的Y偏移
            int yOffset = (rowCount - 1) * H / 2;
            // With 5 items, yOffset is (2-1)*160/2 = 80, so item 4 (column 1, row 1) lands at (0,
            // -80) and the rows are centred vertically.
            for (int i = 0; i < m_rewards.Items.Count; i++)
            {
                int column = i % 3;
                int row = i / 3;
                if (rowCount % 2 == 0) {
                    m_items[i].transform.localPosition = new Vector3((column - 1) * W, yOffset - row * H);
                } else {
                    m_items[i].transform.localPosition = new Vector3((column - 1) * W, yOffset - row * H);
                }
            }
        }
        int itemCount = m_rewards.Items.Count < 3 ? m_rewards.Items.Count :  3;
        // The effect spans min(count, 3) columns and rowCount rows, plus a margin of 40: 5 items
        // give a scale of 520 by 360.
        m_giftEffect.localScale = new Vector3(W * itemCount + 40,H  * rowCount + 40);
        m_giftEffect.gameObject.SetActive(true);
    }

    public override void OnHide()
    {
        base.OnHide();
        // Destroying the clones and clearing the list lets the next OnShow start from an empty
        // list; the callback is then run and cleared, so it fires once per showing.
        for (int i = 0; i < m_items.Count; i++)
        {
            UnityEngine.Object.Destroy(m_items[i].gameObject);
        }
        m_items.Clear();
        if (null != m_cb)
        {
            m_cb();
        }
        m_cb = null;
        m_giftEffect.gameObject.SetActive(false);
    }

    public static void Pop(GameRewards rewards, Action callback = null)
    {
        UIGetGiftBag window = UIWindowManager.Singleton.GetUIWindow<UIGetGiftBag>();
        window.m_rewards = rewards;
        window.m_cb = callback;
        window.m_isPop = true;
        BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(window);
    }
    public static void Show(GameRewards rewards, Action callback = null)
    {
        UIGetGiftBag window = UIWindowManager.Singleton.GetUIWindow<UIGetGiftBag>();
        window.m_rewards = rewards;
        window.m_cb = callback;
        window.m_isPop = false;
        window.ShowWindow();
    }

    protected void OnOk()
    {
        // Disabled so the fly animation cannot be started twice; OnShow enables it again.
        m_okBtn.isEnabled = false;
        HudManager.Instance.PlayFlyRewards(m_rewards,m_items.ToArray(),() => {
            if(m_isPop){
                LoginState.Instance.ClosePopUpWindow(true,false);
            }else{
                HideWindow(true);
            }
        },0.6f);
    }
}
