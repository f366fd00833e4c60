/*
 * Boots a Match3 game inside Unity and keeps its per-frame services running afterwards. Init sizes
 * the loading panel, creates the UI singletons and starts the LoadingRes coroutine. LoadingRes
 * then sets up analytics, cloud, config, saved player data, managers and login in a fixed order,
 * moving the loading bar from 0 to 100. When GameEnviroment.Instance.FastEnter is set, the cloud,
 * payment, social and several manager steps are skipped, so later code null-checks those managers.
 * Only at the end of LoadingRes is m_bLoadingFinished set, which lets DoFixedUpdate tick the
 * managers; saved state moves between the DB key store, LocalUser.Current and GlobalVars.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using BestHTTP;
using BestHTTP.Logger;
using GameAnalyticsSDK.Wrapper;
using GameAnalyticsSDK;
using UnityEngine.SceneManagement;
using CheetahCore;
using Newtonsoft.Json;
using Match3Pro.Archivement;
using Tabtale.TTPlugins;

/// <summary>
/// This is a totally dedicated file for Match3 project.
/// </summary>
public class Match3Application : BaseApplication
{
	/// <summary>
	/// Set by the constructor, and a second construction throws, so only one instance can register.
	/// </summary>
	public static Match3Application Singleton { get; private set; }
	/// <summary>
	/// Game area built by LoadGameArea on its first call and returned as is on later calls.
	/// </summary>
	GameObject m_gameArea;
	public GameObject m_loadingHead;
	public UISprite m_loadingBar;
	public GameObject m_firstTimeLabel;
	public GameObject ClipRoot;
	public bool SkipNextAdPop;

	/// <summary>
	/// Last value passed to SetLoadingProgress, on the same 0 to 100 scale.
	/// </summary>
	public static float LoadingProgress { get; set; }

	// 第一次加载所有Sprite时会卡顿约0.5秒，只在Init场景中加载。
	protected bool m_bLoadingFinished = false;
	/// <summary>
	/// Raised from 1 to 12 as LoadLocalData passes each stage. The catch around that call in
	/// LoadingRes puts this number into its analytics event, showing how far loading got before the
	/// exception.
	/// </summary>
	private int loadLocalDataStep = 0;
	protected static int loadingTick;

	public bool LoadingFinished {
		get { return m_bLoadingFinished; }
		private set{}
	}

	/// <summary>
	/// Login and Game get their default implementations; any other state number gives null.
	/// </summary>
	protected override State DoCreateState(int statEnum)
	{
		switch((StateEnum)statEnum)
		{
		case StateEnum.Login:
			return new LoginStateDefaultImpl();
		case StateEnum.Game:
			return new GameStateDefaultImpl();
		}
		return null;
	}

	protected virtual void ExceptionProcessor(Exception e)
	{
		Debug.LogError("[Application Update] " + e.Message + " " + e.StackTrace);
	}

	/// <summary>
	/// The first instance stores itself as Singleton; constructing another throws a plain
	/// Exception, so the scene must hold only one.
	/// </summary>
	public Match3Application()
	{
		if(Singleton == null)
		{
			Singleton = this;
		}
		else
		{
			throw new Exception();
		}
		CalcWH();
	}
	
	public override void Init()
	{
		base.Init();

		var loadingPanel = GameObject.Find("LoadingPanel");
		// The loading panel is scaled by screen height over 1136: a 568 high screen scales it to
		// 0.5, and a 1136 high one leaves it at 1.
		float fitScale = (BaseApplication.BaseSingleton.Height / 1136.0f);
		loadingPanel.transform.localScale = new Vector3(fitScale, fitScale, 1.0f);

		Application.runInBackground = true;
		new UIWindowManager();
		new TextTable();
		new UIDrawer();
		
		// Both must be found before LoadingRes starts, because SetLoadingProgress writes to the
		// bar on the coroutine's first step.
		m_loadingHead = GameObject.Find("LoadingHead");
		m_loadingBar = GameObject.Find("LoadingBar").GetComponent<UISprite>();

		GameEnviroment.Instance.ChannelName = GameEnviroment.Instance.GetChannelName();

		Debug.Log("ChannelName = " + GameEnviroment.Instance.ChannelName);

		Debug.Log("Sys Mem = " + SystemInfo.systemMemorySize);

		m_startAppTime = Time.realtimeSinceStartup;

		// The key names are handed to DB before the coroutine reads or writes any of them;
		// LoadLocalData reads Coins, PetPoint and the stage counts later on.
		DB.InitEncryptionField("Coins", "StageAvailableCount", "FinishedStageCount", "PetPoint", "CurMission", "CurMissionProgress");

		StartCoroutine(LoadingRes ("a", "b"));
	}
	
	public virtual void OnInit()
	{

	}

	/// <summary>
	/// Instantiates the color mask and the HUD prefab under NGUIRootUI/CenterAnchor at zero offset
	/// and unit scale. The mask goes to CameraEffectManager.Singleton, which LoadingRes creates, so
	/// this must run after that point.
	/// </summary>
	public virtual void EnterLoading()
	{
		// 加载黑屏
		GameObject UIHead = GameObject.Find("NGUIRootUI/CenterAnchor");
		
		GameObject colorMask = Resources.Load("StartObjects/ColorMaskSprite") as GameObject;
		GameObject instColorMask = UnityEngine.Object.Instantiate(colorMask);
		instColorMask.transform.parent = UIHead.transform;
		instColorMask.transform.localPosition = new Vector3(0, 0, 0);
		instColorMask.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		instColorMask.name = "ColorMaskSprite";
		CameraEffectManager.Singleton.SetColorMask(instColorMask.GetComponent<UISprite>());
		
		// UIHUD特效
		GameObject uiHudObj = Resources.Load("UIPerfab/UIHud") as GameObject;
		GameObject ins = UnityEngine.Object.Instantiate(uiHudObj);
		ins.transform.parent = UIHead.transform;
		ins.transform.localPosition = new Vector3(0, 0, 0);
		ins.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		ins.name = "UIHud";
	}

	protected override void DoFixedUpdate()
	{
		base.DoFixedUpdate();

		// Nothing is ticked until LoadingRes finishes, since most of these managers are created
		// partway through it.
		if(!m_bLoadingFinished)
		{
			return;
		}

		// GameUserItemManager and InGameNoticeManager are constructed on every path through
		// LoadingRes, so they are called without a check. The rest are null-checked, and
		// CloudStore, ArchivementManager and RankManager are only created when FastEnter is off.
		GameUserItemManager.Instance.Update();

		if(CloudStore.Instance != null)
		{
			CloudStore.Instance.Update();
		}

		if(ArchivementManager.Instance != null)
		{
			ArchivementManager.Instance.Update();
		}

		InGameNoticeManager.Instance.Update();

		if(RankManager.Singleton != null)
		{
			RankManager.Singleton.Update();
		}

		WindowHelper.Update();

		if(SocialLoginManager.Instance != null)
		{
			SocialLoginManager.Instance.Update();
		}

		if(HudManager.Instance != null)
		{
			HudManager.Instance.Update();
		}
	}

	public override void OnApplicationQuit()
	{
		base.OnApplicationQuit ();

		// Everything below needs GlobalVars.InitFinished; until then quitting only runs the base
		// handler.
		if(!GlobalVars.InitFinished)
		{
			return;
		}

		// Quitting with zero hearts is recorded in the pay score as NoHeartQuit.
		if(HeartManager.HeartCount == 0)
		{
			LocalUser.Current.ChangePayScore(PayScores.NoHeartQuit);
		}

		if(GlobalVars.UsePush == 1 && NotificationManager.Singleton != null)
		{
			NotificationManager.Singleton.PushNotification();
		}

		// 保证每次退出游戏时，记录被保存下来向中央服务器提交
		if(LocalUser.Current != null && LocalUser.Current.GameStatistics != null)
		{
			LocalUser.Current.GameStatistics.Save();
		}
	}

	public override void OnApplicationPause(bool bPause)
	{
		base.OnApplicationPause(bPause);

		if(!GlobalVars.InitFinished)
		{
			return;
		}

		Debug.Log("App Paused = " + bPause);
        // On pause the statistics are saved before the social manager is told; on resume only the
        // social manager is told.
        if (bPause)
        {
			LocalUser.Current.GameStatistics.Save();

			if (SocialLoginManager.Instance != null)
			{
				SocialLoginManager.Instance.OnPause();
			}
        }
        else
        {
			if(SocialLoginManager.Instance != null)
			{
				SocialLoginManager.Instance.OnResume();
			}
        }
	}

	// Data to Analytics of TalkingGameData
	public void SubmitUseItemData(string itemName)
	{
		// An item named "None" is logged as an error and nothing is sent.
		if(itemName == "None")
		{
			Debug.LogError("Item None");
			return;
		}

		if(GameEnviroment.Instance.EnableTD)
		{
			// TalkingData item names carry the game mode. Item X used in challenge mode is sent as
			// "Challenge_X", in riddle mode as "Riddle_X", and otherwise as "X".
			if(GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
			{
				TDGAItem.OnUse("Challenge_" + itemName, 1);
			}
			else if(GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
			{
				TDGAItem.OnUse("Riddle_" + itemName, 1);
			}
			else
			{
				TDGAItem.OnUse(itemName, 1);
			}
		}

		if(GameEnviroment.Instance.EnableGA)
		{
			string eventId = string.Format("{0}Stage", GlobalVars.CurStageNum);
			// UsedItemCount counts every use while GA is on. Only the first use, when the count is
			// 0, sends the FirstUseItem event with the play time; on stage 12 that event is
			// "FirstUseItem:12Stage".
			int usedItemCount = DB.GetInt("UsedItemCount", 0);
			if(usedItemCount == 0)
			{
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("FirstUseItem:" + eventId, GetPlayTime());
			}
			DB.SetInt("UsedItemCount", usedItemCount + 1);
		}
	}
	
	/// <summary>
	/// Copies saved player data from DB into LocalUser.Current and GlobalVars, first writing
	/// defaults for missing keys. It needs LocalUser.Current and CapsConfig to exist. An exception
	/// partway leaves the remaining fields unread, and LoadingRes catches it and reports
	/// loadLocalDataStep.
	/// </summary>
	public virtual void LoadLocalData()
	{
		try
		{
			new ServerFlag();
		}
		catch (Exception ex)
		{
			Debug.LogError("1:" + ex);
		}
		if(LocalUser.Current == null)
		{
			Debug.LogError("2:LocalUser.Current is null");
		}

		// A saved token shorter than 60 characters, on the ZYMobile server type, is moved from
		// "kiitoken" to "savedtoken" and the in-memory token is cleared.
		if(DB.HasKey("kiitoken") && CloudInitializing.Instance != null && DB.GetString("kiitoken").Length < 60 && CloudInitializing.Instance.ServerType == CloudServerType.ZYMobile)
		{
			DB.SetString("savedtoken", DB.GetString("kiitoken"));
			DB.DeleteKey("kiitoken");
			CloudInitializing.Instance.Token = null;
		}
		
		loadLocalDataStep = 1;
		
		// Each default is written only when its key is absent, so existing values are left as they
		// are.
		if(!DB.HasKey("HasBuyStartPack"))
		{
			DB.SetInt("HasBuyStartPack", 0);
		}
		if(!DB.HasKey("HasBuySalePackage"))
		{
			DB.SetInt("HasBuySalePackage", 0);
		}
		if(!DB.HasKey("LastShowSalePackageDay"))
		{
			DB.SetInt("LastShowSalePackageDay", 0);
		}
		if(!DB.HasKey("LastConfigDownloadDay"))
		{
			DB.SetInt("LastConfigDownloadDay", 0);
		}
		if(!DB.HasKey("UsePush"))
		{
			DB.SetInt("UsePush", 1);
		}
		if(!DB.HasKey("HasGiveFacebookGold"))
		{
			DB.SetInt("HasGiveFacebookGold", 0);
		}
		if(!DB.HasKey("StageAvailableCount"))
		{
			// A missing StageAvailableCount is seeded from the value LocalUser.Current already
			// holds.
			DB.SetInt("StageAvailableCount", LocalUser.Current.StageAvailableCount);
		}
		if(!DB.HasKey("HasPay5MoreStepWithMoney"))
		{
			DB.SetInt("HasPay5MoreStepWithMoney", 0);
		}
		if(!DB.HasKey("ChallengeDay"))
		{
			DB.SetInt("ChallengeDay", 0);
		}
		if(!DB.HasKey("Reputation"))
		{
			DB.SetInt("Reputation", 0);
		}
		if(!DB.HasKey("PetPoint"))
		{
			DB.SetInt("PetPoint", 0);
		}
		if(!DB.HasKey("Sentiment"))
		{
			DB.SetInt("Sentiment", 0);
		}
		if(!DB.HasKey("DisplayName"))
		{
			DB.SetString("DisplayName", "User");
		}
		
		if(!DB.HasKey("LocalHead"))
		{
			DB.SetInt("LocalHead", 1);
		}
		if(!DB.HasKey("ChallengeTakePetCount"))
		{
			DB.SetInt("ChallengeTakePetCount", 1);
		}
		if(!DB.HasKey("NeedSaveUserInfo"))
		{
			DB.SetInt("NeedSaveUserInfo", 0);
		}
		if(!DB.HasKey("GameStatistics"))
		{
			DB.SetString("GameStatistics", string.Empty);
		}
		if(!DB.HasKey("SentimentChance"))
		{
			DB.SetInt("SentimentChance", 3);
		}
		if(!DB.HasKey("RollbackVersion"))
		{
			DB.SetInt("RollbackVersion", CustomConfig.clientVersionNumber);
		}
		if(!DB.HasKey("GuideRewardLevel"))
		{
			DB.SetInt("GuideRewardLevel", 0);
		}
		// Read here, before the key is overwritten with the current total further down, so it
		// still holds the previous run's stage total, or 100 if it was never stored.
		int localTotalStageCount = DB.GetInt("LocalTotalStageCount", 100);
		
		loadLocalDataStep = 2;
		
		LocalUser.Current.StageAvailableCount = DB.GetInt("StageAvailableCount");
		LocalUser.Current.FinishedStageCount = DB.GetInt("FinishedStageCount");
		
		loadLocalDataStep = 3;
		
		// Clamps the available stage into 1 to TotalStageCount: 0 becomes 1, and with 500 stages
		// 520 becomes 500.
		if(LocalUser.Current.StageAvailableCount == 0)
		{
			LocalUser.Current.StageAvailableCount = 1;
		}
		
		if(LocalUser.Current.StageAvailableCount > CapsConfig.TotalStageCount)
		{
			LocalUser.Current.StageAvailableCount = CapsConfig.TotalStageCount;
		}
		
		loadLocalDataStep = 4;
		
		GlobalVars.LocalTotalStageCount = localTotalStageCount;
		// VersionUp is set when the player finished every stage of the previous total and the
		// current config has more. For example, 100 finished out of a stored 100, with 120 stages
		// now configured.
		if(LocalUser.Current.FinishedStageCount == localTotalStageCount)
		{
			if(CapsConfig.TotalStageCount > localTotalStageCount)
			{
				GlobalVars.VersionUp = true;
			}
		}

		LocalUser.Current.CurStageNum = LocalUser.Current.StageAvailableCount;
		PaymentManager.PurchaseInTotal = DB.GetFloat("PurchaseInTotal");
		// Stars and scores are read as arrays sized by the current totals; riddles use three
		// entries per level.
		LocalUser.Current.StageStars = DB.GetIntArray("StageStars", 0, CapsConfig.TotalStageCount);
		LocalUser.Current.RiddleStars = DB.GetIntArray("RiddleStars", 0, RiddleManager.MAX_LEVEL * 3);
		LocalUser.Current.RiddleScores = DB.GetIntArray("RiddleScores", 0, RiddleManager.MAX_LEVEL * 3);

		loadLocalDataStep = 5;
		
		LocalUser.Current.SumStars();
		LocalUser.Current.StageScores = DB.GetIntArray("StageScores", 0, CapsConfig.TotalStageCount);
		LocalUser.Current.HasBuyGiftBags = DB.GetIntArray("HasBuyGiftBags", 0, 100);
		
		loadLocalDataStep = 6;
		
		LocalUser.Current.NeedMoveHeadToNextStage = DB.GetInt("NeedMoveHeadToNextStage");
		LocalUser.Current.CurMissionProgress = DB.GetInt("CurMissionProgress");
		LocalUser.Current.StageFTUEFinished = DB.GetInt("StageFTUEFinished");
		
		LocalUser.Current.Reputation = DB.GetInt("Reputation");
		LocalUser.Current.Sentiment = DB.GetInt("Sentiment");
		LocalUser.Current.PetPoint = DB.GetInt("PetPoint");
		LocalUser.Current.DisplayName = DB.GetString("DisplayName");
		LocalUser.Current.LocalHead = DB.GetString("LocalHead", "1");

		LocalUser.Current.LastWatchChallengeVideoTick = DB.GetLong("LastWatchChallengeVideoTickL", 0);
		LocalUser.Current.LastWatchGiftTick = DB.GetLong("LastWatchGiftTickL", 0);
		LocalUser.Current.LastWatchFreeCoinsVideoTick = DB.GetLong("LastWatchFreeCoinsVideoTickL", 0);
		LocalUser.Current.LastWatchHeartVideoTick = DB.GetLong("LastWatchHeartVideoTickL", 0);
		
		try
		{
			// A head that isn't a URL is treated as a number and capped at 6, so "9" becomes "6";
			// any exception is logged and the value stays as read.
			if(!LocalUser.Current.LocalHead.Contains("http"))
			{
				LocalUser.Current.LocalHead = Math.Min(6, LocalUser.Current.LocalHead.ToInt()).ToString();
			}
		}
		catch (Exception ex)
		{
			Debug.LogError("3:" + ex);
		}
		
		loadLocalDataStep = 7;
		
		LocalUser.Current.ChallengeTakePetCount = DB.GetInt("ChallengeTakePetCount");
		LocalUser.Current.SentimentChance = DB.GetInt("SentimentChance");
		LocalUser.Current.Coins = DB.GetInt("Coins");
		LocalUser.Current.FreeItems = DB.GetString("FreeItems");
		
		LocalUser.Current.VipStartDay= DB.GetInt("VipStartDay");
		LocalUser.Current.VipRewardedDay= DB.GetInt("VipRewardedDay");
		LocalUser.Current.VipGetRewardDay = DB.GetInt("VipGetRewardDay");
		LocalUser.Current.DailyGetRewardDay = DB.GetInt("DailyGetRewardDay");

		LocalUser.Current.DailyRewardedDay = DB.GetInt("DailyRewardedDay");
		
		loadLocalDataStep = 8;

		LocalUser.Current.HardScore = DB.GetFloat("HardScore", 15.0f);
		LocalUser.Current.TotalStep = DB.GetInt("TotalStep", 0);
		LocalUser.Current.HardScoresCountArray = DB.GetIntArray("HardScoresCountArray", 0, 25);
		LocalUser.Current.PayScore = DB.GetFloat("PayScore", 15.0f);
		LocalUser.Current.PayScoresCountArray = DB.GetIntArray("PayScoresCountArray", 0, 25);
		LocalUser.Current.HasPassedChallenge = DB.GetIntArray("HasPassedChallenge", 0, 5);
		loadLocalDataStep = 9;

		if(GameEnviroment.Instance.UseChallenge)
		{
			ChallengeManager.HasOpenChallenge = DB.GetInt("HasOpenChallenge");
			// Once the available stage reaches OpenChallengeStageNum, the challenge opens and the
			// flag is stored, so it stays open on later runs. With UseChallenge off the flag is
			// forced to 0 without touching DB.
			if(ChallengeManager.HasOpenChallenge == 0 && LocalUser.Current.StageAvailableCount >= CapsConfig.Instance.OpenChallengeStageNum)
			{
				ChallengeManager.HasOpenChallenge = 1;
				DB.SetInt("HasOpenChallenge", 1);
			}
		}
		else
		{
			ChallengeManager.HasOpenChallenge = 0;
		}
		
		loadLocalDataStep = 10;

		GameEnviroment.Instance.UseShaderEffects = DB.GetInt("MoreEffect") > 0;
		
		ChallengeManager.CanGetChallengeRewardLevelToday = DB.GetIntArray("CanGetChallengeRewardLevelToday", 0, 5);
		
		GlobalVars.CurStageNum = LocalUser.Current.StageAvailableCount;

		loadLocalDataStep = 11;

		// When no finished count was ever stored, it is rebuilt from the scores as the index of
		// the last stage with a positive score, plus one. Scores 10, 0, 5, 0 give 3, and all zeros
		// give 0. NeedSaveUserInfo is then raised and stored.
		if(!DB.HasKey("FinishedStageCount"))
		{
			LocalUser.Current.FinishedStageCount = Array.FindLastIndex(LocalUser.Current.StageScores, score => score > 0) + 1;

			DB.SetInt("FinishedStageCount", LocalUser.Current.FinishedStageCount);
			GlobalVars.NeedSaveUserInfo++;
			DB.SetInt("NeedSaveUserInfo", GlobalVars.NeedSaveUserInfo);
		}

		loadLocalDataStep = 12;
		
		GlobalVars.NeedPlayArearTip = DB.GetInt("NeedPlayArearTip");
		GlobalVars.UsePush = DB.GetInt("UsePush");
		GlobalVars.NeedSaveUserInfo = DB.GetInt("NeedSaveUserInfo");
		GlobalVars.HasComment = DB.GetInt("HasComment");
		GlobalVars.ABTest = DB.GetInt("ABTest");

		LocalUser.Current.LastLoginDay = DB.GetInt("LastLoginDay", 0);
		LocalUser.Current.LastLoginToServerDay = DB.GetInt("LastLoginToServerDay", 0);
		LocalUser.Current.LastOpenChallengeUIDay = DB.GetInt("LastOpenChallengeUIDay", -1);
		LocalUser.Current.LastClickChallengeStartDay = DB.GetInt("LastClickChallengeStartDay", -1);
		GlobalVars.JoinChallengeDays = DB.GetInt("JoinChallengeDays");
		GlobalVars.JoinChallengeTimes = DB.GetInt("JoinChallengeTimes");

		// Stores the current total so the next run's version comparison above sees it.
		DB.SetInt("LocalTotalStageCount", CapsConfig.TotalStageCount);

		// On the first run MaxHeartCount falls back to the default and stores it; ReadHeart runs
		// only after the maximum is set.
		if(DB.HasKey("MaxHeartCount"))
		{
			HeartManager.MaxHeartCount = DB.GetInt("MaxHeartCount");
		}
		else
		{
			HeartManager.MaxHeartCount = HeartManager.DefaultMaxHeartCount;
			DB.SetInt("MaxHeartCount", HeartManager.DefaultMaxHeartCount);
		}
		
		HeartManager.ReadHeart();
	}

	public virtual void OnLoadingSteps(int step)
	{

	}
	
	IEnumerator LoadingRes(string id, string url)
	{
		// Each yield return 0 waits one frame so the loading bar can redraw between steps; the
		// shown value only rises, from 0 to 100.
		int progress = 0;
		SetLoadingProgress(0);
		yield return 0;

		// The statistics string is read from DB here and parsed in RunAsync. The wait loop further
		// down holds loading until LocalUser.Current.GameStatistics is set.
		string statistics = DB.GetString("GameStatistics");
		BaseApplication.BaseSingleton.RunAsync(delegate {
			LocalUser.Current.InitStatisticsData(statistics);
		}, delegate {
			
		});

		HTTPUpdateDelegator.CheckInstance();
		
		HTTPManager.KeepAliveDefaultValue = true;
		
		// Cache maintenance runs with a 14 day age limit and a 50 MB size limit.
		BestHTTP.Caching.HTTPCacheService.BeginMaintainence(new BestHTTP.Caching.HTTPCacheMaintananceParams(TimeSpan.FromDays(14), 1024 * 1024 * 50));
		
		progress = 1;
		SetLoadingProgress(progress);
		yield return 0;
		
		InitAnalytics();

		progress = 5;
		SetLoadingProgress(progress);
		yield return 0;

		// Devices reporting under 600 MB of system memory get low memory mode and effect level 0.
		// Others get effect level 1, which CheckFirstRun needs before it turns shader effects on.
		if(SystemInfo.systemMemorySize < 600)
		{
			GlobalVars.LowMemMode = true;

			if(GameEnviroment.Instance.EnableGA)
			{
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Mem Not Enough");
			}
			
			if(GameEnviroment.Instance.EnableTD)
			{
				TDGAMission.OnBegin("内存不足");
				TDGAMission.OnCompleted("内存不足");
			}
		}
		
		Debug.Log("SystemInfo.systemMemorySize = " + SystemInfo.systemMemorySize);
		
		if(SystemInfo.systemMemorySize < 600)
		{
			GameEnviroment.Instance.EffectLevel = 0;
			Debug.Log("GameEnviroment.Instance.EffectLevel = 0");
		}
		else
		{
			GameEnviroment.Instance.EffectLevel = 1;
			Debug.Log("GameEnviroment.Instance.EffectLevel = 1");
		}
		
		if(!GameEnviroment.Instance.FastEnter)
		{
			new CloudStore();
			new CloudLoginManager();
			new CloudSyncManager();
			
			progress = 6;
			SetLoadingProgress(progress);
			yield return 0;
		}
		
		if(!GameEnviroment.Instance.FastEnter)
		{
			CloudLoginManager.Instance.LoadDownloadConfig();
		}

		new CapsConfig();
		// LoadGiftBag takes a callback; payment is initialised inside it, and only when FastEnter
		// is off.
		CapsConfig.Instance.LoadGiftBag(
		() => {
			if(!GameEnviroment.Instance.FastEnter)
			{
				Initor.InitPayment();
				PaymentManager.GetInstance().Init();
			}
		});

		progress = 7;
		SetLoadingProgress(progress);
		yield return 0;
		
		if(GameEnviroment.Instance.EnableTD)
		{
			TDGAMission.OnBegin("Init_1");
			TDGAMission.OnCompleted("Init_1");
		}

		progress = 15;
		SetLoadingProgress(progress);
		yield return 0;
		
		if(GameEnviroment.Instance.EnableTD)
		{
			TDGAMission.OnBegin("Init_2");
			TDGAMission.OnCompleted("Init_2");
		}
		
		Debug.Log("Cur client version = " + CustomConfig.clientVersionNumber);

		// A changed client version records the old one as LastClientVersion and RollbackVersion
		// and drops the downloaded config and resources. A stored 10 with a current 11 leaves
		// LastClientVersion 10, RollbackVersion 10 and ClientVersion 11.
		if(CustomConfig.clientVersionNumber != DB.GetInt("ClientVersion"))
		{
			GlobalVars.LastClientVersionNumber = DB.GetInt("ClientVersion");
			DB.SetInt("LastClientVersion", GlobalVars.LastClientVersionNumber);
			DB.SetInt("RollbackVersion", DB.GetInt("ClientVersion"));
			DB.SetInt("ClientVersion", CustomConfig.clientVersionNumber);
			DB.DeleteKey("DownloadedConfigVersion");
			DB.DeleteKey("DownloadedConfigContent");
			DB.DeleteKey("DownloadedNetResource");
		}
		else
		{
			GlobalVars.LastClientVersionNumber = DB.GetInt("LastClientVersion");
		}

		CapsConfig.Instance.LoadItems();

		progress = 26;
		SetLoadingProgress(progress);
		yield return 0;
		
		//Load from local
		try
		{
			// Runs after CapsConfig exists and its items are loaded, since the stage totals read
			// here come from it.
			LoadLocalData();
		}
		catch(Exception ex)
		{
			GA_Wrapper.AddDesignEvent("Init crash at LoadLocalData " + loadLocalDataStep);
			Debug.LogError(ex);
		}
		
		OnLoadingSteps(1);
		
		//初始化状态时，检测是否是从定时消息进入
		NotificationManager.NotificationType type = NotificationManager.Singleton.GetPushType ();
		if(type != NotificationManager.NotificationType.None)
		{
			Debug.Log("notice success!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!"); // 点击定时返回
			if(GameEnviroment.Instance.EnableGA)
			{
				string eventId = string.Format("PushBackClick:Day{0:D3}_" + type.ToInt(), ((GlobalVars.ServerTime.DayOfYear - LocalUser.Current.LastLoginDay + 365) % 365));
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent(eventId);
				
				eventId = string.Format("PushBackClick:Day{0:D3}", ((GlobalVars.ServerTime.DayOfYear - LocalUser.Current.LastLoginDay + 365) % 365));
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent(eventId);
			}
			
			NotificationManager.Singleton.RemovePushBackFlag ();
		}

		// CheckFirstRun sets PlayDays and, on a first run, the PlayTime key; PlayTime is read just
		// after it and PlayDays is used by RefreshLoginCount, so this call must come first.
		CheckFirstRun ();
		m_playTime = DB.GetFloat("PlayTime");

		if(!GameEnviroment.Instance.FastEnter)
		{
			RefreshLoginCount();
			SocialLoginManager.Init ();
			CloudSyncManager.Instance.InitCustomerSyncMethod();
		}
		
		progress = 30;
		SetLoadingProgress(progress);
		yield return 0;

		if(!GameEnviroment.Instance.FastEnter)
		{
			// Login is attempted only after the cloud managers are built and
			// SocialLoginManager.Init has run.
			TryToLogin();

			progress = 40;
			SetLoadingProgress(progress);
			yield return 0;
		}
		
		OnLoadingSteps(2);
		
		GlobalVars.cameraGame = GameObject.Find("NGUIRootGameArea/Camera");
		GlobalVars.cameraUI = GameObject.Find("NGUIRootUI/CameraUI");

		if(GameEnviroment.Instance.EnableTD)
		{
			TDGAMission.OnBegin("Init_4");
			TDGAMission.OnCompleted("Init_4");
		}
		
		GlobalVars.InvokeStarterStep(StarterStep.GameInited);

		if(GameEnviroment.Instance.GetSDKName() == "oppo")
		{
			GlobalVars.Ads = new OppoAdsAdapter();
		}
		else
		{
			GlobalVars.Ads = new AdsAdapter();
		}
		
		// Ad removal counts as bought when the AdsRemoved flag is 1 or when PurchaseInTotal,
		// loaded from DB in LoadLocalData, exceeds 4.8.
		if(DB.GetInt("AdsRemoved") == 1 || PaymentManager.PurchaseInTotal > 4.8f)
		{
			GlobalVars.Ads.HasBuyRemoveAds = true;
		}
		else
		{
			GlobalVars.Ads.HasBuyRemoveAds = false;
		}

		try
		{
			KTPlay.SetNotificationEnabled(false);
		}
		catch(System.Exception e)
		{
			Debug.LogError(e);
		}

		progress = 48;
		SetLoadingProgress(progress);
		yield return 0;

		OnLoadingSteps(4);
		
		if(GameEnviroment.Instance.EnableTD)
		{
			TDGAMission.OnBegin("Init_5");
			TDGAMission.OnCompleted("Init_5");
		}
		
		if(!GameEnviroment.Instance.FastEnter)
		{
			// These managers exist only when FastEnter is off, which is why DoFixedUpdate and the
			// wait loop below check for them.
			new RiddleManager();
			new ActivityManager();
			
			//Level Comment
			new LevelCommentManager();

			//Archivement
			new ArchivementManager();

			//Tree
			new TreeManager();
			
			progress = 60;
			SetLoadingProgress(progress);
			yield return 0;
		}
		
		new InGameNoticeManager();
		new CameraEffectManager();
		new FilterWord();

		if(GameEnviroment.Instance.EnableTD)
		{
			TDGAMission.OnBegin("Init_6");
			TDGAMission.OnCompleted("Init_6");
		}
		
		//UserItem
		new GameUserItemManager();

		progress = 64;
		SetLoadingProgress(progress);
		yield return 0;
		

		if(GameEnviroment.Instance.EnableTD)
		{
			TDGAMission.OnBegin("Init_7");
			TDGAMission.OnCompleted("Init_7");
		}
		
		if(!GameEnviroment.Instance.FastEnter)
		{
			new PetManager();
			
			//闯关宠物评分对应色彩
			Initor.InitPetScoreColor();

			new RankManager();
			
			progress = 72;
			SetLoadingProgress(progress);
			yield return 0;
		}

		new MissionManager();
		
		OnLoadingSteps(3);
		
		progress = 80;
		SetLoadingProgress(progress);
		yield return 0;
		
		if(GameEnviroment.Instance.EnableTD)
		{
			TDGAMission.OnBegin("Init_8");
			TDGAMission.OnCompleted("Init_8");
		}

		NotificationManager.Singleton.RemoveAllLocalNotifications();

		progress = 82;
		SetLoadingProgress(progress);
		yield return 0;
		
		// With shader effects on, one sphere and one shock wave effect are added during loading,
		// as the log line says, to cache them.
		if(GameEnviroment.Instance.UseShaderEffects)
		{
			Debug.Log("Cache shader effects...");
			CameraEffectManager.Singleton.AddShpereEffect(10000, 10000);
			CameraEffectManager.Singleton.AddShockWavesEffect(10000, 10000);
		}
		
		OnLoadingSteps(5);
		
		if(GameEnviroment.Instance.EnableTD)
		{
			TDGAMission.OnBegin("Init_9");
			TDGAMission.OnCompleted("Init_9");
		}
		
		progress = 84;
		SetLoadingProgress(progress);
		yield return 0;
		
		CapsConfig.Instance.LoadBlockerTips();
		
		progress = 90;
		SetLoadingProgress(progress);
		yield return 0;

		progress = 90;
		float lastCheckProgressTime = Time.realtimeSinceStartup;
		// Waits one frame at a time until the overridable CheckLoadingFinished is true and the
		// statistics exist. With FastEnter off it also waits for CloudStore, ArchivementManager
		// and FilterWord to report their init done. Meanwhile FTUE is reinitialised whenever
		// FtueManager asks for a reload.
		while (!CheckLoadingFinished() || LocalUser.Current.GameStatistics == null || (!GameEnviroment.Instance.FastEnter && (!CloudStore.isInitFinished || !ArchivementManager.isInitFinished || !FilterWord.isInitFinished)))
		{
			if(FtueManager.Instance != null && FtueManager.IsNeedReload())
			{
				FtueManager.Instance.InitFtue();
			}

			if(LocalUser.Current.GameStatistics == null)
			{
				Debug.Log("LocalUser.Current.GameStatistics == null");
			}

			Debug.Log("************** wait async loading ServerManager.isInitFinished = " + CloudStore.isInitFinished + " ArchivementManager.isInitFinished = " + ArchivementManager.isInitFinished + " FilterWord.isInitFinished = " + FilterWord.isInitFinished);
			
			if(Time.realtimeSinceStartup - lastCheckProgressTime > .05f)
			{
				if(progress < 96)
				{
					progress += 2;
				}
				lastCheckProgressTime = Time.realtimeSinceStartup;
			}
			yield return new WaitForEndOfFrame();
		}
		
		OnLoadingSteps(6);

		if(GameEnviroment.Instance.EnableTD)
		{
			TDGAMission.OnBegin("Init_10");
			TDGAMission.OnCompleted("Init_10");
		}

		// Statistics Init and the achievement refresh need the async work above finished and
		// ArchivementManager present, and FastEnter leaves that manager out.
		if(!GameEnviroment.Instance.FastEnter)
		{
			// After everything is loaded
			LocalUser.Current.GameStatistics.Init();
			ArchivementManager.Instance.RefreshArchivement();
		}

		progress = 98;
		SetLoadingProgress(progress);
		yield return 0;
		
		// The Login state is entered before the login window is shown.
		ChangeState((int)StateEnum.Login);

		progress = 100;
		SetLoadingProgress(progress);
		yield return 0;

		GlobalVars.CurAppFlow = TAppFlow.LoginScreen;
		UILogin uiLogin = UIWindowManager.Singleton.GetUIWindow<UILogin>();
		uiLogin.ShowWindow();
		
		if(GlobalVars.UseMusic)
		{
			AudioController.PlayMusic("MapMusic");
		}
		
		if(PetManager.Singleton != null)
		{
			PetManager.Singleton.InitStage2();
		}
		
		LoadServerLocalization();
		
		// Set last, so DoFixedUpdate starts ticking managers only after every step above has run.
		m_bLoadingFinished = true;
	}

	/// <summary>
	/// Hook for subclasses to hold the wait loop in LoadingRes; the base returns true, so only the
	/// statistics and manager init gate that loop.
	/// </summary>
	public virtual bool CheckLoadingFinished()
	{
		return true;
	}

	/// <summary>
	/// 加载关卡,支持异步加载
	/// </summary>
	public void LoadLevel(string levelName)
	{
		StartCoroutine(LoadLevelEnumerator(levelName));
	}
	/// <summary>
	/// 加载关卡,支持异步加载
	/// </summary>
	public IEnumerator LoadLevelEnumerator(string levelName)
	{
		// Waits for the scene load to finish, then tells the current state through OnLoadLevel.
		AsyncOperation asynOperation = SceneManager.LoadSceneAsync(levelName);
		yield return asynOperation;
		Debug.Log("Loading complete");
		mCurGameState.OnLoadLevel();
	}

	/// <summary>
	/// Loging to Server.
	/// </summary>
	protected void TryToLogin()
	{
		// Offline mode skips the network entirely. Otherwise a login is attempted only when some
		// internet is reachable, with no retry here. Exceptions are logged as a warning so loading
		// goes on.
		try
		{
			if(GameEnviroment.Instance.OffLineMode)
			{
				CloudLoginManager.Instance.OffLineMode();
			}
			else if(Application.internetReachability != NetworkReachability.NotReachable)
			{
				GlobalVars.LoginTryCount++;
				GlobalVars.LoginStartTime = Timer.GetSysTimeSinceStartUp();
				
				if(GameEnviroment.Instance.EnableGA)
				{
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LoginTrack:TryTo Login");
				}
				
				if(UIWindowManager.Singleton != null)
				{
					UIWindowManager.Singleton.GetUIWindow<UICloudConnect>().ShowWifiState();
				}
				
				// For kii login
				CloudLoginManager.SetupDeviceId();
				
				CloudLoginManager.Instance.AutoLogin ();
				
				// The social login is repeated only when one already exists.
				if (SocialLoginManager.Instance.HasLogined ())
				{
					SocialLoginManager.Instance.Login(null, null);
				}
			}
		}
		catch (System.Exception e)
		{
			Debug.LogWarning("Can't connect to Kii Cloud" + e.Message + "  " + e.StackTrace);
		}
	}
	
	// Check if this is the first run
	protected void CheckFirstRun()
	{
		// A missing PlayTime key marks the first run: the start date is stored and shader effects
		// are decided once. On later runs PlayDays is the whole number of days since the stored
		// start date, so 2.7 days gives 2. Duration keeps the span positive if the clock is behind
		// the stored date.
		try
		{
			// Local2Server
			if(!DB.HasKey("PlayTime"))
			{
				// 第一次启动
				DB.SetString("StartDate", Convert.ToString(System.DateTime.Now));
				
				Debug.Log("Shader Level = " + SystemInfo.graphicsShaderLevel);
				
				int shaderLevel = SystemInfo.graphicsShaderLevel;
				// Shader effects turn on only with shader level 30 or above and effect level 1
				// from the memory check; the choice is stored in MoreEffect, which LoadLocalData
				// reads on later runs.
				if(shaderLevel >= 30 && GameEnviroment.Instance.EffectLevel == 1)
				{
					Debug.Log("Open Shader Effects");
					GameEnviroment.Instance.UseShaderEffects = true;
					DB.SetInt("MoreEffect", 1);
				}
				else
				{
					Debug.Log("Close Shader Effects");
					GameEnviroment.Instance.UseShaderEffects = false;
					DB.SetInt("MoreEffect", 0);
				}
				
				DB.SetFloat("PlayTime", 0);
			}
			else
			{
				// 非第一次启动，保存游玩天数
				if(DB.HasKey("StartDate"))
				{
					string startDateString = DB.GetString("StartDate");
					DateTime startDate = Convert.ToDateTime(startDateString);
					TimeSpan span = System.DateTime.Now.Subtract(startDate).Duration();
					GlobalVars.PlayDays = (int)span.TotalDays; 
				}
			}
		}
		catch (Exception ex)
		{
			Debug.Log(ex.Message);
		}
		
		// Music and sound effects default to on and are stored on the first run; afterwards a
		// stored 1 means on.
		if(!DB.HasKey("Music"))
		{
			DB.SetInt("Music", 1);
			DB.SetInt("SFX", 1);
			
			GlobalVars.UseMusic = true;
			GlobalVars.UseSFX = true;
		}
		else
		{
			GlobalVars.UseMusic = (DB.GetInt("Music") == 1);
			GlobalVars.UseSFX = (DB.GetInt("SFX") == 1);;
		}

		if(!DB.HasKey("UseLevelCommmet"))
		{
			// Level comments default to on when the key is missing, and any nonzero stored value
			// keeps them on; nothing is stored here.
			GlobalVars.UseLevelCommmet = true;
		}
		else
		{
			GlobalVars.UseLevelCommmet = (DB.GetInt("UseLevelCommmet") != 0);
		}
	}
	
	public GameObject LoadGameArea()
	{
		if(m_gameArea != null)
		{
			return m_gameArea;
		}

		// The StartObjects/GameArea prefab is placed once under the second game anchor at zero
		// offset and unit scale.
		GameObject gameArea = UnityEngine.Object.Instantiate(Resources.Load("StartObjects/GameArea")) as GameObject;
		gameArea.transform.parent = UIWindowManager.Singleton.GameAnchorObject[1].transform;
		gameArea.name = "GameArea";
		gameArea.SetActive(true);
		gameArea.transform.localPosition = Vector3.zero;
		gameArea.transform.localScale = Vector3.one;

		m_gameArea = gameArea;
		return gameArea;
	}

	// 设置Loading进度条及头位置
	protected void SetLoadingProgress(float progress)
	{
		// Progress is on a 0 to 100 scale and the bar fill is its fraction, so 48 fills 0.48. The
		// bar must exist; the head is optional.
		LoadingProgress = progress;
		m_loadingBar.fillAmount = progress / 100.0f;
		if(m_loadingHead != null)
		{
			// The head stands at the bar's width times the fraction: at 50 percent with a 400 wide
			// bar at scale 1 it is at x 200.
			float x = m_loadingBar.transform.localScale.x * m_loadingBar.width * progress / 100.0f;
			m_loadingHead.LocalPositionX(x);
		}

		OnProgressed(progress);
	}

	protected virtual void OnProgressed(float progress)
	{

	}

	/// <summary>
	/// Each login same day, count increment
	/// </summary>
	protected void RefreshLoginCount()
	{
		// The previous day is kept so the EveryDayFlag check at the end can tell whether a new day
		// started. A login on the same day of year increments LoginCountToday; a new day resets it
		// to 0 and stores the day.
		int lastLoginDay = LocalUser.Current.LastLoginDay;
		if(GlobalVars.TimeNow.DayOfYear == LocalUser.Current.LastLoginDay)
		{
			// Same day login
			LocalUser.Current.LoginCountToday = DB.GetInt("LoginCountToday");
			LocalUser.Current.LoginCountToday++;
			DB.SetInt("LoginCountToday", LocalUser.Current.LoginCountToday);
		}
		else
		{
			LocalUser.Current.LastLoginDay = GlobalVars.TimeNow.DayOfYear;

			LocalUser.Current.LoginCountToday = 0;
			DB.SetInt("LoginCountToday", LocalUser.Current.LoginCountToday);
			DB.SetInt("LastLoginDay", LocalUser.Current.LastLoginDay);

			// Engagement is judged once per new day, and only when PlayDays is above 0 and
			// StageAvailableCount is above 20. Play time per day is tested against falling
			// thresholds and the first match wins, so 5000 per day lands in the 4800 branch. Only
			// the top branch changes the hard score; each branch sends a GA event when GA is on.
			if(GlobalVars.PlayDays > 0)
			{
				if(LocalUser.Current.StageAvailableCount > 20)
				{
					if(GetPlayTime() / GlobalVars.PlayDays > 6000)
					{
						LocalUser.Current.ChangeHardScore(HardScores.HaveyUser);
						
						if(GameEnviroment.Instance.EnableGA)
						{
							GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("UserLogin:100Mins User");
							if(ChallengeManager.HasOpenChallenge == 1)
							{
								// This extra event is sent when the last challenge start day is
								// not yesterday's day of year.
								if(LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
								{
									GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:100Mins User");
								}
							}
						}
					}
					else if(GetPlayTime() / GlobalVars.PlayDays > 4800)
					{
						if(GameEnviroment.Instance.EnableGA)
						{
							GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("UserLogin:80Mins User");
							if(ChallengeManager.HasOpenChallenge == 1)
							{
								if(LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
								{
									GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:80Mins User");
								}
							}
						}
					}
					else if(GetPlayTime() / GlobalVars.PlayDays > 3600)
					{
						if(GameEnviroment.Instance.EnableGA)
						{
							GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("UserLogin:60Mins User");
							if(ChallengeManager.HasOpenChallenge == 1)
							{
								if(LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
								{
									GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:60Mins User");
								}
							}
						}
					}
					else if(GetPlayTime() / GlobalVars.PlayDays > 2400)
					{
						if(GameEnviroment.Instance.EnableGA)
						{
							GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("UserLogin:40Mins User");
							
							if(ChallengeManager.HasOpenChallenge == 1)
							{
								if(LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
								{
									GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:40Mins User");
								}
							}
						}
					}
					else if(GetPlayTime() / GlobalVars.PlayDays > 1800)
					{
						if(GameEnviroment.Instance.EnableGA)
						{
							GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("UserLogin:30Mins User");
							
							if(ChallengeManager.HasOpenChallenge == 1)
							{
								if(LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
								{
									GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:30Mins User");
								}
							}
						}
					}
					else if(GetPlayTime() / GlobalVars.PlayDays > 1200)
					{
						if(GameEnviroment.Instance.EnableGA)
						{
							GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("UserLogin:20Mins User");
							if(ChallengeManager.HasOpenChallenge == 1)
							{
								if(LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
								{
									GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:20Mins User");
								}
							}
						}
					}
					else if(GetPlayTime() / GlobalVars.PlayDays > 600)
					{
						if(GameEnviroment.Instance.EnableGA)
						{
							GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("UserLogin:10Mins User");
							
							if(ChallengeManager.HasOpenChallenge == 1)
							{
								if(LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
								{
									GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:10Mins User");
								}
							}
						}
					}
					else
					{
						if(GameEnviroment.Instance.EnableGA)
						{
							GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("UserLogin:Short User");
							
							if(ChallengeManager.HasOpenChallenge == 1)
							{
								if(LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
								{
									GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:Short User");
								}
							}
						}
					}
				}
			}
		}
		
		//每日重新清空一次启动标记，给点灯用
		if(lastLoginDay != LocalUser.Current.LastLoginDay)
		{
			// Cleared once, on the first login of each new day.
			DB.DeleteKey("EveryDayFlag");
		}
	}

	/// <summary>
	/// Get normalized path of StreamingAsset dir
	/// </summary>
	public static string GetStreamingAssetsPath()
	{
		// The returned path is the jar URL of the assets folder inside the package at
		// Application.dataPath, and it is also logged.
		string path = "file://" + Application.streamingAssetsPath;

		// Android only begin
		path = "jar:file://" + Application.dataPath + "!/assets";
		// Android only end
		
		Debug.Log("**************base_path=" + path);
		return path;
	}

	/// <summary>
	/// Inits the analytics.
	/// </summary>
	protected void InitAnalytics()
	{
		// TalkingData starts with the app id and channel name, and its device id becomes an
		// anonymous account. GA gets that same device id as its custom id only when TalkingData is
		// also enabled.
		if(GameEnviroment.Instance.EnableTD)
		{
			Debug.Log("Init TD...");
			TalkingDataGA.OnStart (GameEnviroment.Instance.TA_AppId, GameEnviroment.Instance.ChannelName);

			GlobalVars.TDAccount = TDGAAccount.SetAccount(TalkingDataGA.GetDeviceId());
			
			GlobalVars.TDAccount.SetAccountType(AccountType.ANONYMOUS);
		}
		
		if(GameEnviroment.Instance.EnableGA)
		{
			if(GameEnviroment.Instance.EnableTD)
			{
				GameAnalytics.SetCustomId(TalkingDataGA.GetDeviceId());
			}
		}
	}

	protected void LoadServerLocalization()
	{
		string i18nStr;
		// Runs only when the cloud login manager exists, which FastEnter skips, and has a config
		// string under the current language. That text is passed to Localization as UTF8 bytes.
		if(CloudLoginManager.Instance != null && CloudLoginManager.Instance.GetConfigString(Localization.language, out i18nStr))
		{
			byte[] data = System.Text.Encoding.UTF8.GetBytes(i18nStr);
			Localization.Set(Localization.language, data);
		}
	}
}
