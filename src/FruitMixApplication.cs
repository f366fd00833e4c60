/*
 * Specializes the match-3 application for this game. It moves the loading bar and clears the
 * start-stage item picks after local data loads. It also adds work at loading steps 1, 4 and 5:
 * hard scores and the login hook, then config maps, then FtueManager. Loading counts as finished
 * only when FtueManager says so, and until then the per-frame updates are skipped. After a
 * successful cloud login it registers KTPlay delegates and logs the game user into KTPlay; the
 * deep-link delegate turns "kind:arg" strings into store, challenge, stage and window actions. It
 * also watches for a flagged cheat user and restarts music on resume.
 */
using System;
using Kii;
using UnityEngine;

public class FruitMixApplication : Match3Application
{
	/// <summary>
	/// Set once the cheat-user message has been shown, so DoFixedUpdate does not open it again on
	/// every later tick.
	/// </summary>
	private bool m_isCheatUser;

	protected override void OnProgressed(float progress)
	{
		// Maps progress 0–100 to an x offset of 0–530; for example, 50 puts the head at x = 265,
		// and y stays at 20.
		this.m_loadingHead.transform.localPosition = new Vector3(progress / 100f * 530f, 20f);
	}

	public override void LoadLocalData()
	{
		base.LoadLocalData();
		// Sets the first three start-stage item slots to None, so no pre-level picks survive the
		// loaded data.
		for (int i = 0; i < 3; i++)
		{
			GlobalVars.StartStageItem[i] = PurchasedItem.None;
		}
	}

	public override void OnLoadingSteps(int step)
	{
		// The base step runs first and the game-specific work follows; steps 2, 3 and 6 add
		// nothing here.
		base.OnLoadingSteps(step);
		if (step != 1)
		{
			if (step != 2)
			{
				if (step != 3)
				{
					if (step != 4)
					{
						if (step != 5)
						{
							if (step == 6)
							{
							}
						}
						else
						{
							// Created at step 5, after step 4 has loaded the CapsConfig maps.
							new FtueManager();
						}
					}
					else
					{
						// Step 4 loads each CapsConfig table in turn.
						CapsConfig.Instance.LoadVIPRewardsMap();
						CapsConfig.Instance.LoadDailyRewardsMap();
						CapsConfig.Instance.LoadBigGridsData();
						CapsConfig.Instance.LoadHardLevel();
						CapsConfig.Instance.LoadGameDifficultys();
						CapsConfig.Instance.LoadLevelMap();
						CapsConfig.Instance.LoadPayScores();
					}
				}
			}
		}
		else
		{
			CapsConfig.Instance.LoadHardScores();
			// Subscribes only if the login manager exists; without it the KTPlay setup below never
			// runs.
			if (CloudLoginManager.Instance != null)
			{
				CloudLoginManager.Instance.OnLoginStateChange += new Action<KiiLoginState>(this.Instance_OnLoginStateChange);
			}
			new FruitMixNotifation();
		}
	}

	public override void EnterLoading()
	{
		base.EnterLoading();
		new FruitHudManager();
	}

	public override bool CheckLoadingFinished()
	{
		// Completion depends only on FtueManager and not on any base check.
		return FtueManager.IsLoadingFinished();
	}

