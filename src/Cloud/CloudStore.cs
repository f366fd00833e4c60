using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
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

    /// <summary>Runs every frame; the store's requests answer through their callbacks, so it has no periodic work.</summary>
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

    /// <summary>Reads the user's (or another player's) public data (friends, messages, challenge state) from the server.</summary>
    public void RefreshPublicData(CloudGameUser user, Action onSuccess, Action onError)
    {
        // Another player's friends are kept in their own user bucket.
        CloudBucket friendsBucket = user == CurrentUser ? new CloudBucket("GameFriends", BucketScope.User)
            : new CloudBucket("GameFriends@" + user.UserId, BucketScope.Application);
        Action failed = () =>
        {
            if (onError != null)
            {
                onError();
            }
        };
        friendsBucket.Query(null, (friends, s1) =>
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
                    user.Friends = friends.Select(p => CopyInto(p, new CloudFriendData(friendsBucket.Name, friendsBucket.Scope))).ToList();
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
                        user.PublicData["_owner"] = user.UserId;
                        user.PublicData.Save(finished);
                    }
                });
            });
        });
    }

    /// <summary>
    /// Fetches the server's config (bucket GameConfig: Version, and Content, file names with their
    /// text) at most once a day; a version newer than the saved one is saved for the next start
    /// (DownloadedConfigVersion, DownloadedConfigContent). DownloadConfigFinished is set when done
    /// or failed.
    /// </summary>
    public void DownloadConfig()
    {
        int today = LocalUser.DayNumber(GlobalVars.ServerTime);
        if (DB.GetInt("LastConfigDownloadDay") == today)
        {
            GlobalVars.DownloadConfigFinished = true;
            return;
        }
        new CloudBucket("GameConfig", BucketScope.Application).Query(null, (list, state) =>
        {
            CloudObject config = list.OrderByDescending(p => CloudFields.ToInt(p["Version"])).FirstOrDefault();
            if (state.ResponseSuccess)
            {
                DB.SetInt("LastConfigDownloadDay", today);
                int version = config != null ? CloudFields.ToInt(config["Version"]) : 0;
                if (version > DB.GetInt("DownloadedConfigVersion"))
                {
                    DB.SetInt("DownloadedConfigVersion", version);
                    DB.SetString("DownloadedConfigContent", ZipHelper.GZipCompressString(CloudFields.ToStr(config["Content"])));
                }
            }
            GlobalVars.DownloadConfigFinished = true;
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
        if (CurrentUser == null || LocalUser.Current == null)
        {
            return;
        }
        new CloudServerCodeEntry().Execute("sync_friend_data", MyFriendFields(), (result, state) =>
        {
            if (!state.ResponseSuccess)
            {
                Debug.LogWarning("[CloudStore] friends' records not updated: " + state.ResponseCode);
            }
        });
    }

    /// <summary>The player's progress as the friend records of the player hold it.</summary>
    private Dictionary<string, object> MyFriendFields()
    {
        CloudGameUser user = CurrentUser;
        return new Dictionary<string, object>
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
    }

    /// <summary>A record read from the server as the game's typed record.</summary>
    private static T Copy<T>(CloudObject from) where T : CloudObject, new()
    {
        return CopyInto(from, new T());
    }

    private static T CopyInto<T>(CloudObject from, T to) where T : CloudObject
    {
        to.ObjectId = from.ObjectId;
        foreach (string key in from.Keys)
        {
            to[key] = from[key];
        }
        return to;
    }

    /// <summary>Runs a server function; ok gets its answer, failed (when given) runs on an error.</summary>
    private static void RunCode(string name, Dictionary<string, object> args, Action<string> ok, Action failed)
    {
        new CloudServerCodeEntry().Execute(name, args, (result, state) =>
        {
            string value;
            if (state.ResponseSuccess && result.TryGetValue("returnedValue", out value))
            {
                ok(value);
            }
            else if (failed != null)
            {
                failed();
            }
        });
    }

    private static JToken Parse(string json)
    {
        using (JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
        {
            return JToken.Load(reader);
        }
    }

    /// <summary>The players whose fields equal args ("UserId": the id or the account).</summary>
    private static void GetUsers(Dictionary<string, object> args, Action<List<CloudGameUser>> ok, Action failed)
    {
        RunCode("get_users", args, value => ok(Parse(value).Select(u => new CloudGameUser((string)u["UserId"], (string)u["Account"], (JObject)u["Fields"])).ToList()), failed);
    }

    /// <summary>Another player with their friends, messages and public data; no answer when unknown.</summary>
    private void GetOtherUser(string key, object value, Action<CloudGameUser> callback)
    {
        GetUsers(new Dictionary<string, object> { { key, value } }, users =>
        {
            if (users.Count == 0)
            {
                Debug.LogWarning("[CloudStore] no player " + value);
                return;
            }
            RefreshPublicData(users[0], () => callback(users[0]), null);
        }, null);
    }

    public void GetOtherUserInfo(int numberId, Action<CloudGameUser> callback)
    {
        GetOtherUser("NumberId", numberId, callback);
    }

    public void GetOtherUserInfo(string userId, Action<CloudGameUser> callback)
    {
        GetOtherUser("UserId", userId, callback);
    }

    /// <summary>
    /// Today's players offered as friends (RefreshFriendsNomination lists them): not the player, not
    /// a friend, not full of friends; the nearest in progress first.
    /// </summary>
    public void GetNominationFriends(Action<List<CloudFriendNomination>> onSuccess, Action onError)
    {
        CloudGameUser me = CurrentUser;
        new CloudBucket("GameFriendNomination" + me.ServerTime.Year + me.ServerTime.DayOfYear, BucketScope.Application).Query(null, (list, state) =>
        {
            if (!state.ResponseSuccess)
            {
                onError();
                return;
            }
            onSuccess(list.Select(p => new CloudFriendNomination
            {
                UserId = CloudFields.ToStr(p["UserId"]),
                DisplayName = CloudFields.ToStr(p["DisplayName"]),
                HeadUrl = CloudFields.ToStr(p["HeadUrl"]),
                AvailabeStage = CloudFields.ToInt(p["AvailabeStage"]),
                TotalStar = CloudFields.ToInt(p["TotalStar"]),
            }).Where((p, i) => p.UserId != me.UserId && GetFriend(p.UserId) == null && CloudFields.ToInt(list[i]["FriendCount"]) < 20)
                .OrderBy(p => Math.Abs(p.AvailabeStage - me.AvailabeStage)).ToList());
        });
    }

    /// <summary>Sends a friend request to the player with that number id.</summary>
    public void SendAddGameFriendRequest(int numberId, Action onSuccess, Action<string> onError)
    {
        GetUsers(new Dictionary<string, object> { { "NumberId", numberId } }, users =>
        {
            if (users.Count == 0)
            {
                onError("no player " + numberId);
                return;
            }
            UploadGameMessage(users[0].UserId, KiiMsgType.SendFriendRequest, onSuccess, () => onError("not sent"));
        }, () => onError("server error"));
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

    /// <summary>
    /// Does what an agreed message asks: a friend request makes the two players friends, an asked
    /// heart is sent back, unlock help is given for the stage in the message, a heart received goes
    /// to the player's items. done runs once that is on the server, failed when it could not be.
    /// </summary>
    public void AnswerGameMessage(CloudMessageData msg, Action done, Action failed)
    {
        switch (msg.MsgType)
        {
            case KiiMsgType.SendFriendRequest:
                AddFriend(msg, done, failed);
                break;
            case KiiMsgType.AskHeart:
                UploadGameMessage(msg.FromUserId, KiiMsgType.SendAskHeart, done, failed);
                break;
            case KiiMsgType.AskUnLockHelp:
                UploadGameMessage(msg.FromUserId, KiiMsgType.AgreeUnLockHelp, done, failed, msg.MsgData);
                break;
            case KiiMsgType.SendGiftHeart:
            case KiiMsgType.SendAskHeart:
                GameUserItemManager.Instance.AddItem(PurchasedItem.Item_AddOneHeart, 1);
                done();
                break;
            default:
                done();
                break;
        }
    }

    /// <summary>
    /// Each player keeps a record of the other (server function add_friend): the sender's record,
    /// with the sender's progress, joins the player's friends.
    /// </summary>
    private void AddFriend(CloudMessageData msg, Action done, Action failed)
    {
        if (GetFriend(msg.FromUserId) != null)
        {
            done();
            return;
        }
        Dictionary<string, object> args = MyFriendFields();
        args["FriendUserId"] = msg.FromUserId;
        RunCode("add_friend", args, value =>
        {
            JToken record = Parse(value);
            CloudFriendData mine = new CloudFriendData { ObjectId = (string)record["ObjectId"] };
            foreach (JProperty field in ((JObject)record["Fields"]).Properties())
            {
                mine[field.Name] = field.Value;
            }
            CurrentUser.Friends.Add(mine);
            done();
        }, failed);
    }

    /// <summary>
    /// Reads the world rank of a stage ("Stage" or "Riddle") from the scores and stars players
    /// upload with their user record (Scores/Stars, RiddleScores/RiddleStars): best 20 first.
    /// </summary>
    public void GetLevelScoreData(int stageNum, string type, Action<List<CloudLevelData>> callback)
    {
        string prefix = type == "Riddle" ? type : string.Empty;
        int index = stageNum - 1;
        GetUsers(new Dictionary<string, object>(), users => callback(users.Select(u =>
        {
            int[] scores = CloudFields.ToIntArray(u[prefix + "Scores"]);
            int[] stars = CloudFields.ToIntArray(u[prefix + "Stars"]);
            int star = index < stars.Length ? stars[index] : 0;
            int score = index < scores.Length ? scores[index] : 0;
            return new CloudLevelData { UserId = u.UserId, DisplayName = u.DisplayName, Head = u.HeadUrl, Star = star, Score = score > 0 ? star * 10000000 + score : 0 };
        }).Where(p => p.Score > 0).OrderByDescending(p => p.Score).Take(20).ToList()), () => callback(new List<CloudLevelData>()));
    }

    /// <summary>
    /// Redeems a reward code (bucket RewardCodes: Code, RewardType, Value1, StartTime, EndTime); a
    /// code is used once. onFinished gets the answer and the code's reward.
    /// </summary>
    public void OpenRewardCode(string code, Action<RewardState, CloudRewardCode> onFinished)
    {
        CloudGameUser me = CurrentUser;
        if (me == null || CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
        {
            onFinished(RewardState.UnLogin, null);
            return;
        }
        new CloudBucket("RewardCodes", BucketScope.Application).Query(new CloudQuery(CloudClause.Equals("Code", code)), (list, state) =>
        {
            CloudObject found = list.FirstOrDefault();
            CloudRewardCode reward = found == null ? null : new CloudRewardCode
            {
                RewardType = (RewardCodeGives)CloudFields.ToInt(found["RewardType"]),
                Value1 = CloudFields.ToStr(found["Value1"]),
                StartTime = CloudFields.ToDate(found["StartTime"]),
                EndTime = found.Has("EndTime") ? CloudFields.ToDate(found["EndTime"]) : DateTime.MaxValue,
            };
            if (!state.ResponseSuccess || reward == null || DateTime.Now < reward.StartTime || DateTime.Now > reward.EndTime)
            {
                onFinished(state.ResponseSuccess ? RewardState.CodeNotExist : RewardState.SeverError, null);
            }
            else if (CloudFields.ToStr(found["UsedBy"]).Length > 0)
            {
                onFinished(RewardState.HasBeenUsed, reward);
            }
            else
            {
                found["UsedBy"] = me.UserId;
                found.Save((obj, s) => onFinished(s.ResponseSuccess ? RewardState.GetRewardSuccess : RewardState.SeverError, reward));
            }
        });
    }

    private static string Today
    {
        get { return ChallengeManager.ToChallengeDay(GlobalVars.ServerTime); }
    }

    /// <summary>Puts the player into a challenge room chosen by the server.</summary>
    public void AutoJoinRoom(Action onSuccess, Action onError)
    {
        ChangeChallengeRoom(0, onSuccess, onError);
    }

    /// <summary>Moves the player into that room (0: one the server chooses); today's result stays behind.</summary>
    public void ChangeChallengeRoom(int roomId, Action onSuccess, Action onError)
    {
        CloudGameUser me = CurrentUser;
        // A room the server opens is placed in the first city.
        LoadRooms(new Dictionary<string, object> { { "Join", roomId }, { "Area1", Localization.Get("City1") } }, joined =>
        {
            if (joined != me.ChallengeRoomId && ChallengeManager.HasChallengeToday())
            {
                me.ChallengeDay = string.Empty;
                me.ChallengeLevel = -1;
                me.ChallengeScore = 0;
            }
            me.ChallengeRoomId = joined;
            onSuccess();
        }, onError);
    }

    /// <summary>Reads the rooms into ChallengeManager.ChallengeRooms; ok gets the player's room.</summary>
    private static void LoadRooms(Dictionary<string, object> args, Action<int> ok, Action failed)
    {
        args["Day"] = Today;
        RunCode("challenge_rooms", args, value =>
        {
            JToken answer = Parse(value);
            ChallengeManager.ChallengeRooms = answer["Rooms"].ToObject<List<CloudRoom>>();
            ok((int)answer["RoomId"]);
        }, failed);
    }

    /// <summary>
    /// Reads the rooms, then the results in the player's room on that day; done gets them, or null on
    /// an error. Today's results are kept for the in-game rank (GetChallengeLevelScoreRankList).
    /// </summary>
    public void LoadRoomRank(string day, Action<List<CloudChallenge>> done)
    {
        LoadRooms(new Dictionary<string, object>(), room => GetUsers(new Dictionary<string, object> { { "ChallengeRoomId", room }, { "ChallengeDay", day } }, users =>
        {
            List<CloudChallenge> entries = users.Select(u => new CloudChallenge { UserId = u.UserId, ChallengeName = u.DisplayName, HeadUrl = u.HeadUrl, ChallengeLevel = u.ChallengeLevel, ChallengeScore = u.ChallengeScore, TempScore = u.ChallengeScore - u.ChallengeLevel * 10000000 }).ToList();
            if (day == Today)
            {
                m_todayRank = entries;
            }
            done(entries);
        }, () => done(null)), () => done(null));
    }

    private List<CloudChallenge> m_todayRank;

    /// <summary>
    /// Reads the room's players at a challenge level into CurrLevelChallengeRankList: today's results
    /// above the player's (level - 1 stages passed, score) up to that level, best first. Without
    /// refresh the last read results are used.
    /// </summary>
    public void GetChallengeLevelScoreRankList(int level, int score, bool refresh)
    {
        Action<List<CloudChallenge>> pick = entries =>
        {
            if (entries != null)
            {
                m_todayRank = entries;
                CurrLevelChallengeRankList = entries.Where(p => p.UserId != CurrentUser.UserId && p.ChallengeScore > (level - 1) * 10000000 + score && p.ChallengeLevel <= level)
                    .OrderByDescending(p => p.ChallengeScore).ToList();
            }
        };
        if (refresh || m_todayRank == null)
        {
            LoadRoomRank(Today, pick);
        }
        else
        {
            pick(m_todayRank);
        }
    }

    /// <summary>Finds the player's rank in the room for that level and score (CurrChallengeRank).</summary>
    public void GetMyChallengeRankByScore(int level, int score, Action onFinished)
    {
        LoadRoomRank(Today, entries =>
        {
            if (entries != null)
            {
                int rank = entries.Count(p => p.UserId != CurrentUser.UserId && p.ChallengeScore > level * 10000000 + score) + 1;
                ChallengeManager.CurrChallengeRankChange = ChallengeManager.CurrChallengeRank - rank;
                ChallengeManager.CurrChallengeRank = rank;
            }
            if (onFinished != null)
            {
                onFinished();
            }
        });
    }

    /// <summary>
    /// Claims the reward of the last challenge day (its rank, ChallengeRank): the day's result is
    /// used up and its reputation kept in ChallengeReputation; the user record is saved.
    /// </summary>
    public void GetChallengeReward(Action onSuccess, Action onError)
    {
        CloudGameUser me = CurrentUser;
        if (me == null || me.ChallengeRank <= 0)
        {
            onError();
            return;
        }
        int gold, reputation, nextRank, nextGold, nextReputation;
        ChallengeManager.GetChallengeReward(RankManager.Singleton.CurrChallengeUserCount, me.ChallengeRank, out gold, out reputation, out nextRank, out nextGold, out nextReputation);
        me.ChallengeReputation = reputation;
        me.ChallengeRank = 0;
        me.ChallengeDay = string.Empty;
        me.ChallengeLevel = -1;
        me.ChallengeScore = 0;
        me.Save(onSuccess, onError);
    }

    /// <summary>Reads the weekly challenge rank (bucket ChallengeWeek + week) into ChallengeWeekList.</summary>
    public void GetChallengeWeekRank(int week, Action onSuccess, Action onError)
    {
        new CloudBucket("ChallengeWeek" + week, BucketScope.Application).Query(null, (list, state) =>
        {
            if (!state.ResponseSuccess)
            {
                onError();
                return;
            }
            ChallengeWeekList = list.Select(p => new CloudChallengeMonthData
            {
                UserId = CloudFields.ToStr(p["UserId"]),
                UserName = CloudFields.ToStr(p["UserName"]),
                Head = CloudFields.ToStr(p["Head"]),
                Reputation = CloudFields.ToInt(p["Reputation"]),
            }).OrderByDescending(p => p.Reputation).ToList();
            onSuccess();
        });
    }

    /// <summary>
    /// Sends the player's challenge reputation to this week's rank, under the account (the rank
    /// window finds the player by account). Without force an unchanged value is not sent again.
    /// </summary>
    public void UploadMonthChallengeData(bool force)
    {
        CloudGameUser me = CurrentUser;
        if (me == null)
        {
            return;
        }
        CloudBucket bucket = new CloudBucket("ChallengeWeek" + GlobalVars.ServerTime.WeekOfYear(), BucketScope.Application);
        bucket.Query(new CloudQuery(CloudClause.Equals("_owner", me.UserId)), (list, state) =>
        {
            CloudObject entry = list.Count > 0 ? list[0] : bucket.CreateNewObj();
            int reputation = LocalUser.Current.Reputation;
            if (state.ResponseSuccess && (force || CloudFields.ToInt(entry["Reputation"]) != reputation || list.Count == 0))
            {
                entry["UserId"] = me.Account;
                entry["UserName"] = me.DisplayName;
                entry["Head"] = me.HeadUrl;
                entry["Reputation"] = reputation;
                entry.Save();
            }
        });
    }
}
