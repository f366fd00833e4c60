/*
 * Shows the player's end-of-challenge rank, the world percentile and the reward for that rank, and
 * lets them claim it. OnShow reads the stored challenge day and starts a ranking load only when
 * that day differs from the last one loaded. RankManager then calls OnLoadRankFinished, which
 * fills the labels and stores the reward amounts in fields. OnGetRewardSuccess pays out those same
 * amounts once CloudStore confirms the claim. Every frame, OnUpdate keeps the player's own row
 * pinned inside the visible list band.
 */
using UnityEngine;
using System;
using GameAnalyticsSDK.Wrapper;
using GameAnalyticsSDK;

public class UIChallengeReward : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();

        // The button stays disabled until the next OnShow, so the reward cannot be requested twice
        // while a request is pending; a failed request just closes the pop-up.
        AddChildComponentMouseClick("OKBtn", delegate
        {
            this.GetChildComponent<UIButton>("OKBtn").isEnabled = false;
            CloudStore.Instance.GetChallengeReward(
                OnGetRewardSuccess,
                delegate
                {
                    BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
                }
                );
        });
        // Nineteen clones of RankItem1 give rows RankItem1 to RankItem20, all starting at its
        // position; UIChallengeList.DisplayList lays them out later.
        GameObject firstRow = this.GetChildComponent<Transform>("RankItem1").gameObject;
        for (int i = 2; i <= 20; i++)
        {
            GameObject row = GameObject.Instantiate(firstRow);
            row.transform.parent = firstRow.transform.parent;
            row.transform.localScale = firstRow.transform.localScale;
            row.transform.localPosition = firstRow.transform.localPosition;
            row.name = "RankItem" + i;
        }
        m_myRankItem = this.GetChildComponent<Transform>("RankItemMySelf");
        m_clipPanel = this.GetChildComponent<Transform>("ClipPanel");
    }


    /// <summary>
    /// These are filled by OnLoadRankFinished through GetChallengeReward and paid out in
    /// OnGetRewardSuccess; until a load finishes they stay 0.
    /// </summary>
    int goldReward = 0;
    int nextRank = 0;
    int reputationReward = 0;
    int nextGold = 0;
    int nextRaputation = 0;
    private void OnGetRewardSuccess()
    {
		if (GameEnviroment.Instance.EnableGA)
		{
			GA_Wrapper.AddDesignEvent("Pet:GetPetPointByChallenge", (float)reputationReward);
			GA_Wrapper.AddDesignEvent("Challenge:GetChallengeRankCoins", (float)goldReward);
			GA_Wrapper.AddDesignEvent("Challenge:GetChallengeRankReputation", (float)reputationReward);

			GA_Wrapper.AddResourceEvent(GAResourceFlowType.Source, "Coins", goldReward, "Challenge", "RankRewardGold");
			GA_Wrapper.AddResourceEvent(GAResourceFlowType.Source, "PetPoint", reputationReward, "Challenge", "RankRewardCampPoint");
		}
		if (GameEnviroment.Instance.EnableTD)
		{
			TDGAVirtualCurrency.OnReward(goldReward, "GetChallengeRankCoins");
		}
		if (GameEnviroment.Instance.EnableUMeng)
		{
			Umeng.GA.Bonus(goldReward, Umeng.GA.BonusSource.挑战奖励);
		}

        // The rank cache is cleared and the loader reset to Idle, so the next ranking view reloads
        // instead of reusing this challenge's data.
        RankManager.Singleton.ClearCache();
        RankManager.Singleton.CurLoadingState = RankManager.LoadingState.Idle;

        PaymentManager.GetInstance().AddCoins(goldReward, true);
        PetManager.Singleton.AddPetPoint(reputationReward);
        HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, this.GetChildComponent<UISprite>("GoldImg"), goldReward);
        HudManager.Instance.PlayFlyEffect(HudFlyEffect.PetPoint, this.GetChildComponent<UISprite>("ReputationImg"), reputationReward);
        LocalUser.Current.Reputation += reputationReward;
        DB.SetInt("Reputation", LocalUser.Current.Reputation);
        CloudStore.Instance.UploadMonthChallengeData(false);
        // Closing waits 1.5 seconds so the fly effects play while the window is still open.
        Timer.AddDelayFunc(1.5f, () =>
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
            LoginState.Instance.ClosePopUpWindow(true, false);
        });
        ChallengeManager.HasGetChallengeReward = true;
	}

    public void OnLoadRankFinished()
    {
        GetChildComponent<Transform>("List").gameObject.SetActive(true);
        GetChildComponent<Transform>("Other").gameObject.SetActive(true);

        // This is the share of players ranked below the player, less 0.001. For example, rank 10
        // of 1000 gives 1 - 0.01 - 0.001 = 0.989, shown as 98.9% by "P1". Rank 1000 of 1000 gives
        // -0.001, which is clamped to 0.
        double percent = 1 - (double)RankManager.Singleton.MyRank / RankManager.Singleton.CurrChallengeUserCount - 0.001;
        if (percent < 0)
        {
            percent = 0;
        }
        string percentStr = percent.ToString("P1");
        GetChildComponent<UILabel>("ChallengeInfo").text = string.Format(Localization.Get("UIChallengeWorldProgress"), percentStr, RankManager.Singleton.CurrChallengeUserCount);
        ChallengeManager.GetChallengeReward(RankManager.Singleton.CurrChallengeUserCount, CloudStore.Instance.CurrentUser.ChallengeRank, out goldReward, out reputationReward, out nextRank, out nextGold, out nextRaputation);
        GetChildComponent<UILabel>("GoldNum").text = goldReward.ToString();
        GetChildComponent<UILabel>("PetPointNum").text = reputationReward.ToString();

        // The values 130 and 65 are the first row's y and the row spacing, the same values
        // OnUpdate uses to pin the player's row.
        UIChallengeList.DisplayList(RankManager.Singleton.GetRankList(), m_myRankItem, m_clipPanel, 130, 65);
        WindowHelper.LoadingData(this, false, null);
        // The day is recorded as loaded only here, so a failed or unfinished load is tried again
        // on the next OnShow.
        m_lastLoadedDay = m_loadingDay;
    }

    int m_lastLoadedDay = -1;
    int m_loadingDay = -1;

    public override void OnShow()
    {
        base.OnShow();
        this.GetChildComponent<UIButton>("OKBtn").isEnabled = true;
        // ChallengeDay is stored with underscores, which become dots for display and hyphens for
        // parsing.
        this.GetChildComponent<UILabel>("TimeTxt").text = string.Format(Localization.Get("UIChallengeDay"), CloudStore.Instance.CurrentUser.ChallengeDay.Replace("_", "."));
        DateTime day = DateTime.MinValue;
        try
        {
            day = Convert.ToDateTime(CloudStore.Instance.CurrentUser.ChallengeDay.Replace("_", "-"));
            m_loadingDay = day.DayOfYear;
        }
        catch
        {
            CloudStore.Instance.CurrentUser.ChallengeRank = 0;
            CloudStore.Instance.CurrentUser.ChallengeReputation = 0;
            CloudStore.Instance.CurrentUser.ChallengeLevel = -1;
            CloudStore.Instance.CurrentUser.ChallengeScore = 0;
            CloudStore.Instance.CurrentUser.ChallengeDay = string.Empty;
            Timer.AddDelayFunc(2, delegate
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            });
            return;
        }
        

        // The list is hidden while loading. The callback given to LoadingData shows the
        // network-error box, and OK in that box closes the pop-up.
        if (m_lastLoadedDay != m_loadingDay)
        {
            GetChildComponent<Transform>("List").gameObject.SetActive(false);
            GetChildComponent<Transform>("Other").gameObject.SetActive(false);
            WindowHelper.LoadingData(this, true, delegate
            {
                UIMessageBox.Show(Localization.Get("ChallengeNetError"), true, delegate
                {
                    BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
                }, "UIMessageTitle");
            });
            RankManager.Singleton.InitChallengeData(OnLoadRankFinished, false);
        }
    }

    Transform m_myRankItem;
    Transform m_clipPanel;

    public override void OnUpdate()
    {
        base.OnUpdate();
        // Ranks beyond the 20 displayed rows use row 16 as their anchor. For example, rank 3 with
        // the clip panel at y 0 gives 130 - 2 * 65 = 0. Rank 1 with the panel scrolled to 100
        // gives 230, which is pinned to the top edge at 130.
        int index = RankManager.Singleton.MyRank;
        if (RankManager.Singleton.MyRank > 20)
        {
            index = 16;
        }

        float rowY = 130 - (index - 1) * 65 + m_clipPanel.localPosition.y;
        float pinnedY = rowY;
        if (rowY > 130)
        {
            pinnedY = 130;
        }
        if (rowY < -130)
        {
            pinnedY = -130;
        }

        m_myRankItem.LocalPositionY(pinnedY);
    }
}
