/*
 * Loads a table of missions from a text resource into a map keyed by ID. It restores the current
 * mission ID and counter from DB and tracks progress as game code reports events through the three
 * Invoke methods. Some mission types count reported events in a stored counter. Others read
 * progress live from user, pet, friend or riddle state, which GetMissionProgress chooses by type.
 * Reaching the target marks the mission finished and notifies InGameNoticeManager. StartNewMission
 * then moves to the next ID. In offline mode, SkipOfflineMission moves past the five types it
 * lists whenever the current mission changes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

//manage mission including instaniate, configue, invoke mission and show data.
public class MissionManager : BaseManager
{
    /// <summary>
    /// These numbers are matched against MissionData.Type read from the mission file, so a value
    /// must not change once missions use it.
    /// </summary>
    public enum MissionCase 
    {
        CollectColorsInStage = 0,
        CollectColors = 1,
        FinishStageWithStar = 2,
        FinishStage = 3,
        UseItem = 4,
        Challenge = 5,
        FinishChallengeStage = 6,
        GetStars = 7,
        UpgragePet = 8,
        UnlockPet = 9,
        UsePetSkill = 10,
        FriendsCount = 11,
        RiddleStageClear = 12,
        RiddleBoxOpen = 13,
        RiddleSubLevelPass = 14,
        ChallengeRankByDay = 15,
    }

    /// <summary>
    /// The screen a mission leads to, as chosen by GetCurMissionJumpTo.
    /// </summary>
    public enum MissionJumpTo
    {
        None = 0,
        Stage = 1,
        Challenge = 2,
        UserInfo = 3,
        Social = 4,
    }

    public static MissionManager Instance
    {
        get;
        set;
    }

    /// <summary>
    /// Constructing a second manager while Instance is set throws. Init runs inside the
    /// constructor, so construction alone loads the table.
    /// </summary>
    public MissionManager()
    {
        if (Instance == null)
        {
            Instance = this;
            Init();
        }
        else
        {
            throw new System.Exception();
        }
    }

    public override void Reload()
    {
        // Instance must be cleared first or the constructor would throw. The new object stores
        // itself in Instance.
        Instance = null;
        new MissionManager();
    }

    public void ChangeMission(int missionID)
    {
        // The ID is stored even when no mission matches it. In that case m_curMission keeps its
        // previous value. Either way the mission starts again from no progress.
        LocalUser.Current.CurMission = missionID;
        m_curMissionProgress = 0;
        if (m_missionMap.ContainsKey(LocalUser.Current.CurMission))
            m_curMission = m_missionMap[LocalUser.Current.CurMission];

        // In offline mode this may advance CurMission, and the DB write below stores the ID it
        // lands on.
        SkipOfflineMission();
        // Checked at once because live-state types may already be complete.
        m_curMissionFinished = m_curMission != null && GetCurMissionProgress() >= GetCurMissionTargetProgress();

        DB.SetInt("CurMission", LocalUser.Current.CurMission);
        DB.SetInt("CurMissionProgress", m_curMissionProgress);
    }

    /// <summary>
    /// One row of the mission file. Type holds a MissionCase value. Values[0] is usually the
    /// target, and Values[1] and Values[2] are qualifiers compared by IsMatchMission, but their
    /// meaning depends on the type, as GetMissionProgress shows. Rewards stays null without a
    /// fourth column.
    /// </summary>
    public class MissionData
    {
        public int ID;
        public int Type;
        public int[] Values;
        public GameRewards Rewards;
    }

    public MissionData CurMission
    {
        get { return m_curMission; }
    }

    /// <summary>
    /// The highest ID read. Init uses it to decide whether the stored ID may be looked up.
    /// </summary>
    private int m_MaxMissionID = 0;
    private Dictionary<int, MissionData> m_missionMap = new Dictionary<int, MissionData>();
    /// <summary>
    /// Counter for event-counting types. Types measured from live state ignore it.
    /// </summary>
    private int m_curMissionProgress;
    /// <summary>
    /// Once true, the Invoke methods return false without touching progress until the mission is
    /// started anew or changed.
    /// </summary>
    private bool m_curMissionFinished = false;
    /// <summary>
    /// Null when the ID is past the table or offline skipping ran off its end. MissionAvailable
    /// reports this.
    /// </summary>
    private MissionData m_curMission = null;

    public void Init()
    {
        string missionFileText = ResourceManager.Singleton.LoadTextFile("Mission");
        if (missionFileText != string.Empty)
        {
            using (StringReader strReader = new StringReader(missionFileText))
            {
                string line = strReader.ReadLine();
                while (line != null)
                {
                    if (line.StartsWith("//"))
                    {
                        line = strReader.ReadLine();
                        continue;
                    }

                    if (string.IsNullOrEmpty(line))
                    {
                        line = strReader.ReadLine(); continue;
                    }

                    // Splits on tabs and spaces with empty entries removed, so a whitespace-only
                    // line yields nothing and is skipped. A duplicate ID makes Dictionary.Add
                    // throw.
                    string[] values = line.Split(new string[] { "\t", " " }, StringSplitOptions.RemoveEmptyEntries);

                    if (values.Length > 0)
                    {
                        MissionData data = MissionManager.ReadMissionData(values);
                        m_missionMap.Add(data.ID, data);
                        if (data.ID > m_MaxMissionID)
                            m_MaxMissionID = data.ID;
                    }

                    line = strReader.ReadLine();
                }
            }
        }

        if (!DB.HasKey("CurMission") && GameEnviroment.Instance.EnableTD)
        {
            // Reports the start of mission 0, formatted as Mission000, only on a first run with no
            // stored mission.
            TDGAMission.OnBegin(String.Format("Mission{0:D3}", 0));
        }

        LocalUser.Current.CurMission = DB.GetInt("CurMission");
        m_curMissionProgress = DB.GetInt("CurMissionProgress");
        // The lookup expects every ID up to m_MaxMissionID to be in the table. A stored ID above
        // it leaves m_curMission null.
        if (LocalUser.Current.CurMission <= m_MaxMissionID)
        {
            m_curMission = m_missionMap[LocalUser.Current.CurMission];
        }
        
        SkipOfflineMission();

        // With no mission, m_curMissionFinished keeps its false default.
        if (m_curMission != null)
        {
            if (GetCurMissionProgress() < GetCurMissionTargetProgress())
            {
                m_curMissionFinished = false;
            }
            else
            {
                m_curMissionFinished = true;
            }
        }
    }

    /// <summary>
    /// Expects at least three columns: ID, type, a value list split on commas or pipes, and an
    /// optional rewards string. For example, columns 12, 0 and 30,5,2 give ID 12, type
    /// CollectColorsInStage and Values [30, 5, 2]. A non-numeric field throws FormatException, and
    /// an empty array returns null.
    /// </summary>
    public static MissionData ReadMissionData(string[] values)
    {
        if (values.Length > 0)
        {
            MissionData data = new MissionData();
            data.ID = Convert.ToInt32(values[0]);
            data.Type = Convert.ToInt32(values[1]);
            string[] typeValues = values[2].Split(new char[] { ',', '|' });
            data.Values = new int[typeValues.Length];
            for (int j = 0; j < data.Values.Length; ++j)
            {
                data.Values[j] = Convert.ToInt32(typeValues[j]);
            }
            if (values.Length > 3)
            {
                data.Rewards = CapsConfig.TranslateStrToRewards(values[3]);
            }
            return data;
        }
        return null;
    }

    /// <summary>
    /// Moves to ID + 1 with the counter reset. Both values are persisted before the lookup, so an
    /// ID past the table is stored too. Returns false with m_curMission null when no such mission
    /// exists.
    /// </summary>
    public bool StartNewMission()
    {
        //td mission
        if (GameEnviroment.Instance.EnableTD)
            TDGAMission.OnCompleted(String.Format("Mission{0:D3}", LocalUser.Current.CurMission));
        
        LocalUser.Current.CurMission++;
        m_curMissionProgress = 0;

        DB.SetInt("CurMission", LocalUser.Current.CurMission);
        DB.SetInt("CurMissionProgress", m_curMissionProgress);
        if (m_missionMap.TryGetValue(LocalUser.Current.CurMission, out m_curMission))
        {
            // Offline skipping may advance CurMission further, but DB still holds the ID before
            // the skip. Init repeats the skip on the next load.
            SkipOfflineMission();

            if (GameEnviroment.Instance.EnableTD)
                TDGAMission.OnBegin(String.Format("Mission{0:D3}", LocalUser.Current.CurMission));


            // A live-state mission whose goal is already met, such as a star total, is finished on
            // arrival and raises the notice at once.
            if (GetCurMissionProgress() < GetCurMissionTargetProgress())
            {
                m_curMissionFinished = false;
            }
            else
            {
                InGameNoticeManager.Instance.AddMission();
                m_curMissionFinished = true;
            }
            return true;
        }
        else
        {
            m_curMission = null;
            return false;
        }
    }

    /// <summary>
    /// Meant for live-state types. Only the type is compared, not the qualifiers, and progress is
    /// read again. Returns true only on the completing call. For example, a GetStars mission with
    /// Values[0] 30 completes when TotalStar reaches 30.
    /// </summary>
    public bool InvokeMission(MissionCase invokeCase)
    {
        if (!MissionAvailable())
            return false;

        if (m_curMissionFinished)
            return false;

        if ((int)invokeCase != m_curMission.Type)
            return false;

        if (GetCurMissionProgress() >= GetCurMissionTargetProgress())
        {
            m_curMissionFinished = true;
            InGameNoticeManager.Instance.AddMission();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Each matching event adds count. For a CollectColors mission with Values [50, 3], value1 3
    /// with count 10 adds 10, while value1 2 is ignored.
    /// </summary>
    public bool InvokeMissionCumulative(MissionCase invokeCase, int count = 1, int value1 = 0, int value2 = 0)
    {
        if (!MissionAvailable())
            return false;

        if (m_curMissionFinished)
            return false;

        if (IsMatchMission(m_curMission, invokeCase, value1, value2))
        {
            return AddCurMissionProgress(count);
        }

        return false;
    }

    /// <summary>
    /// Values[0] is the target and is never compared. When present, Values[1] must equal value1 and
    /// Values[2] must equal value2. So a mission with a nonzero qualifier never matches a call that
    /// leaves the defaults at 0.
    /// </summary>
    public static bool IsMatchMission(MissionData missionData, MissionCase invokeCase, int value1, int value2)
    {
        if (missionData == null)
        {
            return false;
        }
        if ((int)invokeCase == missionData.Type)
        {
            if(missionData.Values.Length > 1 && missionData.Values[1] != value1)
            {
                return false;
            }
            if (missionData.Values.Length > 2 && missionData.Values[2] != value2)
            {
                return false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Treats count as a best result, not an increment. With progress 2, count 5 adds 3, while
    /// count 1 changes nothing and returns false.
    /// </summary>
    public bool InvokeMissionOnce(MissionCase invokeCase, int count = 1, int value1 = 0, int value2 = 0)
    {
        if (!MissionAvailable())
            return false;
        if (m_curMissionFinished)
            return false;
        if (IsMatchMission(m_curMission, invokeCase, value1, value2))
        {
            int newProgress = Mathf.Max(count, m_curMissionProgress);
            if (newProgress > m_curMissionProgress)
            {
                return AddCurMissionProgress(newProgress - m_curMissionProgress);
            }
        }

        return false;
    }

    /// <summary>
    /// Both callers check MissionAvailable first, so m_curMission is non-null here. The new total
    /// is persisted before the test. The test uses Values[0] directly, and LocalUser receives the
    /// target rather than any overshoot.
    /// </summary>
    private bool AddCurMissionProgress(int count)
    {
        m_curMissionProgress += count;
        DB.SetInt("CurMissionProgress", m_curMissionProgress);

        if (m_curMissionProgress >= m_curMission.Values[0])
        {
            m_curMissionFinished = true;
            LocalUser.Current.CurMissionProgress = m_curMission.Values[0];

            InGameNoticeManager.Instance.AddMission();
            return true;
        }

        return false;
    }

    public bool MissionAvailable()
    {
        return m_curMission != null;
    }

    /// <summary>
    /// These three build localisation keys from a prefix plus the ID, such as TxtMissionTitle12,
    /// and need a current mission.
    /// </summary>
    public string GetCurMissionTitle()
    {
        return Localization.Get("TxtMissionTitle" + m_curMission.ID);
    }

    public string GetCurMissionContent()
    {
        return Localization.Get("TxtMissionContent" + m_curMission.ID);
    }

    public string GetCurMissionDiscribe()
    {
        return Localization.Get("TxtMissionDiscribe" + m_curMission.ID);
    }

    public GameRewards GetCurMissionReward()
    {
        return m_curMission.Rewards;
    }

    public int GetCurMissionID()
    {
        // Returns the stored ID even when no mission is current.
        return LocalUser.Current.CurMission;
    }

    public int GetCurMissionTargetProgress()
    {
        return GetMissionTargetProgress(m_curMission);
    }

    /// <summary>
    /// UnlockPet targets 1 because its progress is 0 or 1. RiddleStageClear targets 3 because its
    /// Values[0] is the riddle level index, not a count.
    /// </summary>
    public static int GetMissionTargetProgress(MissionData mission)
    {
        if (mission.Type == (int)MissionCase.UnlockPet)
        {
            return 1;
        }
        else if (mission.Type == (int)MissionCase.RiddleStageClear)
        {
            return 3;
        }
        else
        {
            return mission.Values[0];
        }
    }

    public int GetCurMissionProgress()
    {
        if (m_curMission == null)
            return 0;
        return GetMissionProgress(m_curMission, m_curMissionProgress);
    }

    /// <summary>
    /// Counting types return the stored counter. The others read live state, so their progress can
    /// change without any Invoke call. Unknown types use the counter.
    /// </summary>
    public static int GetMissionProgress(MissionData mission, int missionProgress)
    {
        switch ((MissionCase)mission.Type)
        {
            case MissionCase.CollectColorsInStage:
                return missionProgress;
            case MissionCase.CollectColors:
                return missionProgress;
            case MissionCase.FinishStageWithStar:
                // Values[1] is a 1-based stage number, so stage 5 reads StageStars[4].
                return LocalUser.Current.StageStars[mission.Values[1] - 1];
            case MissionCase.FinishStage:
                return LocalUser.Current.FinishedStageCount;
            case MissionCase.FriendsCount:
                if (CloudLoginManager.Instance.CurrentUser.Friends == null)
                {
                    return 0;
                }
                return CloudLoginManager.Instance.CurrentUser.Friends.Count;
            case MissionCase.UseItem:
                return missionProgress;
            case MissionCase.Challenge:
                return missionProgress;
            case MissionCase.FinishChallengeStage:
                return missionProgress;
            case MissionCase.GetStars:
                return LocalUser.Current.TotalStar;
            case MissionCase.UpgragePet:
                PetObj upgragePetObj = PetManager.Singleton.GetPetObj((PetEnum)mission.Values[1]);
                if (upgragePetObj == null)
                {
                    return 0;
                }
                return upgragePetObj.level;
            case MissionCase.UnlockPet:
                PetObj unlockPetObj = PetManager.Singleton.GetPetObj((PetEnum)mission.Values[0]);
                if (unlockPetObj == null)
                {
                    return 0;
                }
                if (unlockPetObj.level > 0)
                {
                    return 1;
                }
                return 0;
            case MissionCase.UsePetSkill:
                return missionProgress;
            case MissionCase.RiddleStageClear://progress means the count of subLevels this user clear in one riddle level.
                if (LocalUser.Current == null || LocalUser.Current.RiddleProgress == null)
                {
                    return 0;
                }
                // Values[0] is a 1-based riddle level. An index out of range gives 0.
                int index = mission.Values[0];
                if (index < 1 || index > LocalUser.Current.RiddleProgress.Length)
                {
                    return 0;
                }
                return LocalUser.Current.RiddleProgress[index - 1];
            case MissionCase.RiddleBoxOpen:
                if (LocalUser.Current == null || LocalUser.Current.RiddleRewardProgress == null)
                {
                    return 0;
                }
                // Counts entries at or above Values[1]. With [3, 1, 4] and Values[1] 3, the result
                // is 2.
                int requiredRewardProgress = mission.Values[1];
                int openedCount = 0;
                for (int i = 0; i < LocalUser.Current.RiddleRewardProgress.Length; i++)
                {
                    if (LocalUser.Current.RiddleRewardProgress[i] >= requiredRewardProgress)
                    {
                        openedCount++;
                    }
                }
                return openedCount;
            case MissionCase.RiddleSubLevelPass:
                if (LocalUser.Current == null || LocalUser.Current.RiddleProgress == null)
                {
                    return 0;
                }
                // Sums cleared sub-levels over all riddle levels, so [2, 3, 0] gives 5.
                int passedSubLevels = 0;
                for (int i = 0; i < LocalUser.Current.RiddleProgress.Length; i++)
                {
                    passedSubLevels += LocalUser.Current.RiddleProgress[i];
                }
                return passedSubLevels;
            case MissionCase.ChallengeRankByDay:
                return missionProgress;
            default:
                return missionProgress;
        }
    }

    public string GetCurMissionIconName()
    {
        // The colour comes from Values[2] for CollectColorsInStage, where Values[1] is the stage,
        // and from Values[1] for CollectColors. ChallengeRankByDay and unknown types get an empty
        // string.
        switch ((MissionCase)m_curMission.Type)
        {
            case MissionCase.CollectColorsInStage:
                return "UISingle:" + CapBlock.CollectColorToIcon(((TBlockColor)m_curMission.Values[2]), true);
            case MissionCase.CollectColors:
                return "UISingle:" + CapBlock.CollectColorToIcon(((TBlockColor)m_curMission.Values[1]), true);
            case MissionCase.FinishStageWithStar:
                return "UIBoard:IconStar";
            case MissionCase.FinishStage:
                return "UISingle:pic-userdetails-levels";
            case MissionCase.FriendsCount:
                return "UIBoard:mail";
            case MissionCase.UseItem:
                return "UISingle:" + ((PurchasedItem)m_curMission.Values[1]).ToString();
            case MissionCase.Challenge:
                return "UIBoard:Campain";
            case MissionCase.FinishChallengeStage:
                return "UIBoard:Campain";
            case MissionCase.GetStars:
                return "UIBoard:IconStar";
            case MissionCase.UpgragePet:
                return "UIBackground:Block" + m_curMission.Values[1];
            case MissionCase.UnlockPet:
                return "UIBackground:Block" + m_curMission.Values[0];
            case MissionCase.UsePetSkill:
                return "UIBackground:Block" + m_curMission.Values[1];
            case MissionCase.RiddleStageClear:
            case MissionCase.RiddleBoxOpen:
            case MissionCase.RiddleSubLevelPass:
                return "UIRiddle:Riddle4";
            default:
                return string.Empty;
        }
    }

    public MissionJumpTo GetCurMissionJumpTo(out int stageNumber)
    {
        // Stage types overwrite stageNumber even when the stage is locked. For FinishStage with
        // Values[0] 20 and 18 stages available, the result is None with stageNumber 20. Riddle and
        // ChallengeRankByDay missions fall through to None.
        stageNumber = 1;
        switch ((MissionCase)m_curMission.Type)
        {
            case MissionCase.CollectColorsInStage:
                stageNumber = m_curMission.Values[1];
                if (LocalUser.Current.StageAvailableCount >= stageNumber)
                {
                    return MissionJumpTo.Stage;
                }
                return MissionJumpTo.None;
            case MissionCase.CollectColors:
                return MissionJumpTo.None;
            case MissionCase.FinishStageWithStar:
                stageNumber = m_curMission.Values[1];
                if (LocalUser.Current.StageAvailableCount >= stageNumber)
                {
                    return MissionJumpTo.Stage;
                }
                return MissionJumpTo.None;
            case MissionCase.FriendsCount:
                return MissionJumpTo.Social;
            case MissionCase.FinishStage:
                stageNumber = m_curMission.Values[0];
                if (LocalUser.Current.StageAvailableCount >= stageNumber)
                {
                    return MissionJumpTo.Stage;
                }
                return MissionJumpTo.None;
            case MissionCase.UseItem:
                return MissionJumpTo.None;
            case MissionCase.Challenge:
                return MissionJumpTo.Challenge;
            case MissionCase.FinishChallengeStage:
                return MissionJumpTo.Challenge;
            case MissionCase.GetStars:
                return MissionJumpTo.None;
            case MissionCase.UpgragePet:
                return MissionJumpTo.UserInfo;
            case MissionCase.UnlockPet:
                return MissionJumpTo.UserInfo;
            case MissionCase.UsePetSkill:
                return MissionJumpTo.Challenge;
            default:
                return MissionJumpTo.None;
        }
    }

    public bool CurrentIsRiddleMission()
    {
        // Needs a current mission, like the other GetCur methods.
        MissionCase missionType = (MissionCase)m_curMission.Type;
        if (missionType == MissionCase.RiddleBoxOpen || missionType == MissionCase.RiddleStageClear || missionType == MissionCase.RiddleSubLevelPass)
        {
            return true;
        }
        return false;
    }

    private void SkipOfflineMission()
    {
        // Acts only offline. Advances CurMission past the five listed types until another type or
        // the end of the table. Starting at 8 with 8 Challenge, 9 UnlockPet and 10 FinishStage, it
        // stops at 10. It neither resets the counter nor writes DB.
        if (!GameEnviroment.Instance.OffLineMode)
            return;

        while (m_curMission != null && (m_curMission.Type == (int)MissionCase.Challenge || m_curMission.Type == (int)MissionCase.FinishChallengeStage
            || m_curMission.Type == (int)MissionCase.UsePetSkill || m_curMission.Type == (int)MissionCase.UnlockPet || m_curMission.Type == (int)MissionCase.UpgragePet))
        {
            LocalUser.Current.CurMission++;
            if (m_missionMap.ContainsKey(LocalUser.Current.CurMission))
                m_curMission = m_missionMap[LocalUser.Current.CurMission];
            else
                m_curMission = null;
        }
    }
}
