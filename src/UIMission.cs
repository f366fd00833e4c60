/*
 * Shows the current mission from MissionManager in a pop-up, and lets the OK button either claim a
 * finished mission's reward or send the player toward the mission's goal. OnCreate caches the
 * named child widgets and wires both buttons. OnShow re-enables the buttons and calls Refresh,
 * which redraws title, icon, reward slots, progress and OK label from the current mission. A claim
 * runs in a fixed order: GetMissionRewards credits the rewards and sums gold and pet points, the
 * fly effects show those sums, MissionManager moves to the next mission, and Refresh then displays
 * it. The claim handler and GetMissionRewards share the two sum fields.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIMission : UIWindow {

	private UILabel m_missionTitle;
	private UILabel m_missionContent;
	private UILabel m_missionDiscribe;
	private UniIcon m_missionIcon;
	/// <summary>
	/// The two reward slot transforms, Reward0 and Reward1, filled in OnCreate; Refresh and the
	/// claim handler match rewards to them by position.
	/// </summary>
	private List<Transform> m_rewards = new List<Transform>();
	/// <summary>
	/// Reward list of the mission being shown or claimed; the claim handler reads it before the
	/// mission moves on, and Refresh replaces it with the next mission's list.
	/// </summary>
	private GameRewards m_missionRewards;
	private Transform m_reward0;
    private Transform m_reward1;

    /// <summary>
    /// Totals of gold and pet points in the reward being claimed; each claim resets them and
    /// GetMissionRewards adds into them, and the fly effects display these totals.
    /// </summary>
    private int m_goldWhenGetReward;
    private int m_CPWhenGetReward;

	private UIButton m_okBtn;
	private UIButton m_cancelBtn;

	private Transform m_rewardTrans;
	private Transform m_missionFinishTrans;
	private Transform m_missionBoard;
    private Transform m_missionEndBoard;
	private UILabel m_finishContent;

	public UIMission(){

	}

	override public void OnCreate(){
		base.OnCreate();
        m_missionEndBoard = GetChildComponent<Transform>("MissionEnd");
		m_missionTitle = GetChildComponent<UILabel>("MissionTitle");
		m_missionContent = GetChildComponent<UILabel>("MissionContent");
		m_missionDiscribe = GetChildComponent<UILabel>("MissionDiscribe");
		m_missionIcon = GetChildComponent<UniIcon>("MissionIcon");
		m_okBtn = GetChildComponent<UIButton>("OKBtn");
		m_cancelBtn = GetChildComponent<UIButton>("CancelBtn");
		m_rewardTrans = GetChildComponent<Transform>("RewardBoard");
		m_missionFinishTrans = GetChildComponent<Transform>("MissionFinishPic");
		m_missionBoard = GetChildComponent<Transform>("MissionBoard");
		m_finishContent = GetChildComponent<UILabel>("FinishContent");

        // Two slots, Reward0 and Reward1, are looked up, and the claim loop stops at this count.
        for (int i = 0; i < 2; i++)
        {
            m_rewards.Add(GetChildComponent<Transform>("Reward"+i));
        }


		// Cancel just closes the pop-up.
		AddChildComponentMouseClick("CancelBtn",()=>{
			LoginState.Instance.ClosePopUpWindow(true,false);
		});

		AddChildComponentMouseClick("OKBtn",()=>{
			// With no mission left, OK only closes the window; otherwise it claims once progress
			// has reached the target, and if not it jumps toward the goal.
			if (!MissionManager.Instance.MissionAvailable())
			{
				LoginState.Instance.ClosePopUpWindow(true,false);
			}
			else
			{
                
				if (MissionManager.Instance.GetCurMissionProgress() >= MissionManager.Instance.GetCurMissionTargetProgress())
				{
                    // With no network the claim is refused before anything is credited: a notice
                    // shows for 1.5 seconds and the buttons stay enabled.
                    if (Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        InGameNoticeManager.Instance.AddNotice(Localization.Get("NoticeNeedInternet"),1.5f);
                        return;
                    }
                        
					// Both buttons stay disabled until an item fly animation finishes or the delayed
					// re-enable below runs, so a second tap cannot claim the same reward twice.
					m_okBtn.isEnabled = false;
					m_cancelBtn.isEnabled = false;

                    // The sums start at zero so GetMissionRewards adds only this claim's rewards
                    // into them.
                    m_goldWhenGetReward = 0;
                    m_CPWhenGetReward = 0;

					// Read before StartNewMission below, because after that call the current
					// mission and its reward belong to the next mission.
					m_missionRewards = MissionManager.Instance.GetCurMissionReward();
                    GetMissionRewards(m_missionRewards);
					// Loops over the slots that hold a reward.
					for (int i = 0; i < m_rewards.Count && i < m_missionRewards.Items.Count; i++)
					{
                         
						if (m_missionRewards.Items[i].Type == GameRewardType.Item)
						{
							// Only an item reward re-enables the buttons through its callback;
							// gold and pet-point rewards rely on the delayed re-enable below.
							HudManager.Instance.PlayFlyItem(m_missionRewards.Items[i].ItemId, m_rewards[i],m_missionRewards.Items[i].Value,()=>{
								m_okBtn.isEnabled = true;
								m_cancelBtn.isEnabled = true;
							});
						}
						else if (m_missionRewards.Items[i].Type == GameRewardType.PetPoint)
						{
							// Each pet-point or gold slot flies the total summed by
							// GetMissionRewards, so that call has to come before this loop.
							HudManager.Instance.PlayFlyEffect(HudFlyEffect.PetPoint, m_rewards[i],m_CPWhenGetReward);
						}
						else if (m_missionRewards.Items[i].Type == GameRewardType.Gold)
						{
							HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, m_rewards[i],m_goldWhenGetReward);
						}
					}
					// Moves to the next mission only after its reward and ID were read; the user
					// data is then uploaded with no callbacks.
					MissionManager.Instance.StartNewMission();
                    CloudLoginManager.Instance.UploadUserData(null, null);
					Timer.AddDelayFunc(1.5f, ()=>{
						m_okBtn.isEnabled = true;
						m_cancelBtn.isEnabled = true;
					});
                    
					// Redraws at once with the next mission, or with the finished board if none is
					// left.
					Refresh();


				}
				else
				{
                    // Filled by GetCurMissionJumpTo and read only when the target is Stage.
                    int stageNumber = 0;
                    MissionManager.MissionJumpTo jumpto = MissionManager.Instance.GetCurMissionJumpTo(out stageNumber);
					// The pop-up closes at once and the jump runs 0.5 seconds later from a delayed
					// callback that captures jumpto and stageNumber; a None target just closes.
					if (jumpto != MissionManager.MissionJumpTo.None)
					{
						Timer.AddDelayFunc(0.5f, ()=>
						{
							if (jumpto == MissionManager.MissionJumpTo.Challenge)
							{
								HudManager.Instance.OnChallengeBtnClick();
							}
							else if (jumpto == MissionManager.MissionJumpTo.UserInfo)
							{
								HudManager.Instance.OnClickMyInfo();
							}
							else if (jumpto == MissionManager.MissionJumpTo.Stage)
							{
                                // The map scrolls to the stage first, and the stage is clicked
                                // from the move's completion callback.
                                MapController.Instance.MoveToStage(stageNumber,() => {
                                    MapController.Instance.ClickStage(stageNumber);
                                });

							}
						});
					}
					LoginState.Instance.ClosePopUpWindow(true,false);
				}
			}
		});
	}

	/// <summary>
	/// Credits one mission's rewards. Items go to the inventory at once, while gold and pet points
	/// are added to the two claim totals and credited one second later through delayed callbacks.
	/// Example: rewards of 50 gold and 20 gold leave m_goldWhenGetReward at 70 and schedule two
	/// separate coin credits.
	/// </summary>
	private void GetMissionRewards(GameRewards reward)
	{
        // Read now: the delayed credit runs after the mission has advanced.
        int missionID = MissionManager.Instance.GetCurMissionID();
        foreach ( GameRewards.RewardValue rewardValue in reward.Items)
        {
            // Copied to a loop-local so each delayed lambda captures its own reward rather than
            // the loop variable.
            GameRewards.RewardValue rv = rewardValue;
            if (rv.Type == GameRewardType.Gold){
                m_goldWhenGetReward += rv.Value;
                Timer.AddDelayFunc(1f, () =>
                {
                    // The coins are credited, and each analytics service that GameEnviroment
                    // enables gets a report tagged with the mission ID read above.
                    PaymentManager.GetInstance().AddCoins(rv.Value, true);
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", rv.Value, "Mission", missionID.ToString());
                    }
                    if (GameEnviroment.Instance.EnableTD)
                    {
                        TDGAVirtualCurrency.OnReward(rv.Value, "Mission");
                    }
                    if (GameEnviroment.Instance.EnableUMeng)
                    {
                        Umeng.GA.Bonus((double)rv.Value, Umeng.GA.BonusSource.任务奖励);
                    }
                });
            }
            else if(rv.Type == GameRewardType.PetPoint){
                m_CPWhenGetReward += rv.Value;
                Timer.AddDelayFunc(1f, () => {
                    PetManager.Singleton.AddPetPoint(rv.Value);
                });
            }
            else if(rv.Type == GameRewardType.Item){
                // Items carry their time limit into the inventory and are not delayed.
                GameUserItemManager.Instance.AddItem(rv.ItemId, rv.Value, rv.TimeLimit);
            }
        }
	}

	/// <summary>
	/// Redraws the window from MissionManager's current mission. With no mission available, it
	/// shows the finished picture and end board, hides the reward and mission boards, and returns
	/// early, so the progress label and bar are left as they were. Otherwise it fills the texts,
	/// icon and reward slots, then sets the progress and the OK label.
	/// </summary>
	private void Refresh()
	{
		UILabel textLabel = UIToolkits.FindComponent<UILabel>(m_okBtn.transform, "OKBtnLabel");
		if (!MissionManager.Instance.MissionAvailable())
		{
			m_missionTitle.text = Localization.Get("TxtMissionFinishedTitle");
			m_finishContent.text = Localization.Get("TxtMissionFinishedContent");
			m_missionDiscribe.text = Localization.Get("TxtMissionFinishedDiscribe");
			m_rewardTrans.gameObject.SetActive(false);
			m_missionFinishTrans.gameObject.SetActive(true);
			textLabel.text = Localization.Get("UIMissionOKBtn");
			m_missionBoard.gameObject.SetActive(false);
			m_finishContent.gameObject.SetActive(false);

            m_missionEndBoard.gameObject.SetActive(true);  
            
			return;
		}
		else
		{
			m_missionTitle.text = MissionManager.Instance.GetCurMissionTitle();
			m_missionContent.text = MissionManager.Instance.GetCurMissionContent();
			m_missionDiscribe.text = MissionManager.Instance.GetCurMissionDiscribe();

			m_missionIcon.SetIcon(GetCurMissionIconName(), false);
			m_missionRewards = MissionManager.Instance.GetCurMissionReward();
            
			m_rewardTrans.gameObject.SetActive(true);
			m_missionFinishTrans.gameObject.SetActive(false);
			m_finishContent.gameObject.SetActive(false);
            m_missionBoard.gameObject.SetActive(true);
			m_missionEndBoard.gameObject.SetActive(false);

			// Slots with a reward are filled and shown; the slots past the rewards are hidden.
			int maxCount = System.Math.Max(m_missionRewards.Items.Count, m_rewards.Count);
			for (int i = 0; i < maxCount; i++)
			{
				if (i < m_missionRewards.Items.Count)
				{
					m_rewards[i].gameObject.SetActive(true);
					RefreshReward(m_rewards[i], m_missionRewards.Items[i]);
				}
				else if (m_rewards.Count > i)
				{
					m_rewards[i].gameObject.SetActive(false);
					continue;
				}

				UISprite _spriteBk = UIToolkits.FindComponent<UISprite>(m_rewards[i], "ItemFrame");
                // The item frame shows only for an item reward whose ID is not PurchasedItem.None,
                // never for gold or pet points.
                _spriteBk.gameObject.SetActive(m_missionRewards.Items[i].Type == GameRewardType.Item && m_missionRewards.Items[i].ItemId != PurchasedItem.None);
			}

			// A single reward puts the reward row at local X 123 and two rewards put it at 0; any
			// other count leaves it where it was.
			if (m_missionRewards.Items.Count == 1)
			{
				UI_Extensions.LocalPositionX(GetChildComponent<Transform>("RewardTrans"), 123f);
			}
			else if (m_missionRewards.Items.Count == 2)
			{
				UI_Extensions.LocalPositionX(GetChildComponent<Transform>("RewardTrans"), 0f);
			}

		}
		UILabel _progressLabel = GetChildComponent<UILabel>("ProgressLabel");
		// Example: progress 3 of target 5 shows 3/5 and fills the bar to 0.6.
		_progressLabel.text = MissionManager.Instance.GetCurMissionProgress().ToString()
                + "/" +MissionManager.Instance.GetCurMissionTargetProgress(); 
		UISprite _spriteProgress = GetChildComponent<UISprite>("ProgressBar");
		_spriteProgress.fillAmount = MissionManager.Instance.GetCurMissionProgress()
            / (float)MissionManager.Instance.GetCurMissionTargetProgress();
		// The OK label follows the same three cases as the click handler: claim when complete,
		// go-to when a jump target exists, plain OK otherwise.
		if (MissionManager.Instance.GetCurMissionProgress() >= MissionManager.Instance.GetCurMissionTargetProgress())
		{
			textLabel.text = Localization.Get("UIMissionGetRewardBtn");
		}
		else
		{
			int stage = 0;
			if (MissionManager.Instance.GetCurMissionJumpTo(out stage)
			    == MissionManager.MissionJumpTo.None)
			{
				textLabel.text = Localization.Get("UIMissionOKBtn");
			}
			else
			{
				textLabel.text = Localization.Get("UIMissionGotoBtn");
			}
		}
	}

	/// <summary>
	/// The buttons are re-enabled before the redraw, so a window hidden during a claim's 1.5-second
	/// lockout opens usable.
	/// </summary>
	public override void OnShow()
	{
		m_okBtn.isEnabled = true;
		m_cancelBtn.isEnabled = true;
		base.OnShow();
		Refresh();
	}

	public override void OnHide()
	{
		base.OnHide();
	}

	/// <summary>
	/// Fills one reward slot's icon, count and time-limit marker; the time-limit label shows only
	/// for an item reward with a time limit.
	/// </summary>
	public static void RefreshReward(Transform trans, GameRewards.RewardValue rewardvalue)
	{
		// TimeLimit is hidden first so a slot reused for gold or pet points never keeps the marker
		// from an earlier item.
		UniIcon uiIcon = UIToolkits.FindComponent<UniIcon>(trans, "RewardIcon");
		UIToolkits.FindComponent<UILabel>(trans, "TimeLimit").gameObject.SetActive(false);
		if (rewardvalue.Type == GameRewardType.Gold)
		{
			uiIcon.SetIcon("UISingle:ItemGold", false);
		}
		if (rewardvalue.Type == GameRewardType.PetPoint)
		{
			uiIcon.SetIcon("UIBoard:IconCP", false);
		}
		if (rewardvalue.Type == GameRewardType.Item)
		{
			// An item's icon name is the item enum value in the UISingle atlas.
			uiIcon.SetIcon("UISingle:" + rewardvalue.ItemId.ToString(), false);
			if (rewardvalue.TimeLimit > 0)
			{
				UIToolkits.FindComponent<UILabel>(trans, "TimeLimit").gameObject.SetActive(true);
			}
			else
			{
				UIToolkits.FindComponent<UILabel>(trans, "TimeLimit").gameObject.SetActive(false);
			}
		}

		UILabel CountLabel = UIToolkits.FindComponent<UILabel>(trans, "CountLabel");
		// Example: a value of 3 displays x3.
		CountLabel.text = "x" + rewardvalue.Value.ToString();
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
	}

	/// <summary>
	/// Maps the current mission's type to an atlas:sprite icon name, reading the colour, item or
	/// pet from a type-specific index in the mission's Values; any type not listed gives an empty
	/// string.
	/// </summary>
	public string GetCurMissionIconName()
	{
		MissionManager.MissionData _mission = MissionManager.Instance.CurMission;

		switch ((MissionManager.MissionCase)_mission.Type)
		{
			case MissionManager.MissionCase.CollectColorsInStage:
			{
				// Colour collection within a stage keeps the colour at Values[2], while plain
				// colour collection keeps it at Values[1].
				return "UISingle:" + CapBlock.CollectColorToIcon((TBlockColor)_mission.Values[2], true);
			}
			case MissionManager.MissionCase.CollectColors:
			{
				return "UISingle:" + CapBlock.CollectColorToIcon((TBlockColor)_mission.Values[1], true);
			}
			case MissionManager.MissionCase.FinishStageWithStar:
			{
				return "UIBoard:IconStar";
			}
			case MissionManager.MissionCase.FinishStage:
			{
				return "UISingle:pic-userdetails-levelicon";
			}
			case MissionManager.MissionCase.FriendsCount:
			{
				return "UIBoard:Cup";
			}
			case MissionManager.MissionCase.UseItem:
			{
				return ("UISingle:" + (PurchasedItem)_mission.Values[1]);
			}
			case MissionManager.MissionCase.Challenge:
			{
				return "UIBoard:Cup";
			}
			case MissionManager.MissionCase.FinishChallengeStage:
			{
				return "UIBoard:Cup";
			}
			case MissionManager.MissionCase.GetStars:
			{
				return "UIBoard:IconStar";
			}
			case MissionManager.MissionCase.UpgragePet:
			{
				// Pet missions build a Block sprite name from the stored value: Values[1] for
				// upgrading and skill use, Values[0] for unlocking.
				return ("UIBackground:Block" + _mission.Values[1]);
			}
			case MissionManager.MissionCase.UnlockPet:
			{
				return ("UIBackground:Block" + _mission.Values[0]);
			}
			case MissionManager.MissionCase.UsePetSkill:
			{
				return ("UIBackground:Block" + _mission.Values[1]);
			}
			case MissionManager.MissionCase.RiddleStageClear:
			case MissionManager.MissionCase.RiddleBoxOpen:
			case MissionManager.MissionCase.RiddleSubLevelPass:
			{
				return "UIRiddle:Riddle4";
			}
			default:
			{
				return string.Empty;
			}
		}
	}
}
