using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The game's data on the cloud server beyond the login itself: friends and messages, challenge
/// rooms and ranks, world ranks, server notices and reward codes.
/// </summary>
public class CloudStore
{
    /// <summary>Local progress keys, dropped by ClearLocalProgress.</summary>
    private static readonly string[] s_progressKeys =
    {
        "StageAvailableCount", "FinishedStageCount", "StageStars", "StageScores", "RiddleStars", "RiddleScores",
    };

    public static CloudStore Instance { get; private set; }

    /// <summary>True once the store has set itself up; the loading screen waits for it.</summary>
    public static bool isInitFinished { get; private set; }

    /// <summary>Server notices kept on this device (DB "ServerNotice", compressed JSON).</summary>
    public List<NoticeItem> LocalNotice { get; private set; }

    /// <summary>The weekly challenge rank, best first.</summary>
    public List<CloudChallengeMonthData> ChallengeWeekList { get; private set; }

    /// <summary>The player's 1-based place in ChallengeWeekList, 0 when absent.</summary>
    public int ChallengeWeekRank { get; set; }

    /// <summary>The players of the room at the current challenge level, for the in-game rank.</summary>
    public List<CloudChallenge> CurrLevelChallengeRankList { get; private set; }

    /// <summary>The signed-in cloud user (the one CloudLoginManager holds).</summary>
    public CloudGameUser CurrentUser
    {
        get { return CloudLoginManager.Instance != null ? CloudLoginManager.Instance.CurrentUser : null; }
    }

    public CloudStore()
    {
        Instance = this;
        isInitFinished = false;
        if (CloudInitializing.Instance == null)
        {
            new CloudInitializing(CloudServerType.LandeTro);
        }
        LocalNotice = LoadLocalNotice();
        ChallengeWeekList = new List<CloudChallengeMonthData>();
        CurrLevelChallengeRankList = new List<CloudChallenge>();
        isInitFinished = true;
    }

    private static List<NoticeItem> LoadLocalNotice()
    {
        string stored = DB.GetString("ServerNotice");
        if (string.IsNullOrEmpty(stored))
        {
            return new List<NoticeItem>();
        }
        try
        {
            return JsonConvert.DeserializeObject<List<NoticeItem>>(ZipHelper.GZipDecompressString(stored)) ?? new List<NoticeItem>();
        }
        catch (Exception ex)
        {
            Debug.LogError("[CloudStore] stored notices unreadable: " + ex.Message);
            return new List<NoticeItem>();
        }
    }

    /// <summary>Runs every frame; the store has no periodic work of its own yet.</summary>
    public void Update()
    {
    }

    /// <summary>
    /// Whether the player may be suggested to others as a friend: not flagged as a cheater and
    /// past the first stage.
    /// </summary>
    public bool CheckUserQuality()
    {
        CloudGameUser user = CurrentUser;
        if (user == null || user.CheatUser > 0)
        {
            return false;
        }
        return LocalUser.Current != null && LocalUser.Current.FinishedStageCount > 0;
    }

    /// <summary>Drops the stage progress kept on this device, before another account's is loaded.</summary>
    public void ClearLocalProgress()
    {
        foreach (string key in s_progressKeys)
        {
            DB.DeleteKey(key);
        }
    }

    /// <summary>The player's friend with that user id, or null.</summary>
    public CloudFriendData GetFriend(string friendUserId)
    {
        CloudGameUser user = CurrentUser;
        if (user == null || user.Friends == null)
        {
            return null;
        }
        return user.Friends.FirstOrDefault(p => p.FriendUserId == friendUserId);
    }

    /// <summary>Reads the user's public data (friends, messages, challenge state) from the server.</summary>
    public void RefreshPublicData(CloudGameUser user, Action onSuccess, Action onError)
    {
        Action failed = () =>
        {
            if (onError != null)
            {
                onError();
            }
        };
        new CloudBucket("GameFriends", BucketScope.User).Query(null, (friends, s1) =>
        {
            if (!s1.ResponseSuccess)
            {
                failed();
                return;
            }
            new CloudBucket("GameMessages", BucketScope.Application).Query(new CloudQuery(CloudClause.Equals("ToUserId", user.UserId)), (messages, s2) =>
            {
                if (!s2.ResponseSuccess)
                {
                    failed();
                    return;
                }
                new CloudBucket(user.PublicData.BucketName, BucketScope.Application).Query(new CloudQuery(CloudClause.Equals("_owner", user.UserId)), (publicData, s3) =>
                {
                    if (!s3.ResponseSuccess)
                    {
                        failed();
                        return;
                    }
                    user.Friends = friends.Select(Copy<CloudFriendData>).ToList();
                    user.Messages = messages.Select(Copy<CloudMessageData>).ToList();
                    Action<CloudObject, CloudRequestState> finished = (obj, s4) =>
                    {
                        if (onSuccess != null)
                        {
                            onSuccess();
                        }
                    };
                    if (publicData.Count > 0)
                    {
                        user.PublicData = Copy<CloudPublicData>(publicData[0]);
                        finished(user.PublicData, s3);
                    }
                    else
                    {
                        // First time: the record others may change is created, owned by the user.
                        user.PublicData = new CloudPublicData();
                        user.PublicData.Save(finished);
                    }
                });
            });
        });
    }

