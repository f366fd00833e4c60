/*
 * Handles a failed stage: failure feedback and the follow-up popups, plus the offer of five more
 * moves or bomb countdown steps to continue. GiveUp plays the failure effects and, after a delay,
 * opens the challenge UI, a gift bag or the retry UI. GetGameEndItem reads the fail reason and
 * stores the item to offer in the static m_needToBuyItem. ShouldBuyGift, Add5StepAndResumeGame and
 * TryToUserItem all read that field, so GetGameEndItem must run before them. TryToUserItem spends
 * an owned item first, then coins, and otherwise opens the coin store.
 */
using UnityEngine;
using DoozyUI; 
public class GameEnd{

    /// <summary>
    /// Shared between the methods below; GetGameEndItem resets it to None and then sets it from the
    /// fail reason.
    /// </summary>
    public static PurchasedItem m_needToBuyItem = PurchasedItem.None;
    /// <summary>
    /// Counts failures only when a gift bag could pop; nothing in this class resets it, so once it
    /// reaches 3 every later counted failure (after the first-ever one) takes the Failed3 branch.
    /// </summary>
    public static int m_failedCount = 0;

    public static void GiveUp()
    {
        // Failure effects run at once; the popup choice waits for the delayed callback further
        // down.
        GameLogic.Singleton.PlayEndGameAnim(false);
        GameLogic.Singleton.HideUI();
        UIWindowManager.Singleton.GetUIWindow<UIStageTarget>().Mode = UIStageTarget.TargetMode.GameFailed;
        // Music is paused around the failure sound and resumed two seconds later.
        if (GlobalVars.UseSFX)
        {
            AudioController.PauseMusic(1);
            AudioController.Play("GameFailed");
            Timer.AddDelayFunc(2, delegate()
            {
                AudioController.UnpauseMusic(2);
            });
        }
        
        if(GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameHead>().PlayEldaDexAnim(UIGameHead.EldaDexState.Failed, false);
        }

        // The stage target window, in GameFailed mode, is shown and then hidden 0.3 s after it
        // finishes showing.
        UIWindowManager.Singleton.GetUIWindow<UIStageTarget>().ShowWindow(delegate()
        {
            Timer.AddDelayFunc(0.3f, delegate()
            {
                UIWindowManager.Singleton.GetUIWindow<UIStageTarget>().HideWindow(true);
            });
        });

        // The 1.3 s delay lets the target window show and hide before any end popup opens.
        Timer.AddDelayFunc(1.3f, delegate()
        {
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
            {
                GameState.Instance.PopUpChallengeStageUI(true);
            }
            else
            {
                // Example in normal mode with gifts allowed: the first failure ever gives Failed1,
                // a count of 2 gives plain retry, and a count of 3 or more gives Failed3.
                if (UIGift.CheckCanPop())
                {
                    ++m_failedCount;
                    // FirstFailed is a stored flag, so the Failed1 gift is offered once whatever
                    // m_failedCount is.
                    if (DB.GetInt("FirstFailed") == 0)
                    {
                        DB.SetInt("FirstFailed", 1);
                        // The callback is set before the gift pops so retry follows when the gift
                        // closes; if PopFailedGiftBag returns false, retry opens directly, so
                        // every branch ends at the retry UI.
                        UIGift.m_callback = delegate()
                        {
                            GameState.Instance.PopUpRetryUI(true);
                        };
                        UIGift.analyticsPosition = "Failed1";
                        if (!UIGift.PopFailedGiftBag())
                        {
                            GameState.Instance.PopUpRetryUI(true);
                        }
                    }
                    else if (m_failedCount >= 3)
                    {
                        UIGift.m_callback = delegate()
                        {
                            GameState.Instance.PopUpRetryUI(true);
                        };
                        UIGift.analyticsPosition = "Failed3";
                        if (!UIGift.PopFailedGiftBag())
                        {
                            GameState.Instance.PopUpRetryUI(true);
                        }
                        
                    }
                    else
                    {
                        GameState.Instance.PopUpRetryUI(true);
                    }
                }
                else
                {
                    GameState.Instance.PopUpRetryUI(true);
                }
            }
        });
        
    }