	private void Instance_OnLoginStateChange(KiiLoginState state)
	{
		// Only LoginSuccess triggers the KTPlay setup, and each success registers the delegates
		// and logs in again.
		if (state == KiiLoginState.LoginSuccess)
		{
			// Any exception thrown by the KTPlay calls below is logged here instead of reaching
			// the login event.
			try
			{
				KTPlay.SetActivityStatusChangedDelegate(delegate(bool hasActivityStatus)
				{
					FruitHudManager.openWebState = true;
					Debug.Log(" get ktplay msg");
				});
				KTPlay.SetDeepLinkDelegate(delegate(string link)
				{
					// Deep links act only while the map is shown and are dropped in any other
					// flow.
					if (GlobalVars.CurAppFlow != TAppFlow.Map)
					{
						return;
					}
					if (string.IsNullOrEmpty(link))
					{
						return;
					}
					// Splits on ':' and drops empty pieces, so "store:coin" gives
					// ["store","coin"]; a link with fewer than two pieces is ignored, and pieces
					// after the second are never read.
					string[] parts = link.Split(new string[]
					{
						":"
					}, StringSplitOptions.RemoveEmptyEntries);
					if (parts.Length < 2)
					{
						return;
					}
					string kind = parts[0];
					if (kind == "store")
					{
						if (parts[1] == "coin")
						{
							LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
						}
						else if (parts[1] == "item")
						{
							LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.ITEM);
						}
						else if (parts[1] == "gift")
						{
							LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.GIFT);
						}
						else if (parts[1] == "open")
						{
							LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
						}
						else
						{
							// For any other store argument, the number parsed by ToSingle is
							// discarded and the coin tab opens.
							parts[1].ToSingle();
							LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
						}
					}
					else if (kind == "challenge")
					{
						// While no challenge is open, a message is shown and the link goes no
						// further.
						if (ChallengeManager.HasOpenChallenge == 0)
						{
							UIMessageBox.Show("你还没有开启挑战赛!努力通过20关再来吧!", true, null, "UIMessageTitle");
						}
						else if (parts[1] == "open")
						{
							LoginState.Instance.PopChallengeListUI();
						}
						else
						{
							// The argument is parsed from "key,value" pairs joined by '|'. For
							// example, "room,12|stage,30|gold,500" gives roomId 12, requiredStages
							// 30 and requiredCoins 500, while reputation stays 0; unknown keys are
							// skipped.
							string[] roomArgs = parts[1].Split(new string[]
							{
								"|"
							}, StringSplitOptions.RemoveEmptyEntries);
							int roomId = -1;
							int requiredReputation = 0;
							int requiredCoins = 0;
							int requiredStages = 0;
							for (int i = 0; i < roomArgs.Length; i++)
							{
								string[] pair = roomArgs[i].Split(new char[]
								{
									','
								});
								if (pair[0] == "room")
								{
									roomId = pair[1].ToInt();
								}
								else if (pair[0] == "stage")
								{
									requiredStages = pair[1].ToInt();
								}
								else if (pair[0] == "reputation")
								{
									requiredReputation = pair[1].ToInt();
								}
								else if (pair[0] == "gold")
								{
									requiredCoins = pair[1].ToInt();
								}
							}
							// If there is no room key, the link does nothing.
							if (roomId == -1)
							{
								return;
							}
							// Reputation, then stages, then coins are checked, and only the first
							// unmet requirement shows a message.
							if (LocalUser.Current.Reputation < requiredReputation)
							{
								UIMessageBox.Show("很遗憾本次活动要求声望达到" + requiredReputation + "才能参加!", true, null, "UIMessageTitle");
							}
							else if (LocalUser.Current.FinishedStageCount < requiredStages)
							{
								UIMessageBox.Show("很遗憾本次活动要求通过" + requiredStages + "才能参加!", true, null, "UIMessageTitle");
							}
							else if (LocalUser.Current.Coins < requiredCoins)
							{
								UIMessageBox.Show("很遗憾本次活动要求当前拥有" + requiredCoins + "金币才能参加!", true, null, "UIMessageTitle");
							}
							else if (ChallengeManager.HasChallengeToday())
							{
								// When today's challenge was played in a different room, the
								// player is asked to confirm before switching; in the same room
								// the list just opens.
								if (CloudLoginManager.Instance.CurrentUser.ChallengeRoomId != roomId)
								{
									// The first callback only closes the popup, and the second
									// closes it and switches the room.
									UIMessageBox.ShowConfirm("参加活动会删除你今日的挑战赛成绩,还要继续吗?", true, delegate
									{
										BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
									}, delegate
									{
										BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
										UILoading.ShowLoading(null, 0f, null);
										// On success the rank cache is cleared before the list
										// opens, so ranks come from the new room; on failure the
										// loading overlay is hidden and an error message is shown.
										CloudStore.Instance.ChangeChallengeRoom(roomId, delegate
										{
											RankManager.Singleton.ClearCache();
											LoginState.Instance.PopChallengeListUI();
										}, delegate
										{
											UILoading.HideLoading(null);
											UIMessageBox.Show("参加活动失败!请从官网活动页面再次尝试!", true, null, "UIMessageTitle");
										});
									}, Localization.Get("Cancel"), Localization.Get("Confirm"), "UIMessageTitle");
								}
								else
								{
									LoginState.Instance.PopChallengeListUI();
								}
							}
							else
							{
								// With no challenge played today, the room is switched without
								// asking.
								UILoading.ShowLoading(null, 0f, null);
								CloudStore.Instance.ChangeChallengeRoom(roomId, delegate
								{
									RankManager.Singleton.ClearCache();
									LoginState.Instance.PopChallengeListUI();
								}, delegate
								{
									UILoading.HideLoading(null);
									UIMessageBox.Show("参加活动失败!请从官网活动页面再次尝试!", true, null, "UIMessageTitle");
								});
							}
						}
					}
					else if (kind == "stage")
					{
						// The stage argument is converted with ToInt and passed to the map's
						// ClickStage.
						int stageId = parts[1].ToInt();
						MapController.Instance.ClickStage(stageId);
					}
					else if (kind == "help")
					{
						Match3Application.Singleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIHowToPlay>());
					}
					else if (kind == "mission")
					{
						Match3Application.Singleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIMission>());
					}
					else if (kind == "userinfo")
					{
						// ShowDetailsByUserId is called with an empty user id.
						UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(string.Empty);
					}
					else if (kind == "social")
					{
						UIWindowManager.Singleton.GetUIWindow<UISocial>().ShowSocialUI();
					}
					else if (kind == "pet")
					{
						// Pets need at least 20 finished stages; below that a message is shown
						// instead of the list.
						if (LocalUser.Current.FinishedStageCount < 20)
						{
							UIMessageBox.Show("先努力通过20关解锁宠物吧!", true, null, "UIMessageTitle");
						}
						else
						{
							UIWindowManager.Singleton.GetUIWindow<UIPetList>().ShowPetList(PetEnum.Pet_Goat);
						}
					}
				});
				// Logs into KTPlay with the cloud user's id. On success it pushes the display name
				// as the profile, and once that update succeeds it enables notifications and
				// requests the "uilogin" interstitial unless one is already available.
				KTAccountManager.LoginWithGameUser(CloudLoginManager.Instance.CurrentUser.UserId, delegate(KTUser user, KTError error)
				{
					if (error == null)
					{
						KTAccountManager.UpdateProfile(CloudLoginManager.Instance.CurrentUser.DisplayName, null, 0, delegate(bool isSuccess, KTUser updatedUser, KTError updateError)
						{
							if (isSuccess)
							{
								KTPlay.SetNotificationEnabled(true);
								Debug.Log("KTPlay update success!");
								FruitHudManager.openWebState = true;
								if (!KTPlay.HasInterstitialNotification("uilogin"))
								{
									KTPlay.RequestInterstitialNotification("uilogin");
								}
							}
							else
							{
								Debug.Log("KTPlay update faile!" + updateError.code + "  " + updateError.description);
							}
						});
					}
					else
					{
						Debug.Log("KTPlay login faile!" + error.code + "  " + error.description);
					}
				});
			}
			catch (Exception ex)
			{
				Debug.LogError("Ktplay error" + ex.Message + ex.StackTrace);
			}
		}
	}

	protected override void DoFixedUpdate()
	{
		// No part of the base fixed update runs before loading finishes.
		if (!this.m_bLoadingFinished)
		{
			return;
		}
		base.DoFixedUpdate();
		// Checked on every fixed tick after loading; the flag limits the message to one showing,
		// and closing it quits the application.
		if (!this.m_isCheatUser && CloudLoginManager.Instance != null && CloudLoginManager.Instance.CheatUser)
		{
			this.m_isCheatUser = true;
			UIMessageBox.Show("检测到你是作弊用户！无法继续进行游戏！", true, delegate
			{
				Application.Quit();
			}, "UIMessageTitle");
		}
	}

	protected override void DoUpdate()
	{
		if (!this.m_bLoadingFinished)
		{
			return;
		}
		base.DoUpdate();
	}

	public override void OnApplicationPause(bool bPause)
	{
		Debug.Log("App Pause! Pause = " + bPause);
		base.OnApplicationPause(bPause);
		// Daily activity progress is saved on both pause and resume.
		if (ActivityManager.Singleton != null)
		{
			ActivityManager.Singleton.SaveDailyActivityProgress();
		}
		// Pausing stops the music. Resuming picks a track by the current flow: the challenge
		// screen has its own track, game modes let GameLogic choose, and any other flow plays the
		// map music.
		if (bPause)
		{
			if (GlobalVars.UseMusic)
			{
				AudioController.StopMusic();
			}
		}
		else if (GlobalVars.UseMusic)
		{
			if (GlobalVars.CurAppFlow == TAppFlow.ChallengeScreen)
			{
				AudioController.PlayMusic("ChallengeUI");
			}
			else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
			{
				GameLogic.Singleton.PlayMusic();
			}
			else
			{
				AudioController.PlayMusic("MapMusic");
			}
		}
	}
}
