using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// The stage map: which area is shown, which stage the player's head stands on, and what a stage
/// click does. The map's objects live in the view Resources/UIPerfab/UIMap.prefab: one object
/// "Stages/Stage&lt;N&gt;" per stage (made from the template "Stages/Stage"), the player's head
/// "MyHead" placed under the stage it stands on, the area's "Blocker" and the "PrevPortal" /
/// "NextPortal" to the neighbouring areas. Only the current area's stages are active.
/// Areas come from CapsConfig.MapAreaEndStageArray: area i ends at stage MapAreaEndStageArray[i]
/// and starts after the previous area's end (area 0 starts at stage 1).
/// </summary>
public class MapController
{
    /// <summary>How the head moves on the map.</summary>
    public enum MoveFlow
    {
        None = 0,
        IdleToStage = 1,
    }

    /// <summary>The map's view; it runs the map's work each frame while it is shown.</summary>
    public class MapWindow : UIWindow
    {
        public override WindowCamera GetDefaultCamera()
        {
            return WindowCamera.GameCamera;
        }

        public override void OnUpdate()
        {
            if (Instance != null)
            {
                Instance.Update();
            }
        }
    }

    /// <summary>Set when a controller is created.</summary>
    public static MapController Instance;

    public int CurrentMapIndex;
    /// <summary>Stage the map was last moved to (the head stands on the newest available stage).</summary>
    public int CurrentStage;
    public bool MapObjVisible;
    /// <summary>Run by the area story when its text is done: the story closes (the bird's flight only draws).</summary>
    public Action BirdFly;

    MapWindow m_view;
    Transform m_myHead;
    Transform[] m_stageObjs = new Transform[0];

    public MapController()
    {
        Instance = this;
        BirdFly = () => LoginState.Instance.ClosePopUpWindow();
    }

