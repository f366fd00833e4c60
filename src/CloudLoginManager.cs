/*
 * Manages the game's cloud account session and the data tied to it. AutoLogin starts either
 * LoginKiiWithToken (when a token is saved) or RegisterToLogin, which falls back to Login; every
 * successful path ends in LoadPublicData, which refreshes the user from the cloud, syncs it to the
 * client and then marks the login successful. CurrLoginFlow records which step last started, so
 * RetryAutoLogin can resume from that step, and CurrLoginState is reported to listeners through
 * OnLoginStateChange. After login the class uploads user data, maintains the weekly and daily
 * nomination buckets, downloads and uploads head images, and recovers progress from a device-keyed
 * account; all of these share the singleton Instance, CurrentUser and persisted DB keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using ExitGames.Client.Photon;
using GameAnalyticsSDK.Wrapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Single-instance manager; the constructor registers the first instance in Instance and throws on
/// any later construction.
/// </summary>
public class CloudLoginManager
{
    /// <summary>
    /// Set by the constructor on first construction; a second instance can only be built after this
    /// is cleared.
    /// </summary>
    public static CloudLoginManager Instance { get; set; }

    /// <summary>
    /// Raised only by ChangeLoginState and only when the state really changes; OffLineMode sets the
    /// state without raising it.
    /// </summary>
    public event Action<KiiLoginState> OnLoginStateChange;

    /// <summary>
    /// Invoked by UploadUserData after the data has been synced to the cloud object and before it
    /// is saved.
    /// </summary>
    public Action OnUploadDataToServer;

    /// <summary>
    /// Invoked once the login sync finishes, after the daily counters and nomination are handled
    /// and before the decision to upload.
    /// </summary>
    public Action OnDownloadDataFromServer;

    public Action OnRollbackDataFromServer;

    /// <summary>
    /// Backing field for MyHeadImg.
    /// </summary>
    private Texture2D m_head;

    /// <summary>
    /// Success callback passed to Login; it runs once after the login sync finishes and is then
    /// cleared, so a later Login call replaces any pending one.
    /// </summary>
    private Action m_onLoginSuccess;

    /// <summary>
    /// Head download cache keyed by URL. An entry with IsDownloading true marks a request in
    /// flight. Failed downloads remove their entry so a later call tries again.
    /// </summary>
    private Dictionary<string, WebImg> m_downLoadHeadMap = new Dictionary<string, WebImg>();


    /// <summary>
    /// Changed through ChangeLoginState, except that OffLineMode assigns it directly.
    /// </summary>
    public KiiLoginState CurrLoginState { get; private set; }

    /// <summary>
    /// Login step most recently started. RetryAutoLogin switches on it, and EndLogin, set after a
    /// successful sync, makes retries do nothing.
    /// </summary>
    public KiiLoginFlow CurrLoginFlow { get; set; }

    /// <summary>
    /// Every assignment raises OnDownloadHead, including an assignment of null.
    /// </summary>
    public Texture2D MyHeadImg
    {
        set
        {
            m_head = value;
            if (OnDownloadHead != null)
            {
                OnDownloadHead();
            }
        }
        get
        {
            return m_head;
        }
    }

    public event Action OnDownloadHead;

    /// <summary>
    /// LoginKiiWithToken, RegisterToLogin and LogOut replace this with a fresh object, so
    /// references held across those calls point at a stale user.
    /// </summary>
    public CloudGameUser CurrentUser { get; set; }

    /// <summary>
    /// Built by LoadDownloadConfig; GetConfigString reads it without a null check, so
    /// LoadDownloadConfig must run first.
    /// </summary>
    public CloudConfig ServerConfig { get; set; }
    
    /// <summary>
    /// Taken from the server's login result or from GenerateAccount; RetryAutoLogin and every
    /// re-login path log in with it.
    /// </summary>
    public string Account { get; private set; }

    /// <summary>
    /// Guards UploadUserData against overlapping saves; both save callbacks clear it.
    /// </summary>
    public bool IsUploadingUserData;

    /// <summary>
    /// FindProgress writes this device id as the account name of a recovered user.
    /// </summary>
    public string TalkingDataId
    {
        get { return TalkingDataGA.GetDeviceId(); }
    }

    /// <summary>
    /// Set to true by LoadPublicData when the cloud stage count is ahead of the local one.
    /// </summary>
    public bool GetNewProgress { get; set; }

    public bool CheatUser { get; set; }

    public int LocalMapIndex { get; set; }

    /// <summary>
    /// Localized message formatted with the cloud stage count first and the local stage count
    /// second.
    /// </summary>
    public string GetNewProgressMsg { get; private set; }

    /// <summary>
    /// Fixed password used for every account this class registers or logs in, so only the account
    /// identifier tells users apart.
    /// </summary>
    private string m_defaultPwd = "12345678";

    /// <summary>
    /// Enforces the single instance: the first construction stores itself and creates CurrentUser,
    /// and any later one throws.
    /// </summary>
    public CloudLoginManager()
    {
        if (Instance == null)
        {
            Instance = this;
            OnCreate();
        }
        else
        {
            throw new Exception();
        }
    }

    /// <summary>
    /// Ensures CurrentUser is never null from construction onward.
    /// </summary>
    private void OnCreate()
    {
        CurrentUser = new CloudGameUser();
    }

    private void ChangeLoginFlow(KiiLoginFlow flow)
    {
        CurrLoginFlow = flow;
    }

    /// <summary>
    /// Ignores a repeat of the current state, so listeners and analytics see each transition only
    /// once. A failure is labelled as a first attempt only while LoginTryCount is 1; RetryAutoLogin
    /// increments that count. Login time is measured from GlobalVars.LoginStartTime. The state is
    /// stored before the event is raised, so handlers that read CurrLoginState see the new value.
    /// </summary>
    private void ChangeLoginState(KiiLoginState state)
    {
        if (CurrLoginState == state)
        {
            return;
        }

        if (state == KiiLoginState.LoginFailed && GameEnviroment.Instance.EnableGA)
        {
            if (GlobalVars.LoginTryCount == 1)
            {
                GA_Wrapper.AddDesignEvent("LoginTrack:Login Failed");
            }
            else
            {
                GA_Wrapper.AddDesignEvent("LoginTrack:Re Login Failed");
            }
        }
        if (state == KiiLoginState.LoginSuccess && GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("LoginTrack:Login Time", Timer.GetSysTimeSinceStartUp() - GlobalVars.LoginStartTime);
        }

        CurrLoginState = state;
        if (OnLoginStateChange != null)
        {
            OnLoginStateChange(state);
        }
    }

    /// <summary>
    /// The flow is set to TryLoginAccount before the guard, and the method returns unless the state
    /// is already Logining, so callers must set Logining first. On success it persists the token,
    /// resets the daily sentiment chance, obtains the number id and continues with LoadPublicData.
    /// </summary>
    void Login(string useraccount, string pwd, Action onSuccess = null)
    {
        ChangeLoginFlow(KiiLoginFlow.TryLoginAccount);
        if (CurrLoginState != KiiLoginState.Logining)
        {
            return;
        }
        if (CurrentUser == null)
        {
            CurrentUser = new CloudGameUser();
        }
        m_onLoginSuccess = onSuccess;
        CurrentUser.Account = useraccount;
        CurrentUser.Passward = pwd;
        CurrentUser.Login((loginuser, loginState) =>
        {
            // A null state, a failed response or a null user all count as failure; the flow stays
            // TryLoginAccount, so a retry repeats Login.
            if (loginState == null || !loginState.ResponseSuccess || loginuser == null)
            {
                ChangeLoginState(KiiLoginState.LoginFailed);
                return;
            }
            Account = loginuser.Account;

            // Persisted under "kiitoken"; LogOut deletes this key.
            DB.SetString("kiitoken", CloudInitializing.Instance.Token);
            Debug.Log("[Cloud] login with KiiToken");
            Debug.Log("[kiicloud] servertime:" + loginuser.ServerTime);
            // Daily reset keyed on day-of-year: stored 41 with server day 42 clears
            // HasSetSentiment, stores 42 and resets the chance to 3.
            if (DB.GetInt("SetSentimentDay") != CurrentUser.ServerTime.DayOfYear)
            {
                DB.SetString("HasSetSentiment", string.Empty);
                DB.SetInt("SetSentimentDay", CurrentUser.ServerTime.DayOfYear);
                LocalUser.Current.SentimentChance = 3;
                DB.SetInt("SentimentChance", LocalUser.Current.SentimentChance);
            }
            CloudStore.Instance.GetGameInformation(null);
            // A NumberId of 0 means none is assigned. GetNumberId is asynchronous, so
            // LoadPublicData starts without waiting for it and UserShortId is written later.
            if (loginuser.NumberId == 0)
            {
                GetNumberId(numberid =>
                {

                    loginuser.NumberId = numberid;
                    Debug.Log("[kiicloud] number id:" + numberid);
                    DB.SetString("UserShortId", numberid.ToString());
                });
            }
            else
            {
                Debug.Log("[kiicloud] number id:" + loginuser.NumberId);
                
                DB.SetString("UserShortId", loginuser.NumberId.ToString());
            }

            LoadPublicData();
        });
    }

    /// <summary>
    /// Allowed only after a successful login or in offline mode. It updates the cloud user, the
    /// local user and the DB, but does not upload; UploadUserData has to be called separately for
    /// the change to reach the server.
    /// </summary>
    public bool ChangeName(string name)
    {
        if (CurrLoginState != KiiLoginState.LoginSuccess && !GameEnviroment.Instance.OffLineMode)
        {
            return false;
        }
        if (string.IsNullOrEmpty(name))
        {
            return false;
        }

        if (!string.IsNullOrEmpty(name))
        {
            CurrentUser.DisplayName = name;
            CurrentUser.UserType = KiiUserType.NameChangedUser;
            LocalUser.Current.DisplayName = name;
            DB.SetString("LocalHead", LocalUser.Current.LocalHead);
            DB.SetString("DisplayName", name);
            if (GameEnviroment.Instance.EnableTD)
            {
                GlobalVars.TDAccount.SetAccountName(name);
                GlobalVars.TDAccount.SetAccountType(AccountType.REGISTERED);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only acts when the current HeadUrl is a numeric local head index or empty, not a URL.
    /// Example: HeadUrl "3" and LocalHead "5" copies "5" and returns true. A URL fails TryParse and
    /// is non-empty, so the result is false. An empty HeadUrl leaves currentHead at 0, so a local
    /// head of 0 also returns false.
    /// </summary>
    public bool ChangeHead(string headStr)
    {
        int currentHead = 0;
        if (int.TryParse(CurrentUser.HeadUrl, out currentHead) || string.IsNullOrEmpty(CurrentUser.HeadUrl))
        {
            if (currentHead != LocalUser.Current.LocalHead.ToInt())
            {
                CurrentUser.HeadUrl = LocalUser.Current.LocalHead;
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// Runs the server code "get_numberid" and converts its "returnedValue" to an int. On failure
    /// the login is marked failed and the callback is never invoked.
    /// </summary>
    public void GetNumberId(Action<int> callback)
    {
        CloudServerCodeEntry entry = new CloudServerCodeEntry();
        entry.Execute("get_numberid", null, (result, state) =>
        {
            if (!state.ResponseSuccess)
            {
                ChangeLoginState(KiiLoginState.LoginFailed);
                return;
            }
            Debug.Log("[kiicloud] get numberid result from server:" + result["returnedValue"]);
            int number = TypeExtend.ToInt(result["returnedValue"]);
            if (callback != null)
            {
                callback.Invoke(number);
            }
        });
    }

    /// <summary>
    /// Does nothing while offline, while a login is in progress, or after the login has ended.
    /// Otherwise it counts the attempt and resumes from the recorded step. Each case sets Logining
    /// first, which Login's guard requires; the None case goes to UnLogin, and AutoLogin then sets
    /// Logining itself.
    /// </summary>
    public void RetryAutoLogin()
    {
        if (CurrLoginState == KiiLoginState.OffLine)
        {
            return;
        }
        if (CurrLoginState == KiiLoginState.Logining)
        {
            return;
        }
        if (CurrLoginFlow == KiiLoginFlow.EndLogin)
        {
            return;
        }

        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("LoginTrack:ReTryTo Login");
        }

        GlobalVars.LoginTryCount++;
        switch (CurrLoginFlow)
        {
            case KiiLoginFlow.None:
                {
                    ChangeLoginState(KiiLoginState.UnLogin);
                    AutoLogin();
                }
                break;
            case KiiLoginFlow.TryLoginAccount:
                {
                    ChangeLoginState(KiiLoginState.Logining);
                    Login(Account, m_defaultPwd);
                }
                break;

            case KiiLoginFlow.TryLoginWithToken:
                {
                    ChangeLoginState(KiiLoginState.Logining);
                    LoginKiiWithToken();
                }
                break;

            case KiiLoginFlow.TryRegisterUser:
                {
                    ChangeLoginState(KiiLoginState.Logining);
                    RegisterToLogin();
                }
                break;

            case KiiLoginFlow.TryGetShareData:
                {
                    ChangeLoginState(KiiLoginState.Logining);
                    LoadPublicData();
                }
                break;
        }
    }

    void SyncCloudDataToClient()
    {
    }

    /// <summary>
    /// Last stage of every login path; the flow is set first so that a failed refresh is retried
    /// from here.
    /// </summary>
    void LoadPublicData()
    {
        ChangeLoginFlow(KiiLoginFlow.TryGetShareData);

        CloudStore.Instance.RefreshPublicData(CurrentUser, () =>
        {
            bool needUploadProgress = false;
            // Infers a missing UserType: a user with no past challenge is new and anonymous;
            // otherwise a head URL containing "http" means a social user, and anything else means
            // a user who changed their name.
            if (!CurrentUser.Has("UserType"))
            {
                if (!ChallengeManager.HasChallengeBeforeNow())
                {
                    CurrentUser.UserType = KiiUserType.NewAnonymousUser;
                }
                else if(!string.IsNullOrEmpty(CurrentUser.HeadUrl) && CurrentUser.HeadUrl.Contains("http"))
                {
                    CurrentUser.UserType = KiiUserType.SocialUser;
                }
                else
                {
                    CurrentUser.UserType = KiiUserType.NameChangedUser;
                }
            }

            // Any difference between cloud and local stage counts triggers an upload later, but
            // only a cloud count that is ahead is reported as new progress. Cloud 40 and local 35
            // sets GetNewProgress with a message built from 40 and 35 and uploads; cloud 30 and
            // local 35 only uploads.
            if (CurrentUser.AvailabeStage != LocalUser.Current.StageAvailableCount)
            {
                needUploadProgress = true;
                if (CurrentUser.AvailabeStage > LocalUser.Current.StageAvailableCount)
                {
                    Debug.Log("Got new progress, stage count = " + CurrentUser.AvailabeStage);
                    if (MapController.Instance != null)
                    {
                        LocalMapIndex = MapController.Instance.GetMapAreaIndex(CurrentUser.AvailabeStage);
                    }
                    GetNewProgress = true;
                    GetNewProgressMsg = string.Format(Localization.Get("DownloadProgress"), CurrentUser.AvailabeStage, LocalUser.Current.StageAvailableCount);
                }
            }

            CloudSyncManager.Instance.SyncDataToClient(() =>
            {
                // The flow ends before the state changes, so a retry triggered by a LoginSuccess
                // listener finds EndLogin and does nothing.
                ChangeLoginFlow(KiiLoginFlow.EndLogin);
                ChangeLoginState(KiiLoginState.LoginSuccess);
                CloudStore.Instance.DownloadConfig();


                // Counts server logins per day: on the same day the stored count is incremented;
                // on a new day the day is stored and the count reset to 0. The first login of a
                // day therefore sees 0 and the second sees 1.
                if (GlobalVars.TimeNow.DayOfYear == LocalUser.Current.LastLoginToServerDay)
                {
                    LocalUser.Current.LoginToServerCountToday = DB.GetInt("LoginToServerCountToday");
                    LocalUser.Current.LoginToServerCountToday++;
                    DB.SetInt("LoginToServerCountToday", LocalUser.Current.LoginToServerCountToday);
                }
                else
                {

                    LocalUser.Current.LastLoginToServerDay = GlobalVars.TimeNow.DayOfYear;
                    LocalUser.Current.LoginToServerCountToday = 0;
                    DB.SetInt("LoginToServerCountToday", LocalUser.Current.LoginToServerCountToday);
                    DB.SetInt("LastLoginToServerDay", LocalUser.Current.LastLoginToServerDay);
                }

                // Returns true only when today's nomination entry was written, which also forces
                // an upload.
                if (RefreshFriendsNomination())
                {
                    needUploadProgress = true;
                }
                if (Instance.OnDownloadDataFromServer != null)
                {
                    Instance.OnDownloadDataFromServer();
                }
                CurrentUser.LoginTime = CurrentUser.ServerTime;
                // AutoLogin sets this flag on the first login of the day. This branch resets the
                // heart counters, uploads once and clears needUploadProgress so that the upload
                // below is skipped, then syncs week and friend data.
                if (DB.GetInt("NeedRefreshUserData") == 1)
                {
                    CurrentUser.FriendHeart = 0;
                    CurrentUser.SendFriendHeart = 0;
                    DB.DeleteKey("NeedRefreshUserData");
                    UploadUserData();
                    needUploadProgress = false;
                    SyncUserWeekData();
                    CloudStore.Instance.SyncFriendsDatas();
                }

                if (needUploadProgress)
                {
                    UploadUserData();
                }
                // Runs at most once per login and is then cleared.
                if (m_onLoginSuccess != null)
                {
                    m_onLoginSuccess();
                }
                m_onLoginSuccess = null;
                CheatUser = CurrentUser.CheatUser > 0;
                DB.SetString("CloudUserId", CurrentUser.UserId);
                Debug.Log("[kiicloud] login account:" + CurrentUser.Account);
                // On the first server login of the day, with a challenge open, the chance is
                // refreshed, the start-challenge prompt is shown and pending invites are cleared.
                // ChallengeDay has its underscores turned into hyphens before parsing, and a gap
                // of more than 3 whole days is reported to analytics.
                if (LocalUser.Current.LoginToServerCountToday == 0)
                {
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        ChallengeManager.RefreshChallengeChance();
                        ChallengeManager.PopStartChallenge();
                        DB.DeleteKey("SendInvites");
                        if (GameEnviroment.Instance.EnableGA)
                        {
                            GA_Wrapper.AddDesignEvent("ChallengeUI:ShowNoticeToday");
                        }

                        if (GameEnviroment.Instance.EnableGA && CurrentUser.ChallengeDay != null && !string.IsNullOrEmpty(CurrentUser.ChallengeDay))
                        {
                            DateTime lastChallengeDate = Convert.ToDateTime(CurrentUser.ChallengeDay.Replace("_", "-"));
                            TimeSpan span = DateTime.Now - lastChallengeDate;
                            if (span.Days > 3)
                            {
                                GA_Wrapper.AddDesignEvent("Challenge:No Challenge For 3Days");
                            }
                        }
                    }
                    
                }
                else if (LocalUser.Current.LoginToServerCountToday > 1
                    && ChallengeManager.HasOpenChallenge == 1 && GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Challenge) > 0 )
                {
                    ChallengeManager.PopStartChallenge();
                }
            });
        }, 
        () =>
        {
            // A failed refresh leaves the flow at TryGetShareData, so a retry runs LoadPublicData
            // again.
            ChangeLoginState(KiiLoginState.LoginFailed);
        });
    }

    /// <summary>
    /// Always replaces ServerConfig. The stored content is a gzip-compressed JSON object of string
    /// to string. Keys that LocalMap already holds keep their existing value, so the first value
    /// wins; without the DB key, LocalMap keeps only what a new CloudConfig starts with.
    /// </summary>
    public void LoadDownloadConfig()
    {
        ServerConfig = new CloudConfig();
        if (DB.HasKey("DownloadedConfigContent"))
        {
            string content = ZipHelper.GZipDecompressString(DB.GetString("DownloadedConfigContent"));

            Dictionary<string, string> dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(content);
            foreach (string key in dict.Keys)
            {
                if (!ServerConfig.LocalMap.ContainsKey(key))
                {
                    ServerConfig.LocalMap.Add(key, dict[key]);
                }
            }
        }
    }

    /// <summary>
    /// On a miss, content is set to an empty string and the method returns false.
    /// </summary>
    public bool GetConfigString(string fileName, out string content)
    {
        if (ServerConfig.LocalMap.ContainsKey(fileName))
        {
            content = ServerConfig.LocalMap[fileName];
            return true;
        }
        content = string.Empty;
        return false;
    }

    //刷新个人公共数据
    public void RefreshMyPublicData()
    {
        // Refreshes only after a successful login and passes no callbacks, so the result is not
        // acted on here.
        if (CurrLoginState != KiiLoginState.LoginSuccess)
        {
            return;
        }
        if (CurrentUser == null)
        {
            return;
        }

        CloudStore.Instance.RefreshPublicData(CurrentUser, null, null);
    }

    /// <summary>
    /// Device id stored by SetupDeviceId; GenerateAccount falls back to it when no social login
    /// exists.
    /// </summary>
    private static string m_account = string.Empty;

    /// <summary>
    /// Skipped for the LandeTro server type, before a successful login, and for users with no
    /// friends. It upserts the user's summary into the bucket for the current server week: the
    /// user's own object is updated if found, otherwise a new one is created. On a failed query the
    /// "WeekUserUpdateTime" key is deleted.
    /// </summary>
    public void SyncUserWeekData()
    {
        if (CloudInitializing.Instance.ServerType == CloudServerType.LandeTro)
        {
            return;
        }
        if (CurrLoginState != KiiLoginState.LoginSuccess)
        {
            return;
        }
        if (LocalUser.Current.GameStatistics == null || LocalUser.Current.GameStatistics.FriendCount == 0)
        {
            return;
        }
        if (CurrentUser == null)
        {
            return;
        }

        // Bucket name is "WeekUser" followed by the week number, e.g. week 7 gives "WeekUser7".
        CloudBucket weekBucket = new CloudBucket("WeekUser" + CurrentUser.ServerTime.WeekOfYear(), BucketScope.Application);
        CloudQuery query = new CloudQuery(CloudClause.Equals("_owner", CurrentUser.UserId));
        weekBucket.Query(query, (list, state) =>
        {
            if (state.ResponseSuccess)
            {
                CloudObject weekObj = null;
                if (list.Count > 0)
                {
                    weekObj = list[0];
                }
                else
                {
                    weekObj = weekBucket.CreateNewObj();
                }

                weekObj["AS"] = LocalUser.Current.StageAvailableCount;
                weekObj["FS"] = LocalUser.Current.FinishedStageCount;
                weekObj["HU"] = CurrentUser.HeadUrl;
                weekObj["S"] = StringHelper.TransArrayIntToString(LocalUser.Current.StageScores);
                weekObj["S1"] = StringHelper.TransArrayIntToString(LocalUser.Current.StageStars);
                weekObj["DN"] = CurrentUser.DisplayName;
                weekObj.Save();
            }
            else
            {
                DB.DeleteKey("WeekUserUpdateTime");
            }
        });
    }


    /// <summary>
    /// Entries are only ever added, so each userId is removed at most once per instance, even if
    /// its query fails.
    /// </summary>
    private Dictionary<string, bool> m_hasRemoverFromFriendsNomination = new Dictionary<string, bool>();

    /// <summary>
    /// Deletes the first entry owned by userId in today's nomination bucket. The name concatenates
    /// year and day-of-year with no separator, matching RefreshFriendsNomination, so both address
    /// the same bucket.
    /// </summary>
    public void RemoveFriendsNomination(string userId)
    {
        if (m_hasRemoverFromFriendsNomination.ContainsKey(userId) && m_hasRemoverFromFriendsNomination[userId])
        {
            return;
        }
        m_hasRemoverFromFriendsNomination.Add(userId, true);
        int day = CurrentUser.ServerTime.DayOfYear;
        int year = CurrentUser.ServerTime.Year;

        CloudBucket dayBucket = new CloudBucket("GameFriendNomination" + year + day, BucketScope.Application);
        CloudQuery query = new CloudQuery(CloudClause.Equals("_owner", userId));
        dayBucket.Query(query, (list, state) =>
        {
            if (state.ResponseSuccess && list.Count > 0)
            {
                list[0].Delete();
            }
        });
    }

    /// <summary>
    /// Needs a successful login, a non-default name and a passing quality check, and writes at most
    /// once per day through the "FriendNomination" flag. It always creates a new object rather than
    /// updating one, and returns true as soon as the save is started, whatever the save's outcome.
    /// </summary>
    public bool RefreshFriendsNomination()
    {
        if (CurrLoginState != KiiLoginState.LoginSuccess)
        {
            return false;
        }

        if (LocalUser.Current.IsDefaultName())
        {
            return false;
        }

        if (!CloudStore.Instance.CheckUserQuality())
        {
            return false;
        }

        if (LocalUser.Current.CheckEveryDayFlag("FriendNomination"))
        {
            int day = CurrentUser.ServerTime.DayOfYear;
            int year = CurrentUser.ServerTime.Year;

            CloudBucket dayBucket = new CloudBucket("GameFriendNomination" + year + day, BucketScope.Application);
            CloudObject dayObj = dayBucket.CreateNewObj();
            dayObj["AvailabeStage"] = CurrentUser.AvailabeStage;
            dayObj["FriendCount"] = CurrentUser.Friends.Count;
            dayObj["Reputation"] = CurrentUser.ChallengeReputation;
            dayObj["UserId"] = CurrentUser.UserId;
            dayObj["DisplayName"] = CurrentUser.DisplayName;
            dayObj["HeadUrl"] = CurrentUser.HeadUrl;
            // The star total is stored as a string.
            dayObj["TotalStar"] = CurrentUser.Stars.Sum().ToString();
            dayObj.Save((obj, state) =>
            {
                if (state.ResponseSuccess)
                {
                    Debug.Log("[kiicloud]Set user to FriendsNomination!");
                }
            });
            return true;
        }
        return false;
    }

    /// <summary>
    /// 自动登录
    /// </summary>
    public void AutoLogin()
    {
        // The first login of the day sets the flag that LoadPublicData consumes to force a full
        // refresh and upload.
        if (LocalUser.Current.CheckEveryDayFlag("FristLogin"))
        {
            DB.SetInt("NeedRefreshUserData", 1);
        }
        // Set before either branch because Login, reached from both paths, returns unless the
        // state is Logining.
        ChangeLoginState(KiiLoginState.Logining);

        // With a saved token, game information is fetched in parallel with the token login;
        // without one, the account is registered.
        if (!string.IsNullOrEmpty(CloudInitializing.Instance.Token))
        {
            Debug.Log("[kiicloud] LoginWithToken");
            BaseApplication.BaseSingleton.RunAsync(() => { CloudStore.Instance.GetGameInformation(null); },
                () => { });
            LoginKiiWithToken();
        }
        else
        {
            Debug.Log("[kiicloud] Register Login");
            RegisterToLogin();
        }
    }

    /// <summary>
    /// Starts from a fresh user object. On a failed response it raises LoginFailed and then LogOut,
    /// which clears the token, resets the flow to None and moves the state to UnLogin; the next
    /// retry therefore goes through AutoLogin and takes the register path.
    /// </summary>
    private void LoginKiiWithToken()
    {
        ChangeLoginFlow(KiiLoginFlow.TryLoginWithToken);
        CurrentUser = new CloudGameUser();
        BaseApplication.BaseSingleton.RunAsync(() =>
        {
            if (CloudInitializing.Instance == null)
            {
                return;
            }
            CurrentUser.LoginWithToken(CloudInitializing.Instance.Token, (loginuser, loginstate) =>
            {
                if (!loginstate.ResponseSuccess)
                {
                    ChangeLoginState(KiiLoginState.LoginFailed);
                    LogOut();
                    return;
                }
                // A successful response with no user returns without changing state, which leaves
                // the state at Logining.
                if (loginuser == null)
                {
                    return;
                }
                Account = loginuser.Account;
                // UserShortId is written right away with the current value and written again when
                // a fetched number id arrives.
                if (loginuser.NumberId == 0)
                {
                    GetNumberId(numberid =>
                    {

                        loginuser.NumberId = numberid;
                        Debug.Log("[kiicloud] Get number id:" + numberid);
                        DB.SetString("UserShortId", loginuser.NumberId.ToString());
                    });
                }
                DB.SetString("UserShortId", loginuser.NumberId.ToString());
                Debug.Log("[kiicloud] number id:" + loginuser.NumberId);
                if (DB.GetInt("SetSentimentDay") != CurrentUser.ServerTime.DayOfYear)
                {
                    DB.SetString("HasSetSentiment", string.Empty);
                    DB.SetInt("SetSentimentDay", CurrentUser.ServerTime.DayOfYear);
                    LocalUser.Current.SentimentChance = 3;
                    DB.SetInt("SentimentChance", LocalUser.Current.SentimentChance);
                }
                Debug.Log("[kiicloud] servertime:" + loginuser.ServerTime);
                LoadPublicData();
            });
        },
        () =>
        {
        });
    }

    /// <summary>
    /// Uses the social platform id when a social login exists, otherwise the device id from
    /// SetupDeviceId.
    /// </summary>
    string GenerateAccount()
    {
        if (SocialLoginManager.Instance.HasLogined())
        {
            return SocialLoginManager.Instance.GetSocialLoginID();
        }
        return m_account;
    }

    /// <summary>
    /// Must run before RegisterToLogin for registration to use the device id.
    /// </summary>
    public static void SetupDeviceId()
    {
        m_account = TalkingDataGA.GetDeviceId();
    }

    /// <summary>
    /// Random source for the initial head index.
    /// </summary>
    System.Random m_seed = new System.Random();

    /// <summary>
    /// Builds a fresh user from local progress plus default fields and registers it; the flow is
    /// TryRegisterUser so a retry registers again. The chain relies on AutoLogin or RetryAutoLogin
    /// having already set Logining.
    /// </summary>
    void RegisterToLogin()
    {
        ChangeLoginFlow(KiiLoginFlow.TryRegisterUser);
        Account = GenerateAccount();
        CurrentUser = new CloudGameUser();
        CurrentUser.Account = Account;
        CurrentUser.Passward = m_defaultPwd;
        CurrentUser.DisplayName = LocalUser.Current.GetDisplayName();
        CurrentUser["LastLoginPlatform"] = JToken.FromObject(0);

        CurrentUser["AvailabeStage"] = LocalUser.Current.StageAvailableCount;

        CurrentUser["TotalStar"] = LocalUser.Current.TotalStar;
        CurrentUser["NeedMoveHeadToNextStage"] = LocalUser.Current.NeedMoveHeadToNextStage;
        CurrentUser["FinishedStageCount"] = LocalUser.Current.FinishedStageCount;
        CurrentUser["ChallengeLevel"] = -1;
        CurrentUser["ChallengeRank"] = 0;
        // The upper bound of Random.Next is exclusive, so the value is "1" to "6".
        CurrentUser["HeadUrl"] = m_seed.Next(1, 7).ToString();
        CurrentUser["JoinVersion"] = CustomConfig.clientVersionNumber.ToString();
        CurrentUser["JoinConfigVersion"] = 0;
        CurrentUser["Device"] = Application.platform.ToString();
        CurrentUser["UserType"] = KiiUserType.NewAnonymousUser.ToInt();
        CurrentUser["Scores"] = "0";
        CurrentUser["Stars"] = "0";
        CurrentUser["RiddleStars"] = "0";
        CurrentUser["Items"] = "0";
        CurrentUser["ChannelName"] = GameEnviroment.Instance.ChannelName;
        Debug.Log("[Cloud] try to connect cloud reg!");
        CurrentUser.Register((servercode, state) =>
        {
            // A timeout fails the login immediately without trying Login.
            if (state.State == HTTPRequestStates.TimedOut)
            {
                ChangeLoginState(KiiLoginState.LoginFailed);
            }
            else if (!state.ResponseSuccess)
            {
                // HTTP 409 Conflict means the account already exists, so it logs in with the same
                // account instead.
                if (servercode == 409)
                {
                    Login(Account, m_defaultPwd);
                }
                else
                {
                    ChangeLoginState(KiiLoginState.LoginFailed);
                }
            }
            else if (state.ResponseSuccess)
            {
                // Records the join day only on a fresh registration, not on the 409 path.
                DB.SetString("EnterGameDay", GlobalVars.ServerTime.ToString());
                Login(Account, m_defaultPwd);
            }
        });
    }

    /// <summary>
    ///     Finds the progress.
    /// </summary>
    /// <param name="callback">
    ///     1000代表恢复成功，1001代表可以恢复，但是上传个人云数据失败，1002代表本地进度不是大于云端进度或小于记录数，1003代表数据库中没有记录数，1004登陆失败或没数据，1005断网
    /// </param>
    public void FindProgress(Action<int> callback = null)
    {
        // A null callback becomes a no-op so that later paths can call it unconditionally.
        if (callback == null)
        {
            callback = code => { };
        }
        // Without network, or before a successful login, it reports 1005; in the Windows editor,
        // or when the current account already is the device identifier, it reports 1004.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            callback(1005);
            return;
        }
        if (CurrLoginState != KiiLoginState.LoginSuccess)
        {
            callback(1005);
            return;
        }
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            callback(1004);
            return;
        }
        if (CurrentUser.Account == SystemInfo.deviceUniqueIdentifier)
        {
            callback(1004);
            return;
        }
        // Saved because logging in a second user can replace the token; every path that does not
        // re-login restores it.
        string kiiToken = CloudInitializing.Instance.Token;
        CloudUser user = new CloudUser();
        user.Account = SystemInfo.deviceUniqueIdentifier;
        user.Passward = m_defaultPwd;
        // Probes the account keyed by SystemInfo.deviceUniqueIdentifier with the default password.
        user.Login((u, state) =>
        {
            if (state.ResponseSuccess)
            {
                int availabeStage = 0;
                int finishedStage = 0;
                int needMoveHeadToNextStage = 0;

                if (u.Has("AvailabeStage"))
                {
                    // Recovers only when the device account is ahead: with device stage 50 and
                    // current 40, the current user is deleted and the device account is renamed to
                    // TalkingDataId and updated. Any other comparison deletes the device account
                    // and reports 1002.
                    if (((JToken)u["AvailabeStage"]).ToString().ToInt() > CurrentUser.AvailabeStage)
                    {
                        CurrentUser.Delete(() =>
                        {
                            availabeStage = ((JToken)u["AvailabeStage"]).ToString().ToInt();
                            finishedStage = ((JToken)u["FinishedStageCount"]).ToString().ToInt();
                            needMoveHeadToNextStage = ((JToken)u["NeedMoveHeadToNextStage"]).ToString().ToInt();
                            u.Account = TalkingDataId;
                            // When every available stage is finished, the head-move flag is forced
                            // to 1.
                            if (availabeStage == finishedStage && needMoveHeadToNextStage != 1)
                            {
                                u["NeedMoveHeadToNextStage"] = 1;
                            }
                            u.Update((u1, state1) =>
                            {
                                if (state1.ResponseSuccess)
                                {
                                    // LogOut resets the state to UnLogin, so Logining is set again
                                    // before Login, as its guard requires. The map is refreshed
                                    // before 1000 is reported.
                                    LogOut();
                                    ChangeLoginState(KiiLoginState.Logining);
                                    Login(Account, m_defaultPwd, () =>
                                    {
                                        MapController.Instance.RefreshMapStages();
                                        callback(1000);
                                    });
                                }
                                else
                                {
                                    callback(1001);
                                    CloudInitializing.Instance.Token = kiiToken;
                                }
                            });
                        });
                    }
                    else
                    {
                        u.Delete();
                        CloudInitializing.Instance.Token = kiiToken;
                        callback(1002);
                    }
                }
                else
                {
                    callback(1003);
                    CloudInitializing.Instance.Token = kiiToken;
                }
            }
            else
            {
                callback(1004);
                CloudInitializing.Instance.Token = kiiToken;
            }
        });
    }

    /// <summary>
    ///     Regeisters to login with social.
    /// </summary>
    /// <param name="platformid">Platformid.</param>
    /// <param name="nickName">Nick name.</param>
    /// <param name="headUrl">Head URL.</param>
    /// <param name="onSuccess"></param>
    /// <param name="onError"></param>
    public void RegeisterToLoginWithSocial(string platformid, string nickName, string headUrl = "", Action onSuccess = null, Action onError = null)
    {
        // Probes the platform id with a separate user login. If the account exists, the current
        // user is marked social and OnRegistered re-logs in as that account. Otherwise the current
        // user's account is renamed to the platform id and updated, and a 409 on that update is
        // handled as an existing account.
        CloudUser socialUser = new CloudUser();
        socialUser.Account = platformid;
        socialUser.Passward = m_defaultPwd;
        socialUser.Login((findUser, state) =>
        {
            if (state.ResponseSuccess)
            {
                GlobalVars.GiveFacebookGold = 0;
                Debug.Log("[kiicloud] find social account in server!");
                Account = platformid;
                ChangeLoginFlow(KiiLoginFlow.TryRegisterUser);
                CurrentUser["UserType"] = KiiUserType.SocialUser.ToInt();

                OnRegistered(onSuccess);
            }
            else
            {
                Debug.Log("[kiicloud] regeister social account in server!");
                CurrentUser.Account = platformid;
                CurrentUser.DisplayName = nickName;
                // The head URL scheme is downgraded from https to http, as in UploadHeadImage.
                CurrentUser["HeadUrl"] = headUrl.Replace("https", "http");
                CurrentUser["Version"] = CustomConfig.clientVersionNumber.ToString();
                CurrentUser["UserType"] = KiiUserType.SocialUser.ToInt();
                if (CurrentUser.HeadPars.ServerType == CloudServerType.LandeTro)
                {
                    // Only the LandeTro server type gets the NewSocialUser flag.
                    CurrentUser["NewSocialUser"] = 1;
                }
                CurrentUser.Update((newuser, state1) =>
                {
                    if (state1.ResponseSuccess)
                    {
                        if (onSuccess != null)
                        {
                            onSuccess();
                        }
                    }
                    else if (state1.ResponseCode == 409)
                    {
                        GlobalVars.GiveFacebookGold = 0;
                        Debug.Log("[kiicloud] server social account is exist!");
                        Account = platformid;
                        OnRegistered(onSuccess);
                    }
                    else
                    {
                        Debug.Log("[kiicloud] bind social account failed!");
                        ChangeLoginState(KiiLoginState.LoginFailed);
                    }
                });
            }
        });
    }

    /// <summary>
    /// Resets to a fresh user and deletes the persisted login keys. The flow goes to None and the
    /// state to UnLogin (which raises the event), and the token is cleared, so a later AutoLogin
    /// registers instead of using a token.
    /// </summary>
    public void LogOut()
    {
        CurrentUser = new CloudGameUser();
        DB.DeleteKey("kiitoken");
        DB.DeleteKey("kiiEmail");
        DB.DeleteKey("HeadUrl");
        DB.DeleteKey("DisplayName");
        DB.DeleteKey("UserShortId");
        DB.DeleteKey("SocialHeadUrl");
        ChangeLoginFlow(KiiLoginFlow.None);
        ChangeLoginState(KiiLoginState.UnLogin);
        CloudInitializing.Instance.Token = string.Empty;
    }

    /// <summary>
    /// After CurrentUser.Clear succeeds it logs out, sets Logining for Login's guard and logs in
    /// with Account; if Clear fails the login is marked failed.
    /// </summary>
    void OnRegistered(Action onSuccess)
    {
        CurrentUser.Clear(() =>
        {
            LogOut();
            ChangeLoginState(KiiLoginState.Logining);
            Login(Account, m_defaultPwd, onSuccess);
        }, () =>
        {
            ChangeLoginState(KiiLoginState.LoginFailed);
        });
    }

    /// <summary>
    /// A finished cached download is applied at once. While the same URL is still downloading it
    /// returns without touching headTexture, so only the first requester receives the image. A new
    /// URL adds an in-flight entry before sending the request.
    /// </summary>
    public void DownLoadHead(string headurl, SocialHeadTexture headTexture)
    {
        if (m_downLoadHeadMap.ContainsKey(headurl))
        {
            if (m_downLoadHeadMap[headurl].IsDownloading)
            {
                return;
            }
            headTexture.EndLoadingHead(m_downLoadHeadMap[headurl].Img);
        }
        else
        {
            m_downLoadHeadMap.Add(headurl, new WebImg() { IsDownloading = true });
            headTexture.StartLoadingHead();

            HTTPRequest request = new HTTPRequest(new Uri(headurl), HTTPMethods.Get, false, false, (req, resp) =>
            {
                // If the target was destroyed, the cache entry is dropped so that a later request
                // downloads again.
                if (headTexture.hasDestroyed)
                {
                    m_downLoadHeadMap.Remove(headurl);
                    return;
                }
                if (resp != null)
                {
                    if (resp.IsSuccess)
                    {
                        if (resp.DataAsTexture2D != null)
                        {
                            // Textures wider or taller than 100 pixels are compressed before use.
                            if (resp.DataAsTexture2D.width > 100 || resp.DataAsTexture2D.height > 100)
                            {
                                resp.DataAsTexture2D.Compress(false);
                            }
                            headTexture.EndLoadingHead(resp.DataAsTexture2D);
                            m_downLoadHeadMap[headurl].Img = resp.DataAsTexture2D;
                            m_downLoadHeadMap[headurl].IsDownloading = false;
                            // A match with the current user's head also sets MyHeadImg, which
                            // raises OnDownloadHead.
                            if (headurl == CurrentUser.HeadUrl)
                            {
                                MyHeadImg = resp.DataAsTexture2D;
                            }
                        }
                        else
                        {
                            // Every failure path drops the cache entry and falls back to the
                            // "Head1" image.
                            m_downLoadHeadMap.Remove(headurl);
                            headTexture.TryDisplayHead("Head1");
                        }
                    }
                    else
                    {
                        m_downLoadHeadMap.Remove(headurl);
                        headTexture.TryDisplayHead("Head1");
                    }
                }
                else
                {
                    m_downLoadHeadMap.Remove(headurl);
                    headTexture.TryDisplayHead("Head1");
                }
            });
            HTTPManager.SendRequest(request);
        }
    }

    /// <summary>
    /// With no user given, it returns the current user's head URL when that contains "http",
    /// otherwise the local head id; a given user's HeadUrl is returned unchanged.
    /// </summary>
    public string GetUserHeadStr(CloudGameUser user = null)
    {
        if (user == null)
        {
            if (CurrentUser != null && !string.IsNullOrEmpty(CurrentUser.HeadUrl) && CurrentUser.HeadUrl.Contains("http"))
            {
                return CurrentUser.HeadUrl;
            }
            return LocalUser.Current.LocalHead;
        }
        return user.HeadUrl;
    }

    /// <summary>
    /// Same cache as the texture overload: an in-flight URL returns without calling back, a success
    /// stores whatever texture was decoded, and a failure removes the entry and calls back with
    /// null.
    /// </summary>
    public void DownLoadHead(string headurl, Action<Texture2D> callback)
    {
        if (m_downLoadHeadMap.ContainsKey(headurl))
        {
            if (m_downLoadHeadMap[headurl].IsDownloading)
            {
                return;
            }
            if (callback != null)
            {
                callback(m_downLoadHeadMap[headurl].Img);
            }
        }
        else
        {
            m_downLoadHeadMap.Add(headurl, new WebImg() { IsDownloading = true });
            HTTPRequest request = new HTTPRequest(new Uri(headurl), HTTPMethods.Get, false, false, (req, resp) =>
            {
                if (resp != null)
                {
                    if (resp.IsSuccess)
                    {
                        m_downLoadHeadMap[headurl].Img = resp.DataAsTexture2D;
                        m_downLoadHeadMap[headurl].IsDownloading = false;
                        if (callback != null)
                        {
                            callback(resp.DataAsTexture2D);
                        }
                    }
                    else
                    {
                        m_downLoadHeadMap.Remove(headurl);
                        if (callback != null)
                        {
                            callback(null);
                        }
                    }
                }
                else
                {
                    m_downLoadHeadMap.Remove(headurl);
                    if (callback != null)
                    {
                        callback(null);
                    }
                }
            });
            HTTPManager.SendRequest(request);
        }
    }

    /// <summary>
    /// Coroutine, so it must be started with StartCoroutine. On a download error it only logs, and
    /// the callback is never invoked; on success it sets MyHeadImg and uploads the raw bytes.
    /// </summary>
    public IEnumerator SaveHeadImg(string headUrl, Action callback = null)
    {
        Debug.Log("[kiicloud]try save head url" + headUrl);
        WWW www = new WWW(headUrl);
        yield return www;
        if (www.error != null)
        {
            Debug.LogError(www.error);
        }
        else
        {
            MyHeadImg = www.texture;
            UploadHeadImage(www.bytes, callback);
        }
    }

    /// <summary>
    /// Cache entry for one head URL: the texture, once loaded, and whether its download is still
    /// running.
    /// </summary>
    class WebImg
    {
        public Texture2D Img;
        public bool IsDownloading;
    }

    /// <summary>
    /// Bypasses ChangeLoginState, so no event or analytics fire; RetryAutoLogin then does nothing.
    /// </summary>
    public void OffLineMode()
    {
        CurrLoginState = KiiLoginState.OffLine;
    }

    /// <summary>
    /// Three chained steps: create an object in HeadBucket, upload the bytes as its body, then
    /// publish it to obtain a URL. A failure at the first two steps still invokes the callback.
    /// After publishing, the http URL is stored in the DB and HeadUrl, the social head is cleared,
    /// and user data is uploaded to carry the new URL.
    /// </summary>
    public void UploadHeadImage(byte[] bytes, Action callback)
    {
        CloudFileBucket bucket = new CloudFileBucket("HeadBucket", BucketScope.Application);
        CloudObject obj = bucket.CreateNewObj();
        obj.Save((nd, nstate) =>
        {
            if (nstate.ResponseSuccess)
            {
                Debug.Log("save obj success! nd=" + nd);
                nd.Body.UploadImgBody(bytes, (ud, imgstate) =>
                {
                    if (imgstate.ResponseSuccess)
                    {
                        Debug.Log("save img success!");
                        ud.Body.Publish(url =>
                        {
                            Debug.Log("[kiicloud] publish head url success! " + url);
                            url = url.Replace("https", "http");
                            DB.SetString("HeadUrl", url);
                            CurrentUser.HeadUrl = url;
                            DB.DeleteKey("SocialHeadUrl");
                            if (callback != null)
                            {
                                callback();
                            }
                            UploadUserData();
                        });
                    }
                    else
                    {
                        Debug.Log("[kiicloud] upload head error!");
                        if (callback != null)
                        {
                            callback();
                        }
                    }
                });
            }
            else
            {
                Debug.Log("[kiicloud] save head obj error!");
                if (callback != null)
                {
                    callback();
                }
            }
        });
    }

    /// <summary>
    ///     上传用户数据
    /// </summary>
    public void UploadUserData(Action onSuccess = null, Action onError = null)
    {
        // Runs only after a successful login and only one at a time. A call made during a save is
        // dropped without invoking either callback. It syncs local data into the cloud object,
        // notifies listeners, then saves.
        if (CurrLoginState != KiiLoginState.LoginSuccess)
        {
            return;
        }

        if (IsUploadingUserData)
        {
            return;
        }

        IsUploadingUserData = true;

        CloudSyncManager.Instance.SyncDataToCloud();
        if (Instance.OnUploadDataToServer != null)
        {
            Instance.OnUploadDataToServer();
        }
        CurrentUser.Save(() => { IsUploadingUserData = false; if (onSuccess != null) onSuccess(); }, () => { IsUploadingUserData = false; if (onError != null) onError(); });
    }

}
