/*
 * Pop-up for a player who has run out of hearts. It counts down to the next heart, offers the held
 * one-heart and multi-heart items, and links to the store, friend requests and a video-ad window.
 * OnCreate caches widgets and wires the buttons. OnShow hides unused boards and decides once
 * whether the video button appears, while OnUpdate refreshes the countdown and both item buttons
 * every frame. Using an item reopens stage info: in the game state directly, or on the map for the
 * stage stored in the static ClickedStageNumber.
 */
using UnityEngine;
using System.Collections.Generic;

public class UINoMoreHearts : UIWindow {
    /// <summary>
    /// Public static stage to reopen after a heart item is used; -1 means none, and OnCreate resets
    /// it to -1.
    /// </summary>
    public static int ClickedStageNumber = -1;
    private UILabel m_CountDown;

    private UILabel m_AskFriendLabel;

    private UIButton m_askfriendBtn;

    private UIButton m_buygoldBtn;

    private UIButton m_watchVideoBtn;

    private Transform m_adBoard;

    private UIButton m_facebookBtn;

    private UIButton m_1HeartBtn;
    private UIButton m_5HeartBtn;

	private ParticleSystem m_getHeartParticle;

    public UINoMoreHearts()
    {

    }

    override public void OnCreate()
    {
        base.OnCreate();
        ClickedStageNumber = -1;
        m_CountDown = GetChildComponent<UILabel>("CountLabel");
        m_AskFriendLabel = GetChildComponent<UILabel>("AskFriendLabel");

        m_facebookBtn = GetChildComponent<UIButton>("FacebookBtn");
        m_watchVideoBtn = GetChildComponent<UIButton>("WatchVideoBtn");
        m_watchVideoBtn.gameObject.SetActive(false);
        m_1HeartBtn = GetChildComponent<UIButton>("Heart1Btn");
        m_5HeartBtn = GetChildComponent<UIButton>("Heart5Btn");
		m_getHeartParticle = GetChildComponent<ParticleSystem>("HeartFullEffect");
		AddChildComponentMouseClick("Heart1Btn", () =>
        {
            // When UseItem returns false, the get-item sub-window opens with GlobalVars.UsingItem
            // set to this item.
            if(GameUserItemManager.Instance.UseItem(PurchasedItem.Item_AddOneHeart))
            {
                AudioController.Play("Purchase");
                HeartManager.AddHeart(1);
                // The message box callback pops the stage info again in the game state; on the map
                // it does so only when a clicked stage is stored, moving to that stage first.
                UIMessageBox.Show(Localization.Get("MessageContinuePlay"), false, () =>
                {
                    if (BaseApplication.BaseSingleton.mCurGameState is GameState)
                    {
                        GameState.Instance.PopUpStageInfo();
                    }
                    else if(ClickedStageNumber > -1)
                    {
                        MapController.Instance.MoveToStage(ClickedStageNumber, LoginState.Instance.PopUpStageInfo);
                    }
                }, "UIMessageTitle");
            }
            else
            {
                GlobalVars.UsingItem = PurchasedItem.Item_AddOneHeart;
                BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIGetItem>());
            }
        });
        AddChildComponentMouseClick("Heart5Btn", () =>
        {
            if (GameUserItemManager.Instance.UseItem(PurchasedItem.Item_Hearts))
            {
                AudioController.Play("Purchase");
				m_getHeartParticle.gameObject.SetActive(true);
				m_getHeartParticle.Play(true);
                // This item adds six hearts and plays the heart particle effect, which OnShow
                // hides again.
                HeartManager.AddHeart(6);
                UIMessageBox.Show(Localization.Get("PurchaseHeartSucceed"), false, () =>
                {
                    if (BaseApplication.BaseSingleton.mCurGameState is GameState)
                    {
                        GameState.Instance.PopUpStageInfo();
                    }
                    else if(ClickedStageNumber > -1)
                    {
                        MapController.Instance.MoveToStage(ClickedStageNumber, LoginState.Instance.PopUpStageInfo);
                    }
                }, "UIMessageTitle");
            }
            else
            {
                GlobalVars.UsingItem = PurchasedItem.Item_Hearts;
                BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIGetItem>());
            }
        });

        m_adBoard = GetChildComponent<Transform>("AdBoard");
        m_adBoard.gameObject.SetActive(false);

        AddChildComponentMouseClick("CloseBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            // Closing inside a level returns to the map; on the map, a player with no hearts but a
            // challenge item gets the challenge notice queued.
            if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Game)
            {
                GameState.Instance.BackToMap();
            }
            else
            {
                if (HeartManager.HeartCount == 0 && GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Challenge) > 0)
                {
                    GlobalVars.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIChallengeNotice>());
                }
            }
        });

        AddChildComponentMouseClick("GotoStoreBtn", () =>
        {
            // Opens the coin tab through whichever state is current; any state other than Login
            // goes through GameState.
            if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Login)
            {
                LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
            }
            else
            {
                GameState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true );
            }
        });

        AddChildComponentMouseClick("FacebookBtn", () =>
        {
        });

        AddChildComponentMouseClick("WatchVideoBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.CreateWindow<UIWatchVideo>());
        });

        m_askfriendBtn = GetChildComponent<UIButton>("AskfriendsBtn");
        m_buygoldBtn = GetChildComponent<UIButton>("Buy5HeartBtn");

        AddChildComponentMouseClick("GetMoreHeartBtn", () =>
        {
            UIWindowManager.Singleton.GetUIWindow<UIFriendsRequest>().ShowFriendRequestUI(0);
        });
    }

    /// <summary>
    /// Updates the count, label and state of both heart-item buttons. With the item held, the
    /// button is enabled at full alpha while hearts are below maximum, and disabled at half alpha
    /// when hearts are full. With none held, only the label text changes, so the enabled state and
    /// alpha keep whatever an earlier pass set.
    /// </summary>
    private void RefreshHeartDisplay()
    {
        ItemSprite heartIcon = GetChildComponent<ItemSprite>("Heart1Icon");
        int heartCount = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart);
        heartIcon.SetItemNum(heartCount);
        if (heartCount > 0)
        {
            UIToolkits.FindComponent<UILabel>(m_1HeartBtn.transform, "Txt").text = "使用";
            if (HeartManager.HeartCount < HeartManager.MaxHeartCount)
            {
                SetButtonAlpha(m_1HeartBtn.transform, 1);
                m_1HeartBtn.enabled = true;
            }
            else
            {
                m_1HeartBtn.enabled = false;
                SetButtonAlpha(m_1HeartBtn.transform, 0.5f);
            }
        }
        else
        {
            UIToolkits.FindComponent<UILabel>(m_1HeartBtn.transform, "Txt").text = "购买";
        }
        
        heartIcon = GetChildComponent<ItemSprite>("Heart5Icon");
        heartCount = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts);
        heartIcon.SetItemNum(heartCount);
        if (heartCount > 0)
        {
            UIToolkits.FindComponent<UILabel>(m_5HeartBtn.transform, "Txt").text = "使用";
            if (HeartManager.HeartCount < HeartManager.MaxHeartCount)
            {
                SetButtonAlpha(m_5HeartBtn.transform, 1);
                m_5HeartBtn.enabled = true;
            }
            else
            {
                m_5HeartBtn.enabled = false;
                SetButtonAlpha(m_5HeartBtn.transform, 0.5f);
            }

        }
        else
        {
            UIToolkits.FindComponent<UILabel>(m_5HeartBtn.transform, "Txt").text = "购买";
        }
    }

    /// <summary>
    /// Sets alpha on every UIWidget found under the button, so the label and sprites dim together.
    /// </summary>
    private void SetButtonAlpha(Transform trans, float alpha)
    {
        List<UIWidget> widgets = new List<UIWidget>();
        UIToolkits.FindComponents<UIWidget>(trans, widgets);
        foreach (UIWidget widget in widgets)
        {
            widget.alpha = alpha;
        }
    }

    override public void OnUpdate()
    {
        base.OnUpdate();
        if (HeartManager.HeartCount < HeartManager.MaxHeartCount)
        {
            // Refill interval in seconds, shortened by 60 per level of the rabbit pet when the
            // player has it. Example: 1800 with a level-2 rabbit gives 1680; 100 seconds after the
            // last heart time, 1580 seconds remain, shown as 00:26:20.
            int maxTime = CapsConfig.Instance.GetHeartInterval;
            PetObj petObj = PetManager.Singleton.GetPetObj(PetEnum.Pet_Rabbit);
            if (petObj != null)
            {
                maxTime -= petObj.level * 60;
            }
            System.TimeSpan subTime = GlobalVars.TimeUtcNow - HeartManager.GetHeartTime;
            int secondsLeft = maxTime - (int)subTime.TotalSeconds;
            int minute = secondsLeft / 60;
            int second = secondsLeft % 60;

            m_CountDown.text = "00:" + minute.ToString("D2") + ":" + second.ToString("D2");
            RefreshHeartDisplay();
        }
        else
        {
            RefreshHeartDisplay();
        }
    }

    /// <summary>
    /// Decides whether the video-ad button shows. It never shows when hearts are full or
    /// multi-heart items are held. Otherwise it shows only when video ads can play,
    /// PaymentManager.PurchaseInTotal is zero, and the stored WatchVideoTime is missing,
    /// unparsable, or more than eight hours away.
    /// </summary>
    private void RefreshADBtn()
    {
        bool showADBtn = false;
        if(HeartManager.HeartCount == HeartManager.MaxHeartCount ||
            GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts) > 0)
        {
            showADBtn = false;
        }
        else if (GlobalVars.CanPlayVideoAd && PaymentManager.PurchaseInTotal == 0)
        {
            System.DateTime leastResourceTime;
            string resourceTimeString = DB.GetString("WatchVideoTime");
            if (resourceTimeString == string.Empty)
            {
                // A missing or unparsable stored time is replaced by a time eight hours back, and
                // the button shows at once.
                leastResourceTime = System.DateTime.Now.AddHours(-8);
                showADBtn = true;
                DB.SetString("WatchVideoTime", System.Convert.ToString(leastResourceTime));
            }
            else
            {
                try
                {
                    leastResourceTime = System.Convert.ToDateTime(resourceTimeString);
                    // Duration makes the gap absolute, so a stored time more than eight hours in
                    // the future also passes.
                    System.TimeSpan timeSpan = System.DateTime.Now.Subtract(leastResourceTime).Duration();

                    if (timeSpan.TotalHours > 8)
                    {
                        showADBtn = true;
                    }
                }
                catch
                {
                    leastResourceTime = System.DateTime.Now.AddHours(-8);
                    showADBtn = true;
                    DB.SetString("WatchVideoTime", System.Convert.ToString(leastResourceTime));
                }
            }
        }
        if (showADBtn)
        {
            m_watchVideoBtn.gameObject.SetActive(true);
            m_adBoard.gameObject.SetActive(false);
        }
        else
        {
            m_watchVideoBtn.gameObject.SetActive(false);
            // When the video button is hidden, the ad board shows only if the maximum heart count
            // is five.
            if (HeartManager.MaxHeartCount == 5)
            {
                m_adBoard.gameObject.SetActive(true);
            }
            else
            {
                m_adBoard.gameObject.SetActive(false);
            }
        }
    }

    override public void OnHide()
    {
        base.OnHide();
    }

    /// <summary>
    /// Hides the particle, the ask-friend and gold buttons, and the Facebook button on each show;
    /// the video-button check runs here only, not every frame.
    /// </summary>
    override public void OnShow()
    {
        base.OnShow();
		m_getHeartParticle.gameObject.SetActive(false);

        m_askfriendBtn.gameObject.SetActive(false);
        m_buygoldBtn.gameObject.SetActive(false);
        m_AskFriendLabel.gameObject.SetActive(false);
        RefreshADBtn();
        RefreshHeartDisplay();

        m_facebookBtn.gameObject.SetActive(false);
        m_askfriendBtn.gameObject.SetActive(false);
    }
}
