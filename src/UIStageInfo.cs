/*
 * Shows the pre-stage popup. It loads the current stage's data and fills in the stage number,
 * earned stars, three pre-game item slots and up to four collect targets. It also shows the rank
 * strip window created at setup. Tapping an item either plays the unlock tip or stores the item in
 * GlobalVars.UsingItem and opens the item window. Play and close share the m_hasClickPlay guard,
 * which OnShow clears. Play copies checked slots into GlobalVars.StartStageItem by slot index,
 * then leaves the map through a loading screen or restarts inside the game.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIStageInfo : UIWindow
{
	public override void OnCreate ()
	{
		base.OnCreate ();
		// The slot order here fixes which GlobalVars.StartStageItem index each item lands in on
		// Play and which m_itemSprites entry shows it.
		m_items [0] = PurchasedItem.ItemPreGame_PlusStep;
		m_items [1] = PurchasedItem.ItemPreGame_AddEatColor;
		m_items [2] = PurchasedItem.ItemPreGame_AddBomb;

		m_playBtn = GetChildComponent<UIButton> ("PlayBtn");

		for (int i = 0; i < 3; i++) {
			// Children are found as ItemSprite1 to ItemSprite3, so list index i matches
			// m_items[i].
			m_itemSprites.Add (GetChildComponent<ItemSprite> ("ItemSprite" + (i + 1)));
			m_itemSprites [i].OnClick = OnClickItem;
		}

		m_collectTrans = UIToolkits.FindChild (mUIObject.transform, "CollectTrans");

		for (int i = 0; i < 4; i++) {
			m_collectTarget [i] = GetChildComponent<Transform> ("Collect" + i);
			// All four targets start hidden; OnShow turns on only those with a nonzero count.
			m_collectTarget [i].transform.gameObject.SetActive (false);
		}

		m_lockedAnim = GetChildComponent<TweenScale> ("LockedTip");

		AddChildComponentMouseClick ("CloseBtn", OnCloseClick);
		AddChildComponentMouseClick ("PlayBtn", OnPlayClicked);
		// Tapping the tip itself plays its scale tween backwards to dismiss it.
		AddChildComponentMouseClick ("LockedTip", delegate() {
			m_lockedAnim.PlayReverse ();	
		});

		// 创建好友排行窗口
		m_rankBottom = UIWindowManager.Singleton.CreateWindow<UIStageRankBottom> ();
	}

	void OnClickItem (ItemSprite clickItem)
	{
		if (clickItem.State == ItemSprite.ItemSpriteStateEnum.Locked) {
			// 解锁提示
			m_lockedAnim.transform.gameObject.SetActive (true);
			// GameItems is indexed by the item's integer value; the tip text shows UnLockStage
			// minus one, so an item with UnLockStage 5 reports 4.
			GameItem item = CapsConfig.GameItems [clickItem.Item.ToInt ()];
			SetTips (Localization.Get ("ItemName" + clickItem.Item.ToInt ()),
				string.Format (Localization.Get ("ItemUnlockTxt"), item.UnLockStage - 1));

			// The single tip object is reparented under the tapped slot only when it moves to a
			// new slot; only X is reset, so its vertical placement stays.
			if (m_lockedAnim.transform.parent != clickItem.transform) {
				// 将提示移动到当前道具
				m_lockedAnim.transform.parent = clickItem.transform;
				m_lockedAnim.transform.LocalPositionX (0);
			}
			m_lockedAnim.direction = AnimationOrTween.Direction.Forward;
			// Resetting before PlayForward restarts the pop-in even when the tip is already open
			// or half reversed.
			m_lockedAnim.ResetToBeginning ();
			m_lockedAnim.PlayForward ();
		} else {
			// Once Play has been pressed, item taps are ignored so no item window opens during the
			// transition.
			if (m_hasClickPlay) {
				return;
			}

			GlobalVars.UsingItem = clickItem.Item;
			BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow (UIWindowManager.Singleton.GetUIWindow<UIGetItem> ());
		}
	}

	/// <summary>
	/// 刷新好友排行
	/// </summary>
	public void RefreshFriendsRank ()
	{
		m_rankBottom.RefreshFriendsRank ();
	}

	public override void OnShow ()
	{
		base.OnShow ();

		// 刷新关卡数据
		if (GlobalVars.CurStageData == null || GlobalVars.CurStageData.LoadedStageNum != GlobalVars.CurStageNum) {
			GlobalVars.CurStageData = StageData.CreateStageData ();
			GlobalVars.CurStageData.LoadCurrentStage ();
		}

		// The rank strip is hidden while the map tutorial is active for a stage beyond the one it
		// has finished.
		if (FtueManager.Instance.HasFtue () && FtueManager.Instance.CurrentIs (FtueType.Map) &&
			FtueManager.Instance.GetFtueFinishedStage(FtueType.Map) < GlobalVars.CurStageNum) {
			// 如果正在新手流程窗口
			m_rankBottom.HideWindow(true);
		} else {
			m_rankBottom.ShowWindow ();	
		}

		// The starter step fires only when exactly two stages are available.
		if (LocalUser.Current.StageAvailableCount == 2) {
			GlobalVars.InvokeStarterStep (StarterStep.Stage2Clicked);
		}

		m_hasClickPlay = false;

		// 刷新关卡数显示
		if (GlobalVars.CurStageData != null) {
			UILabel tStageLabel = GetChildComponent<UILabel> ("StageLabel");
			if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle) {
				tStageLabel.text = Localization.Get ("RiddleLevel" + RiddleManager.Singleton.GetCurrentRiddleId ());
			} else {
				tStageLabel.text = GlobalVars.CurStageNum.ToString ();
			}
		}

		m_playBtn.pixelSnap = true;

		// Stage numbers are 1-based, so StageStars is read at CurStageNum - 1; riddles are indexed
		// by their id instead.
		int StageStars = 0;
		if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle) {
			StageStars = LocalUser.Current.RiddleStars [RiddleManager.Singleton.GetCurrentRiddleId ()];
		} else {
			StageStars = LocalUser.Current.StageStars [GlobalVars.CurStageNum - 1];
		}
		for (int j = 0; j < 3; j++) {
			UISprite tStar = GetChildComponent<UISprite> ("Star" + (j + 1));
			// Star j+1 is lit when the count exceeds j: with 2 stars, Star1 and Star2 show and
			// Star3 is hidden.
			if (StageStars > j) {
				tStar.enabled = true;
			} else {
				tStar.enabled = false;
			}
		}

		// 刷新道具
		if (GlobalVars.CurStageData != null) {
			for (int i = 0; i < 3; ++i) {
				int itemCount = GameUserItemManager.Instance.GetItemCount (m_items [i]);
				m_itemSprites [i].SetItemNum (itemCount);
				m_itemSprites [i].Item = m_items [i];
				// First match wins. A slot is Locked when its unlock stage is above the available
				// stage count, unless developer mode is on. It is Checked when the last start used
				// the slot, or when it is the item just chosen and at least one is owned. A
				// formerly locked slot becomes Normal. Any other slot keeps its previous state.
				if (CapsConfig.GameItems [(int)m_items [i]].UnLockStage > LocalUser.Current.StageAvailableCount 
					&& !GlobalVars.DeveloperMode) {
					// 道具未解锁
					m_itemSprites [i].State = ItemSprite.ItemSpriteStateEnum.Locked;
				} else if (GlobalVars.StartStageItem [i] != PurchasedItem.None) {
					m_itemSprites [i].State = ItemSprite.ItemSpriteStateEnum.Checked;
				} else if (GlobalVars.UsingItem == m_itemSprites [i].Item && itemCount > 0) {
					m_itemSprites [i].State = ItemSprite.ItemSpriteStateEnum.Checked;
				} else if (m_itemSprites [i].State == ItemSprite.ItemSpriteStateEnum.Locked) {
					// 道具已解锁
					m_itemSprites [i].State = ItemSprite.ItemSpriteStateEnum.Normal;
				}

				UIToolkits.FindComponent<UILabel> (m_itemSprites [i].transform.parent, "ItemName").text =
					Localization.Get ("ItemName" + m_items [i].ToInt ());
			}

			int count = 0;
			// 刷新消除目标
			for (int i = 0; i < GlobalVars.CurStageData.CollectCount.Length; i++) {
				if (GlobalVars.CurStageData.CollectCount [i] == 0) {
					m_collectTarget [i].transform.gameObject.SetActive (false);
				} else {
					count++;
					Color color;
					// The label color defaults to the last configured entry; the six block colors
					// listed below override it.
					ColorUtility.TryParseHtmlString (CustomConfig.CollectCountColor [CustomConfig.CollectCountColor.Length - 1], out color);
					m_collectTarget [i].transform.gameObject.SetActive (true);
					UISprite tCollectIcon = m_collectTarget [i].GetComponent<UISprite> ();
					UILabel tCountLabel = UIToolkits.FindComponent<UILabel> (m_collectTarget [i], "CollectNum");
					tCountLabel.color = color;
					tCountLabel.text = GlobalVars.CurStageData.CollectCount [i].ToString ();
					tCollectIcon.spriteName = CapBlock.CollectColorToIcon (GlobalVars.CurStageData.CollectColors [i]);
					switch (GlobalVars.CurStageData.CollectColors [i]) {
					case TBlockColor.Red:
					case TBlockColor.Cyan:
					case TBlockColor.Blue:
					case TBlockColor.Yellow:
					case TBlockColor.Green:
					case TBlockColor.Purple:
						// The color's integer value minus one picks its entry, so a color whose
						// value is 3 reads entry 2.
						int colorIndex = GlobalVars.CurStageData.CollectColors [i].ToInt () - 1;
						ColorUtility.TryParseHtmlString (CustomConfig.CollectCountColor [colorIndex], out color);
						tCountLabel.color = color;
						break;
					}
				}
			}
			// The target row shifts right as fewer targets show: 4 gives 0, 3 gives 45, 2 gives 95
			// and 1 gives 140. With zero targets the position is left as it was.
			if (count == 4) {
				m_collectTrans.LocalPositionX (0);
			} else if (count == 3) {
				m_collectTrans.LocalPositionX (45);
			} else if (count == 2) {
				m_collectTrans.LocalPositionX (95);
			} else if (count == 1) {
				m_collectTrans.LocalPositionX (140);
			}
		}
	}

	public override void OnShowEffectPlayOver ()
	{
		base.OnShowEffectPlayOver ();
	}

	public override void OnCloseWindow ()
	{
		// Closing by any route runs the close button's back-out before the base class closes.
		OnCloseClick ();
		base.OnCloseWindow ();
	}

	/// <summary>
	/// 点击关闭
	/// </summary>
	void OnCloseClick ()
	{
		// After Play this returns at once, so closing cannot undo a stage start already under way.
		if (m_hasClickPlay) {
			return;
		}

		if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Game) {
			// Inside a game, closing returns to the map behind a loading screen that hides 0.2 s
			// after BackToMap; from the map only the app flow is reset.
			UILoading.ShowLoading (delegate() {
				// 返回地图，不加菜,不加CBSL
				UIWindowManager.Singleton.GetUIWindow<UIGameHead> ().HideWindow (false);
				GameState.Instance.BackToMap ();
				Timer.AddDelayFunc (0.2f, delegate {
					UILoading.HideLoading (null);
				});
			}
			);
		} else {
			GlobalVars.CurAppFlow = TAppFlow.Map;
		}
		BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow (true, false);

		// With the chosen item cleared and every unlocked slot unchecked, the next show starts
		// with nothing pending unless StartStageItem still marks a slot.
		GlobalVars.UsingItem = PurchasedItem.None;
		// 刷新卡片选择状态
		for (int i = 0; i < 3; i++) {
			if (m_itemSprites [i].State != ItemSprite.ItemSpriteStateEnum.Locked) {
				m_itemSprites [i].State = ItemSprite.ItemSpriteStateEnum.Normal;
			}
		}
	}

	public override void OnHide ()
	{
		// Dismisses any open unlock tip and hides the rank strip together with the popup.
		m_lockedAnim.PlayReverse ();
		m_rankBottom.HideWindow(true);
		base.OnHide ();
	}

	public void SetTips (string name, string description)
	{
		if (m_lockedAnim != null) {
			UIToolkits.FindComponent<UILabel> (m_lockedAnim.transform, "LockedItemName").text = name;
			UIToolkits.FindComponent<UILabel> (m_lockedAnim.transform, "LockedItemDes").text = description;
		}
	}

	void OnPlayClicked ()
	{
		if (m_hasClickPlay) {
			return;
		}

		// The flag is set before any work, so a second tap during the loading transition returns
		// at once.
		m_hasClickPlay = true;
		// 消耗体力
		HeartManager.UseHeart ();
		// 统计数据开始
		LocalUser.Current.GameStatistics.GetStageStatistics ().StartPlay ();
		// 加菜设置
		for (int i = 0; i < 3; i++) {
			// Slot i of StartStageItem gets the item only if its sprite is Checked, otherwise
			// None; OnShow reads these back on the next show.
			if (m_itemSprites [i].State == ItemSprite.ItemSpriteStateEnum.Checked) {
				GlobalVars.StartStageItem [i] = m_itemSprites [i].Item;
			} else {
				GlobalVars.StartStageItem [i] = PurchasedItem.None;
			}
		}
		GlobalVars.UsingItem = PurchasedItem.None;
		BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow (false, false);

		// From the map, the game state switch runs inside the loading callback. Colliders are
		// disabled first so nothing else can be tapped meanwhile, and the music fades out over 1
		// s.
		if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Map) {
			// 地图上的玩法，打断背景音乐
			EnableColliders (false);
			AudioController.StopMusic (1f);
			HudManager.Instance.HideAllItem (false);
			UILoading.ShowLoading (delegate {
				BaseApplication.BaseSingleton.ChangeStateNextFrame (TAppState.Game);
				CameraEffectManager.Singleton.EndBlurRapid ();
				GlobalVars.EnterGame ();
			});
			if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle) {
				// 隐藏谜题界面
				UIWindowManager.Singleton.GetUIWindow<UIRiddle> ().HideWindow (true);
			} else {
				// Any non-riddle flow entered from the map becomes normal mode.
				GlobalVars.CurAppFlow = TAppFlow.GameMode_Normal;
			}
		} else {
			// 游戏中玩法，直接进行游戏，失败重来
			UIWindowManager.Singleton.GetUIWindow<UIGameHead> ().HideWindow (true);

			// In normal mode, game init and the start effect wait for the stage-start dialog
			// callback; riddles start at once. Other flows only hide the head window.
			if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal) {
				// 触发对话
				UIWindowManager.Singleton.GetUIWindow<UIDialog> ().TriggerDialog (GlobalVars.CurStageNum, DialogTriggerPos.StageStart
					, () => {
					// 设置游戏状态 
					GameLogic.Singleton.Init (-1);
					GameLogic.Singleton.PlayStartEffect ();
				});
			} else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle) {
				// 设置谜题状态
				GameLogic.Singleton.Init (-1);
				GameLogic.Singleton.PlayStartEffect ();
				UIWindowManager.Singleton.GetUIWindow<UIRiddle> ().HideWindow (true);
			}
		}
	}

	private PurchasedItem[] m_items = new PurchasedItem[3];
	private UISprite[] m_itemState = new UISprite[3];
	private Transform[] m_collectTarget = new Transform[4];
	private Transform m_collectTrans;
	private UIButton m_playBtn;
	private List<ItemSprite> m_itemSprites = new List<ItemSprite> ();
	
	// 防止播放动画之前触发玩法，导致卡死
	private bool m_hasClickPlay = false;

	// 关卡排行窗口
	private UIStageRankBottom m_rankBottom;

	// 道具解锁动画
	private TweenScale m_lockedAnim;
}
