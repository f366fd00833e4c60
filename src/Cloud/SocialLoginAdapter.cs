/// <summary>
/// Sign-in through a social SDK, used by SocialLoginManager. SDK builds derive from it
/// (TalvaTraAdpater).
/// </summary>
public abstract class SocialLoginAdapter
{
    /// <summary>Starts the SDK's sign-in; the SDK answers through the adapter's callbacks.</summary>
    public abstract void Authorize(int logintype = 0);

    /// <summary>Drops the SDK sign-in.</summary>
    public abstract void CancelAuthorize();

    /// <summary>The account id the SDK signed in with; empty when not signed in.</summary>
    public abstract string GetSocialLoginID();

    public abstract bool IsAuthorizedValid();

    public abstract void RefreshHead();

    /// <summary>Keeps the sign-in so the next start signs in again.</summary>
    public abstract void SaveAuthorizeState();
}

/// <summary>The adapter when no social SDK is present: never signed in, and does nothing.</summary>
public class EmptyAdapter : SocialLoginAdapter
{
    public override void Authorize(int logintype = 0)
    {
    }

    public override void CancelAuthorize()
    {
    }

    public override string GetSocialLoginID()
    {
        return string.Empty;
    }

    public override bool IsAuthorizedValid()
    {
        return false;
    }

    public override void RefreshHead()
    {
    }

    public override void SaveAuthorizeState()
    {
    }
}
