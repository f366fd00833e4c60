/*
 * Bottom rank strip for the stage popup, with a friends tab and a world tab sharing one pool of 20
 * row objects. OnShow always switches to the friends tab. ChangeTab resets scrolling and tab
 * sprites, then calls RefreshFriendsRank. That method hides the list while not logged in, builds
 * the friends ranking locally, or requests the world ranking and fills rows when the answer
 * arrives. m_displayFriend and m_worldRequest decide whether a late world answer is still applied.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 关卡信息窗口底部排行榜
/// </summary>
public class UIStageRankBottom : UIWindow {

	private const int TYPE_FRIEND = 0;
	private const int TYPE_WORLD = 1;

	public override UIWindowManager.Anchor GetDefaultAnchor ()
	{
		return UIWindowManager.Anchor.Bottom;
	}

	#region overrides

	public override void OnCreate ()
	{
		base.OnCreate ();
		for (int i = 0; i < 2; i++) {
			m_tabs.Add(GetChildComponent<UIButton> ("TabBtn" + (i + 1)));
		}
		m_scrollView = GetChildComponent<UIScrollView> ("DragView");
		Transform rankItemSrc = GetChildComponent<Transform> ("RankItem1");
		// The first row is the prefab row itself and 19 clones follow, each 220 units further
		// along X, so row 3 sits at the source X plus 660.
		for (int i = 0; i < 20 ; i++) {
			Transform rankItem = null;
			if (i > 0) {
				GameObject go = UIToolkits.Instantiate(rankItemSrc.gameObject);
				rankItem = go.transform;
			} else {
				rankItem = rankItemSrc;
			}
			rankItem.gameObject.SetActive(false);
			rankItem.transform.LocalPositionX(rankItemSrc.localPosition.x + 220 * i);
			m_friendTrans.Add(rankItem);

			// This per-iteration copy gives each click handler its own row index; the index check
			// skips rows beyond the current friend list.
			int tmpIndex = i;
			UIButton headBtn = UIToolkits.FindComponent<UIButton>(rankItem, "SocialHead");
			UIToolkits.AddChildComponentMouseClick(headBtn.gameObject, delegate {
				if (tmpIndex < m_listFriendData.Count)
					UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(m_listFriendData[tmpIndex].FriendUserId);
			});
		}

		// 设置按钮响应事件
		AddChildComponentMouseClick ("TabBtn1", OnFriendRankClick);
		AddChildComponentMouseClick ("TabBtn2", OnWorldRankClick);
	}

	private void OnWorldRankClick ()
	{
		ChangeTab (TYPE_WORLD);
	}

	private void OnFriendRankClick ()
	{
		ChangeTab (TYPE_FRIEND);
	}

	public void ChangeTab (int tabindex = TYPE_FRIEND)
	{
		// 切换按钮状态
		m_scrollView.ResetPosition ();
		// Scroll position and clip offset are both zeroed so a new tab starts at its first row.
		m_scrollView.transform.LocalPositionX(0);
		m_scrollView.panel.clipOffset = Vector3.zero;
		foreach (UIButton tButton in m_tabs)
		{
			tButton.pixelSnap = true;
			tButton.normalSprite = "Tab2";
		}
		UIButton tSelectedButton = null;
		// tabindex indexes m_tabs directly, so only 0 and 1 are valid; both branches refresh, and
		// the flag decides which list is built.
		if (tabindex == TYPE_FRIEND)
		{
			tSelectedButton = m_tabs[tabindex];
			m_displayFriend = true;
			RefreshFriendsRank ();
		}
		else
		{
			tSelectedButton = m_tabs[tabindex];
			m_displayFriend = false;
			RefreshFriendsRank ();
		}
		
		m_currentTap = tSelectedButton;
		m_selectTabIndex = tabindex;
		
		// Every tab was set to the unselected sprite above, so only this one shows as selected.
		m_currentTap.normalSprite = "Tab1";
	}

	public override void OnShow ()
	{
		base.OnShow ();
		// 默认显示好友排行
		ChangeTab ();
	}
	#endregion

	/// <summary>
	/// 刷新Friends排行榜
	/// </summary>
	public void RefreshFriendsRank ()
	{
		// Without a successful login the list is hidden and the loading state shown; a later call
		// after login rebuilds it.
		if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess) {
			m_scrollView.gameObject.SetActive(false);
			WindowHelper.LoadingData (this, true);
			return;
		} else {
			m_scrollView.gameObject.SetActive(false);
			m_scrollView.gameObject.SetActive(true);
			WindowHelper.LoadingData (this, false);
		}

		m_scrollView.ResetPosition ();

		if (m_displayFriend) {
			// Only friends who finished this stage qualify. They are sorted by this stage's score
			// (index CurStageNum - 1) and capped at 19, so adding the player still fits the 20
			// rows.
			m_listFriendData = CloudLoginManager.Instance.CurrentUser.Friends
				.Where (p => p.FinishedStage >= GlobalVars.CurStageNum).OrderByDescending (p0 => p0.Scores [GlobalVars.CurStageNum - 1]).Take (19).ToList ();
			// 添加自己的数据
			if (LocalUser.Current.StageAvailableCount >= GlobalVars.CurStageNum) {
				// 自己有此关卡
				CloudFriendData localUserData = new CloudFriendData () {
					FinishedStage = LocalUser.Current.FinishedStageCount,
					DisplayName = CloudLoginManager.Instance.CurrentUser.DisplayName,
					Scores = LocalUser.Current.StageScores,
					HeadUrl = CloudLoginManager.Instance.CurrentUser.HeadUrl,
					FriendUserId = CloudLoginManager.Instance.CurrentUser.UserId
				};
				m_listFriendData.Add (localUserData);
			}
			// Sorting again puts the player's own entry in its place by score.
			m_listFriendData = m_listFriendData.OrderByDescending (p0 => p0.Scores [GlobalVars.CurStageNum - 1]).ToList ();

			// 刷新好友信息
			for (int i = 0; i < 20; i++) {
				// Rows past the list length are hidden, so a shorter list leaves no stale rows
				// from the other tab.
				if (i < m_listFriendData.Count) {
					CloudFriendData fd = m_listFriendData [i];
					m_friendTrans [i].gameObject.SetActive (true);

					SocialHeadTexture head = UIToolkits.FindComponent<SocialHeadTexture> (m_friendTrans [i], "SocialHead");
					// Rank is the row position plus one after sorting.
					UIToolkits.FindComponent<UILabel> (m_friendTrans [i], "Rank").text = (i + 1).ToString ();
					head.TryDisplayHead (fd.HeadUrl);
					UIToolkits.FindComponent<UILabel> (m_friendTrans [i], "PlayerName").text = fd.DisplayName;
					UIToolkits.FindComponent<UILabel> (m_friendTrans [i], "Score").text = 
							fd.Scores [GlobalVars.CurStageNum - 1].ToString ();
					if (fd.FriendUserId == CloudLoginManager.Instance.CurrentUser.UserId) {
						// 玩家自己的数据
						UIToolkits.FindComponent<UISprite> (m_friendTrans [i], "Me").gameObject.SetActive (true);
					} else {
						UIToolkits.FindComponent<UISprite> (m_friendTrans [i], "Me").gameObject.SetActive (false);
					}
					UIButton headBtn = UIToolkits.FindComponent<UIButton>(m_friendTrans[i], "SocialHead");
					// This replaces the row's click handler, the one registered in OnCreate included,
					// so a click opens the player shown.
					UIToolkits.AddChildComponentMouseClick(headBtn.gameObject, delegate {
						UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(fd.FriendUserId);
					});
				} else {
					m_friendTrans [i].gameObject.SetActive (false);
				}
			}
		} else {
			// 请求世界排行数据
			WindowHelper.LoadingData (this, true);
			string type = GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle ? "Riddle" : "Stage";
			// Each world request takes a new number; the callback compares its captured copy, so
			// only the latest request fills rows.
			int request = ++m_worldRequest;
			CloudStore.Instance.GetLevelScoreData (GlobalVars.CurStageNum, type, delegate(List<CloudLevelData> levelScores) {
				// An answer that arrives after the tab changed or a newer request is dropped.
				if (m_displayFriend || request != m_worldRequest)
					return;
				WindowHelper.LoadingData (this, false);
				// 刷新好友信息
				for (int i = 0; i < 20; i++) {
					// At most the first 20 results are shown; rows beyond the result count are
					// hidden.
					if (i < levelScores.Count) {
						CloudLevelData ld = levelScores [i];
						m_friendTrans [i].gameObject.SetActive (true);
							
						SocialHeadTexture head = UIToolkits.FindComponent<SocialHeadTexture> (m_friendTrans [i], "SocialHead");
						UIToolkits.FindComponent<UILabel> (m_friendTrans [i], "Rank").text = (i + 1).ToString ();
						head.TryDisplayHead (ld.Head);
						UIToolkits.FindComponent<UILabel> (m_friendTrans [i], "PlayerName").text = ld.DisplayName;
						// The shown score subtracts Star times 10000000 from Score: Score 30001234
						// with Star 3 shows 1234.
						UIToolkits.FindComponent<UILabel> (m_friendTrans [i], "Score").text = (ld.Score - ld.Star * 10000000).ToString ();
						if (ld.UserId == CloudLoginManager.Instance.CurrentUser.UserId) {
							// 玩家自己的数据
							UIToolkits.FindComponent<UISprite> (m_friendTrans [i], "Me").gameObject.SetActive (true);
						} else {
							UIToolkits.FindComponent<UISprite> (m_friendTrans [i], "Me").gameObject.SetActive (false);
						}

						UIButton headBtn = UIToolkits.FindComponent<UIButton>(m_friendTrans[i], "SocialHead");
						UIToolkits.AddChildComponentMouseClick(headBtn.gameObject, delegate {
							UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(ld.UserId);
						});
					} else {
						m_friendTrans [i].gameObject.SetActive (false);
					}
				}
			});
		}
	}

	private UIScrollView m_scrollView;

	// 用于切换排行榜的按钮
	private List<UIButton> m_tabs = new List<UIButton>();

	/// <summary>
	/// 当前显示的是好友还是全员
	/// </summary>
	private bool m_displayFriend;
	
	private List<CloudFriendData> m_listFriendData;

	// 排行项
	private List<Transform> m_friendTrans = new List<Transform>();

	// 当前选中的按钮
	private UIButton m_currentTap;
	
	/// <summary>
	/// Stays -1 until the first ChangeTab call.
	/// </summary>
	private int m_selectTabIndex = -1;

	// 世界排行的最新请求
	private int m_worldRequest;
}
