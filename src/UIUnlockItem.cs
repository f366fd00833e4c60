/*
 * Popup announcing an unlocked item: SetRewards must be called before showing, as OnShow reads the
 * first reward's count, message key and sprite, and only that first entry is ever used. Both
 * buttons close the popup and call OnStageClicked(0). Closing the window grants that reward item
 * with time limit 0 and clears the rewards, so a second close grants nothing.
 */
using System;
using UnityEngine;

public class UIUnlockItem : UIWindow
{
    private UILabel m_msgLabel;
    private UILabel m_itemcount;
    private UISprite m_unlockItemImg;
    private GameRewards m_rewards;
    public UIUnlockItem()
    {

    }

    public override void OnCreate()
    {
        base.OnCreate();
        this.m_msgLabel = GetChildComponent<UILabel>("MessageLabel");
        this.m_itemcount = this.GetChildComponent<UILabel>("UnlockitemCount");
        this.m_unlockItemImg = this.GetChildComponent<UISprite>("UnlockitemImg");
        this.AddChildComponentMouseClick("OKBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            MapController.Instance.OnStageClicked(0);
        });
        this.AddChildComponentMouseClick("CancelBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            MapController.Instance.OnStageClicked(0);
        });
    }

    public void SetRewards(GameRewards rewards)
    {
        this.m_rewards = rewards;
    }
    public override void OnShow()
    {
        base.OnShow();
        this.m_itemcount.text = "x "+ m_rewards.Items[0].Value.ToString();
        this.m_msgLabel.text = Localization.Get("UnlockItem" +(int)m_rewards.Items[0].ItemId);
        // The sprite name is the PurchasedItem enum name of the reward's ItemId.
        this.m_unlockItemImg.spriteName = Enum.GetName(typeof(PurchasedItem),m_rewards.Items[0].ItemId);
        AudioController.Play("UnLock");
    }

    public override void OnHide()
    {
        base.OnHide();
    }

	public override void OnCloseWindow ()
	{
		base.OnCloseWindow ();
        if (m_rewards!=null)
        {
            GameUserItemManager.Instance.AddItem(m_rewards.Items[0].ItemId, m_rewards.Items[0].Value, 0);
        }
        m_rewards = null;

    }
}
