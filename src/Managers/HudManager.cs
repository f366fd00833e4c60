using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>What a HUD fly effect carries to its counter.</summary>
public enum HudFlyEffect
{
    Gold = 0,
    PetPoint = 1,
}

/// <summary>
/// The HUD over the map: which of its seven items are shown, and the fly effects that carry
/// rewards to them. The effects are visual only: callers credit the rewards themselves, and each
/// effect here just runs its callback once its flight time has passed.
/// </summary>
public class HudManager
{
    public const int ItemCount = 7;
    const float FlyTime = 0.6f;

    public static HudManager Instance;

    /// <summary>Shown state of each HUD item, in SetShowItem's order.</summary>
    public bool[] ShowItems = new bool[ItemCount];
    public bool MainMenuShown;

    public HudManager()
    {
        Instance = this;
    }

    /// <summary>Called every fixed frame by the application.</summary>
    public virtual void Update()
    {
    }

    public void SetShowItem(bool item0, bool item1, bool item2, bool item3, bool item4, bool item5, bool item6)
    {
        ShowItems[0] = item0;
        ShowItems[1] = item1;
        ShowItems[2] = item2;
        ShowItems[3] = item3;
        ShowItems[4] = item4;
        ShowItems[5] = item5;
        ShowItems[6] = item6;
    }

    /// <summary>Hides every HUD item; keepMainMenu true leaves the main menu as it is.</summary>
    public void HideAllItem(bool keepMainMenu)
    {
        for (int i = 0; i < ItemCount; i++)
        {
            ShowItems[i] = false;
        }
        if (!keepMainMenu)
        {
            MainMenuShown = false;
        }
    }

    /// <summary>Hides the HUD items and leaves only the main menu.</summary>
    public void JustShowMainMenu()
    {
        HideAllItem(true);
        MainMenuShown = true;
    }

    public void OnChallengeBtnClick()
    {
        LoginState.Instance.PopChallengeListUI();
    }

    public void OnClickMyInfo()
    {
        UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(string.Empty);
    }

    public void PlayFlyEffect(HudFlyEffect effect, Component from, int count)
    {
    }

    public void PlayFlyItem(PurchasedItem item, Transform from, int count, Action onFinish)
    {
        RunAfterFlight(onFinish, FlyTime);
    }

    public void PlayFlyItems(List<PurchasedItem> items, List<Transform> froms, List<int> counts, Action onFinish)
    {
        RunAfterFlight(onFinish, FlyTime);
    }

    public void PlayFlyRewards(GameRewards rewards, Transform[] froms, Action onFinish, float delay)
    {
        RunAfterFlight(onFinish, delay + FlyTime);
    }

    /// <summary>The praise effect over a ranked user's head.</summary>
    public void PraiseUser(string userId, UIButton button, Action onFinish)
    {
        RunAfterFlight(onFinish, FlyTime);
    }

    static void RunAfterFlight(Action onFinish, float time)
    {
        if (onFinish == null)
        {
            return;
        }
        Timer.AddDelayFunc(time, onFinish);
    }
}

/// <summary>The game's HUD, with the community-activity flag its button shows.</summary>
public class FruitHudManager : HudManager
{
    /// <summary>Set when the community service reports new activity.</summary>
    public static bool openWebState;
}