    /// <summary>Reads the game's shared data from the server: notices, rooms, server flags.</summary>
    public void GetGameInformation(Action onFinished)
    {
        new CloudBucket("GameInformation", BucketScope.Application).Query(null, (list, state) =>
        {
            if (state.ResponseSuccess)
            {
                foreach (CloudObject info in list)
                {
                    string content = CloudFields.ToStr(info["DialogContent"]);
                    if (content.Length > 0 && !LocalNotice.Any(p => p.DialogContent == content))
                    {
                        LocalNotice.Add(new NoticeItem { DialogContent = content, OKType = CloudFields.ToStr(info["OKType"]), OKContent = CloudFields.ToStr(info["OKContent"]) });
                    }
                    if (info.Has("ServerExtend") && ServerFlag.Instance != null)
                    {
                        ServerFlag.Instance.LoadServerFlag(CloudFields.ToStr(info["ServerExtend"]));
                    }
                }
                DB.SetString("ServerNotice", ZipHelper.GZipCompressString(JsonConvert.SerializeObject(LocalNotice)));
            }
            if (onFinished != null)
            {
                onFinished();
            }
        });
    }

    /// <summary>Sends the player's current progress to every friend's record.</summary>
    public void SyncFriendsDatas()
    {
        CloudGameUser user = CurrentUser;
        if (user == null || LocalUser.Current == null)
        {
            return;
        }
        Dictionary<string, object> fields = new Dictionary<string, object>
        {
            { "DisplayName", user.DisplayName },
            { "HeadUrl", user.HeadUrl },
            { "AvailabeStage", LocalUser.Current.StageAvailableCount },
            { "FinishedStage", LocalUser.Current.FinishedStageCount },
            { "TotalStars", LocalUser.Current.TotalStar },
            { "Stars", CloudFields.FromIntList(LocalUser.Current.StageStars) },
            { "Scores", CloudFields.FromIntList(LocalUser.Current.StageScores) },
            { "LastLoginTime", CloudFields.FromDate(user.ServerTime) },
        };
        new CloudServerCodeEntry().Execute("sync_friend_data", fields, (result, state) =>
        {
            if (!state.ResponseSuccess)
            {
                Debug.LogWarning("[CloudStore] friends' records not updated: " + state.ResponseCode);
            }
        });
    }

    /// <summary>A record read from the server as the game's typed record.</summary>
    private static T Copy<T>(CloudObject from) where T : CloudObject, new()
    {
        T to = new T();
        to.ObjectId = from.ObjectId;
        foreach (string key in from.Keys)
        {
            to[key] = from[key];
        }
        return to;
    }

    public void GetOtherUserInfo(int numberId, Action<CloudGameUser> callback)
    {
        throw new NotImplementedException("issue 3: Start");
    }

    public void GetOtherUserInfo(string userId, Action<CloudGameUser> callback)
    {
        throw new NotImplementedException("issue 3: Start");
    }

    public void GetNominationFriends(Action<List<CloudFriendNomination>> onSuccess, Action onError)
    {
        throw new NotImplementedException("issue 3: Start");
    }

    public void SendAddGameFriendRequest(int numberId, Action onSuccess, Action<string> onError)
    {
        throw new NotImplementedException("issue 3: Start");
    }

    /// <summary>Sends a message of that type to another player; data is the message's content.</summary>
    public void UploadGameMessage(string toUserId, KiiMsgType msgType, Action onSuccess = null, Action onError = null, string data = "")
    {
        CloudGameUser user = CurrentUser;
        CloudMessageData msg = new CloudMessageData();
        msg["ToUserId"] = toUserId;
        msg.FromUserId = user != null ? user.UserId : string.Empty;
        msg.DisplayName = user != null ? user.DisplayName : string.Empty;
        msg.HeadUrl = user != null ? user.HeadUrl : string.Empty;
        msg.MsgType = msgType;
        msg.MsgData = data;
        msg.Save((obj, state) =>
        {
            Action next = state.ResponseSuccess ? onSuccess : onError;
            if (next != null)
            {
                next();
            }
        });
    }

    /// <summary>Reads the world rank of a stage ("Stage" or "Riddle").</summary>
    public void GetLevelScoreData(int stageNum, string type, Action<List<CloudLevelData>> callback)
    {
        throw new NotImplementedException("issue 3: Start");
    }

    /// <summary>Redeems a reward code on the server; onFinished runs when it answered.</summary>
    public void OpenRewardCode(string code, Action onFinished)
    {
        throw new NotImplementedException("issue 3: Start");
    }

    /// <summary>Puts the player into a challenge room chosen by the server.</summary>
    public void AutoJoinRoom(Action onSuccess, Action onError)
    {
        throw new NotImplementedException("issue 3: Start");
    }

    public void ChangeChallengeRoom(int roomId, Action onSuccess, Action onError)
    {
        throw new NotImplementedException("issue 3: Start");
    }

    /// <summary>Reads the room's players at a challenge level into CurrLevelChallengeRankList.</summary>
    public void GetChallengeLevelScoreRankList(int level, int score, bool refresh)
    {
        throw new NotImplementedException("issue 3: Start");
    }

    /// <summary>Finds the player's rank in the room for that level and score (CurrChallengeRank).</summary>
    public void GetMyChallengeRankByScore(int level, int score, Action onFinished)
    {
        throw new NotImplementedException("issue 3: Start");
    }

    /// <summary>Claims the reward of the last challenge day on the server.</summary>
    public void GetChallengeReward(Action onSuccess, Action onError)
    {
        throw new NotImplementedException("issue 3: Start");
    }

    /// <summary>Reads the weekly challenge rank into ChallengeWeekList.</summary>
    public void GetChallengeWeekRank(int week, Action onSuccess, Action onError)
    {
        throw new NotImplementedException("issue 3: Start");
    }

    /// <summary>Sends the player's challenge reputation to the weekly rank.</summary>
    public void UploadMonthChallengeData(bool force)
    {
        throw new NotImplementedException("issue 3: Start");
    }
}
