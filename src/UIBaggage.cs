/*
 * Shows the player's bag items in a grid, with a pop-up board that gives an item's name,
 * description, remaining time and a use button. RefreshItems rebuilds the grid from
 * GameUserItemManager, growing the cell pool by cloning the first cell as needed. It binds each
 * cell's click to open the board for that item and store it in m_currentItem. UseItem consumes the
 * stored item, adds hearts for the two heart items and rebuilds the grid. OnUpdate refreshes the
 * countdown text about once a second while it is shown, and expiring items rebuild the grid while
 * the window is visible.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class UIBaggage : UIWindow
{
    /// <summary>
    /// Cell pool that only grows; cell 0 is the template and the grid's origin.
    /// </summary>
    List<Transform> m_items = new List<Transform>();
    UITweener m_introBoard;
    GameUserItemManager.GameUserItem m_currentItem;

    List<GameUserItemManager.GameUserItem> m_bagItems;

    UILabel m_timeCountDown;
    /// <summary>
    /// Time of the last countdown update; reset to 0 each time the board opens so the next OnUpdate
    /// redraws the text at once.
    /// </summary>
    float m_lastupdatetime;

    public override void OnCreate()
    {
        m_items.Add(this.GetChildComponent<Transform>("ItemTrans"));
        m_introBoard = this.GetChildComponent<UITweener>("IntroBoard");
        m_timeCountDown = this.GetChildComponent<UILabel>("TimeCount");
        GameUserItemManager.Instance.OnItemTimeOut += Instance_OnItemTimeOut;

        // Tapping the board plays its tween backwards and hides the board when done; onFinished is
        // cleared first so earlier callbacks are not kept.
        UIToolkits.AddChildComponentMouseClick(m_introBoard.gameObject, () =>
        {
            m_introBoard.onFinished.Clear();
            m_introBoard.PlayReverse();
            EventDelegate.Set(m_introBoard.onFinished, () =>
            {
                m_introBoard.gameObject.SetActive(false);
            });
        });

        AddChildComponentMouseClick("CloseBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        });

        AddChildComponentMouseClick("UseBtn", () =>
        {
            UseItem();
            m_introBoard.onFinished.Clear();
            m_introBoard.PlayReverse();
            EventDelegate.Set(m_introBoard.onFinished, () =>
            {
                m_introBoard.gameObject.SetActive(false);
            });
        });
    }

    /// <summary>
    /// Ignored while hidden, since OnShow rebuilds the grid anyway.
    /// </summary>
    void Instance_OnItemTimeOut(List<GameUserItemManager.GameUserItem> timeOutItems)
    {
        if (!Visible)
            return;
        RefreshItems();
    }

    public override void OnShow()
    {
        base.OnShow();
        RefreshItems();
        m_introBoard.gameObject.SetActive(false);
    }

    void RefreshItems()
    {
        m_bagItems = GameUserItemManager.Instance.GetBagItems();
        // Every pooled cell is hidden first, so cells beyond the current item count stay hidden.
        for (int i = 0; i < m_items.Count; ++i)
        {
            m_items[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < m_bagItems.Count; ++i)
        {
            Transform item = null;
            // A clone is added only while the pool is smaller than the item count, and the pool
            // grows by one per pass, so cell i exists when it is read below.
            if (i > 0 && m_items.Count < m_bagItems.Count)
            {
                item = UIToolkits.Instantiate(m_items[0].gameObject).transform;
                m_items.Add(item);
            }
            var bagItem = m_bagItems[i];
            item = m_items[i];
            item.gameObject.SetActive(true);
            item.name = "Item" + i;
            // Three columns 145 units apart and rows 160 apart; item 4 lands in column 1, row 1,
            // which is 145 right of and 160 below cell 0.
            item.LocalPositionX(m_items[0].localPosition.x + ((i % 3) * 145));
            item.LocalPositionY(m_items[0].localPosition.y - (i / 3) * 160);
            var itemname = UIToolkits.FindComponent<UILabel>(item, "ItemName");
            itemname.text = Localization.Get("ItemName" + m_bagItems[i].Item.ToInt());

            var itemSprite = item.GetComponent<ItemSprite>();
            itemSprite.Item = bagItem.Item;
            itemSprite.SetItemNum(bagItem.Count);
            itemSprite.State = ItemSprite.ItemSpriteStateEnum.Normal;
            if(bagItem.Type == GameUserItemManager.UserItemType.Time)
            {
                itemSprite.Frame = ItemSprite.ItemFrameEnum.ItemFrame3;
            }
            else
            {
                itemSprite.Frame = ItemSprite.ItemFrameEnum.ItemFrame2;
            }

            // bagItem and item are per-iteration locals, so each click opens the board for its
            // own item.
            itemSprite.OnClick = clickItem =>
            {
                if (clickItem.State != ItemSprite.ItemSpriteStateEnum.Normal)
                    return;
                    
                m_introBoard.transform.position = item.position;
                m_introBoard.transform.LocalPositionY(m_introBoard.transform.localPosition.y + 60f);
                var introboardname = UIToolkits.FindComponent<UILabel>(m_introBoard.transform, "ItemName");
                introboardname.text = Localization.Get("ItemName" + bagItem.Item.ToInt());
                var introboardintro = UIToolkits.FindComponent<UILabel>(m_introBoard.transform, "ItemIntro");
                introboardintro.text = Localization.Get("Intro_" + bagItem.Item.ToString());

                m_introBoard.gameObject.SetActive(true);
                m_introBoard.onFinished.Clear();
                m_introBoard.direction = AnimationOrTween.Direction.Forward;
                m_introBoard.ResetToBeginning();
                m_introBoard.PlayForward();
                m_lastupdatetime = 0;
                // The countdown shows only for items with a set end time that has not yet passed.
                if (bagItem.EndTime != DateTime.MinValue && bagItem.LeftTime > TimeSpan.Zero)
                {
                    m_timeCountDown.gameObject.SetActive(true);
                }
                else
                {
                    m_timeCountDown.gameObject.SetActive(false);
                }

                m_currentItem = bagItem;
                // The use button appears only for items usable from the bag, and only while hearts
                // are below the maximum.
                if (!bagItem.ItemData.UseInBag)
                {
                    var useBtn = UIToolkits.FindComponent<UIButton>(m_introBoard.transform, "UseBtn");
                    useBtn.gameObject.SetActive(false);
                }
                else if(HeartManager.HeartCount != HeartManager.MaxHeartCount)
                {
                    var useBtn = UIToolkits.FindComponent<UIButton>(m_introBoard.transform, "UseBtn");
                    useBtn.gameObject.SetActive(true);
                }
                else
                {
                    var useBtn = UIToolkits.FindComponent<UIButton>(m_introBoard.transform, "UseBtn");
                    useBtn.gameObject.SetActive(false);
                }
            };
        }
        if (m_bagItems.Count == 0)
        {
            this.GetChildComponent<Transform>("Empty").gameObject.SetActive(true);
        }
        else
        {
            this.GetChildComponent<Transform>("Empty").gameObject.SetActive(false);
        }
    }

    void UseItem()
    {
        GameUserItemManager.Instance.UseItem(m_currentItem.Item);
        AudioController.Play("Purchase");
        // Only the two heart items get an extra effect here; any other item is just consumed.
        switch (m_currentItem.Item)
        {
            case PurchasedItem.Item_AddOneHeart:
                HeartManager.AddHeart(1);
                break;
            case PurchasedItem.Item_Hearts:
                HeartManager.AddHeart(6);
                break;
        }
        RefreshItems();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // Gated by system time to about one text update per second.
        if (m_timeCountDown.gameObject.activeSelf && Timer.GetSysTimeSinceStartUp() - m_lastupdatetime > 1f)
        {
            m_lastupdatetime = Timer.GetSysTimeSinceStartUp();
            m_timeCountDown.text = string.Format(Localization.Get("ItemTimeOut"), StringHelper.GetTimeCountDownString(m_currentItem.LeftTime));
        }
    }
}