    /// <summary>Starts on the area of the newest available stage, with one map object per stage.</summary>
    public virtual void Init()
    {
        CurrentStage = GetHeadStage();
        CurrentMapIndex = GetMapAreaIndex(CurrentStage);

        m_view = UIWindowManager.Singleton.CreateWindow<MapWindow>("UIMap", UIWindowManager.Anchor.Center, false, true);
        Transform stages = m_view.GetChildComponent<Transform>("Stages");
        m_myHead = m_view.GetChildComponent<Transform>("MyHead");
        Transform template = stages.Find("Stage");
        m_stageObjs = new Transform[CapsConfig.TotalStageCount];
        for (int i = 0; i < m_stageObjs.Length; i++)
        {
            int stageNum = i + 1;
            Transform stage = i == 0 ? template : UIToolkits.Instantiate(template.gameObject).transform;
            stage.name = "Stage" + stageNum;
            stage.LocalPositionY(GetIndexFromStageNum(stageNum) * 100);
            UIToolkits.AddChildComponentMouseClick(stage.gameObject, () => ClickStage(stageNum));
            m_stageObjs[i] = stage;
        }
        m_view.AddChildComponentMouseClick("Blocker", OnClickBlocker);
        m_view.AddChildComponentMouseClick("PrevPortal", () => ChangeMapArea(CurrentMapIndex - 1));
        m_view.AddChildComponentMouseClick("NextPortal", () => ChangeMapArea(CurrentMapIndex + 1));
        m_view.AddChildComponentMouseClick("AreaBtn", () =>
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIBlockerSelector>());
        });
    }

    /// <summary>Shows the map with the HUD's main menu and items.</summary>
    public void ShowMapObj()
    {
        MapObjVisible = true;
        m_view.ShowWindow();
        HudManager.Instance.MainMenuShown = true;
        HudManager.Instance.SetShowItem(true, true, true, false, true, true, true);
        ChangeMapArea(CurrentMapIndex, true);
    }

    public void HideMapObj()
    {
        MapObjVisible = false;
        m_view.HideWindow(true);
    }

    /// <summary>Area that holds the stage; stages past the last area count as the last area.</summary>
    public int GetMapAreaIndex(int stageNum)
    {
        int[] ends = CapsConfig.MapAreaEndStageArray;
        for (int i = 0; i < ends.Length; i++)
        {
            if (stageNum <= ends[i])
            {
                return i;
            }
        }
        return Math.Max(0, ends.Length - 1);
    }

    /// <summary>0-based place of the stage inside its area, e.g. the area's first stage is 0.</summary>
    public int GetIndexFromStageNum(int stageNum)
    {
        int area = GetMapAreaIndex(stageNum);
        int start = area > 0 ? CapsConfig.MapAreaEndStageArray[area - 1] : 0;
        return stageNum - start - 1;
    }

    /// <summary>True when the newest available stage is the first stage of its area.</summary>
    public bool IsAreaFirstStage()
    {
        return GetIndexFromStageNum(LocalUser.Current.StageAvailableCount) == 0;
    }

    /// <summary>Shows another area; force redraws even when it is the current one.</summary>
    public void ChangeMapArea(int areaIndex, bool force = false)
    {
        if (areaIndex == CurrentMapIndex && !force)
        {
            return;
        }
        CurrentMapIndex = areaIndex;
        RefreshMapStages();
        RefreshBlocker();
        RefreshPortals();
        RefreshMyHead();
    }

    /// <summary>Moves the map to the stage (switching area if needed), then runs onArrive.</summary>
    public void MoveToStage(int stageNum, Action onArrive)
    {
        CurrentStage = stageNum;
        ChangeMapArea(GetMapAreaIndex(stageNum), true);
        if (onArrive != null)
        {
            onArrive();
        }
    }

    /// <summary>
    /// Opens the stage info of an available stage; other stages do nothing. Without hearts the
    /// window to get more opens instead, and brings the player back to this stage.
    /// </summary>
    public void ClickStage(int stageNum)
    {
        if (stageNum < 1 || stageNum > LocalUser.Current.StageAvailableCount || GetLockedBlockerBefore(stageNum) >= 0)
        {
            return;
        }
        GlobalVars.CurStageNum = stageNum;
        if (HeartManager.HeartCount <= 0)
        {
            UINoMoreHearts noMoreHearts = UIWindowManager.Singleton.GetUIWindow<UINoMoreHearts>();
            UINoMoreHearts.ClickedStageNumber = stageNum;
            LoginState.Instance.PopUpWindow(noMoreHearts);
            return;
        }
        LoginState.Instance.PopUpStageInfo();
    }

    /// <summary>Stage 0 stands for the newest available stage (as after an item unlock).</summary>
    public void OnStageClicked(int stageNum)
    {
        ClickStage(stageNum > 0 ? stageNum : LocalUser.Current.StageAvailableCount);
    }

    /// <summary>After a blocker opens: the map moves to the newest stage.</summary>
    public void SetNewStageMoveStart()
    {
        MoveToStage(LocalUser.Current.StageAvailableCount, null);
    }

    /// <summary>
    /// Marks the current blocker (GlobalVars.CurBlockerIndex) as opened, saved as "BlockerUnlocked" +
    /// index, and starts the map's opening of it.
    /// </summary>
    public void UnlockBlocker()
    {
        DB.SetInt("BlockerUnlocked" + GlobalVars.CurBlockerIndex, 1);
        MapUI.Instance.SetBlockerHidePointStart();
    }

    /// <summary>Opened here, or passed already (a stage behind it was won, as recovered progress shows).</summary>
    public static bool IsBlockerUnlocked(int blockerIndex)
    {
        return DB.GetInt("BlockerUnlocked" + blockerIndex) == 1
            || LocalUser.Current.FinishedStageCount > CapsConfig.BlockLevelArray[blockerIndex];
    }

    /// <summary>The first locked blocker that stands before the stage, -1 when the way is open.</summary>
    public static int GetLockedBlockerBefore(int stageNum)
    {
        for (int i = 0; i < CapsConfig.BlockLevelArray.Length; i++)
        {
            if (CapsConfig.BlockLevelArray[i] < stageNum && !IsBlockerUnlocked(i))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>The head stands on the newest available stage, or waits at the locked blocker before it.</summary>
    public int GetHeadStage()
    {
        int blocker = GetLockedBlockerBefore(LocalUser.Current.StageAvailableCount);
        return blocker >= 0 ? CapsConfig.BlockLevelArray[blocker] : LocalUser.Current.StageAvailableCount;
    }

    /// <summary>Starts the map tutorial if one is waiting for the newest stage.</summary>
    public void StartMapFtue()
    {
        if (FtueManager.Instance != null && FtueManager.IsLoadingFinished())
        {
            FtueManager.Instance.LoadStageFtue(FtueType.Map);
        }
    }

    /// <summary>
    /// Each frame on the map: the back key opens UIQuitConfirm; the blocker's opening runs first;
    /// else, with no pop-up open, the head goes on to the next stage once the last one is won
    /// (NeedMoveHeadToNextStage), unless that stage waits behind a locked blocker; then, still with
    /// no pop-up open, the map's pop-ups.
    /// </summary>
    void Update()
    {
        // The device's back key on the map asks whether to quit.
        if (Input.GetKeyDown(KeyCode.Escape) && GlobalVars.CurAppFlow == TAppFlow.Map)
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIQuitConfirm>());
        }
        if (MapUI.Instance == null || MapUI.Instance.UpdateBlocker())
        {
            return;
        }
        LocalUser user = LocalUser.Current;
        if (user.NeedMoveHeadToNextStage == 1 && LoginState.Instance.GetPopUpWindow() == null)
        {
            // Progress saved before the newest stage was opened: the finished newest stage opens the next.
            if (user.FinishedStageCount >= user.StageAvailableCount && user.StageAvailableCount < CapsConfig.TotalStageCount)
            {
                user.StageAvailableCount++;
                DB.SetInt("StageAvailableCount", user.StageAvailableCount);
            }
            if (GetLockedBlockerBefore(user.StageAvailableCount) < 0)
            {
                user.NeedMoveHeadToNextStage = 0;
                DB.SetInt("NeedMoveHeadToNextStage", 0);
                int newStage = user.StageAvailableCount;
                MoveToStage(newStage, () =>
                {
                    LevelRewards rewards;
                    CapsConfig.LevelRewardsMap.TryGetValue(newStage, out rewards);
                    MapUI.Instance.CheckMapRewardPop(rewards);
                    MapUI.Instance.CheckRatePop(newStage);
                    if (MapUI.Instance.CheckChallengeNoticePop())
                    {
                        GlobalVars.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIChallengeNotice>());
                    }
                    StartMapFtue();
                });
            }
        }
        if (LoginState.Instance.GetPopUpWindow() == null)
        {
            MapUI.Instance.CheckPopUpWindow(MoveFlow.IdleToStage);
        }
    }

    // The area's blocker: the star window when the player has the stars, else the blocker window.
    void OnClickBlocker()
    {
        GlobalVars.CurBlockerIndex = CurrentMapIndex;
        int stars = LocalUser.Current.StageStars.Take(LocalUser.Current.StageAvailableCount).Sum();
        if (stars >= CapsConfig.BlockStarsArray[CurrentMapIndex])
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIBlockComplete>());
        }
        else
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIBlocker>());
        }
    }

    /// <summary>The blocker opens on the map once its story is read: the story closes and the blocker's object goes away.</summary>
    public void OpenBlock()
    {
        LoginState.Instance.ClosePopUpWindow();
        m_view.GetChildComponent<Transform>("Blocker").gameObject.SetActive(false);
    }

    /// <summary>
    /// The current area's blocker shows while it is locked, with the stars it asks for; it can be
    /// clicked once the player has reached it (won the area's last stage).
    /// </summary>
    public void RefreshBlocker()
    {
        Transform blocker = m_view.GetChildComponent<Transform>("Blocker");
        int index = CurrentMapIndex;
        bool locked = index < CapsConfig.BlockLevelArray.Length && !IsBlockerUnlocked(index);
        blocker.gameObject.SetActive(locked);
        if (locked)
        {
            blocker.GetComponent<UIButton>().isEnabled = LocalUser.Current.FinishedStageCount >= CapsConfig.BlockLevelArray[index];
            UIToolkits.FindComponent<UILabel>(blocker, "StarLabel").text = LocalUser.Current.TotalStar + "/" + CapsConfig.BlockStarsArray[index];
        }
    }

    /// <summary>
    /// Each stage object of the current area shows its number and stars, is clickable when available,
    /// and carries the head of the first friend who stands on it.
    /// </summary>
    public void RefreshMapStages()
    {
        var friends = CloudLoginManager.Instance != null && CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess
            ? CloudLoginManager.Instance.CurrentUser.Friends : null;
        for (int i = 0; i < m_stageObjs.Length; i++)
        {
            int stageNum = i + 1;
            Transform stage = m_stageObjs[i];
            stage.gameObject.SetActive(GetMapAreaIndex(stageNum) == CurrentMapIndex);
            bool available = stageNum <= LocalUser.Current.StageAvailableCount && GetLockedBlockerBefore(stageNum) < 0;
            UIButton button = stage.GetComponent<UIButton>();
            button.isEnabled = available;
            button.normalSprite = available ? "StageOpen" : "StageLocked";
            stage.GetComponent<UISprite>().spriteName = button.normalSprite;
            UIToolkits.FindComponent<UILabel>(stage, "Num").text = stageNum.ToString();
            int stars = i < LocalUser.Current.StageStars.Length ? LocalUser.Current.StageStars[i] : 0;
            UIToolkits.FindComponent<UISprite>(stage, "Stars").spriteName = "Stars" + stars;

            CloudFriendData friend = friends != null ? friends.FirstOrDefault(p => p.FinishedStage == stageNum) : null;
            Transform friendHead = stage.Find("FriendHead");
            friendHead.gameObject.SetActive(friend != null);
            if (friend != null)
            {
                friendHead.GetComponent<SocialHeadTexture>().TryDisplayHead(friend.HeadUrl);
                UIToolkits.FindComponent<UILabel>(friendHead, "Name").text = friend.DisplayName;
            }
        }
    }

    /// <summary>The head stands on its stage (GetHeadStage), shown while that stage's area is.</summary>
    public void RefreshMyHead()
    {
        int index = Math.Min(Math.Max(GetHeadStage(), 1), m_stageObjs.Length) - 1;
        if (index < 0)
        {
            return;
        }
        m_myHead.SetParent(m_stageObjs[index], false);
        m_myHead.gameObject.SetActive(GetMapAreaIndex(index + 1) == CurrentMapIndex);
        RefreshMySocialHead();
    }

    /// <summary>The head shows the player's picture and name.</summary>
    public void RefreshMySocialHead()
    {
        m_myHead.GetComponent<SocialHeadTexture>().TryDisplayHead(CloudLoginManager.Instance.GetUserHeadStr(null));
        UIToolkits.FindComponent<UILabel>(m_myHead, "Name").text = LocalUser.Current.GetDisplayName();
    }

    /// <summary>
    /// Portals lead to the neighbouring areas: back while there is one, on once the area's blocker
    /// is open and the next area has an available stage.
    /// </summary>
    public void RefreshPortals()
    {
        m_view.GetChildComponent<Transform>("PrevPortal").gameObject.SetActive(CurrentMapIndex > 0);
        bool next = CurrentMapIndex < GetMapAreaIndex(LocalUser.Current.StageAvailableCount)
            && (CurrentMapIndex >= CapsConfig.BlockLevelArray.Length || IsBlockerUnlocked(CurrentMapIndex));
        m_view.GetChildComponent<Transform>("NextPortal").gameObject.SetActive(next);
    }
}

/// <summary>The game's map controller.</summary>
public class FruitMixMapController : MapController
{
}
