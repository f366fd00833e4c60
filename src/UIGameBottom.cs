/*
 * Drives the four in-game item buttons along the bottom of the board: Exchange, Rainbow, Resort
 * and Hammer. They are kept in that order in m_showitems, so index i maps to m_itemSprites[i], the
 * UseItem(i+1)Btn child and the TipTag i child. A click goes OnItemClick → ChooseUseItem →
 * CheckUseItemState, and then ChangeToUseItemState slides the buttons and shows the text board.
 * Hammer, Rainbow and Exchange finish in SelectTarget after a board tap, while other items finish
 * through the confirm button in OnUseItemConfirm, and HideUseItemState reverses it all.
 * GlobalVars.UsingItem, m_currentUseItemBtn and m_lastPressBtn hold the open use state that these
 * methods share.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using AnimationOrTween;

public class UIGameBottom : UIWindow
{
    /// <summary>
    /// One position tween per button, filled in OnCreate; the size 4 must match the buttons created
    /// there and the entries of m_showitems.
    /// </summary>
    TweenPosition[] m_btTweenPosion = new TweenPosition[4];
    /// <summary>
    /// Each button's starting tween position as found at creation. OnShow puts the buttons back
    /// here and ChangeToUseItemState builds every slide from it, so each slide starts from the same
    /// resting layout.
    /// </summary>
    Vector3[] m_btFrom = new Vector3[4];
    public List<ItemSprite> m_itemSprites = new List<ItemSprite>();

    protected UIButton m_itemConfirmBtn;
    /// <summary>
    /// Button of the item being used. ChooseUseItem sets it, and it is cleared on failure, cancel
    /// or Reset; ChangeToUseItemState dereferences it.
    /// </summary>
    protected ItemSprite m_currentUseItemBtn;
    /// <summary>
    /// Set equal to m_currentUseItemBtn when a use state opens. HideUseItemState only closes when
    /// both match and are non-null, so the pair marks an open use state.
    /// </summary>
    protected ItemSprite m_lastPressBtn;
    protected UILabel m_ItemText;
    protected TweenPosition m_textBoard;
    protected TweenPosition m_itemBoard;
    /// <summary>
    /// First cell tapped during an Exchange; Position.UnAvailablePos means no cell has been picked
    /// yet, and ChooseUseItem resets it to that.
    /// </summary>
    protected Position m_exchangeFirstPos;
    protected PurchasedItem[] m_showitems;
    /// <summary>
    /// Number of unlocked buttons, recounted from zero by UpdateItemButtons.
    /// </summary>
    protected int m_itemCount;
    /// <summary>
    /// Single intro bubble shared by AlertTimeOutItem, UpdateFreeItemHint, OnShowEffectPlayOver and
    /// the IntroBoard click handler.
    /// </summary>
    protected TweenScale m_introScale;
    protected Transform m_tipBoard;
    protected UILabel m_tipTxt;
    /// <summary>
    /// Index of the last button that ShowTip(int) was asked about.
    /// </summary>
    protected int m_showingTip;

    public override WindowCamera GetDefaultCamera()
    {
        return WindowCamera.GameCamera;
    }

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.BottomRight;
    }

    /// <summary>
    /// True between ChangeToUseItemState and a HideUseItemState call that actually closes.
    /// </summary>
    public bool IsItemShown { get; set; }

    /// <summary>
    /// Set when a use consumes an item while its FreeBox count is positive; it stops
    /// UpdateFreeItemHint and is cleared by Reset.
    /// </summary>
    public bool IsFreeItemUsed { get; set; }

    public override void OnCreate()
    {
        // Filled before the loop below indexes it; the order fixes which button, tip tag and tip
        // id each item uses (Exchange 0, Rainbow 1, Resort 2, Hammer 3).
        m_showitems = new PurchasedItem[] { PurchasedItem.ItemInGame_Exchange, PurchasedItem.ItemInGame_Rainbow, PurchasedItem.ItemInGame_Resort, PurchasedItem.ItemInGame_Hammer };

        base.OnCreate();
        // Loaded once and cloned under every button as a hidden ParticleFrame child, which ShowTip
        // turns on and Reset turns off.
        GameObject particle = Resources.Load("Effects/Itemactivity") as GameObject;
        m_introScale = GetChildComponent<TweenScale>("IntroBoard");
        for (int i = 0; i < 4; i++)
        {
            m_itemSprites.Add(GetChildComponent<ItemSprite>("UseItem" + (i + 1) + "Btn"));

            m_btTweenPosion[i] = m_itemSprites[i].GetComponent<TweenPosition>();
            m_btFrom[i] = m_btTweenPosion[i].from;

            // All buttons share OnItemClick, which reads the clicked sprite's Item.
            m_itemSprites[i].OnClick = OnItemClick;

            var aniParticle = MonoBehaviour.Instantiate(particle) as GameObject;
            aniParticle.transform.parent = m_itemSprites[i].transform;

            aniParticle.transform.localScale = particle.transform.localScale;
            // The clone ends at a uniform local scale of 175, centred on its button.
            aniParticle.transform.localScale = new Vector3(175, 175, 175);
            aniParticle.transform.localPosition = Vector3.zero;
            aniParticle.name = "ParticleFrame";
            aniParticle.gameObject.SetActive(false); ;
        }

        // Cancel is ignored while UIGameEffect is visible or during the FTUE flow. The button
        // references are cleared only when HideUseItemState actually closed a use state.
        AddChildComponentMouseClick("CancelBtn", () =>
        {
            if (UIWindowManager.Singleton.IsVisible<UIGameEffect>()) return;
            if (GameLogic.Singleton.GetGameFlow() == TGameFlow.EGameState_FTUE) return;

            if (HideUseItemState())
            {
                m_currentUseItemBtn = null;
                m_lastPressBtn = null;
            }
        });

        m_textBoard = GetChildComponent<TweenPosition>("ItemAlertBoard");
        m_ItemText = GetChildComponent<UILabel>("ItemText");
        m_itemConfirmBtn = GetChildComponent<UIButton>("BtnUseItem");

        m_tipBoard = GetChildComponent<Transform>("TipBoard");
        m_tipTxt = GetChildComponent<UILabel>("ItemTip");
        m_tipBoard.gameObject.SetActive(false);

        // Tapping the intro bubble shrinks it back. onFinished is cleared before the handler is
        // set, so only this handler deactivates the bubble once the reverse ends.
        AddChildComponentMouseClick("IntroBoard", () => { m_introScale.PlayReverse(); m_introScale.onFinished.Clear(); EventDelegate.Set(m_introScale.onFinished, () => { m_introScale.gameObject.SetActive(false); }); });
    }

    void OnItemClick(ItemSprite clickItem)
    {
        // Locked or other non-Normal buttons ignore clicks.
        if (clickItem.State != ItemSprite.ItemSpriteStateEnum.Normal)
        {
            return;
        }

        ChooseUseItem(clickItem.Item);
    }

    void OnUseCancel()
    {
        HideUseItemState();
    }

    public override void OnHide()
    {
        base.OnHide();

        // Clears the use state whenever the window hides; button positions and tweens are restored
        // separately by OnShow.
        Reset();
    }

    /// <summary>
    /// Drops any pending use, clears the free-item flag and hides every button's particle frame.
    /// Unlike HideUseItemState, it does not reverse tweens or backgrounds.
    /// </summary>
    public void Reset()
    {
        IsFreeItemUsed = false;

        m_lastPressBtn = null;
        m_currentUseItemBtn = null;
        GlobalVars.UsingItem = PurchasedItem.None;
        foreach (var item in m_itemSprites)
        {
            item.transform.FindComponent<Transform>("ParticleFrame").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Flies the item's glow sprite and a star trail from fromPos (screen space) to the item's
    /// button over 0.8 s. After that same 0.8 s it adds a splash on the button and refreshes counts
    /// and the free-item hint, so the number changes as the effect lands. item must be one of
    /// m_showitems.
    /// </summary>
    public void AddGetItemParticle(PurchasedItem item, Vector2 fromPos)
    {
        Transform dest = GetItemTransByItem(item);
        Vector2 toPos = UIToolkits.GetUIObjectScreenPos(dest, CurCamera);
        FlyEffectManager.Singleton.AddFlyEffect(FlyEffectCase.UISIngleSprite, item.ToString() + "Glow", fromPos, toPos, 0.8f, 0.0f);
        FlyEffectManager.Singleton.AddFlyPartile("StarDropEffect", fromPos, toPos, 0.8f, UIWindowManager.Singleton.GameAnchorObject[1].transform);
        Timer.AddDelayFunc(0.8f, () =>
        {
            FlyEffectManager.Singleton.AddPartile("StarSplashEffect", null, 0, 0, dest, 0, 1);
            UpdateItemButtons();
            UpdateFreeItemHint();
        });
    }

    /// <summary>
    /// After 0.6 s, picks the first item in m_showitems order whose time-limited entry has under 24
    /// hours left; for example, 23.5 h qualifies and 24 h does not. When the per-day flag check for
    /// that item passes, it shows the intro bubble with the timeout text for 5 s.
    /// </summary>
    public void AlertTimeOutItem()
    {
        Timer.AddDelayFunc(0.6f, () =>
        {
            GameUserItemManager.GameUserItem avaliableItem = null;
            foreach (var it in m_showitems)
            {
                var timeItem = GameUserItemManager.Instance.GetTimeItem(it);
                if (timeItem != null)
                {
                    if (timeItem.LeftTime.TotalHours < 24)
                    {
                        if (avaliableItem == null)
                        {
                            avaliableItem = timeItem;
                            break;
                        }
                        else
                        {
                            if (avaliableItem.LeftTime > timeItem.LeftTime)
                            {
                                avaliableItem = timeItem;
                                break;
                            }
                        }
                    }
                }
            }
            if (avaliableItem != null)
            {
                if (LocalUser.Current.CheckEveryDayFlag("ItemCheckFlag" + avaliableItem.Item.ToInt()))
                {
                    m_introScale.gameObject.SetActive(true);
                    var itemIntro = GetChildComponent<UILabel>("ItemIntro");
                    itemIntro.text = string.Format(Localization.Get("ItemHammerTimeOut"), Localization.Get("ItemName" + avaliableItem.Item.ToInt()));
                    m_introScale.direction = Direction.Forward;
                    m_introScale.ResetToBeginning();
                    m_introScale.PlayForward();
                    //隐藏动画
                    m_introScale.onFinished.Clear();
                    Timer.AddDelayFunc(5, () =>
                    {
                        // Reverses only if the bubble is still playing forward; a tap on the
                        // bubble has already played it in reverse, and this check keeps it from
                        // being reversed again.
                        if (m_introScale.direction == Direction.Forward)
                        {
                            m_introScale.PlayReverse();
                            m_introScale.onFinished.Clear();
                            EventDelegate.Set(m_introScale.onFinished, () => { m_introScale.gameObject.SetActive(false); });
                        }
                    });
                }
            }
        });
    }
    /// <summary>
    /// Shows the free-item hint over the first button whose FreeBox count is at least 2, moving the
    /// bubble's x to that button's TipTag while keeping its height. Nothing shows once a free item
    /// has been used.
    /// </summary>
    private void UpdateFreeItemHint()
    {
        if (IsFreeItemUsed)
        {
            return;
        }
        for (int i = 0; i < m_showitems.Length; i++)
        {
            if (GameUserItemManager.Instance.GetItemCountByItemType(m_showitems[i], GameUserItemManager.UserItemType.FreeBox) >= 2)
            {
                GameUserItemManager.GameUserItem avaliableItem = null;
                avaliableItem = GameUserItemManager.Instance.GetTimeItem(m_showitems[i]);

                {
                    m_introScale.gameObject.SetActive(true);
                    var pos = m_introScale.transform.position;
                    var itemIntro = GetChildComponent<UILabel>("ItemIntro");
                    itemIntro.text = Localization.Get("UIGameBottomFreeItemTip");

                    var trans = GetChildComponent<Transform>("TipTag" + i);
                    pos.x = trans.position.x;
                    m_introScale.transform.position = pos;

                    m_introScale.direction = Direction.Forward;
                    m_introScale.ResetToBeginning();
                    m_introScale.PlayForward();
                    //隐藏动画
                    m_introScale.onFinished.Clear();
                    Timer.AddDelayFunc(5, () =>
                    {
                        if (m_introScale.direction == Direction.Forward)
                        {
                            m_introScale.PlayReverse();
                            m_introScale.onFinished.Clear();
                            EventDelegate.Set(m_introScale.onFinished, () => { m_introScale.gameObject.SetActive(false); });
                        }
                    });
                }
                break;
            }
        }
    }
    // Check whether enough for each item when clicking it
    private UseItemResult CheckUseItemState(PurchasedItem item)
    {

        // The item can't be used while the board can't take a move; ChooseUseItem then drops the
        // chosen button.
        if (!GameLogic.Singleton.IsMoveAble())
        {
            return UseItemResult.BlockMoving;
        }

        // Check whether has item
        int itemCount = GameUserItemManager.Instance.GetItemCount(item);
        if (itemCount > 0)
        {
            return UseItemResult.Success;
        }
        else
        {
            // With none left, the item is not used now. The game UI is hidden, UsingItem records
            // the item for the purchase popup, and the BuyItem result makes ChooseUseItem abandon
            // the use state.
            GameLogic.Singleton.HideUI();
            GlobalVars.UsingItem = item;
            GameState.Instance.PopUpGetItemUI();
            return UseItemResult.BuyItem;
        }
    }

    /// <summary>
    /// Outcomes of CheckUseItemState; ChooseUseItem only proceeds on Success.
    /// </summary>
    enum UseItemResult
    {
        BlockMoving,
        NotEnoughMoney,
        Success,
        BuyItem
    }

    /// <summary>
    /// Returns all buttons to their cached start positions and rewinds their tweens to a disabled
    /// forward start with no finish handlers, so each showing begins from the resting layout. It
    /// then refreshes the buttons and parks the text board hidden at (532, 45).
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();

        for (int i = 0; i < m_btFrom.Length; i++)
        {
            m_itemSprites[i].transform.localPosition = m_btFrom[i];
        }

        for (int i = 0; i < m_btTweenPosion.Length; i++)
        {
            m_btTweenPosion[i].enabled = false;
            m_btTweenPosion[i].direction = AnimationOrTween.Direction.Forward;
            m_btTweenPosion[i].ResetToBeginning();
            m_btTweenPosion[i].onFinished.Clear();
        }

        UpdateItemButtons();

        m_textBoard.transform.localPosition = new Vector3(532, 45);
        m_textBoard.gameObject.SetActive(false);
        m_textBoard.direction = Direction.Forward;
        m_textBoard.ResetToBeginning();

    }

    /// <summary>
    /// After the show animation, pops the intro bubble for 3 s when the hammer is a time-limited
    /// item with under 24 hours left.
    /// </summary>
    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
        var hammer = GameUserItemManager.Instance.GetItem(PurchasedItem.ItemInGame_Hammer);
        if (hammer.Type == GameUserItemManager.UserItemType.Time)
        {
            if (hammer.LeftTime.TotalHours < 24)
            {
                m_introScale.gameObject.SetActive(true);
                m_introScale.direction = Direction.Forward;
                m_introScale.ResetToBeginning();
                m_introScale.PlayForward();
                //隐藏动画
                m_introScale.onFinished.Clear();
                Timer.AddDelayFunc(3, () =>
                {
                    if (m_introScale.direction == Direction.Forward)
                    {
                        m_introScale.PlayReverse();
                        m_introScale.onFinished.Clear();
                        EventDelegate.Set(m_introScale.onFinished, () => { m_introScale.gameObject.SetActive(false); });
                    }
                });
            }
        }
    }

    /// <summary>
    /// Closes an open use state and reports whether it did. An Exchange selection is cancelled
    /// first in every case. Closing needs m_lastPressBtn to equal a non-null m_currentUseItemBtn;
    /// otherwise it returns false and changes nothing else. Callers clear m_currentUseItemBtn
    /// themselves.
    /// </summary>
    public bool HideUseItemState()
    {
        if (GlobalVars.UsingItem == PurchasedItem.ItemInGame_Exchange)
        {
            GameLogic.Singleton.CancelExchangeBlock();
        }

        if (m_lastPressBtn == m_currentUseItemBtn && m_currentUseItemBtn != null)
        {
            m_textBoard.PlayReverse();
            EventDelegate.Set(m_textBoard.onFinished, () =>
            {
                m_textBoard.gameObject.SetActive(false);
                m_textBoard.onFinished.Clear();
            });

            // Every button tween plays back to its start, using the delays left by
            // ChangeToUseItemState.
            foreach (var tween in m_btTweenPosion)
            {
                tween.PlayReverse();

            }
            m_lastPressBtn = null;

            var chosenTween = m_currentUseItemBtn.GetComponent<TweenPosition>();
            // Once the chosen button has returned, its timing drops to 0.1 s with no delay.
            EventDelegate.Set(chosenTween.onFinished, () =>
            {
                chosenTween.duration = 0.1f;
                chosenTween.delay = 0;
            }
            );

            GlobalVars.UsingItem = PurchasedItem.None;
            m_currentUseItemBtn.EnableBtn = true;
            var back = UIWindowManager.Singleton.GetUIWindow<UIGameBackground>();

            UITweener main = null;
            // Normal mode uses Background1 and other flows use Background2; the unused one is
            // deactivated and the active one's darkening tween is reversed.
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
            {
                main = back.GetChildComponent<UITweener>("Background1");
                back.GetChildComponent<UITweener>("Background2").gameObject.SetActive(false);
            }
            else
            {
                main = back.GetChildComponent<UITweener>("Background2");
                back.GetChildComponent<UITweener>("Background1").gameObject.SetActive(false);
            }
            UIWindowManager.Singleton.GetUIWindow<UIGameHead>().HideItemMask();
            main.PlayReverse();

            HudManager.Instance.JustShowMainMenu();
            IsItemShown = false;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Opens the use state for GlobalVars.UsingItem. m_currentUseItemBtn must already be set,
    /// because each tween is compared with its transform. The confirm click handler is added on
    /// every opening, and OnUseItemConfirm clears m_itemConfirmBtn.onClick after it runs.
    /// </summary>
    public void ChangeToUseItemState()
    {
        m_ItemText.text = Localization.Get("Use_" + GlobalVars.UsingItem.ToString());

        // No need confirm button
        if (GlobalVars.UsingItem == PurchasedItem.ItemInGame_Hammer 
            || GlobalVars.UsingItem == PurchasedItem.ItemInGame_Rainbow 
            || GlobalVars.UsingItem == PurchasedItem.ItemInGame_Exchange)
        {
            m_itemConfirmBtn.gameObject.SetActive(false);
        }
        else
        {
            m_itemConfirmBtn.gameObject.SetActive(true);
        }
        // Play animations
        for (int i = 0; i < m_btTweenPosion.Length; i++)
        {
            var btpos = m_btTweenPosion[i];

            var cachedFrom = m_btFrom[i];
            // The chosen button slides to x = -330 after a 0.1 s delay, taking (i + 1) * 0.06 s;
            // Hammer at index 3 takes 0.24 s and Exchange at index 0 takes 0.06 s. The text board
            // only slides in once the button arrives.
            if (btpos.transform == m_currentUseItemBtn.transform)
            {
                btpos.onFinished.Clear();
                btpos.enabled = true;
                btpos.from = cachedFrom;
                btpos.to = new Vector3(-330, cachedFrom.y, cachedFrom.z);
                btpos.delay = 0.1f;
                btpos.duration = (i + 1) * 0.06f;

                EventDelegate.Set(btpos.onFinished, () =>
                {
                    btpos.delay = 0;
                    foreach (TweenPosition other in m_btTweenPosion)
                    {
                        if (other.transform != btpos.transform)
                        {
                            // Gives the other buttons a 0.1 s delay on their next play, which is
                            // the reverse in HideUseItemState, while the chosen one goes back with
                            // no delay.
                            other.delay = 0.1f;
                        }
                    }

                    m_textBoard.transform.gameObject.SetActive(true);
                    m_textBoard.onFinished.Clear();
                    m_textBoard.PlayForward();
                    btpos.onFinished.Clear();
                });
            }
            else
            {
                // Other buttons drop 150 units below their start in 0.1 s with no delay.
                btpos.onFinished.Clear();
                btpos.from = cachedFrom;
                // Add animation
                btpos.to = new Vector3(cachedFrom.x, cachedFrom.y - 150, cachedFrom.z);
                btpos.duration = 0.1f;
                btpos.delay = 0;
                btpos.enabled = true;
            }
            btpos.PlayForward();
        }

        // ItemText Board
        UIToolkits.AddChildComponentMouseClick(m_itemConfirmBtn.gameObject, OnUseItemConfirm);
        UIWindowManager.Singleton.GetUIWindow<UIGameBackground>().ShowDark();
        UIWindowManager.Singleton.GetUIWindow<UIGameHead>().ShowItemMask();

        HudManager.Instance.HideAllItem(false);
        IsItemShown = true;
    }

    /// <summary>
    /// Opens the use state for item, which must be one of m_showitems because its index picks the
    /// button. m_exchangeFirstPos is reset so an Exchange starts at its first cell. On any result
    /// but Success, both button references are cleared and nothing animates. On Success, the button
    /// is disabled and marked as last pressed so HideUseItemState can close it later.
    /// </summary>
    public void ChooseUseItem(PurchasedItem item)
    {

        int index = Array.IndexOf(m_showitems, item);
        m_currentUseItemBtn = m_itemSprites[index];

        m_exchangeFirstPos = Position.UnAvailablePos;

        var useItemResult = CheckUseItemState(item);
        if (useItemResult != UseItemResult.Success)
        {
            m_currentUseItemBtn = null;
            m_lastPressBtn = null;
            return;
        }
        else
        {
            GlobalVars.UsingItem = item;
            m_lastPressBtn = m_currentUseItemBtn;
            m_currentUseItemBtn.EnableBtn = false;
            ChangeToUseItemState();
        }
    }

    /// <summary>
    /// item must be in m_showitems; otherwise IndexOf gives -1 and the list lookup throws.
    /// </summary>
    public Transform GetItemTransByItem(PurchasedItem item)
    {
        int index = Array.IndexOf(m_showitems, item);
        return m_itemSprites[index].transform;
    }

    /// <summary>
    /// Picks one item to recommend from the stage's collect goals. It chooses Exchange when gifts
    /// or roulette specials must be collected, otherwise Rainbow for jewel goals, otherwise Hammer,
    /// and each only if unlocked. Resort is never suggested.
    /// </summary>
    public void ShowTip()
    {
        var stageData = GameLogic.Singleton.PlayingStageData;
        bool HaveGift = false;
        bool HaveRoulette = false;
        bool HaveJewels = false;
        for (int i = 0; i < stageData.CollectSpecial.Length; ++i)
        {
            // A roulette goal is a CollectColors value within the Special_H0 to Special_Y5 range
            // of TBlockColor.
            if (stageData.CollectColors[i].ToInt() >= TBlockColor.Special_H0.ToInt()
                && stageData.CollectColors[i].ToInt() <= TBlockColor.Special_Y5.ToInt())
            {
                HaveRoulette = true;
                break;
            }
        }
        for (int i = 0; i < stageData.CollectColors.Length; ++i)
        {
            if (stageData.CollectColors[i].ToInt() >= TBlockColor.Jewel_R.ToInt()
                && stageData.CollectColors[i].ToInt() <= TBlockColor.Jewel_B.ToInt())
            {
                HaveJewels = true;
            }
            if (stageData.CollectColors[i] == TBlockColor.Gift1 || stageData.CollectColors[i] == TBlockColor.Gift2)
            {
                HaveGift = true;
            }
        }

        PurchasedItem tipItem = PurchasedItem.None;
        if (HaveGift || HaveRoulette)
        {
            if (IsItemUnlocked(PurchasedItem.ItemInGame_Exchange))
            {
                tipItem = PurchasedItem.ItemInGame_Exchange;
            }
        }
        if (tipItem == PurchasedItem.None)
        {
            if (HaveJewels && IsItemUnlocked(PurchasedItem.ItemInGame_Rainbow))
            {
                tipItem = PurchasedItem.ItemInGame_Rainbow;
            }
            else if (IsItemUnlocked(PurchasedItem.ItemInGame_Hammer))
            {
                tipItem = PurchasedItem.ItemInGame_Hammer;
            }
        }

        // Tip ids are indexes into m_showitems: Exchange 0, Rainbow 1, Hammer 3.
        switch (tipItem)
        {
            case PurchasedItem.ItemInGame_Hammer:
                ShowTip(3);
                break;
            case PurchasedItem.ItemInGame_Rainbow:
                ShowTip(1);
                break;
            case PurchasedItem.ItemInGame_Exchange:
                ShowTip(0);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Unlocked once the finished stage count reaches the item's UnLockStage; for example, 10
    /// finished with UnLockStage 10 counts as unlocked. Unlike UpdateItemButtons, this ignores
    /// developer and challenge modes.
    /// </summary>
    private bool IsItemUnlocked(PurchasedItem item)
    {
        return LocalUser.Current.FinishedStageCount >= CapsConfig.GameItems[item.ToInt()].UnLockStage;
    }

    /// <summary>
    /// Buttons in ItemFrame4 (pet or free-box items, per UpdateItemButtons) get no tip. Otherwise
    /// the board moves to the x of TipTag id, shows the item's name and turns on the button's
    /// particle frame. The board hides after 3 s, but the frame stays on until Reset.
    /// </summary>
    private void ShowTip(int id)
    {
        m_showingTip = id;
        if (m_itemSprites[id].Frame == ItemSprite.ItemFrameEnum.ItemFrame4) return;
        var trans = GetChildComponent<Transform>("TipTag" + id);
        m_tipBoard.gameObject.SetActive(true);
        var pos = m_tipBoard.position;
        pos.x = trans.position.x;
        m_tipBoard.position = pos;
        m_tipTxt.text = string.Format(Localization.Get("UIGameBottomItemTip"), Localization.Get("ItemName" + m_showitems[id].ToInt()));
        m_itemSprites[id].transform.FindComponent<Transform>("ParticleFrame").gameObject.SetActive(true);
        Timer.AddDelayFunc(3, () =>
        {
            HideTip(id);
        });
    }
    /// <summary>
    /// id is not read; the single tip board is hidden.
    /// </summary>
    public void HideTip(int id)
    {
        m_tipBoard.gameObject.SetActive(false);
    }
    /// <summary>
    /// Consumes an item that needs no board target, as reached through the confirm button. During
    /// FTUE nothing is consumed or submitted, and the resort effect is deferred by 0.01 s. Clearing
    /// UsingItem at the end keeps the following HideUseItemState from cancelling an exchange.
    /// </summary>
    public void UseNotTargetItem()
    {
        if (GameUserItemManager.Instance.GetItemCountByItemType(GlobalVars.UsingItem, GameUserItemManager.UserItemType.FreeBox) > 0)
        {
            IsFreeItemUsed = true;
        }
        if (!GameLogic.Singleton.IsFtueState())
        {
            GameUserItemManager.Instance.UseItem(GlobalVars.UsingItem);
            Match3Application.Singleton.SubmitUseItemData(GlobalVars.UsingItem.ToString());
        }
        if (GlobalVars.UsingItem == PurchasedItem.ItemInGame_Resort)
        {
            if (!GameLogic.Singleton.IsFtueState())
            {
                GameLogic.Singleton.PlayAutoResortEffect();
            }
            else
            {
                Timer.AddDelayFunc(0.01f, GameLogic.Singleton.PlayAutoResortEffect);
            }
        }
        GlobalVars.UsingItem = PurchasedItem.None;
    }

    /// <summary>
    /// The item is consumed before UpdateItemButtons so the shown count is current, and the state
    /// is hidden only after UsingItem has been cleared.
    /// </summary>
    private void OnUseItemConfirm()
    {
        UseNotTargetItem();

        UpdateItemButtons();

        m_itemConfirmBtn.onClick.Clear();

        HideUseItemState();
    }

    /// <summary>
    /// Syncs every button with its item's lock state, count and frame. A button is hidden and
    /// Locked until the finished stage count reaches its UnLockStage, but developer mode and
    /// challenge mode unlock all of them. Frames follow the item's type: Purchased gets ItemFrame2,
    /// Time gets ItemFrame3, and PetItem and FreeBox get ItemFrame4.
    /// </summary>
    public void UpdateItemButtons()
    {
        m_itemCount = 0;

        for (int i = 0; i < m_showitems.Length; i++)
        {
            m_itemSprites[i].Item = m_showitems[i];

            // Get unlock stage by item
            var isLocked = LocalUser.Current.FinishedStageCount < CapsConfig.GameItems[m_showitems[i].ToInt()].UnLockStage;
            if (GlobalVars.DeveloperMode)
            {
                isLocked = false;
            }

            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
            {
                isLocked = false;
            }

            var ui = GameUserItemManager.Instance.GetItem(m_showitems[i]);
            if (isLocked)
            {
                m_itemSprites[i].State = ItemSprite.ItemSpriteStateEnum.Locked;
                m_itemSprites[i].gameObject.SetActive(false);
            }
            else
            {
                m_itemSprites[i].gameObject.SetActive(true);
                m_itemCount++;

                // The count shown is for the item's current type only.
                int cnt = GameUserItemManager.Instance.GetItemCountByItemType(ui.Item, ui.Type);
                m_itemSprites[i].SetItemNum(cnt);

                if (ui.Type == GameUserItemManager.UserItemType.Purchased)
                {
                    m_itemSprites[i].Frame = ItemSprite.ItemFrameEnum.ItemFrame2;
                }
                else if (ui.Type == GameUserItemManager.UserItemType.PetItem)
                {
                    m_itemSprites[i].Frame = ItemSprite.ItemFrameEnum.ItemFrame4;
                }
                else if (ui.Type == GameUserItemManager.UserItemType.Time)
                {
                    m_itemSprites[i].Frame = ItemSprite.ItemFrameEnum.ItemFrame3;
                }
                else if (ui.Type == GameUserItemManager.UserItemType.FreeBox)
                {
                    m_itemSprites[i].Frame = ItemSprite.ItemFrameEnum.ItemFrame4;
                }
            }
        }
        // Any tip board shown by ShowTip is hidden on every refresh.
        m_tipBoard.gameObject.SetActive(false);
    }

    /// <summary>
    /// Applies the open item at the tapped cell; with no count of that item, it only closes the use
    /// state. Hammer keeps the state open when HammerEat refuses the cell.
    /// </summary>
    public void SelectTarget(Position pos)
    {

        var userItem = GameUserItemManager.Instance.GetItem(GlobalVars.UsingItem);
        if (userItem.Count > 0)
        {
            GameLogic.Singleton.ClearHelpPoint();
            if (GlobalVars.UsingItem == PurchasedItem.ItemInGame_Hammer)
            {
                if (!GameLogic.Singleton.HammerEat(pos)) return;
            }
            else if (GlobalVars.UsingItem == PurchasedItem.ItemInGame_Rainbow)
            {
                CapBlock block = GameLogic.Singleton.GetBlock(pos);

                if (block != null)
                {
                    GameLogic.Singleton.UseRainbow(block.color, pos);
                }
                else
                {
                    // With no block on this cell, the use state stays open for another tap.
                    return;
                }
            }
            else if (GlobalVars.UsingItem == PurchasedItem.ItemInGame_Exchange)
            {

                // Exchange takes two taps. The first cell is stored and highlighted and the text
                // switches to the Step2 key; tapping the same cell again cancels the use, and a
                // different cell completes the swap before the item is consumed.
                if (!m_exchangeFirstPos.IsAvailable())
                {
                    m_exchangeFirstPos = pos;
                    GameLogic.Singleton.SelectFirstExchangeBlock(pos);
                    m_ItemText.text = Localization.Get("Use_" + GlobalVars.UsingItem.ToString() + "Step2");
                    return;
                }
                else if (pos.Equals(m_exchangeFirstPos))
                {
                    GameLogic.Singleton.CancelExchangeBlock();
                    HideUseItemState();
                    return;
                }
                else
                {
                    GameLogic.Singleton.SelectSecondExchangeBlock(pos);
                }
            }

            // Checked before consuming, so using the last free-box item still sets the flag.
            if (GameUserItemManager.Instance.GetItemCountByItemType(GlobalVars.UsingItem, GameUserItemManager.UserItemType.FreeBox) > 0)
            {
                IsFreeItemUsed = true;
            }

            // Outside FTUE the item is consumed, reported and added to the stage statistics; pet
            // items also refresh the challenge head.
            if (!GameLogic.Singleton.IsFtueState())
            {
                GameUserItemManager.Instance.UseItem(GlobalVars.UsingItem);
                Match3Application.Singleton.SubmitUseItemData(GlobalVars.UsingItem.ToString());
                LocalUser.Current.GameStatistics.GetStageStatistics().UserItem(GlobalVars.UsingItem);
                if (userItem.Type == GameUserItemManager.UserItemType.PetItem)
                {
                    var pet = PetManager.Singleton.GetPetByItem(GlobalVars.UsingItem);
                    UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().RefreshUsers();
                }
            }
            UpdateItemButtons();
            // Cleared before HideUseItemState so the completed exchange is not cancelled.
            GlobalVars.UsingItem = PurchasedItem.None;
        }
        HideUseItemState();
    }
}