    public static bool ShouldBuyGift()
    {
        // True only when every check passes: gifts can pop, the stage failed on its step limit,
        // gift bag slot 3 is unbought, no plus-step items are owned, coins are below the price,
        // and the mode is not Challenge.
        if (!UIGift.CheckCanPop())
            return false;

        // The price comes from m_needToBuyItem, so it reflects GetGameEndItem's choice only if
        // that ran first.
        int needGold = CapsConfig.GetItemPrice(GameEnd.m_needToBuyItem);
        TGameFailReason failReason = GameLogic.Singleton.GetFailReason();

        int stepCount = GameUserItemManager.Instance.GetItem(PurchasedItem.ItemAfterGame_PlusStep).Count;
        if (failReason == TGameFailReason.StepLimit
            && LocalUser.Current.HasBuyGiftBags[3] == 0
            && stepCount == 0
            && LocalUser.Current.Coins < needGold
            && GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge)
        {
            return true;
        }
        return false;
    }

     //用以加5步的购买物品，即失败后有哪些选择
    public static void GetGameEndItem(out string msg, out int needGold, out int itemCount)
    {
        // Fail reasons outside the switch leave the item as None and msg empty, and needGold and
        // itemCount are still computed for None.
        m_needToBuyItem = PurchasedItem.None;
        msg = string.Empty;
        switch (GameLogic.Singleton.GetFailReason())
        {
            case TGameFailReason.TimeBombIsBombed:
                msg = "炸弹就要爆了，要加5步倒计时接着玩吗？";
                GameEnd.m_needToBuyItem = PurchasedItem.ItemAfterGame_PlusBombTime;
                //需要加时间
                break;
            case TGameFailReason.StepLimitAndTimeBombIsBombed:
                msg = "加五步,继续做果汁吧!";
                GameEnd.m_needToBuyItem = PurchasedItem.ItemAfterGame_PlusBombTimeAndStep;
                //可能要加步数和加时间
                break;
            case TGameFailReason.StepLimit:
                msg = "加五步,继续做果汁吧!";
                GameEnd.m_needToBuyItem = PurchasedItem.ItemAfterGame_PlusStep;
                //加5步
                break;

        }
        // Price and owned count of the chosen item are returned for the caller to show.
        needGold = CapsConfig.GetItemPrice(GameEnd.m_needToBuyItem);
        itemCount = GameUserItemManager.Instance.GetItemCount(GameEnd.m_needToBuyItem);
    }

