/// <summary>
/// A player's card: name, number id and head. An empty user id shows the current player.
/// </summary>
public class UIUserInfo : UIWindow
{
    private UILabel m_nameLabel;
    private UILabel m_idLabel;
    private SocialHeadTexture m_head;
    private string m_userId;

    public override void OnCreate()
    {
        base.OnCreate();
        m_nameLabel = GetChildComponent<UILabel>("NameLabel");
        m_idLabel = GetChildComponent<UILabel>("IdLabel");
        m_head = GetChildComponent<SocialHeadTexture>("SocialHead");

        AddChildComponentMouseClick("CloseBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        });
    }

    /// <summary>
    /// Fills the card for userId (empty: the current player) and pops it up over the current popup;
    /// when the card is already open it is only refilled.
    /// </summary>
    public void ShowDetailsByUserId(string userId)
    {
        m_userId = userId;
        if (string.IsNullOrEmpty(userId))
        {
            CloudGameUser me = CloudLoginManager.Instance.CurrentUser;
            m_nameLabel.text = LocalUser.Current.GetDisplayName();
            m_idLabel.text = me != null ? me.NumberId.ToString() : string.Empty;
            m_head.TryDisplayHead(CloudLoginManager.Instance.GetUserHeadStr(null));
        }
        else
        {
            // Shown empty until the server answers; a late answer for another user is dropped.
            m_nameLabel.text = string.Empty;
            m_idLabel.text = string.Empty;
            m_head.TryDisplayHead(SocialHeadTexture.DefaultHead);
            CloudStore.Instance.GetOtherUserInfo(userId, user =>
            {
                if (user == null || m_userId != userId)
                {
                    return;
                }
                m_nameLabel.text = user.DisplayName;
                m_idLabel.text = user.NumberId.ToString();
                m_head.TryDisplayHead(user.HeadUrl);
            });
        }

        if (!Visible)
        {
            BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(this);
        }
    }
}
