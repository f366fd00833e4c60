/*
 * Connects two SDK login bindings to the social login adapter interface, keeping the SDK user id
 * in memory and under the "TalvaTraId" DB key. Authorize picks a binding by SDK name, and both
 * bindings' success events lead to OnLoginSuccess, which stores the id and hands user data to
 * SocialLoginManager. CancelAuthorize clears the stored id and logs out of the chosen binding.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class TalvaTraAdpater : SocialLoginAdapter
{
    static TalvaTraAdpater _instance;
    private string m_sdkUserId;

    /// <summary>
    /// Only the first construction loads the id and subscribes the handlers; any later instance
    /// keeps a null id and no subscriptions.
    /// </summary>
    public TalvaTraAdpater()
    {
        if (_instance == null)
        {
            _instance = this;
            m_sdkUserId = DB.GetString("TalvaTraId");
            Debug.Log("[Talvatra] TalvaTraId = " + m_sdkUserId);
            TalvaTraBinding.Instance.LoginSucceeded += OnLoginSuccess;
            WeChatBinding.Instance.LoginSucceeded += OnLoginSuccess;
        }
    }

    static public TalvaTraAdpater GetInstance()
    {
        if (_instance == null)
        {
            _instance = new TalvaTraAdpater();
        }
        return _instance;
    }

    public override void Authorize(int logintype = 0)
    {
        // Any SDK name other than exactly "wechat" uses TalvaTraBinding.
        if (GameEnviroment.Instance.GetSDKName() != "wechat")
        {
            TalvaTraBinding.Instance.Login(logintype);
        }
        else
        {
            WeChatBinding.Instance.Login(logintype);
        }
    }

    public override void CancelAuthorize()
    {
        Debug.Log("[TalvaTra] social login failed");
        SocialLoginManager.Instance.ChangeSDKState(SocialLoginState.Failed);
       
        //sdk 账户处理，解除绑定
        m_sdkUserId = string.Empty;
        // Clearing the persisted id keeps IsAuthorizedValid false after a restart until the next
        // successful login.
        DB.SetString("TalvaTraId", m_sdkUserId);

        if (GameEnviroment.Instance.GetSDKName() == "wechat")
        {
            WeChatBinding.Instance.LoginOut();
        }
        else
        {
            TalvaTraBinding.Instance.LogOut();
        }
    }

    /// <summary>
    /// 失败的回调
    /// </summary>
    public void OnLoginFailed()
    {

    }

    /// <summary>
    /// 成功的回调
    /// </summary>
    public void OnLoginSuccess(string[] data)
    {
        Debug.Log("[Talvatra]" + data);
        // Data needs at least three entries: index 0 is the id, and entries 1, 0 and 2 go to
        // FillUserData in that order.
        m_sdkUserId = data[0];
        SocialLoginManager.Instance.AdapterLoginResult = true;
        SocialLoginManager.Instance.FillUserData(data[1], data[0], data[2], null);
       
        // An existing Success state is left unchanged.
        if (SocialLoginManager.Instance.CurrentLoginState != SocialLoginState.Success)
        {
            SocialLoginManager.Instance.ChangeSDKState(SocialLoginState.LoginingToKii);
        }

        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("SocialLogin:Authorized");
        }
    }

    /// <summary>
    /// 获取登陆的ID
    /// </summary>
    public override string GetSocialLoginID()
    {
        return m_sdkUserId;
    }

    public override bool IsAuthorizedValid()
    {
        return !string.IsNullOrEmpty(m_sdkUserId);
    }

    public override void RefreshHead()
    {

    }

    public override void SaveAuthorizeState()
    {
        Debug.Log("[Talvatra] save TalvaTraId = " + m_sdkUserId);
        // Persists whatever id is in memory, including an empty one after CancelAuthorize.
        DB.SetString("TalvaTraId", m_sdkUserId);
    }
}