    //加5步，继续游戏
    public static void Add5StepAndResumeGame()
    {
        // The combined case adds 5 to both the step limit and the bomb countdown; any other item,
        // such as None, adds nothing but still records the use and resumes.
        switch (GameEnd.m_needToBuyItem)
        {
            case PurchasedItem.ItemAfterGame_PlusBombTimeAndStep:
                GameLogic.Singleton.PlayingStageData.StepLimit += 5;
                GameLogic.Singleton.AddTimeBombCountDownStep(5);
                break;
            case PurchasedItem.ItemAfterGame_PlusStep:
                GameLogic.Singleton.PlayingStageData.StepLimit += 5;
                break;
            case PurchasedItem.ItemAfterGame_PlusBombTime:
                GameLogic.Singleton.AddTimeBombCountDownStep(5);
                break;
        }
        LocalUser.Current.GameStatistics.GetStageStatistics().UserItem(GameEnd.m_needToBuyItem);

        // Clearing the reason stops GetFailReason from reporting the old failure once play
        // resumes.
        GameLogic.Singleton.SetGameFailReason(TGameFailReason.None);        

        // The head widget of the current mode is told about the new step limit.
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().OnChangeStep(GameLogic.Singleton.PlayingStageData.StepLimit);
        }
        else
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameHead>().OnChangeStep(GameLogic.Singleton.PlayingStageData.StepLimit);
        }
        GameLogic.Singleton.SetGameFlow(TGameFlow.EGameState_Playing);
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, true);
    }

    public static void TryToUserItem()
    {
        // && binds tighter than ||, so the popup just closes when play is running with both step
        // limits above zero, or when the flow is neither End nor Playing; buying happens only at
        // End, or in Playing with a step limit of zero or less.
        if (GameLogic.Singleton.GetGameFlow() == TGameFlow.EGameState_Playing &&
            GlobalVars.CurStageData.StepLimit > 0 && GameLogic.Singleton.PlayingStageData.StepLimit > 0
            || GameLogic.Singleton.GetGameFlow() != TGameFlow.EGameState_End
             && GameLogic.Singleton.GetGameFlow() != TGameFlow.EGameState_Playing)
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, true);
        }
        else
        {
            // An owned item is consumed first; coins are spent only when UseItem returns false.
            if (GameUserItemManager.Instance.UseItem(GameEnd.m_needToBuyItem))
            {
                //免费使用5步道具，有就用
                Add5StepAndResumeGame();
                LocalUser.Current.GameStatistics.MaxUse5MoreStepInGame++; 
                
            }
            else
            {
                int needCoins = CapsConfig.GetItemPrice(GameEnd.m_needToBuyItem);
                if (PaymentManager.GetInstance().ConsumeCoins(needCoins))
                {
                    if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
                    {
                        // Coins spent in challenge mode are added to a running total.
                        ChallengeManager.CostCoinsInChallenge += needCoins;
                    }
                    if (GlobalVars.UseSFX)
                    {
                        AudioController.Play("Purchase");
                    }
					if(GameEnviroment.Instance.EnableGA)
					{
						if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
						{
							// For example, stage 12 gives "12Stage".
							string stage = string.Format("{0}Stage", GlobalVars.CurStageNum);
							GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("BuyItemByItem:"+ GameEnd.m_needToBuyItem.ToString(), needCoins);
							GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("BuyItemByStage:"+ stage, needCoins);
							GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(
								GameAnalyticsSDK.GAResourceFlowType.Sink,
								"Coins",
								needCoins,
								"ExtraStep",
								"BuyExtraStepAfterGame");
						}
						else
						{
							GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:BuyItem" + GameEnd.m_needToBuyItem.ToString(), needCoins);
							// Progress is shown one-based: a progress of 0 logs
							// "Challenge:BuyItemInStage1".
							GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:BuyItemInStage" + (ChallengeManager.CurrChallengeProgress + 1), needCoins);
							GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(
								GameAnalyticsSDK.GAResourceFlowType.Sink,
								"Coins",
								needCoins,
								"ExtraStepInChallenge",
								"BuyExtraStepInChallenge");
						}
					}
					
					if(GameEnviroment.Instance.EnableTD)
					{
						TDGAItem.OnPurchase(GameEnd.m_needToBuyItem.ToString(), 1, needCoins);
					}	
					if(GameEnviroment.Instance.EnableUMeng)
					{
						Umeng.GA.Use(GameEnd.m_needToBuyItem.ToString(), 1, needCoins);
					}
					
                    // Steps are added before the statistic is counted, as the comment on the call
                    // requires.
                    Add5StepAndResumeGame();  //必须先加步数再统计
                    LocalUser.Current.GameStatistics.MaxUse5MoreStepInGame++; 
                    
                }
                else
                {
					// Without enough coins no steps are added, and the coin tab of the store
					// opens.
					if(GameEnviroment.Instance.EnableGA)
					{
                    	GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("OpenShop:NotEnoughMoney");
                    }
                    GameState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
                } 
            }
        }
    }
}
