/// <summary>Where a full-screen ad is asked for.</summary>
public enum FullScreenADPos
{
    Win = 0,
}

/// <summary>
/// Ads of a build. This base is the build without an ad SDK: it shows nothing. SDK builds derive
/// from it (OppoAdsAdapter).
/// </summary>
public class AdsAdapter
{
    /// <summary>Set when the player bought ad removal or spent enough; adapters then show no ads.</summary>
    public bool HasBuyRemoveAds { get; set; }

    public AdsAdapter()
    {
    }

    public virtual bool DoCanPlayVideo()
    {
        return false;
    }

    /// <summary>Shows a full-screen ad: step 1 asks the SDK, step 2 follows only when one was shown.</summary>
    public void ShowFullScreenAD(FullScreenADPos pos)
    {
        if (ShowFullScreenADStep1(pos))
        {
            ShowFullScreenADStep2();
        }
    }

    /// <summary>Returns true when an ad was shown.</summary>
    public virtual bool ShowFullScreenADStep1(FullScreenADPos pos)
    {
        return false;
    }

    public virtual void ShowFullScreenADStep2()
    {
    }

    public virtual void ShowBanner()
    {
    }

    public virtual void HideBanner()
    {
    }

    public virtual void HideNativeAD()
    {
    }
}
