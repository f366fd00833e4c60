using System;
using UnityEngine;

public class UISetting : UIWindow
{
    private UILabel m_useridTxt;
    private UILabel m_userId;
    private UIInput m_rewordCodeTxt;
    private UILabel m_version;
    private UIButton m_openPush;
    private UIButton m_rewordCodeBtn;
    private UIButton m_openEffect;
    private UIButton m_music;
    private UIButton m_sound;
    private UIButton m_eldadexVoice;
    private UIButton m_moreGameBtn;
    private UIButton m_aboutBtn;
    private Transform m_mobileTrans;

    public UISetting()
        : base()
    {
    }


    public override void OnCreate()
    {
        base.OnCreate();

        m_mobileTrans = GetChildComponent<Transform>("Android");
        m_version = m_mobileTrans.FindComponent<UILabel>("Version");
        m_mobileTrans.gameObject.SetActive(true);
        m_userId = m_mobileTrans.FindComponent<UILabel>("UserId");
        m_useridTxt = m_mobileTrans.FindComponent<UILabel>("UserIdLabel");
        m_openPush = m_mobileTrans.FindComponent<UIButton>("OpenPushBtn");
        m_openEffect = m_mobileTrans.FindComponent<UIButton>("OpenEffectBtn");
        m_rewordCodeTxt = m_mobileTrans.FindComponent<UIInput>("RewordCodeTxt");
        m_rewordCodeBtn = m_mobileTrans.FindComponent<UIButton>("RewordCodeBtn");
        m_music = m_mobileTrans.FindComponent<UIButton>("MusicBtn");
        m_sound = m_mobileTrans.FindComponent<UIButton>("SoundBtn");
        m_eldadexVoice = m_mobileTrans.FindComponent<UIButton>("EldaDexVoiceBtn");
        m_moreGameBtn = m_mobileTrans.FindComponent<UIButton>("MoreGameBtn");
        m_aboutBtn = m_mobileTrans.FindComponent<UIButton>("AboutBtn");

        UIToolkits.FindComponent<UILabel>(m_mobileTrans, "Version").text = string.Format(Localization.Get("VersionInfo"), CapsConfig.GetBuildVersionToShow());

        UIToolkits.AddChildComponentMouseClick(m_mobileTrans, "CloseBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
        });

        UIToolkits.AddChildComponentMouseClick(m_mobileTrans, "OpenPushBtn", () =>
        {
            if (GlobalVars.UsePush == 1)
            {
                m_openPush.normalSprite = "Radio_Close";
                GlobalVars.UsePush = 0;
            }
            else
            {
                m_openPush.normalSprite = "Radio_Open";
                GlobalVars.UsePush = 1;
            }
            DB.SetInt("UsePush", GlobalVars.UsePush);
        });

        UIToolkits.AddChildComponentMouseClick(m_mobileTrans, "OpenEffectBtn", () =>
        {
            if (GameEnviroment.Instance.UseShaderEffects)
            {
                m_openEffect.normalSprite = "Radio_Close";
                GameEnviroment.Instance.UseShaderEffects = false;
                DB.SetInt("MoreEffect", 0);
            }
            else
            {
                m_openEffect.normalSprite = "Radio_Open";
                GameEnviroment.Instance.UseShaderEffects = true;
                DB.SetInt("MoreEffect", 1);
            }
        });

        UIToolkits.AddChildComponentMouseClick(m_mobileTrans, "MusicBtn", () =>
        {
            if (GlobalVars.UseMusic)
            {
                m_music.normalSprite = "Radio_Close";
                GlobalVars.UseMusic = false;
                DB.SetInt("Music", 0);
            }
            else
            {
                m_music.normalSprite = "Radio_Open";
                GlobalVars.UseMusic = true;
                DB.SetInt("Music", 1);
            }
            AudioController.EnableMusic(GlobalVars.UseMusic);
            if (GlobalVars.UseMusic)
                AudioController.PlayMusic("MapMusic");
        });

        UIToolkits.AddChildComponentMouseClick(m_mobileTrans, "SoundBtn", () =>
        {
            if (GlobalVars.UseSFX)
            {
                m_sound.normalSprite = "Radio_Close";
                GlobalVars.UseSFX = false;
                DB.SetInt("SFX", 0);
            }
            else
            {
                m_sound.normalSprite = "Radio_Open";
                GlobalVars.UseSFX = true;
                DB.SetInt("SFX", 1);
            }
        });

