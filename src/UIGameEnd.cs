/*
 * Runs the popup shown when a level is lost but can still be continued, offering ways to keep
 * playing or to give up. On show it gets the fail reason, gold cost and item count from GameEnd
 * and stores the cost and count in fields. RefreshBoard then uses those fields to choose which
 * board and button are visible. Both continue buttons on the normal board go to
 * GameEnd.TryToUserItem. The buy button purchases a gift bag, then adds steps and resumes play.
 * The give-up button either plays the time-bomb explosion first or gives up at once.
 */
using DataTable;

using UnityEngine;
using BejeweledLocalization;

public class UIGameEnd : UIWindow
{
    private NumberDrawer m_GoldNum;
    private UIButton m_playWithItem;
    private UIButton m_playWithGold;
    private UIButton m_playWithMoney;
    private Transform m_buy1Board;
    private Transform m_NormalBoard;
    private ItemSprite m_itemImg;
    private int m_itemCount;
    private int m_needGold;

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Center;
    }

    public override UIWindow.WindowCamera GetDefaultCamera()
    {
        return WindowCamera.UICamera;
    }

    public override void OnCreate()
    {
        base.OnCreate();
        
        m_NormalBoard = GetChildComponent<Transform>("NormalBoard");
        m_buy1Board = GetChildComponent<Transform>("Buy1Board");
        m_itemImg = GetChildComponent<ItemSprite>("ItemImg");
        
        // Both the pay and the item button share one handler, so the choice between spending gold
        // or an item is made inside GameEnd, not by which button is pressed.
        UIToolkits.AddChildComponentMouseClick(m_NormalBoard, "PlayOnWithPayBtn", GameEnd.TryToUserItem);
        UIToolkits.AddChildComponentMouseClick(m_NormalBoard, "PlayOnWithItem", GameEnd.TryToUserItem);
        AddChildComponentMouseClick("PlayOnWithBuy1", OnPlayWithBuy1);
        
        m_GoldNum = UIToolkits.FindComponent<NumberDrawer>(m_NormalBoard, "GoldNum");
        
        UIToolkits.AddChildComponentMouseClick(mUIObject.transform, "GiveUpBtn", OnEndGameClicked);
        m_playWithItem = GetChildComponent<UIButton>("PlayOnWithItem");
        m_playWithGold = GetChildComponent<UIButton>("PlayOnWithPayBtn");
        m_playWithMoney = GetChildComponent<UIButton>("PlayOnWithBuy1");
    }

    public override void OnShow()
    {
        base.OnShow();
        
        string reason = string.Empty;
        // This sets m_needGold and m_itemCount, which RefreshBoard reads, so it must run before
        // RefreshBoard.
        GameEnd.GetGameEndItem(out reason, out m_needGold, out m_itemCount);
        GetChildComponent<UILabel>("Alert").text = reason;
        m_itemImg.SetItemNum(m_itemCount);
        
        RefreshBoard();
    }

    public override void OnHide()
    {
        base.OnHide();
    }
    
    public void RefreshBoard()
    {
        // Only one continue path is shown: either the gift-bag board with its buy button, or the
        // item button on the normal board. The gold button is hidden in both branches.
        if (GameEnd.ShouldBuyGift())
        {
            m_buy1Board.gameObject.SetActive(true);
            m_playWithGold.gameObject.SetActive(false);
            m_playWithItem.gameObject.SetActive(false);
            m_playWithMoney.gameObject.SetActive(true);
            GetChildComponent<ShowSimpleUIEffect>("Buy1Board").ShowEffect();
        }
        else
        {
            UILabel numLabel = UIToolkits.FindComponent<UILabel>(m_playWithItem.transform, "GoldNum");
            UILabel continueLabel = UIToolkits.FindComponent<UILabel>(m_playWithItem.transform, "GoldTxt");
            // With no items left, the item button acts as a pay-to-continue button and shows the
            // gold cost. With one or more items, it shows the use-item label and hides the cost.
            if (m_itemCount == 0)
            {
                continueLabel.text = "继续游戏";
                numLabel.text = m_needGold.ToString();
                numLabel.gameObject.SetActive(true);
            }
            else
            {
                numLabel.gameObject.SetActive(false);
                UIToolkits.FindComponent<UILabel>(m_playWithItem.transform, "GoldTxt").text = "使用道具";
            }

            m_buy1Board.gameObject.SetActive(false);
            m_playWithGold.gameObject.SetActive(false);
            m_playWithItem.gameObject.SetActive(true);
            m_playWithMoney.gameObject.SetActive(false);
        }
    }

    void OnEndGameClicked()
    {
        // If the gift-bag board is showing, its hide effect plays first. The give-up logic runs in
        // that effect's completion callback, so giving up waits for the board to close.
        if (m_buy1Board.gameObject.activeSelf)
        {
            GetChildComponent<ShowSimpleUIEffect>("Buy1Board").HideEffect(() =>
            {
                // A time-bomb loss closes the popup and delays GiveUp by the value the bomb
                // animation call returns, so the explosion plays before the end flow starts.
                if (GameLogic.Singleton.GetFailReason() == TGameFailReason.TimeBombIsBombed ||
                    GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimitAndTimeBombIsBombed)
                {
                    BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);

                    Timer.AddDelayFunc(GameLogic.Singleton.PlayTimeBombBombedAnimation(), GameEnd.GiveUp);
                }
                else
                {
                    GameEnd.GiveUp();
                }
            });            
        }
        else
        {
            if (GameLogic.Singleton.GetFailReason() == TGameFailReason.TimeBombIsBombed ||
                GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimitAndTimeBombIsBombed)
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);

                Timer.AddDelayFunc(GameLogic.Singleton.PlayTimeBombBombedAnimation(), GameEnd.GiveUp);
            }
            else
            {
                GameEnd.GiveUp();
            }
        }
    }
    
    void OnPlayWithBuy1()
    {
        Initor.CheckPayingMethod();
        // Closing the popup, adding steps and resuming all happen inside the purchase callback
        // after a short timer delay, not directly on the click.
        UIWindowManager.Singleton.GetUIWindow<UIStore>().BuyGiftBag(11, () =>
        {
            Timer.AddDelayFunc(0.01f, () =>
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            
                GameEnd.Add5StepAndResumeGame();
            
                UIGameBottom bottomWindow = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
                // The bottom bar's item buttons are refreshed only when that window is visible.
                if (bottomWindow.Visible)
                {
                    bottomWindow.UpdateItemButtons();
                }
            });
        });
    }
    
}
