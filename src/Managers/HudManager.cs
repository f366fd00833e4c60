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
/// The HUD over the map (the object "UIHud" that Match3Application.EnterLoading puts under
/// NGUIRootUI/CenterAnchor, view Resources/UIPerfab/UIHud.prefab): its seven items (Items/&lt;name&gt;,
/// in SetShowItem's order, each with its count on the child label "Num"), the main menu of buttons
/// that open the map's windows, and the fly effects that carry rewards to the items. The effects
/// are visual only: callers credit the rewards themselves, and each effect here just runs its
/// callback once its flight time has passed.
/// </summary>
public class HudManager
{
    public const int ItemCount = 7;
    const float FlyTime = 0.6f;

    public static HudManager Instance;

    /// <summary>Shown state of each HUD item, in SetShowItem's order.</summary>
    public bool[] ShowItems = new bool[ItemCount];
    public bool MainMenuShown;

    /// <summary>The items' objects under "Items", in SetShowItem's order.</summary>
    static readonly string[] ItemNames = { "Gold", "Heart", "PetPoint", "Reputation", "Star", "Sentiment", "Vip" };

    Transform m_view;

    public HudManager()
    {
        Instance = this;
        GameObject view = GameObject.Find("NGUIRootUI/CenterAnchor/UIHud");
        if (view == null)
        {
            return;
        }
        m_view = view.transform;
        m_view.AddChildComponentMouseClick("Gold", () => LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN));
        m_view.AddChildComponentMouseClick("Heart", OnClickHeart);
        m_view.AddChildComponentMouseClick("StoreBtn", () => LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN));
        m_view.AddChildComponentMouseClick("ChallengeBtn", OnChallengeBtnClick);
        m_view.AddChildComponentMouseClick("MyInfoBtn", OnClickMyInfo);
        m_view.AddChildComponentMouseClick("SocialBtn", () => UIWindowManager.Singleton.GetUIWindow<UISocial>().ShowSocialUI());
        m_view.AddChildComponentMouseClick("MissionBtn", () => LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIMission>()));
        m_view.AddChildComponentMouseClick("PetBtn", OnClickPet);
        m_view.AddChildComponentMouseClick("SettingBtn", () => LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UISetting>()));
        m_view.AddChildComponentMouseClick("ArchivementBtn", () => LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIArchivement>()));
        m_view.AddChildComponentMouseClick("ActivityBtn", () => LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIActivity>()));
        m_view.AddChildComponentMouseClick("BagBtn", () => LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIBaggage>()));
        Update();
    }

    /// <summary>Called every fixed frame by the application: shows the items and main menu as set, with their counts.</summary>
    public virtual void Update()
    {
        if (m_view == null)
        {
            return;
        }
        m_view.Find("MainMenu").gameObject.SetActive(MainMenuShown);
        Transform items = m_view.Find("Items");
        for (int i = 0; i < ItemCount; i++)
        {
            items.Find(ItemNames[i]).gameObject.SetActive(ShowItems[i]);
        }
        if (LocalUser.Current == null)
        {
            return;
        }
        SetNum(items, "Gold", LocalUser.Current.Coins.ToString());
        SetNum(items, "Heart", HeartManager.HeartCount + "/" + HeartManager.MaxHeartCount);
        SetNum(items, "PetPoint", LocalUser.Current.PetPoint.ToString());
        SetNum(items, "Reputation", LocalUser.Current.Reputation.ToString());
        SetNum(items, "Star", LocalUser.Current.TotalStar.ToString());
        SetNum(items, "Sentiment", LocalUser.Current.Sentiment.ToString());
        SetNum(items, "Vip", LocalUser.Current.GetVipDays().ToString());
    }

    static void SetNum(Transform items, string item, string text)
    {
        UILabel label = UIToolkits.FindComponent<UILabel>(items.Find(item), "Num");
        if (label.text != text)
        {
            label.text = text;
        }
    }

    // Full hearts show the full-hearts window, else the window to get more.
    void OnClickHeart()
    {
        if (HeartManager.HeartCount >= HeartManager.MaxHeartCount)
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIHeartFull>());
        }
        else
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UINoMoreHearts>());
        }
    }

    // Pets unlock at 20 finished stages, as the pet link says.
    void OnClickPet()
    {
        if (LocalUser.Current.FinishedStageCount < 20)
        {
            UIMessageBox.Show("先努力通过20关解锁宠物吧!", true, null, "UIMessageTitle");
        }
        else
        {
            UIWindowManager.Singleton.GetUIWindow<UIPetList>().ShowPetList(PetEnum.Pet_Goat);
        }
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