        UIToolkits.AddChildComponentMouseClick(m_mobileTrans, "HelpBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIHowToPlay>());

        });

        UIToolkits.AddChildComponentMouseClick(m_mobileTrans, "AboutBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIAbout>());
        });

        UIToolkits.AddChildComponentMouseClick(m_mobileTrans, "MoreGameBtn", () =>
        {
            if (GameEnviroment.Instance.ChannelName == "ctcc")
            {
                Application.OpenURL("http://www.play.cn/");
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            }
            else
            {
                SocialLoginManager.Instance.LogOut();
            }
        });

        UIToolkits.AddChildComponentMouseClick(m_rewordCodeBtn.gameObject, () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            UIWindowManager.Singleton.GetUIWindow<UIWait>().StartWaitRewardCode(30f,
                    Localization.Get("WaitForRewardCode"),
                    (state, reward) =>
                    {
                        if (state == RewardState.UnLogin)
                        {
                            UIMessageBox.Show(Localization.Get("Can't connect server!"));
                            return;
                        }
                        if (state == RewardState.SeverError)
                        {
                            UIMessageBox.Show(Localization.Get("Can't connect server!"));
                            return;
                        }
                        if (reward == null)
                        {
                            UIMessageBox.Show(Localization.Get("RewardCodeNotExist"));
                            return;
                        }
                        if (DateTime.Now < reward.StartTime && DateTime.Now > reward.EndTime || state == RewardState.CodeNotExist)
                        {
                            UIMessageBox.Show(Localization.Get("RewardCodeNotExist"));
                            return;
                        }
                        if (state == RewardState.HasBeenUsed)
                        {
                            UIMessageBox.Show(Localization.Get("RewardHasBeenUsed"));
                            return;
                        }
                        if (state == RewardState.GetRewardSuccess)
                        {
                            if (reward.RewardType == RewardCodeGives.Gold)
                            {
                                int reward_gold = Convert.ToInt32(reward.Value1);
                                PaymentManager.GetInstance().AddCoins(reward_gold, true);
                                UINewItem.AppendGold(reward_gold);
                                if (GameEnviroment.Instance.EnableGA)
                                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("GetFreeCoins:CloudRewardCode", reward_gold);
                                if (GameEnviroment.Instance.EnableTD)
                                    TDGAVirtualCurrency.OnReward(reward_gold, "Cloud Reward Code");
                                if (GameEnviroment.Instance.EnableUMeng)
                                    Umeng.GA.Bonus(reward_gold, Umeng.GA.BonusSource.奖励码);
                                UINewItem.ShowItems();
                            }
                            else if (reward.RewardType == RewardCodeGives.CP)
                            {
                                var reward_cp = Convert.ToInt32(reward.Value1);
                                PetManager.Singleton.AddPetPoint(reward_cp);
                                UIMessageBox.Show(string.Format(
                                        Localization.Get("RewardCodeCP"),
                                        reward.Value1), false);
                            }
                            else if (reward.RewardType == RewardCodeGives.Heart)
                            {
                                HeartManager.AddHeart(Convert.ToInt32(reward.Value1));

                                UIMessageBox.Show(string.Format(
                                        Localization.Get("RewardCodeHeart"),
                                        reward.Value1,
                                        HeartManager.HeartCount), false);
                            }
                            else if (reward.RewardType == RewardCodeGives.Prop)
                            {
                                var props = reward.Value1.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (string prop in props)
                                {
                                    string[] items = prop.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                    GameUserItemManager.Instance.AddItem((PurchasedItem)items[0].ToInt(), items[1].ToInt());
                                    UINewItem.AppendItem((PurchasedItem)items[0].ToInt(), items[1].ToInt());
                                }
                                UINewItem.ShowItems();
                            }
                            else if (reward.RewardType == RewardCodeGives.JumpStage)
                            {
                                //跳关
                                LocalUser.Current.FinishedStageCount = Math.Min(CapsConfig.TotalStageCount, reward.Value1.ToInt());
                                if (LocalUser.Current.FinishedStageCount == CapsConfig.TotalStageCount)
                                {
                                    LocalUser.Current.StageAvailableCount = LocalUser.Current.FinishedStageCount;
                                }
                                else
                                    LocalUser.Current.StageAvailableCount = LocalUser.Current.FinishedStageCount + 1;
                                for (int i = 0; i < CapsConfig.TotalStageCount; i++)
                                {
                                    if (i < LocalUser.Current.FinishedStageCount)
                                    {
                                        LocalUser.Current.StageScores[i] = 99999;
                                        LocalUser.Current.StageStars[i] = 3;
                                    }
                                    else
                                    {
                                        LocalUser.Current.StageScores[i] = 0;
                                        LocalUser.Current.StageStars[i] = 0;
                                    }
                                }
                                DB.SetIntArray("StageStars", LocalUser.Current.StageStars);
                                DB.SetIntArray("StageScores", LocalUser.Current.StageScores);
                                DB.SetInt("StageAvailableCount", LocalUser.Current.StageAvailableCount);
                                DB.SetInt("FinishedStageCount", LocalUser.Current.FinishedStageCount);
                                CloudLoginManager.Instance.UploadUserData();
                                ArchivementManager.Instance.RefreshArchivement();
                                MapController.Instance.ChangeMapArea(0, true);
                                UIMessageBox.Show(string.Format(Localization.Get("JumpStageSuccess"), LocalUser.Current.StageAvailableCount), false);


                            }
                        }
                    },
                    () =>
                    {

                        UIWindowManager.Singleton.GetUIWindow<UIWait>().HideWindow();
                    });
            CloudStore.Instance.OpenRewardCode(m_rewordCodeTxt.value.ToUpper()
                , UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait);
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        m_openEffect.gameObject.SetActive(false);

        if (GlobalVars.UsePush == 1)
        {
            m_openPush.normalSprite = "Radio_Open";
        }
        else
        {
            m_openPush.normalSprite = "Radio_Close";
        }

        if (GameEnviroment.Instance.UseRewardCode || ServerFlag.Instance.GetIntFlag("RewardCode") == 1)
        {
            m_rewordCodeTxt.gameObject.SetActive(true);
            m_rewordCodeBtn.gameObject.SetActive(true);
            m_rewordCodeTxt.value = string.Empty;
        }
        else
        {
            m_rewordCodeTxt.gameObject.SetActive(false);
            m_rewordCodeBtn.gameObject.SetActive(false);
        }

        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
        { 
            // hidden because it shows no meaningful information to the player
            m_userId.gameObject.SetActive(false);
            m_useridTxt.gameObject.SetActive(false);
            m_userId.text = "login success";
        }
        else
        {
            m_userId.gameObject.SetActive(false);
            m_useridTxt.gameObject.SetActive(false);
        }

        m_openEffect.gameObject.SetActive(true);
        GameEnviroment.Instance.UseShaderEffects = DB.GetInt("MoreEffect") > 0;
        if (GameEnviroment.Instance.UseShaderEffects)
        {
            m_openEffect.normalSprite = "Radio_Open";
        }
        else
        {
            m_openEffect.normalSprite = "Radio_Close";
        }

        if (GlobalVars.UseMusic)
        {
            m_music.normalSprite = "Radio_Open";
        }
        else
        {
            m_music.normalSprite = "Radio_Close";
        }

        if (GlobalVars.UseSFX)
        {
            m_sound.normalSprite = "Radio_Open";
        }
        else
        {
            m_sound.normalSprite = "Radio_Close";
        }
        if (GameEnviroment.Instance.ChannelName != "ctcc")
        {
            m_aboutBtn.gameObject.SetActive(false);
            if (SocialLoginManager.Instance.HasLogined())
            {
                m_moreGameBtn.normalSprite = "ButtonBig";
                m_moreGameBtn.transform.FindComponent<UILabel>("HelplText").text = "退出登录";
                m_moreGameBtn.gameObject.SetActive(true);
            }
            else if (GameEnviroment.Instance.GetSDKName() == "wechat")
            {
#if UNITY_ANDROID
                m_moreGameBtn.normalSprite = "ButtonBig";
                m_moreGameBtn.transform.FindComponent<UILabel>("HelplText").text = "切换账号";
                m_moreGameBtn.gameObject.SetActive(true);
#elif UNITY_IOS
                m_moreGameBtn.gameObject.SetActive(false);
#endif
            }
            else
            {
                m_moreGameBtn.gameObject.SetActive(false);
            }
        }
        else
        {
            m_moreGameBtn.normalSprite = "ButtonSmall";
            m_moreGameBtn.transform.FindComponent<UILabel>("HelplText").text = "更多游戏";
        }

        m_version.text = "Verion " + CustomConfig.GetVersionCode();
    }
}
